// LicenseManager's getters are [Conditional("LICENSING_ENABLED")]: calls to them are kept only where
// the symbol is defined, as the program defines it.
#define LICENSING_ENABLED
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using LicenseService;
using Licensing;
using Microsoft.Win32;
using Xunit;

namespace UltraGauge.Tests
{
	[Collection("Program")]
	public class LicenceTests
	{
		private const string KeyName = "Software\\LanvaVan";

		private static object Field(LicenseManager manager, string name, object value = null)
		{
			FieldInfo field = typeof(LicenseManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
			if (value != null)
			{
				field.SetValue(manager, value);
			}
			return field.GetValue(manager);
		}

		private static void Call(LicenseManager manager, string name)
		{
			typeof(LicenseManager).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(manager, null);
		}

		/// <summary>CheckLicense up to its (WPF) activation dialog: the hardware ids, then the record.</summary>
		private static void Start(LicenseManager manager)
		{
			Field(manager, "processorId", Hardware.GetProcessorId());
			Field(manager, "motherboardId", Hardware.GetMotherBoardID());
			Field(manager, "driveId", "");
			Call(manager, "ReadRegistry");
		}

		[Fact]
		public void TrialStartIsKeptBetweenStartsAndAnExpiredTrialCreatesNoVideo()
		{
			// The machine's own record is set aside for the test and put back after it.
			RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyName);
			var saved = key == null ? null : key.GetValueNames().ToDictionary(n => n, n => Tuple.Create(key.GetValue(n), key.GetValueKind(n)));
			Registry.CurrentUser.DeleteSubKeyTree(KeyName, false);
			LicenseManager manager = LicenseManager.GetInstance();
			try
			{
				// A first start finds no record; the dialog's trial answer starts the trial and records it.
				Start(manager);
				Assert.False((bool)Field(manager, "trialStarted"));
				DateTime started = DateTime.Now;
				Field(manager, "trialStarted", true);
				Field(manager, "trialStartTime", started);
				Call(manager, "WriteRegistry");

				Field(manager, "trialStartTime", default(DateTime));
				Start(manager);
				Assert.True((bool)Field(manager, "trialStarted"));
				Assert.Equal(started, (DateTime)Field(manager, "trialStartTime"), TimeSpan.FromSeconds(1));

				// A record whose trial started longer ago than the trial period.
				Field(manager, "trialStartTime", started - manager.GetTrialPeriod() - TimeSpan.FromDays(1));
				Call(manager, "WriteRegistry");
				Start(manager);
				TimeSpan uptime = TimeSpan.Zero;
				string status = "";
				bool expired = false;
				manager.GetTrialStatus(ref uptime, ref status, ref expired);
				Assert.True(expired);
				bool canCreate = true;
				Validator.Instance().CheckVideoCreation(ref canCreate);
				Assert.False(canCreate);
			}
			finally
			{
				Registry.CurrentUser.DeleteSubKeyTree(KeyName, false);
				if (saved != null)
				{
					using (RegistryKey restored = Registry.CurrentUser.CreateSubKey(KeyName))
					{
						foreach (var value in saved)
						{
							restored.SetValue(value.Key, value.Value.Item1, value.Value.Item2);
						}
					}
				}
				Start(manager);
			}
		}

		[Fact]
		public void RefusedActivationLeavesTheCopyUnactivatedAndVideoCreationBlocked()
		{
			// The licence server stand-in, on a free port the server address setting is pointed at.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Thread server = new Thread(() => LicenseServer.Program.Main(new[] { port.ToString() })) { IsBackground = true };
			server.Start();
			WaitForListener(port);
			Properties.Settings settings = Properties.Settings.Default;
			object address = settings["LicenseServerAddress"];
			settings["LicenseServerAddress"] = "http://127.0.0.1:" + port + "/Licensing/";
			try
			{
				// ActivationDialog's Activate button.
				LicenseManager manager = LicenseManager.GetInstance();
				string message = manager.SendActivationRequest("Test User", "Test Org", "ABCDE-12345-ABCDE-12345-ABCDE", 0);
				Assert.Equal("This licence server grants no licences: request refused.", message);

				bool activated = true;
				manager.GetIsActivated(ref activated);
				Assert.False(activated);
				// CreateVideo's check.
				bool canCreate = true;
				Validator.Instance().CheckVideoCreation(ref canCreate);
				Assert.False(canCreate);
			}
			finally
			{
				settings["LicenseServerAddress"] = address;
			}
		}

		private static void WaitForListener(int port)
		{
			for (int i = 0; ; i++)
			{
				try
				{
					using (TcpClient client = new TcpClient())
					{
						client.Connect(IPAddress.Loopback, port);
						return;
					}
				}
				catch (SocketException)
				{
					if (i == 100)
					{
						throw;
					}
					Thread.Sleep(50);
				}
			}
		}
	}
}
