/*
 * Drives the Main form through a whole configuration run against fake installations and checks the
 * batch file it writes. The base constructor empties Root and points VSWHERE_ROOT at it. This
 * constructor then adds a solution and a config folder with pclp_config.py and imposter.c.
 * Configure selects one installation and activates it. Dialogs.Answer feeds it the file names and
 * the clean-warning answer in order. It returns each dialog's suggested name or caption, which the
 * tests compare.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace pclpvscfg.Tests
{
	public class ConfigurationTests : Installations
	{
		readonly string sln = Path.Combine(Root, "app.sln");
		readonly string cfg = Path.Combine(Root, "cfg");
		readonly string co = Path.Combine(Root, "co.lnt");
		readonly string pr = Path.Combine(Root, "pr.lnt");
		readonly string bat = Path.Combine(Root, "gencfg.bat");

		public ConfigurationTests()
		{
			// The files are empty because only their presence matters; RefusalsWriteNoBatchFile
			// deletes imposter.c to force an error.
			Directory.CreateDirectory(cfg);
			File.WriteAllText(sln, "");
			File.WriteAllText(Path.Combine(cfg, "pclp_config.py"), "");
			File.WriteAllText(Path.Combine(cfg, "imposter.c"), "");
		}

		/// <summary>
		/// Starts Main, selects install in its list, sets "64-bit build" and fires ItemActivate.
		/// </summary>
		static List<string> Configure(string install, bool x64, params string[] answers)
		{
			return Dialogs.Answer(() =>
			{
				var main = new Main();
				main.Show();
				var list = Dialogs.Field<ListView>(main, "vsPathList");
				// Single throws unless exactly one list entry matches, and Answer rethrows that as
				// a test failure.
				list.Items.Cast<ListViewItem>().Single(i => i.Text == install).Selected = true;
				Dialogs.Field<CheckBox>(main, "cb64").Checked = x64;
				Dialogs.Call(main, "vsPathList_ItemActivate", list, EventArgs.Empty);
			}, answers);
		}

		// The answers of a run that goes all the way
		string[] All()
		{
			// Five file dialogs in order (solution, compiler lnt, project lnt, batch,
			// pclp_config.py), then "Yes" to the clean warning.
			return new[] { sln, co, pr, bat, Path.Combine(cfg, "pclp_config.py"), "Yes" };
		}

		[Fact]
		public void ConfigurationWritesBatchFile()
		{
			string install = Install("Microsoft Visual Studio/2019/Enterprise", "VC/Auxiliary/Build");
			var seen = Configure(install, true, All());
			// Seven entries against six answers means one more dialog gets Answer's default. The
			// suggested names reflect vs2019 and x64 in the compiler file and the solution name
			// app in the project file.
			Assert.Equal(new[] { "", "co_vs2019_x64.lnt", "pr_app.lnt", "gencfg.bat", "", "CLEANING BUILD WILL DELETE FILES", "" }, seen);
			string batch = File.ReadAllText(bat);
			// The install path stays as listed, while the tools part is written with backslashes;
			// x64 gives amd64.
			Assert.Contains("CALL \"" + install + "\\VC\\Auxiliary\\Build\\vcvarsall.bat\" amd64\n", batch);
			Assert.Contains("python \"" + cfg + "/pclp_config.py\" --compiler=vs2019_64 --compiler-bin=\"%PCLP_CFG_CL_PATH%\"" +
				" --config-output-lnt-file=\"" + co + "\" --config-output-header-file=\"" + Path.ChangeExtension(co, ".h") + "\" --generate-compiler-config\n", batch);
			Assert.Contains("msbuild \"" + sln + "\" /t:clean\n", batch);
			Assert.Contains("msbuild \"" + sln + "\" /p:CLToolEXE=imposter.exe /p:CLToolPath=\"" + cfg + "\"\n", batch);
			Assert.Contains("--config-output-lnt-file=\"" + pr + "\" --generate-project-config\n", batch);
		}

		[Fact]
		public void VersionComesFromYearOrMajorVersion()
		{
			// No year: "14." gives 2015
			string install = Install("Microsoft Visual Studio 14.0", "VC");
			Configure(install, false, All());
			string batch = File.ReadAllText(bat);
			Assert.Contains("CALL \"" + install + "\\VC\\vcvarsall.bat\" x86\n", batch);
			Assert.Contains("--compiler=vs2015 ", batch);

			// Neither year nor version
			File.Delete(bat);
			// With no answers, the error box takes the default OK. bat was deleted first, so the
			// next check shows nothing was written.
			Assert.Equal(new[] { "Configuration error" }, Configure(Install("BuildTools", "VC"), false));
			Assert.False(File.Exists(bat));
		}

		[Fact]
		public void NoSixtyFourBitBuildFallsBackTo32Bit()
		{
			string install = Install("Microsoft Visual Studio/2010", "VC");
			// "OK" answers the 64-bit warning before the usual answers. seen[2] is then the
			// compiler file name, which shows x86.
			var seen = Configure(install, true, new[] { "OK" }.Concat(All()).ToArray());
			Assert.Equal("No 64-bit configuration for this version", seen[0]);
			Assert.Equal("co_vs2010_x86.lnt", seen[2]);
			string batch = File.ReadAllText(bat);
			Assert.Contains("\\VC\\vcvarsall.bat\" x86\n", batch);
			Assert.Contains("--compiler=vs2010 ", batch);
		}

		[Fact]
		public void RefusalsWriteNoBatchFile()
		{
			string install = Install("Microsoft Visual Studio/2019/Community", "VC/Auxiliary/Build");
			// Cancel on the first file dialog
			Assert.Equal(new[] { "", "Configuration cancelled" }, Configure(install, false, "Cancel"));
			// No at the clean warning
			var no = All();
			// Index 5 is the answer to the clean warning.
			no[5] = "No";
			Assert.Equal("Configuration cancelled", Configure(install, false, no).Last());
			// No imposter.c beside pclp_config.py
			File.Delete(Path.Combine(cfg, "imposter.c"));
			// Only the five file answers are given, so the error box must come after the
			// pclp_config.py dialog.
			Assert.Equal("Configuration error", Configure(install, false, All().Take(5).ToArray()).Last());
			Assert.False(File.Exists(bat));
		}
	}
}
