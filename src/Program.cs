/*
 * Runs the Main form as the application's message loop.
 */
using System;
using System.Windows.Forms;

namespace pclpvscfg
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new Main());
		}
	}
}
