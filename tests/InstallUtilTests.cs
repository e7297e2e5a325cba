using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace InstallerDLL.Tests
{
	/// <summary>
	/// Runs the installer through Mono's installutil.exe, as setup does, with the ActiveSync stand-in
	/// registered in a registry of the test's own.
	/// </summary>
	public class InstallUtilTests
	{
		// The installer's staging folder under Mono, where Environment.SystemDirectory is empty.
		private const string TEMP_PATH = "/TEMP/OggSync";

		// Mono's installutil.exe, from Debian's mono-devel.
		private const string INSTALLUTIL = "/usr/lib/mono/4.5/installutil.exe ";

		private static readonly string strRepository = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + "/../../../..");

		private readonly string strRegistry = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		private readonly string strActiveSync = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		public InstallUtilTests()
		{
			// Stages the install file and a CAB file for the device.
			Directory.CreateDirectory(TEMP_PATH);
			foreach(string f in Directory.GetFiles(TEMP_PATH))
				File.Delete(f);
			File.Copy(Path.Combine(strRepository, "src/OggSync.ini"), Path.Combine(TEMP_PATH, "OggSync.ini"));
			File.WriteAllText(Path.Combine(TEMP_PATH, "OggSync.cab"), "CAB");
		}

		// Runs a command with the test's registry and returns what it printed, once it and its children end.
		private string Run(string strFile, string strArguments)
		{
			ProcessStartInfo info = new ProcessStartInfo(strFile, strArguments);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			info.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
			info.EnvironmentVariables["MONO_REGISTRY_PATH"] = strRegistry;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			using(Process process = Process.Start(info))
			{
				var error = process.StandardError.ReadToEndAsync();
				return process.StandardOutput.ReadToEnd() + error.Result;
			}
		}

		private string InstallUtil(string strArguments)
		{
			Run("sh", "\"" + Path.Combine(strRepository, "stubs/activesync.sh") + "\" \"" + strActiveSync + "\"");
			return Run("mono", INSTALLUTIL + strArguments);
		}

		[Fact]
		public void InstallCopiesStagedFilesAndStartsCeappmgr()
		{
			string strOutput = InstallUtil("OggSyncInstaller.dll");

			string strInstalled = Path.Combine(strActiveSync, "ogsync");
			Assert.True(File.Exists(Path.Combine(strInstalled, "OggSync.ini")));
			Assert.True(File.Exists(Path.Combine(strInstalled, "OggSync.cab")));
			Assert.Empty(Directory.GetFiles(TEMP_PATH));
			Assert.Contains("OggSync from " + Path.Combine(strInstalled, "OggSync.ini") + ": " +
				Path.Combine(strInstalled, "OggSync.cab") + Environment.NewLine, strOutput);
		}

		[Fact]
		public void InstallWithoutActiveSyncFailsAndKeepsStagedFiles()
		{
			string strOutput = Run("mono", INSTALLUTIL + "OggSyncInstaller.dll");

			Assert.Contains("Can not create installer of type InstallerDLL.OggSyncInstaller", strOutput);
			Assert.Equal(2, Directory.GetFiles(TEMP_PATH).Length);
		}

		[Fact]
		public void UninstallRemovesInstalledFilesAndFolder()
		{
			string strInstalled = Path.Combine(strActiveSync, "ogsync");
			Directory.CreateDirectory(strInstalled);
			File.WriteAllText(Path.Combine(strInstalled, "OggSync.ini"), "");

			InstallUtil("/u OggSyncInstaller.dll");

			Assert.False(Directory.Exists(strInstalled));
		}
	}
}
