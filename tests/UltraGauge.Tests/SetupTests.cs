using System;
using System.IO;
using System.Threading;
using Xunit;

namespace UltraGauge.Tests
{
	public class SetupTests
	{
		private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
		private static readonly string Log = Path.Combine(Folder, "regsvr32.log");

		/// <summary>
		/// The example host runs both setup actions: Commit starts regsvr32 on the bridge filter beside
		/// DirectShowNet.dll, Uninstall starts it again with /u. Neither waits for regsvr32.
		/// </summary>
		[Fact]
		public void BridgeFilterRegisteredOnCommitAndUnregisteredOnUninstall()
		{
			string filter = Folder + "\\UltraGaugeBridgeSourceFilter.ax";
			File.Delete(Log);
			SetupHost.Program.Main(new string[0]);
			WaitForLines(1);
			SetupHost.Program.Main(new[] { "/u" });
			Assert.Equal(new[] { "register " + filter, "unregister " + filter }, WaitForLines(2));
		}

		private static string[] WaitForLines(int count)
		{
			for (int i = 0; i < 200 && !(File.Exists(Log) && File.ReadAllLines(Log).Length >= count); i++)
			{
				Thread.Sleep(50);
			}
			return File.Exists(Log) ? File.ReadAllLines(Log) : new string[0];
		}
	}
}
