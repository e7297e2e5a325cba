using System;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Win32;
using System.Configuration.Install;

namespace InstallerDLL
{
	/// <summary>
	/// Summary description for OggSyncInstaller.
	/// </summary>
	[RunInstaller(true)]
	public class OggSyncInstaller : System.Configuration.Install.Installer
	{
		// Sub key in HKEY_LOCAL_MACHINE pointing to CEAPPMGR install directory
		private const string CEAPPMGR_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\CEAPPMGR.EXE";

		// Sub key in HKEY_LOCAL_MACHINE pointing to ActiveSync install directory
		private const string ACTIVESYNC_INSTALL_PATH = @"SOFTWARE\Microsoft\Windows CE Services";

		//  Name of the ActiveSync install directory value
		private const string INSTALLED_DIR = @"InstalledDir";

		// Name of CEAPPMGR executable file name
		private const string CEAPPMGR_EXE_FILE = "CEAPPMGR.EXE";

		// Name of the CEAPPMGR install project
		private const string CEAPPMGR_INI_FILE = "OggSync.ini";

		// Application subdirectory
		private const string APP_SUBDIR = @"\ogsync";
		
		/// <summary>
		/// Built from the system directory, for example C:\Windows\System32 gives
		/// C:\Windows\System32\TEMP\OggSync.
		/// </summary>
		private string TEMP_PATH = Environment.SystemDirectory + @"\TEMP\OggSync";

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}

			// The base class is disposed on both paths, after the owned container is released.
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion

		public OggSyncInstaller()
		{
			// Creates the container released in Dispose, so it must run before anything else uses
			// the component.
			InitializeComponent();

			// The Installer class provides generic install, commit, rollback, and uninstall functionality
			// for custom actions.  
			// 
			// The BeforeInstall will be executed before any files are installed. This is 
			// where we will copy the files to an appropriate location.
			this.BeforeInstall += new InstallEventHandler(CustomInstaller_BeforeInstall);
			// The AfterInstall will be executed after all files are installed and registered.
			// We no longer need the temporary files so we can clean them up here.
			this.AfterInstall += new InstallEventHandler(CustomInstaller_AfterInstall);
			// The BeforeUninstall will be executed before any files are removed. It is used here 
			// to remove any files that we installed.
			this.BeforeUninstall += new InstallEventHandler(CustomInstaller_BeforeUninstall);
		}

		// Determine ActiveSync install directory from registry.
		private string GetAppInstallDirectory()
		{
			// Open ActiveSync install key
			RegistryKey rkey = Registry.LocalMachine.OpenSubKey(ACTIVESYNC_INSTALL_PATH);

			// Throw an exception if we cannot open the ActiveSync install key
			if(rkey == null)
			{
				// Raised from BeforeInstall or BeforeUninstall, this makes the installer fail that
				// action rather than continue without a target folder.
				throw(new Exception("ActiveSync is not installed."));
			}

			// Read the install directory from the ActiveSync install key
			string strActiveSyncInstallDirectory = (string)rkey.GetValue(INSTALLED_DIR);

			// Append the application subdirectory to create the runtime install directory path
			string strInstallDirectory = strActiveSyncInstallDirectory + APP_SUBDIR;

			// Close the ActiveSync install key
			rkey.Close();

			// For example, an InstalledDir of C:\ActiveSync gives C:\ActiveSync\ogsync. The
			// subdirectory constant begins with a backslash, so plain concatenation is used here
			// instead of Path.Combine.
			return strInstallDirectory;
		}
        /// <summary>
		/// BeforeInstall event handler. Perform the following actions:
		///   - Copy the temporary files to the application subdirectory under the ActiveSync install directory.
		///   - Run CEAPPMGR.EXE with the .ini install file.
		/// </summary>
		/// <param name="sender">Sender object.</param>
		/// <param name="e">InstallEventArgs object.</param>
		private void CustomInstaller_BeforeInstall(object sender, InstallEventArgs e)
		{
			// Resolved before anything is created or copied, so a missing ActiveSync key stops the
			// install with no files written.
			string strAppInstallDirectory = GetAppInstallDirectory();

			// Copy the temporary files to the target installation directory.
			Directory.CreateDirectory(strAppInstallDirectory);

			// Directory.GetFiles is not recursive, so only top-level staged files are copied.
			// Copies overwrite existing files, which lets a reinstall replace an earlier install.
			foreach(string f in Directory.GetFiles(TEMP_PATH))
				File.Copy(f, Path.Combine(strAppInstallDirectory, Path.GetFileName(f)), true);			
		
			{
				// Open CEAPPMGR.EXE key in HKEY_LOCAL_MACHINE sub key.
				RegistryKey rkey = Registry.LocalMachine.OpenSubKey(CEAPPMGR_PATH);

				// Throw an exception if we cannot open the CEAPPMGR.EXE key
				if(rkey == null)
					throw(new Exception("CEAPPMGR.EXE is not installed."));

				// Read CEAPPMGR.EXE install path from the CEAPPMGR.EXE key.
				string strCeappmgrPath = (string)rkey.GetValue(null);

				// Close the CEAPPMGR.EXE key.
				rkey.Close();

				// Run CEAPPMGR.EXE with the .ini install file.
				Process.Start(strCeappmgrPath, '\"' + Path.Combine(strAppInstallDirectory, CEAPPMGR_INI_FILE) + '\"');
			}
		}
		
		/// <summary>
		/// AfterInstall event handler. Perform cleanup.  Remove the temporary
		/// files created to support the installation.
		/// </summary>
		/// <param name="sender">Sender object.</param>
		/// <param name="e">InstallEventArgs object.</param>
		private void CustomInstaller_AfterInstall(object sender, InstallEventArgs e)
		{
			// Throws DirectoryNotFoundException if the staging folder does not exist. The folder
			// itself is left in place and only its top-level files are removed.
			foreach(string f in Directory.GetFiles(TEMP_PATH))
				File.Delete(f);
		}
		/// <summary>
		/// BeforeUninstall event handler. Remove the application's files.
		/// </summary>
		/// <param name="sender">Sender object.</param>
		/// <param name="e">InstallEventArgs object.</param>
		private void CustomInstaller_BeforeUninstall(object sender, InstallEventArgs e)
		{
			string strAppInstallDirectory = GetAppInstallDirectory();
			
			// Throws DirectoryNotFoundException when the folder is already gone, which stops the
			// uninstall before the delete below.
			foreach(string f in Directory.GetFiles(strAppInstallDirectory))
				File.Delete(f);				

			// Directory.Delete without the recursive flag throws IOException if anything remains,
			// so only top-level files are cleared before it and any subfolder blocks the removal.
			System.IO.Directory.Delete(strAppInstallDirectory);
		}
	}
}
