// The host's part of the program's two setup actions, as Windows' InstallUtil plays it: each installer gets an
// install context naming its assembly's path, then Install and Commit run; with /u, Uninstall runs.
// Usage: SetupHost.exe [/u], from the build output (see the README).
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;

namespace SetupHost
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			// Commit starts "regsvr32" by its bare name, which Mono looks for in the current folder and on PATH:
			// the stand-in beside this host goes first on PATH.
			string folder = AppDomain.CurrentDomain.BaseDirectory;
			Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
			bool uninstall = args.Length > 0 && args[0] == "/u";
			Run(new DirectShowNet.UltraGaugeBridgeInstaller(), folder, uninstall);
			Run(new UltraGauge.UltraGaugeInstaller(), folder, uninstall);
		}

		private static void Run(Installer installer, string folder, bool uninstall)
		{
			// Mono's TransactedInstaller runs none of its installers and its InstallContext lowercases the values
			// of a command line, so the path is set as the parameter and the steps are called in InstallUtil's order.
			// The path is the assembly's file beside this host (a test runner may load a shadow copy).
			installer.Context = new InstallContext();
			installer.Context.Parameters["assemblypath"] = Path.Combine(folder, Path.GetFileName(installer.GetType().Assembly.Location));
			IDictionary state = new Hashtable();
			if (uninstall)
			{
				installer.Uninstall(state);
			}
			else
			{
				installer.Install(state);
				installer.Commit(state);
			}
		}
	}
}
