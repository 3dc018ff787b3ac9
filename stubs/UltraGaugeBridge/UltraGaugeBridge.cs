// Stand-in for the program's native bridge DLL (UltraGaugeBridge.dll). Natively, the bridge's source
// filter serves the preview player a media graph and calls back, under the name the program
// registered, with that graph so the program can build its filters into it. The stand-in has no
// player or source filter, so it never makes a graph to call back with, and keeps no callbacks.
using System;
using System.Diagnostics;

namespace UltraGaugeBridge
{
	/// <summary>What the bridge hands over: the media graph it built (its IUnknown pointer).</summary>
	public class BridgeGraphInfo
	{
		public BridgeGraphInfo(IntPtr filterGraph)
		{
			FilterGraph = filterGraph;
		}

		public IntPtr FilterGraph { get; private set; }
	}

	public static class BridgeManager
	{
		public delegate void NewMediaGraphInfo(BridgeGraphInfo info);

		/// <summary>Registers the callback for the media named name; the stand-in never calls back, so it keeps nothing.</summary>
		public static void RegisterCallback(string name, NewMediaGraphInfo callback)
		{
		}
	}
}

namespace LicenseService
{
	/// <summary>Loads and initialises the native bridge at start-up.</summary>
	public class UltraGaugeBridge
	{
		private static readonly UltraGaugeBridge instance = new UltraGaugeBridge();

		public static UltraGaugeBridge GetInstance()
		{
			return instance;
		}

		/// <summary>The stand-in has no native module to load, so initialisation always succeeds.</summary>
		public void InitApp()
		{
			Trace.WriteLine("UltraGaugeBridge stand-in: no native bridge to load.");
		}
	}
}
