#region Using Directives

using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Configuration.Install;
using System.Windows.Forms;

#endregion

namespace DirectShowNet
{
	/// <summary>
	/// RunInstaller(true) lets setup custom actions and InstallUtil find and run this class.
	/// </summary>
	[RunInstaller(true)]
	public class UltraGaugeBridgeInstaller : System.Configuration.Install.Installer
	{
		#region Constants

		private const string CODECS_SUB_DIR = "\\Codecs";
		private const string FFDSHOW_UNINSTALL_FILE_NAME = "unins000.exe";
		private const string FFDSHOW_UNINSTALL_ARGUMENTS = " /VERYSILENT /NORESTART";
		private const string FFDSHOW_INSTALL_FILE_NAME = "ffdshow_beta5_rev2033_20080705_clsid.exe";
		private const string FFDSHOW_INSTALL_ARGUMENTS = " /VERYSILENT /NORESTART";

		#endregion

		#region Fields

		private System.ComponentModel.IContainer components;

		#endregion

		#region Constructors and Destructors

		public UltraGaugeBridgeInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		#endregion

		#region Methods

		/// <summary>
		/// This function creates a string array of the file names 
		/// that are used when installing/uninstalling
		/// with regsvr32.
		/// The only file name in the array is the source filter
		/// that is being registered.
		/// </summary>
		/// <returns>An arraylist object containing the file names.</returns>
		private ArrayList CreateFileListArray()
		{
			ArrayList list = new ArrayList();
			// The filter is expected in the same directory as this installer assembly, taken from
			// the "assemblypath" context parameter.
			list.Add("UltraGaugeBridgeSourceFilter.ax");
			return list;
		}

		public override void Install(IDictionary stateSaver)
		{
			base.Install(stateSaver);
		}
		/// <summary>
		/// Registration is done in Commit rather than Install, so it only happens after the whole
		/// install transaction has succeeded.
		/// </summary>
		public override void Commit(IDictionary savedState)
		{
			base.Commit(savedState);
			// Get the path to the actual file to be registered.
			string assemblyPath = Context.Parameters["assemblypath"];
			// Strip off the file name and leave the directory only.
			string strDirectory = Path.GetDirectoryName(assemblyPath);
			// Object to handle registering of components.
			Process proc = new Process();
			ArrayList arrayList = CreateFileListArray();
			foreach(string strFileName in arrayList)
			{
				// Create the full path.
				string strFile = strDirectory + "\\" + strFileName;
				// A filter file missing from the install directory is skipped without any message.
				if (File.Exists(strFile))
				{
					// Just in case long file names are used I add the quotes.
					string strRegArg = "\"" + strFile + "\"";
					// Create a new process each time since we are changing the assigned
					// arguments each loop.
					proc = new Process();
					// Register as in-process filter dll.
					proc.StartInfo.FileName = "regsvr32";
					proc.StartInfo.Arguments = "/s " + strRegArg;
					proc.StartInfo.UseShellExecute = false;
					try
					{
						// Start does not wait for regsvr32, and with /s its own result and
						// messages are not seen here, so the catch covers only a failure to launch
						// it.
						proc.Start();
					}
					catch (Exception ex)
					{
						MessageBox.Show("Error installing bridge filter: " + ex.Message);
						Trace.WriteLine(ex.StackTrace);
					}
				}
			}
		}

		public override void Uninstall(IDictionary savedState)
		{
			// The base uninstall runs first. The filter is then unregistered from the install
			// directory, which must still hold the file or nothing is unregistered.
			base.Uninstall(savedState);
			// Get the path to the actual file to be registered.
			string assemblyPath = Context.Parameters["assemblypath"];
			// Strip off the file name and leave the directory only.
			string strDirectory = Path.GetDirectoryName(assemblyPath);
			// Object to handle registering of components.
			Process proc = new Process();
			ArrayList arrayList = CreateFileListArray();
			foreach(string strFileName in arrayList)
			{
				// Create the full path.
				string strFile = strDirectory + "\\" + strFileName;
				if (File.Exists(strFile))
				{
					// Just in case long file names are used I add the quotes.
					string strRegArg = "\"" + strFile + "\"";
					// Unregister the in-process filter dll.
					proc.StartInfo.FileName = "regsvr32";
					proc.StartInfo.Arguments = "/u /s " + strRegArg;
					proc.StartInfo.UseShellExecute = false;
					try
					{
						// A launch failure is swallowed so that it does not stop removal.
						proc.Start();
					}
					catch (Exception)
					{
						// Do nothing
					}
				}
			}
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

		#endregion
	} // end of class
} // end of namespace 
