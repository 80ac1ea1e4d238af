using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace pclpvscfg
{
	public partial class Main : Form
	{
		// Class representing information about known versions of Microsoft Visual Studio:
		// - $year: Version year (string, assumed unique)
		// - $version_major: Major version (string, assumed unique)
		// - $database_name: Name of compiler database for PC-lint Plus (PC-lint Plus 1.x)
		// - $tool_dir: Directory within VS base path containing developer command prompt and other build tools
		// - $prohibit64: (Optional) Flag indicating that no 64-bit build tools are available for this version
		private class VSVersion
		{
			public VSVersion(string y, string vm, string dn, string td, bool p64 = false)
			{
				year = y;
				version_major = vm;
				database_name = dn;
				tool_dir = td;
				prohibit64 = p64;
			}

			public string year;
			public string version_major;
			public string database_name;
			public string tool_dir;
			public bool prohibit64;

			/// <summary>
			/// For example, database "vs2019", 64-bit and "lnt" give "co_vs2019_x64.lnt".
			/// </summary>
			public string GetSuggestedOutputFilename(bool build_64, string extension)
			{
				// Suggest a filename based on the compiler database name and target architecture
				return "co_" + database_name + "_" + (build_64 ? "x64" : "x86") + "." + extension;
			}
		};

		// Developer command file locations per https://docs.microsoft.com/en-us/cpp/build/building-on-the-command-line?view=vs-2019#developer_command_file_locations
		// Add more as new versions become available.
		private static List<VSVersion> vs_versions = new List<VSVersion>
		{
			new VSVersion("2022", "17", "vs2022", @"\VC\Auxiliary\Build\"),
			new VSVersion("2019", "16", "vs2019", @"\VC\Auxiliary\Build\"),
			new VSVersion("2017", "15", "vs2017", @"\VC\Auxiliary\Build\"),
			new VSVersion("2015", "14", "vs2015", @"\VC\"),
			new VSVersion("2013", "12", "vs2013", @"\VC\"),
			new VSVersion("2012", "11", "vs2012", @"\VC\"),
			new VSVersion("2010", "10", "vs2010", @"\VC\", true),
			new VSVersion("2008", "9", "vs2008", @"\VC\", true),
			new VSVersion("2005", "8", "vs2005", @"\VC\", true)
		};

		public Main()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Application.Exit does not stop the calling method, so every caller returns right after
		/// calling this.
		/// </summary>
		private void ExitFailure(string msg)
		{
			System.Windows.Forms.MessageBox.Show("Configuration error: " + msg, "Configuration error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			Application.Exit();
		}

		private void ExitCancel(string msg)
		{
			System.Windows.Forms.MessageBox.Show("Configuration process cancelled: " + msg, "Configuration cancelled", MessageBoxButtons.OK, MessageBoxIcon.Information);
			Application.Exit();
		}

		private void LoadVSVersionInfo()
		{
			Process myProcess = new Process();
			// Assume that vswhere.exe can be found in PATH or the working directory
			myProcess.StartInfo.FileName = "vswhere.exe";
			// -legacy also lists pre-2017 installs, and -all includes incomplete ones. Only
			// installation paths are printed, one per line.
			myProcess.StartInfo.Arguments = "-legacy -all -property installationPath";
			myProcess.StartInfo.UseShellExecute = false;
			myProcess.StartInfo.RedirectStandardOutput = true;
			myProcess.StartInfo.CreateNoWindow = true;
			try
			{
				myProcess.Start();
			}
			catch (Exception ex)
			{
				ExitFailure("failed to launch 'vswhere.exe' (please extract the contents of the archive)" + "\n\nException: " + ex.Message);
				return;
			}

			List<string> installation_paths = new List<string>();
			// Output is read until the stream ends. Blank lines are dropped, so an empty list
			// means nothing was detected.
			while (!myProcess.StandardOutput.EndOfStream)
			{
				string path = myProcess.StandardOutput.ReadLine();
				path = path.Trim();
				if (path.Length > 0)
				{
					installation_paths.Add(path);
				}
			}
			myProcess.Dispose();

			foreach (var path in installation_paths)
			{
				vsPathList.Items.Add(new ListViewItem(path));
			}
		}

		// Attempt to guess compiler database name from installation path, possibly by looking for year number
		private VSVersion guessCompilerDatabaseNameFromPath(string path)
		{
			foreach (var v in vs_versions)
			{
				// The year is tried before the major version across the whole list, because a
				// four-digit year is less likely to appear in a path by accident. Within each loop
				// the first match in list order wins, and the list runs newest first.
				if (path.Contains(v.year))
				{
					return v;
				}
			}
			// This is the fallback for paths without a year, such as "...\Microsoft Visual Studio
			// 14.0\", where "14." selects the 2015 entry.
			foreach (var v in vs_versions)
			{
				// Try with the dot to avoid partial matches of widely differing numbers
				if (path.Contains(v.version_major + "."))
				{
					return v;
				}
			}
			// A null result makes the caller stop with a failure message.
			return null;
		}

		private void RunConfigurationProcess(string vs_path)
		{
			// Try to guess compiler database name; prompt the user if there is a mismatch
			bool build_64 = cb64.Checked;
			var version = guessCompilerDatabaseNameFromPath(vs_path);
			if (version == null)
			{
				ExitFailure("unable to recognize Visual Studio version from installation path that does not" +
					" contain four digit year or major.minor version number");
				return;
			}
			// A 32-bit build is used instead only for entries constructed with p64 set.
			if (build_64 && version.prohibit64)
			{
				MessageBox.Show("A 64-bit configuration for '" + version.database_name + "' is not available." +
					" Falling back to 32-bit.", "No 64-bit configuration for this version");
				build_64 = false;
			}
			string compiler_version = version.database_name;
			if (build_64)
			{
				// For example, "vs2019" becomes "vs2019_64" for the --compiler argument.
				compiler_version += "_64";
			}

			// Prompt for solution to build
			string output_file_name = version.GetSuggestedOutputFilename(build_64, "lnt");
			OpenFileDialog solutionDialog = new OpenFileDialog();
			solutionDialog.Title = "Choose Visual Studio Solution or Project...";
			solutionDialog.Filter = "Visual Studio Solutions and Projects (*.sln;*.vcxproj;*.vcproj)|*.sln;*.vcxproj;*.vcproj";
			DialogResult result = solutionDialog.ShowDialog();
			if (result != System.Windows.Forms.DialogResult.OK)
			{
				ExitCancel("no solution or project selected");
				return;
			}
			string solution_file_name = solutionDialog.FileName;

			// Prompt for compiler config output file name
			SaveFileDialog saveOutputDialog = new SaveFileDialog();
			saveOutputDialog.Title = "Save compiler configuration (.lnt and .h) as...";
			saveOutputDialog.Filter = "PC-lint Plus Configuration Files (*.lnt)|*.lnt";
			saveOutputDialog.FileName = output_file_name;
			result = saveOutputDialog.ShowDialog();
			if (result != System.Windows.Forms.DialogResult.OK)
			{
				ExitCancel("no compiler configuration output file selected");
				return;
			}
			string output_file_lnt = saveOutputDialog.FileName;
			// For example, "C:\cfg\co_vs2019_x64.lnt" gets the sibling "C:\cfg\co_vs2019_x64.h".
			string output_file_h = Path.ChangeExtension(output_file_lnt, ".h");

			// Prompt for project config output file name
			saveOutputDialog.Title = "Save project configuration (.lnt) as ...";
			// For example, "C:\src\app.sln" suggests "pr_app.lnt".
			saveOutputDialog.FileName = "pr_" + Path.GetFileName(Path.ChangeExtension(solution_file_name, ".lnt"));
			result = saveOutputDialog.ShowDialog();
			if (result != System.Windows.Forms.DialogResult.OK)
			{
				ExitCancel("no project configuration output file selected");
				return;
			}

			// Prompt for batch file output file name
			string project_config_file = saveOutputDialog.FileName;
			SaveFileDialog saveBatchDialog = new SaveFileDialog();
			saveBatchDialog.Title = "Save configuration-generating batch file (.bat) as...";
			saveBatchDialog.Filter = "Batch Files (*.bat)|*.bat";
			saveBatchDialog.FileName = "gencfg.bat";
			result = saveBatchDialog.ShowDialog();
			if (result != System.Windows.Forms.DialogResult.OK)
			{
				ExitCancel("no output batch file selected");
				return;
			}
			string output_batch_file = saveBatchDialog.FileName;

			// Prompt for pclp_config.py location; it's probably right here, so default to this directory
			OpenFileDialog scriptDialog = new OpenFileDialog();
			scriptDialog.Title = "Where are pclp_config.py, imposter.c, and compilers.yaml?";
			scriptDialog.Filter = "pclp_config.py (pclp_config.py)|pclp_config.py";
			scriptDialog.InitialDirectory = Application.StartupPath;
			result = scriptDialog.ShowDialog();
			if (result != System.Windows.Forms.DialogResult.OK)
			{
				ExitCancel("pclp_config.py not selected");
				return;
			}
			string pclp_config_path_used = scriptDialog.FileName;

			// Also check that imposter.c is where it should be
			string imposter_c_path = Path.GetDirectoryName(pclp_config_path_used);
			// The batch file compiles imposter.c from this directory and later runs the build with
			// this directory as CLToolPath, so the file must sit next to pclp_config.py.
			if (!File.Exists(imposter_c_path + "\\imposter.c"))
			{
				ExitFailure("'imposter.c' not found in '" + imposter_c_path + "'");
				return;
			}

			// Warn about clean build step, which can be quite destructive
			result = MessageBox.Show("The configuration-generating batch file will include a command which will execute a 'clean'" +
				" build step on the selected solution. The exact operations performed by a 'clean' build step depend on the" +
				" individual project but will typically PERMANENTLY DELETE files and directories generated during a build," +
				" including but not limited to compiled object files, libraries, executables, the output of utilities that run" +
				" during the build process, and possibly other files otherwise in directories used for such purposes. The 'clean'" +
				" build step cannot be undone once the project-generating batch file has executed." +
				" Do you still want to save the project-generating batch file?",
			"CLEANING BUILD WILL DELETE FILES", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button3);
			// Only Yes continues. No, Cancel and closing the box all cancel, and Cancel (Button3)
			// is the default.
			if (result != System.Windows.Forms.DialogResult.Yes)
			{
				ExitCancel("nothing has been modified");
				return;
			}

			// Generate batch file
			string log_file = Path.GetTempFileName();
			string batch_contents = "REM Automatically generated batch file to generate Microsoft Visual Studio compiler and project configurations for PC-lint Plus\n\n";
			batch_contents += "REM Temporary filename for imposter log\n";
			batch_contents += "SET \"IMPOSTER_LOG=" + log_file + "\"\n";
			batch_contents += "REM Clear temporary file\n";
			// BREAK writes nothing, so this redirect truncates the log to empty.
			batch_contents += "BREAK > \"%IMPOSTER_LOG%\"\n";
			batch_contents += "REM Activate Visual Studio developer tools environment\n";
			// tool_dir starts and ends with a backslash, so for example "C:\VS" +
			// @"\VC\Auxiliary\Build\" + "vcvarsall.bat" forms a full path.
			batch_contents += "CALL \"" + vs_path + version.tool_dir + "vcvarsall.bat\"" + (build_64 ? " amd64" : " x86") + "\n";
			// Echo is switched on after vcvarsall, so the remaining commands are echoed whatever
			// state vcvarsall left.
			batch_contents += "@echo on\n";
			batch_contents += "REM Set path to cl.exe\n";
			// "where cl" can list several compilers. The GOTO leaves the loop after the first
			// line, so the first one on PATH is kept. The %% is how a FOR variable must be written
			// inside a batch file.
			batch_contents += "FOR /F \"tokens=* USEBACKQ\" %%F IN (`where cl`) DO (SET \"PCLP_CFG_CL_PATH=%%F\" & GOTO AFTER_FIRST_CL)\n";
			batch_contents += ":AFTER_FIRST_CL\n";
			batch_contents += "REM Generate compiler configuration\n";
			batch_contents += "python \"" + pclp_config_path_used + "\" --compiler=" + compiler_version +
				" --compiler-bin=\"%PCLP_CFG_CL_PATH%\"" +
				" --config-output-lnt-file=\"" + output_file_lnt + "\"" +
				" --config-output-header-file=\"" + output_file_h + "\"" +
				" --generate-compiler-config\n";
			// /Fe ending in a backslash names an output directory, so imposter.exe lands beside
			// imposter.c. That is the directory passed later as CLToolPath. The backslash is
			// doubled so it does not escape the closing quote.
			batch_contents += "REM build imposter.c\n";
			// Write output to same directory
			batch_contents += "cl \"/Fe" + imposter_c_path + "\\\\\" \"" + imposter_c_path + "\\imposter.c\"\n";
			// For automatic project config output generation, we need to run msbuild tool twice.
			// The first cleans the project, so that the second runs imposter instead of the real compiler on every file.
			batch_contents += "REM generate project configuration\n";
			// Clean project...
			batch_contents += "msbuild \"" + solution_file_name + "\" /t:clean\n";

			// Instruct imposter to intercept calls to 'cl.exe'
			batch_contents += "SET IMPOSTER_MODULES_IN_WORKING_DIR=1\n";
			// Use ';' if that's what the actual compiler uses as a separator
			batch_contents += "SET IMPOSTER_PATH_ARGUMENT_RELATIVE_TO_WORKING_DIR_OPTION_INTRODUCERS=/I;-I\n";
			// Points the imposter at the real compiler found above.
			batch_contents += "SET \"IMPOSTER_COMPILER=%PCLP_CFG_CL_PATH%\"\n";
			batch_contents += "REM Clear temporary file\n";
			// The log is truncated again after the clean build, so it holds only the compiler
			// calls from the imposter build that follows.
			batch_contents += "BREAK > \"%IMPOSTER_LOG%\"\n";
			// Build project again, using imposter.c in the place of the real compiler
			batch_contents += "msbuild \"" + solution_file_name + "\" /p:CLToolEXE=imposter.exe /p:CLToolPath=\"" + imposter_c_path + "\"\n";

			// Generate project config
			batch_contents += "python \"" + pclp_config_path_used + "\" --compiler=" + compiler_version +
				" --imposter-file=\"%IMPOSTER_LOG%\"" +
				" --config-output-lnt-file=\"" + project_config_file + "\"" +
				" --generate-project-config\n";
			batch_contents += "REM done\n\n";

			// An existing batch file at this path is overwritten.
			File.WriteAllText(output_batch_file, batch_contents);
			MessageBox.Show("Batch file \"" + output_batch_file + "\" generated successfully." +
				" This batch file will generate configuration files for" +
				" PC-lint Plus. Both the compiler and project .lnt files will need to be included in the PC-lint Plus command line." +
				" Please review the contents of this file before executing it." +
				"\n\nExecuting the batch file will clean and then rebuild the selected solution." +
				"\n\nThe selected .lnt files will be overwritten, as well as a .h sibling for the compiler configuration .lnt file.");
			// The tool exits after one successful run.
			Application.Exit();
		}


		/// <summary>
		/// Missing packages only produce a warning, and configuration still goes ahead. Finding a
		/// "Name:" line on standard output counts as installed.
		/// </summary>
		private void CheckForPythonPackage(string name)
		{
			Process myProcess = new Process();
			myProcess.StartInfo.FileName = "python";
			myProcess.StartInfo.Arguments = "-m pip show " + name;
			myProcess.StartInfo.UseShellExecute = false;
			myProcess.StartInfo.RedirectStandardOutput = true;
			myProcess.StartInfo.CreateNoWindow = true;
			try
			{
				myProcess.Start();
			}
			catch (Exception)
			{
				MessageBox.Show("An attempt to determine if Python package '" + name + "' used by pclp_config.py is installed using 'python -m pip show' failed." +
					" This package must be installed before running the batch file generated by this utility.", "Unable to Verify Installation of Python Package",
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			while (!myProcess.StandardOutput.EndOfStream)
			{
				string line = myProcess.StandardOutput.ReadLine();
				if (line.Contains("Name:"))
				{
					myProcess.Dispose();
					return;
				}
			}
			myProcess.Dispose();

			MessageBox.Show("Python package '" + name + "' used by pclp_config.py was not detected through 'python -m pip show'." +
				" This package must be installed before running the batch file generated by this utility.", "Missing Python Package",
				MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		/// <summary>
		/// Only a failure to launch python is detected. The exit code is not checked, and package
		/// checks run only if python started.
		/// </summary>
		private void CheckForPython()
		{
			Process myProcess = new Process();
			myProcess.StartInfo.FileName = "python";
			myProcess.StartInfo.Arguments = "--version";
			myProcess.StartInfo.UseShellExecute = false;
			myProcess.StartInfo.CreateNoWindow = true;
			try
			{
				myProcess.Start();
			}
			catch (Exception)
			{
				MessageBox.Show("'python' does not seem to exist in your %PATH%." +
					" The batch file that this utility will generate will require 'python' to be available.", "Missing Python",
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			myProcess.Dispose();

			CheckForPythonPackage("pyyaml");
			CheckForPythonPackage("regex");
		}

		private void Main_Load(object sender, EventArgs e)
		{
			// Make this look like proper Windows Explorer in Windows Vista onwards
			SetWindowTheme(vsPathList.Handle, "Explorer", null);

			// Warn if necessary Python stuff is unavailable
			CheckForPython();

			// Try to identify installation paths for Microsoft Visual Studio versions
			LoadVSVersionInfo();
			// Without any installation path there is nothing to choose, so the tool exits.
			if (vsPathList.Items.Count == 0)
			{
				ExitFailure("Visual Studio installation path not detected. Manual configuration required.");
				return;
			}
		}

		[DllImport("uxtheme.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		private static extern int SetWindowTheme(System.IntPtr hwnd, string pszSubAppName, string pszSubIdList);
		private void vsPathList_ItemActivate(object sender, EventArgs e)
		{
			// Kick this off if we have a workable configuration
			if (vsPathList.SelectedItems.Count == 1)
			{
				// Any exception during configuration is shown to the user, and the tool then
				// exits.
				try
				{
					RunConfigurationProcess(vsPathList.SelectedItems[0].Text);
				}
				catch (Exception ex)
				{
					ExitFailure("unhandled exception: " + ex.Message + "\n\nPlease contact support@vendor.example.");
					return;
				}
			}
		}
	}
}
