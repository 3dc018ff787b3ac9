using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using AlmeVo.ModuleConfigInterface;
using Configuration;
using FilterHolder;
using Xunit;

// Classes run one at a time: Mono's test host has crashed while several of them loaded the program's
// assemblies at once, at the start of a run.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UltraGauge.Tests
{
	/// <summary>
	/// The program's global state, set once as its start sets it: App.Application_Startup's folders,
	/// then the main window's first activation. The root is the output folder (Root/ is copied there);
	/// the projects root (with what the install puts there: ProjectsRoot/), the documents folder and
	/// the program's temp folder (sandbox, gauge copies, backups) lie in one temp folder of this run,
	/// deleted at the end. Every class that touches this state is in the collection, which runs alone.
	/// </summary>
	public class ProgramFixture : IDisposable
	{
		public readonly string Root = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
		public readonly string TempRoot = Path.Combine(Path.GetTempPath(), "UltraGaugeTests-" + Guid.NewGuid().ToString("N"));

		public ProgramFixture()
		{
			LayoutSettings settings = LayoutSettings.Instance();
			settings.SetRootDirectory(Root);
			settings.SetProjectsRootDirectory(Path.Combine(TempRoot, "ProjectsRoot"));
			ProjectManager.CopyAll(new DirectoryInfo(Path.Combine(Root, "ProjectsRoot")), new DirectoryInfo(settings.ProjectsRootDirectory()));

			// The window's first activation. LoadSettings names a WPF message box and cannot run under
			// Mono; with no Settings.xml it loads the defaults, which point the documents folder at the
			// user's: it is then set to the temp one, as the options dialog would.
			typeof(LayoutSettings).GetMethod("LoadDefaults", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(settings, null);
			settings.SetDocumentsFolder(Path.Combine(TempRoot, "Documents"));
			// The temp folder has no setter; the program's own (one per user) would be shared with
			// other runs and outlive this one.
			typeof(LayoutSettings).GetField("tempDirectory", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, Path.Combine(TempRoot, "Temp"));
			PathsProvider.GetInstance().Initialize();
			DataProfileManager.Singleton.EnumerateDataTypes();
			// EnumerateCalculators is left out: Assembly.GetTypes() throws under Mono, where the
			// program's WPF types cannot load; the shipped profiles use no calculator.
			DataProfileManager.Singleton.EnumerateProfiles();
			Component.LoadSampleData();
		}

		public string SampleFile
		{
			get { return Path.Combine(Root, "0-50-0 Rev3.csv"); }
		}

		public void Dispose()
		{
			Directory.Delete(TempRoot, true);
		}
	}

	[CollectionDefinition("Program", DisableParallelization = true)]
	public class ProgramCollection : ICollectionFixture<ProgramFixture>
	{
	}

	/// <summary>Steps and values that more than one test class shares.</summary>
	internal static class TestSteps
	{
		public const string ToolboxGaugeId = "LateralG";
		public static readonly Guid Bitrate = new Guid("9E3F8C41-3B7A-4F59-A2D8-5C01E6B4A7F2");

		/// <summary>The codec module's parameter set of a filter, found through its IUnknown.</summary>
		public static ModuleConfig ConfigOf(object filter)
		{
			IntPtr unk = Marshal.GetIUnknownForObject(filter);
			try
			{
				return ModuleConfigAdapter.GetConfigInterface(unk);
			}
			finally
			{
				Marshal.Release(unk);
			}
		}

		/// <summary>
		/// AddDataInputFileAction.Do with the profile the library finds for the file; its last
		/// step, ChartManager.AddInput, reaches LineChart.AddGraph, which names the WPF
		/// WindowsFormsHost and cannot run under Mono.
		/// </summary>
		public static DataProfile AddDataFile(Project project, string dataFile)
		{
			DataProfile profile = DataProfileManager.Singleton.FindBestProfile(dataFile);
			Assert.Null(profile.OpenDataFile(dataFile));
			profile.Save(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, DataProfileManager.TrackLayoutsDirName));
			project.AddDataProfile(profile, true);
			return profile;
		}

		/// <summary>
		/// The toolbox drop's AddGaugeAction (GaugeActions3) steps: toolbox to a temp copy, then into the
		/// sandbox; the id the copy got there. The action keeps the temp copy for a redo; the tests have none.
		/// </summary>
		public static string CopyToolboxGaugeToSandbox(string id)
		{
			string tempDir = GaugeManager.Singleton.CopyToolboxGaugeToTempDir(ToolboxGaugeId);
			Assert.NotNull(tempDir);
			try
			{
				return GaugeManager.Singleton.CopyTempDirGaugeToProjectSandbox(tempDir, id);
			}
			finally
			{
				Directory.Delete(tempDir, true);
			}
		}
	}
}
