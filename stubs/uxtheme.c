/* Stand-in for Windows' uxtheme.dll, which Mono loads as libuxtheme.so. It holds only
   SetWindowTheme, which has no theme to apply here and returns 0 (S_OK). */
int SetWindowTheme(void *hwnd, const void *pszSubAppName, const void *pszSubIdList)
{
	return 0;
}
