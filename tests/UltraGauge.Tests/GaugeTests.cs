/*
 * Tests the gauge side of the program end to end: loading gauge files and their components,
 * drawing them onto bitmaps, designer undo and redo, and moving gauges between the toolbox, the
 * sandbox, backups and a project directory. xUnit builds a new instance for each test. Each
 * instance gets its own scratch directory under the fixture's temp root, and Dispose deletes it
 * together with every sandbox id the test recorded in sandboxIds. Ids must be recorded because the
 * sandbox lives under the process-wide ProjectManager directory, not under the scratch directory.
 * Drawn gauges are checked by sampling single pixels along an expected needle angle with Covered.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using FileVersioning;
using PluginHost;
using Xunit;
using static UltraGauge.Tests.TestSteps;

namespace UltraGauge.Tests
{
	/// <summary>
	/// xUnit runs test classes in the same named collection one at a time, so these tests never
	/// touch the shared singletons concurrently.
	/// </summary>
	[Collection("Program")]
	public class GaugeTests : IDisposable
	{
		private readonly ProgramFixture fixture;
		private readonly string work;
		private readonly List<string> sandboxIds = new List<string>();

		public GaugeTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
			// The "N" format gives 32 hex digits with no hyphens, so concurrent instances never
			// share a scratch directory.
			work = Path.Combine(fixture.TempRoot, Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(work);
		}

		public void Dispose()
		{
			// Tests that delete or rename a gauge have already removed some recorded directories,
			// so each one is checked before deletion to avoid DirectoryNotFoundException.
			foreach (string id in sandboxIds)
			{
				string dir = SandboxDir(id);
				if (Directory.Exists(dir))
				{
					Directory.Delete(dir, true);
				}
			}
			Directory.Delete(work, true);
		}

		private static string SandboxDir(string id)
		{
			// The directory is ProjectSandboxDir/GaugesRootDir/id, the same layout the toolbox
			// uses under fixture.Root.
			return Path.Combine(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, Gauge.GaugesRootDir), id);
		}

		private string ToolboxGaugeDir
		{
			get { return Path.Combine(Path.Combine(fixture.Root, Gauge.GaugesRootDir), ToolboxGaugeId); }
		}

		/// <summary>The toolbox gauge placed in the sandbox, deleted from there after the test.</summary>
		private string PlaceToolboxGauge(string id)
		{
			// The returned id is recorded, not the requested one, because a clash makes the copy
			// take a suffixed name (see SandboxCopyTakesTheNextFreeName).
			string sandboxId = CopyToolboxGaugeToSandbox(id);
			sandboxIds.Add(sandboxId);
			return sandboxId;
		}

		private static string UniqueId()
		{
			return "G" + Guid.NewGuid().ToString("N");
		}

		private static Bitmap Draw(Gauge gauge, IList<DataProfile> loggers, bool useTestValues)
		{
			// The alpha channel lets Covered require an opaque pixel, not just a light one.
			Bitmap bitmap = new Bitmap(300, 300, PixelFormat.Format32bppArgb);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				// Drawing is at offset (0, 0), so only the gauge's own X and Y shift it; a gauge
				// placed at (10, 20) has its needle pivot at (110, 120).
				gauge.Draw(g, 0, 0, loggers, useTestValues);
			}
			return bitmap;
		}

		/// <summary>A pixel the needle covers: a point at distance r along the angle (degrees, clockwise).</summary>
		private static bool Covered(Bitmap bitmap, float pivotX, float pivotY, double angle, float r)
		{
			// Bitmap y grows downward, so positive angles turn clockwise and -90 points straight
			// up: with pivot (110, 120) and r 60 the sampled pixel is (110, 60).
			double rad = angle * Math.PI / 180;
			Color c = bitmap.GetPixel((int)Math.Round(pivotX + r * Math.Cos(rad)), (int)Math.Round(pivotY + r * Math.Sin(rad)));
			// Only a near-white, near-opaque pixel counts as needle; the background and
			// antialiased edges fail the test.
			return c.A > 200 && c.R > 200 && c.G > 200 && c.B > 200;
		}

		[Fact]
		public void ToolboxGaugeLoadsThroughTheComponentRegistry()
		{
			Gauge gauge = new Gauge(ToolboxGaugeDir);

			Assert.Equal(ToolboxGaugeId, gauge.Name);
			Assert.Equal(200f, gauge.Width);
			Needle needle = Assert.IsType<Needle>(Assert.Single(gauge.Children));
			Assert.Same(gauge, needle.Parent);
			Assert.Equal("Lateral G", Assert.Single(needle.Inputs).Name);
			// Its "1.5" reads the same on a machine whose culture writes a decimal comma.
			CultureInfo culture = CultureInfo.CurrentCulture;
			// The gauge is loaded again inside the culture switch because numbers are parsed while
			// loading, not when read.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Assert.Equal(1.5, ((Needle)new Gauge(ToolboxGaugeDir).Children[0]).MaxValue);
			}
			finally
			{
				// CurrentCulture belongs to the thread, so it is restored in finally to keep later
				// tests on this thread unaffected.
				CultureInfo.CurrentCulture = culture;
			}
			// The gauge's own input list is checked separately from the needle's, which was
			// checked above.
			Input input = Assert.Single(gauge.Inputs);
			Assert.Equal("Lateral G", input.Name);
			// The catalogue's own type (a type it lacks would come back editable).
			Assert.Equal("Acceleration", input.Type.Category);
			Assert.True(input.Type.IsReadOnly);

			// Every component type is found by its own element name.
			Component[] prototypes = { new AnalogFace(), new Bar(), new Digit(), new Needle(), new ImageNeedle(),
				new AnimatedArcGauges.AnimatedArcComponent(), new EllipseGauge.EllipseComponent(),
				new Gauges.NeedleGauges.NonLinearNeedle(), new Gauges.Needles.NonLinearImageNeedle(),
				new NonLinearArcGauge.NonLinearAnimatedArcComponent() };
			foreach (Component prototype in prototypes)
			{
				// IsType requires the exact type, so a subclass registered under a parent's
				// element name would fail here.
				Assert.IsType(prototype.GetType(), GaugeManager.Singleton.GetComponent(prototype.XmlNodeName));
			}
			// A direct lookup of an unknown name throws, whereas loading a file with that element
			// skips it (next test).
			Assert.Throws<KeyNotFoundException>(() => GaugeManager.Singleton.GetComponent("NoSuchComponent"));
		}

		[Fact]
		public void UnknownElementIsSkippedAndTheRestLoads()
		{
			string dir = Path.Combine(work, "Mixed");
			Directory.CreateDirectory(dir);
			string xml = File.ReadAllText(Path.Combine(ToolboxGaugeDir, Gauge.GaugeFilename));
			// The unknown element is inserted as the first child of Components, so it is read
			// before the needle.
			File.WriteAllText(Path.Combine(dir, Gauge.GaugeFilename), xml.Replace("<Components>", "<Components><NoSuchComponent x=\"1\" />"));

			Gauge gauge = new Gauge(dir);

			Assert.IsType<Needle>(Assert.Single(gauge.Children));
		}

		[Fact]
		public void PlacedGaugeNeedleFollowsTheLoggedValue()
		{
			string id = PlaceToolboxGauge(UniqueId());
			string csv = fixture.SampleFile;
			DataProfile logger = DataProfileManager.Singleton.FindBestProfile(csv);
			// The test expects null from a successful open.
			Assert.Null(logger.OpenDataFile(csv));
			List<DataProfile> loggers = new List<DataProfile> { logger };

			GaugeSettings settings = new GaugeSettings(id);
			settings.X = 10;
			settings.Y = 20;
			// The gauge's "Lateral G" input is mapped to the logger at index 0 of loggers; the
			// next test shows this as DataFileIndex 0.
			settings.InputMappings.Add("Lateral G", new InputMapping("Lateral G", 0, "Lateral G", false));
			Gauge gauge = settings.GetConfiguredGauge(loggers);
			Assert.NotNull(gauge);

			// The needle pivots at the gauge's place plus its own (100, 100); -1.5..1.5 maps to -225..45 degrees.
			logger.CurrentTime = 0;
			using (Bitmap atRest = Draw(gauge, loggers, false))
			{
				Assert.True(Covered(atRest, 110, 120, -90, 60));
				Assert.False(Covered(atRest, 110, 120, -225 + 270 * (0.422 + 1.5) / 3, 60));
			}
			logger.CurrentTime = 17.9;
			using (Bitmap cornering = Draw(gauge, loggers, false))
			{
				Assert.False(Covered(cornering, 110, 120, -90, 60));
				Assert.True(Covered(cornering, 110, 120, -225 + 270 * (0.422 + 1.5) / 3, 60));
			}
		}

		[Fact]
		public void NewGaugeIsAnEmptyGaugeInTheSandbox()
		{
			string id = UniqueId();
			// The id is recorded before creation so Dispose removes the directory even if an
			// assertion below fails.
			sandboxIds.Add(id);

			// AddGaugeAction.Do: the gauge written, then its settings placing it, from which the project loads it.
			GaugeManager.Singleton.CreateProjectGauge(id);
			GaugeSettings settings = new GaugeSettings(id);
			settings.X = 540;
			settings.Y = 260;
			Gauge gauge = settings.GetConfiguredGauge(new List<DataProfile>());

			Assert.Equal(id, gauge.Name);
			Assert.Empty(gauge.Children);
			Assert.Empty(gauge.Inputs);
			Assert.Equal(Gauge.DEFAULT_GAUGE_WIDTH, gauge.Width);
			Assert.Equal(540f, gauge.X);
		}

		/// <summary>The designer's side of its steps: the edited gauge, and the components it last selected.</summary>
		private class Designer : Actions.GaugeDesignerActions.IActionHandler
		{
			/// <summary>
			/// GetComponent resolves the actions' tree indices against this gauge, so it must be
			/// set before any action runs.
			/// </summary>
			public Gauge Gauge;
			public IList<Component> Selected;

			public Project GetProject() { return null; }
			public int GetProjectGaugeIndex() { return 0; }
			public Component GetComponent(IList<int> treeIndex) { return Gauge.GetComponent(treeIndex); }
			/// <summary>
			/// Both change callbacks store the selection they are handed, so a test can assert what
			/// the action selected after Do, Undo or Redo.
			/// </summary>
			public void OnComponentsChanged(IList<Component> components) { Selected = components; }
			public void OnComponentTreeChanged(IList<Component> componentsToSelect) { Selected = componentsToSelect; }
			public void OnGaugeInputsChanged() { }
			public void OnGaugeThumbnailBackgroundColorChanged() { }
			public void OnGaugeChanged() { }
		}

		[Fact]
		public void ComponentAddedInTheDesignerUndoesAndRedoes()
		{
			Gauge gauge = new Gauge(ToolboxGaugeDir);
			Designer designer = new Designer { Gauge = gauge };
			Actions.ActionStack stack = new Actions.ActionStack();
			Component needle = gauge.Children[0];
			// The add-component window's list, its bar chosen with the needle selected.
			Component prototype = GaugeManager.Singleton.Components.OfType<Bar>().Single();

			Actions.Action add = new Actions.GaugeDesignerActions.AddComponentAction(designer, needle.TreeIndex, prototype);
			// Do runs before AddAction, so the stack records an action that has already been
			// applied; Undo then reverses it.
			add.Do();
			stack.AddAction(add);

			Bar bar = Assert.IsType<Bar>(Assert.Single(needle.Children));
			// The added bar is a new object, so the registry's prototype stays unparented and
			// reusable.
			Assert.NotSame(prototype, bar);
			Assert.Same(needle, bar.Parent);
			Assert.Equal(75f, bar.Width);
			Assert.Same(bar, Assert.Single(designer.Selected));
			stack.Undo();
			Assert.Empty(needle.Children);
			// Undoing the add moves the selection back to the parent the bar was added under.
			Assert.Same(needle, Assert.Single(designer.Selected));
			stack.Redo();
			Assert.IsType<Bar>(Assert.Single(needle.Children));
		}

		[Fact]
		public void InputAddedInTheDesignerStaysUnbound()
		{
			string id = PlaceToolboxGauge(UniqueId());
			using (Project project = new Project(work))
			{
				GaugeSettings settings = new GaugeSettings(id);
				settings.InputMappings.Add("Lateral G", new InputMapping("Lateral G", 0, "Lateral G", false));
				project.GaugeSettingsList.Add(settings);
				project.Gauges.Add(settings.GetConfiguredGauge(project.DataLoggerList));
				// The designer's copy with an input added, as its change notice hands it on.
				Gauge copy = (Gauge)project.Gauges[0].Clone();
				copy.Inputs.Add(new Input("New", copy.Inputs[0].Type, false));

				Assert.Equal(0, project.GaugeChanged(copy));

				// The existing input keeps its mapping. The new input has no mapping, so it is
				// left with file index -1 and no column.
				Assert.Equal(0, project.Gauges[0].Inputs[0].DataFileIndex);
				Assert.Equal(-1, project.Gauges[0].Inputs[1].DataFileIndex);
				Assert.Null(project.Gauges[0].Inputs[1].DataColumnName);
			}
		}

		[Fact]
		public void ThumbnailDrawsTheTestValueOfAnUnplacedCopy()
		{
			// GenerateThumbnail's steps short of the WPF bitmap: a clone, configured without settings or data.
			Gauge gauge = new Gauge(ToolboxGaugeDir);
			((Needle)gauge.Children[0]).TestValue = -1.5;
			Gauge copy = (Gauge)gauge.Clone();
			copy.Configure(null, null);

			using (Bitmap thumbnail = Draw(copy, null, true))
			{
				// The unplaced copy pivots at (100, 100). At -225 degrees and r 60 the sampled
				// pixel is (100 − 42.43, 100 + 42.43), which rounds to (58, 142).
				Assert.True(Covered(thumbnail, 100, 100, -225, 60));
			}
		}

		[Fact]
		public void SavedGaugeReadsBack()
		{
			string dir = Path.Combine(work, "Saved");
			// The files are copied first so that Save below writes into the scratch copy and
			// leaves the toolbox gauge unchanged.
			GaugeManager.CopyGaugeFiles(ToolboxGaugeDir, dir);
			Gauge gauge = new Gauge(dir);
			Needle needle = (Needle)gauge.Children[0];
			needle.Length = 33;
			needle.MaxAngle = 90;
			gauge.Width = 150;
			gauge.IsReadOnly = true;
			gauge.ThumbnailBackgroundColorSettings.PreColor = Color.FromArgb(255, 10, 20, 30);

			gauge.Save();
			Gauge read = new Gauge(dir);

			Assert.Equal(150f, read.Width);
			Assert.True(read.IsReadOnly);
			Needle readNeedle = Assert.IsType<Needle>(Assert.Single(read.Children));
			Assert.Equal(33f, readNeedle.Length);
			Assert.Equal(90f, readNeedle.MaxAngle);
			// MinValue was not edited, so it must come back as it was in the file.
			Assert.Equal(-1.5, readNeedle.MinValue);
			Assert.Equal("Lateral G", readNeedle.Inputs[0].Name);
			Assert.Equal("Lateral G", Assert.Single(read.Inputs).Name);
			Assert.Equal(gauge.ThumbnailBackgroundColorSettings.Color, read.ThumbnailBackgroundColorSettings.Color);
		}

		/// <summary>
		/// Gauge.Load's RotateVersions names WPF's MessageBox, so Mono cannot run it: its loop is
		/// re-done on the registry's own (protected) upgraders; upgrader i turns version i + 1 into i + 2.
		/// </summary>
		private static void RotateVersions(int version, string file)
		{
			// The private versions field is declared on VersionedFileSet and read from the
			// registry instance, so the registry must be a VersionedFileSet.
			IList<FileVersions.FileVersion> versions = (IList<FileVersions.FileVersion>)typeof(VersionedFileSet)
				.GetField("versions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(PluginRegistry.Instance());
			// The original version is kept as .bak.v{version}, and File.Copy throws if that file
			// exists, so each test needs a fresh directory.
			string current = file + ".bak.v" + version;
			File.Copy(file, current);
			// With version 1 and two upgraders, i = 0 writes .bak.v2 and i = 1 writes .bak.v3,
			// which then replaces the gauge file.
			for (int i = version - 1; i < versions.Count; i++)
			{
				versions[i].Upgrade(current, file + ".bak.v" + (i + 2));
				current = file + ".bak.v" + (i + 2);
			}
			File.Copy(current, file, true);
		}

		[Fact]
		public void OlderGaugeFileIsUpgradedByTheRegistrysChain()
		{
			string dir = Path.Combine(work, "Old");
			Directory.CreateDirectory(dir);
			string file = Path.Combine(dir, Gauge.GaugeFilename);
			File.WriteAllText(file, "<Gauge version=\"1\"><Components>"
				+ "<Needle x=\"50\" y=\"50\" length=\"40\" syncWithParent=\"True\" minValue=\"0\" maxValue=\"10\" minAngle=\"-90\" maxAngle=\"90\" penWidth=\"2\" color=\"-1\">"
				+ "<Inputs><Input name=\"Value\">Speed</Input></Inputs></Needle></Components>"
				+ "<Inputs><Input category=\"GPS\" name=\"Speed\">Speed</Input></Inputs></Gauge>");

			// The file is upgraded before it is loaded, so the Gauge constructor reads version-3
			// XML.
			RotateVersions(1, file);
			Gauge gauge = new Gauge(dir);

			// The version-1 file has no width or height, so the defaults fill them in.
			Assert.Equal(Gauge.DEFAULT_GAUGE_WIDTH, gauge.Width);
			Assert.Equal(Gauge.DEFAULT_GAUGE_HEIGHT, gauge.Height);
			Assert.Equal(40f, Assert.IsType<Needle>(Assert.Single(gauge.Children)).Length);
			Assert.False(Assert.Single(gauge.Inputs).FromFastestLapSamePos);
			XmlDocument upgraded = new XmlDocument();
			upgraded.Load(file);
			XmlElement needleNode = (XmlElement)upgraded.DocumentElement.SelectSingleNode("Components/Needle");
			Assert.Equal("3", upgraded.DocumentElement.GetAttribute("version"));
			// The old syncWithParent attribute is split into two attributes that both keep its
			// value.
			Assert.False(needleNode.HasAttribute("syncWithParent"));
			Assert.Equal("True", needleNode.GetAttribute("syncValueRangeWithParent"));
			Assert.Equal("True", needleNode.GetAttribute("syncAngleRangeWithParent"));
		}

		[Fact]
		public void SandboxCopyTakesTheNextFreeName()
		{
			string id = UniqueId();
			Assert.Equal(id, PlaceToolboxGauge(id));
			// Each clash with a name already in the sandbox takes the next numeric suffix,
			// starting at 2.
			Assert.Equal(id + "2", PlaceToolboxGauge(id));
			Assert.Equal(id + "3", PlaceToolboxGauge(id));
			// An unknown toolbox gauge gives null instead of throwing.
			Assert.Null(GaugeManager.Singleton.CopyToolboxGaugeToTempDir("NoSuchGauge"));
		}

		[Fact]
		public void RemovedGaugeComesBackFromItsBackup()
		{
			string id = PlaceToolboxGauge(UniqueId());

			string backup = GaugeManager.Singleton.MoveProjectGaugeToBackup(id);
			Assert.Null(GaugeManager.Singleton.GetProjectGauge(id));
			GaugeManager.Singleton.MoveBackupGaugeToProject(id, backup);

			Assert.Equal(id, GaugeManager.Singleton.GetProjectGauge(id).Name);
		}

		[Fact]
		public void RestoreFromBackupReplacesTheEditedGaugeAndReleasesIt()
		{
			string id = PlaceToolboxGauge(UniqueId());
			using (Project project = new Project(work))
			{
				string backup = GaugeManager.Singleton.BackupProjectGauge(id);
				// The gauge file is deleted and a stray file is added, to mimic an edit made after
				// the backup.
				File.Delete(Path.Combine(SandboxDir(id), Gauge.GaugeFilename));
				File.WriteAllText(Path.Combine(SandboxDir(id), "edit.png"), "");
				project.Gauges.Add(new Gauge(ToolboxGaugeDir) { Name = id });

				// Restoring drops the project's gauge with this id and replaces the sandbox
				// directory as a whole, so the stray file goes too.
				GaugeManager.Singleton.RestoreProjectGaugeFromBackup(project, id, backup);

				Assert.Empty(project.Gauges);
				Assert.False(File.Exists(Path.Combine(SandboxDir(id), "edit.png")));
				Assert.IsType<Needle>(Assert.Single(GaugeManager.Singleton.GetProjectGauge(id).Children));
				// No backup leaves the gauge as it is.
				GaugeManager.Singleton.RestoreProjectGaugeFromBackup(project, id, null);
				Assert.NotNull(GaugeManager.Singleton.GetProjectGauge(id));
			}
		}

		[Fact]
		public void RenamedGaugeLoadsUnderItsNewName()
		{
			string id = PlaceToolboxGauge(UniqueId());
			string newId = UniqueId();
			// The new id is recorded so Dispose removes the renamed directory; the old id's
			// directory no longer exists.
			sandboxIds.Add(newId);

			GaugeManager.Singleton.RenameProjectGauge(id, newId);

			Assert.Null(GaugeManager.Singleton.GetProjectGauge(id));
			Assert.Equal(newId, GaugeManager.Singleton.GetProjectGauge(newId).Name);
		}

		[Fact]
		public void DeletedGaugeLeavesTheSandboxAndTheProject()
		{
			string id = PlaceToolboxGauge(UniqueId());
			using (Project project = new Project(work))
			{
				project.Gauges.Add(GaugeManager.Singleton.GetProjectGauge(id));

				// Deleting must remove the gauge from the project list and remove its sandbox
				// directory.
				Assert.True(GaugeManager.Singleton.DeleteProjectGauge(project, id));

				Assert.Empty(project.Gauges);
				Assert.False(Directory.Exists(SandboxDir(id)));
			}
		}

		[Fact]
		public void SandboxGaugesReplaceTheProjectsGauges()
		{
			string id = PlaceToolboxGauge(UniqueId());
			using (Project project = new Project(work))
			{
				string projectGauges = Path.Combine(work, Gauge.GaugesRootDir);
				// This gauge directory has no match in the sandbox, so copying must remove it
				// rather than merge into it.
				Directory.CreateDirectory(Path.Combine(projectGauges, "Removed"));

				GaugeManager.Singleton.CopySandboxGaugesToProject(project);

				Assert.True(File.Exists(Path.Combine(Path.Combine(projectGauges, id), Gauge.GaugeFilename)));
				Assert.False(Directory.Exists(Path.Combine(projectGauges, "Removed")));
			}
		}

		[Fact]
		public void SampleDataOpensWithThePreviewProfile()
		{
			Component.LoadSampleData();

			DataProfile preview = DataProfileManager.Singleton.GetProfile(ProfileNameStrings.DefaultGaugePreviewProfileName);
			Assert.Equal(fixture.SampleFile, preview.DataFilename);
			// These checks pass only if the preview profile opened the fixture's sample file and
			// read all of its rows and GPS columns.
			Assert.Equal(400, preview.RowCount);
			Assert.True(preview.HasGpsXYData);
		}
	}
}
