using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace pclpvscfg.Tests
{
	/// <summary>
	/// Gives each test an empty folder at VSWHERE_ROOT, to make installations in.
	/// </summary>
	public abstract class Installations
	{
		// Letters only, so that no year or version number turns up in an installation path by accident
		public static readonly string Root = Path.Combine(Path.GetTempPath(), "pclpvscfg-tests");

		protected Installations()
		{
			if (Directory.Exists(Root))
			{
				Directory.Delete(Root, true);
			}
			Directory.CreateDirectory(Root);
			Environment.SetEnvironmentVariable("VSWHERE_ROOT", Root);
		}

		/// <summary>
		/// Makes an installation that vswhere.exe lists: vcvarsall.bat in tools, below install.
		/// </summary>
		public static string Install(string install, string tools)
		{
			string path = Path.Combine(Root, install);
			Directory.CreateDirectory(Path.Combine(path, tools));
			File.WriteAllText(Path.Combine(path, tools, "vcvarsall.bat"), "");
			return path;
		}
	}

	public class StartTests : Installations
	{
		[Fact]
		public void StartListsEveryInstallation()
		{
			string vs2019 = Install("Microsoft Visual Studio/2019/Community", "VC/Auxiliary/Build");
			string vs2015 = Install("Microsoft Visual Studio 14.0", "VC");
			string[] listed = null;
			Dialogs.Answer(() =>
			{
				var main = new Main();
				main.Show();
				listed = Dialogs.Field<ListView>(main, "vsPathList").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
				main.Close();
			});
			Assert.Equal(new[] { vs2015, vs2019 }, listed.OrderBy(p => p, StringComparer.Ordinal));
		}

		[Fact]
		public void StartWarnsOrStops()
		{
			// No installation: the start stops
			Assert.Equal(new[] { "Configuration error" }, Dialogs.Answer(() => new Main().Show()));

			// A package that pip doesn't know
			Assert.Equal(new[] { "Missing Python Package" }, Dialogs.Answer(() => Dialogs.Call(new Main(), "CheckForPythonPackage", "no-such-package-pclpvscfg")));

			// No python on PATH
			string path = Environment.GetEnvironmentVariable("PATH");
			Environment.SetEnvironmentVariable("PATH", Root);
			try
			{
				Assert.Equal(new[] { "Missing Python" }, Dialogs.Answer(() => Dialogs.Call(new Main(), "CheckForPython")));
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
			}
		}
	}
}
