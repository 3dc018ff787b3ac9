/*
 * Drives the program's project workflow through its own steps and checks the results: new
 * projects, data files, gauges placed on them, saving, templates, title fades, the GPS track map,
 * a version-1 upgrade and chart reloading. Every test shares the fixture's folders and the
 * ProjectManager, GaugeManager and DataProfileManager singletons. Each test starts from
 * CreateProject and calls AddDataFile before PlaceGauge, because a gauge's inputs are bound to the
 * project's first logger. Saved results are read back from the project file with XPath and fed to
 * the same deserializers that Project.Load uses.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using BackupVersionModels;
using UltraGauge.Resources;
using ZedGraph;
using Xunit;
using static UltraGauge.Tests.TestSteps;

namespace UltraGauge.Tests
{
	/// <summary>
	/// Tests in the Program collection run alone, because they change global settings, the sandbox
	/// and the singletons' caches.
	/// </summary>
	[Collection("Program")]
	public class ProjectTests
	{
		private readonly ProgramFixture fixture;

		public ProjectTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		private static XPathNavigator ReadProjectFile(string projectDir)
		{
			// Every test that reads back a project file goes through here, so a missing Project
			// root element shows up as a null navigator.
			return new XPathDocument(Path.Combine(projectDir, Project.PROJECT_FILENAME)).CreateNavigator().SelectSingleNode("Project");
		}

		/// <summary>
		/// UltraGaugeWindow.CreateProject's new project, with an empty sandbox. OpenProject's next
		/// step, Project.Load, names WPF message boxes and cannot run under Mono.
		/// </summary>
		private static Project CreateProject(string name)
		{
			string projectDir = Path.Combine(ProjectManager.Singleton.ProjectsRootDir, name);
			Directory.CreateDirectory(projectDir);
			Project project = new Project(projectDir);
			project.Save(false);
			// The sandbox lives in the fixture's temp folder and is shared by all tests, so
			// clearing it keeps one test's gauge copies and profiles out of the next project's
			// save.
			ProjectManager.Singleton.DeleteProjectSandboxDir();
			return project;
		}

		/// <summary>AddGaugeAction.Do, then the binding the window's AutoHookUpGauge makes.</summary>
		private static GaugeSettings PlaceGauge(Project project, float x, float y)
		{
			// The sandbox id can differ from the toolbox id, so every later lookup uses the
			// returned id.
			string sandboxGaugeId = CopyToolboxGaugeToSandbox(ToolboxGaugeId);
			GaugeSettings settings = new GaugeSettings(sandboxGaugeId);
			settings.X = x;
			settings.Y = y;
			project.GaugeSettingsList.Add(settings);
			// The Gauge is loaded from its sandbox copy, so its Inputs are the ones the copied
			// gauge declares.
			Gauge gauge = new Gauge(Path.Combine(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, Gauge.GaugesRootDir), sandboxGaugeId));
			project.Gauges.Add(gauge);
			foreach (Input input in gauge.Inputs)
			{
				// Needs a data file in the project already; with an empty DataLoggerList the index
				// 0 throws.
				int column = project.DataLoggerList[0].GetMappedColumnIndex(input.Type);
				// The first argument 0 is the data file index, which ties every input to the first
				// logger; a template reload of this binding asserts -1 instead.
				settings.InputMappings[input.Name] = new InputMapping(input.Name, 0, project.DataLoggerList[0].DataColumns[column].Name, input.FromFastestLapSamePos);
			}
			return settings;
		}

		/// <summary>UltraGaugeWindow.SaveProject.</summary>
		private static XPathNavigator SaveProject(Project project, bool template)
		{
			// Order matters: the project file is written first, then gauges and profiles are
			// copied from the sandbox into the project folder, and later asserts look for both
			// copies there.
			project.Save(template);
			GaugeManager.Singleton.CopySandboxGaugesToProject(project);
			DataProfileManager.Singleton.CopySandboxDataProfilesToProject(project);
			XPathNavigator root = ReadProjectFile(project.DirName);
			// A fresh save writes version 2, the format the upgrade test also expects after
			// ProjectXmlUpgrader.
			Assert.Equal("2", root.GetAttribute("version", ""));
			return root;
		}

		/// <summary>The node DataProfile.SerializeProjectData writes for Project.Save.</summary>
		private static string ProjectDataXml(DataProfile profile)
		{
			XmlDocument doc = new XmlDocument();
			// With the document itself as parent, AddSubNode makes DataFile the document element,
			// so OuterXml is just this profile's serialized node.
			XmlElement node = XMLTools.AddSubNode(doc, doc, "DataFile");
			profile.SerializeProjectData(doc, node);
			return node.OuterXml;
		}

		[Fact]
		public void SavedProjectReadsBackItsDataFileGaugeBindingAndTitle()
		{
			using (Project project = CreateProject("Race1"))
			{
				DataProfile logger = AddDataFile(project, fixture.SampleFile);
				// The current time is moved before each marker call, so the markers land at 1.0 s
				// (start) and 3.0 s (finish).
				logger.CurrentTime = 1.0;
				logger.SetOpenCourseStart();
				logger.CurrentTime = 3.0;
				logger.SetOpenCourseFinish();
				// After the reload the asserts expect 1.5 for the sync offset and row 20 for 2.0
				// s, which implies a row every 0.1 s in the sample file; the map test's row 200 at
				// 20.0 s agrees.
				logger.CurrentTime = 2.0;
				logger.Sync(1.5);
				logger.StartFinishDistanceThreshold = 5.0;
				logger.ShowDistanceThreshold = true;
				logger.IgnoreFirstLap = true;
				logger.LapTimeHoldSecs = 3.0;
				logger.Splits.Add(new DataProfile.SplitElement { Name = "Split 1", Number = 1, X = 4.0, Y = 52.00001 });
				// The window's lap list: 0 is "Merged", lap n at index n; here the last lap.
				logger.LapToDraw = logger.LapCount;
				PlaceGauge(project, 30, 40);
				project.Notes = "wet track";
				project.StartTitle.Enabled = true;
				project.StartTitle.Text = "Heat 1";
				project.StartTitle.DurationSecs = 3;
				project.StartTitle.FadeIn = false;
				project.StartTitle.FadeOutDurationSecs = 2.5;
				project.StartTitle.BackgroundColor.SetToDefaults(Color.Navy);
				// Everything set above must survive this one save; the asserts below read only the
				// written XML.
				XPathNavigator root = SaveProject(project, false);

				// Project.Load's steps for the parts that need no message box.
				TitleData title = new TitleData();
				title.DeSerialize(root.SelectSingleNode("Information/StartTitle"));
				Assert.True(title.Enabled);
				Assert.Equal("Heat 1", title.Text);
				Assert.Equal(3, title.DurationSecs);
				Assert.False(title.FadeIn);
				Assert.Equal(2.5, title.FadeOutDurationSecs);
				// The colour is compared after Configure, which the test calls before reading
				// BackgroundColor.Color, so the default set through SetToDefaults comes back as
				// Navy.
				title.Configure();
				Assert.Equal(Color.Navy.ToArgb(), title.BackgroundColor.Color.ToArgb());
				title.Dispose();
				Assert.Equal("wet track", root.SelectSingleNode("Information/Notes").Value);

				XPathNavigator dataFileNode = root.SelectSingleNode("InputSettings/DataFiles/DataFile");
				Assert.Equal(fixture.SampleFile, dataFileNode.GetAttribute("file", ""));
				string profileName = dataFileNode.GetAttribute("name", "");
				Assert.True(File.Exists(Path.Combine(Path.Combine(project.DirName, DataProfileManager.TrackLayoutsDirName), profileName + DataProfileManager.ProfileFileExtension)));
				// The profile named in the project file must also exist in the project's own
				// TrackLayouts folder, as the assert above checks.
				DataProfile dataProfile = DataProfileManager.Singleton.LoadProjectDataProfile(project.DirName, profileName);
				dataProfile.DeSerializeProjectData(dataFileNode);
				Assert.Null(dataProfile.OpenDataFile(fixture.SampleFile));
				Assert.Equal(20, dataProfile.CurrentRow);
				Assert.True(dataProfile.Synced);
				Assert.Equal(1.5, dataProfile.SyncOffset);
				Assert.Equal(3, dataProfile.LapCount);
				Assert.Equal(3, dataProfile.LapToDraw);
				Assert.Equal("Split 1", Assert.Single(dataProfile.Splits).Name);
				// Comparing the whole serialized node catches any attribute the round trip drops,
				// beyond the fields checked one by one.
				Assert.Equal(ProjectDataXml(logger), ProjectDataXml(dataProfile));

				// false reads the node as a project (not a template), so the mapping keeps its
				// data file index 0.
				GaugeSettings settings = new GaugeSettings(root.SelectSingleNode("GaugeSettings/Gauge"), false);
				Assert.Equal(30f, settings.X);
				Assert.Equal(40f, settings.Y);
				InputMapping mapping = Assert.Single(settings.InputMappings).Value;
				Assert.Equal(0, mapping.DataFileIndex);
				Assert.Equal("Lateral G", mapping.DataColumn);
				// The list's order matters: a mapping's DataFileIndex picks its entry, here the
				// only one.
				Gauge gauge = settings.GetConfiguredGauge(new List<DataProfile> { dataProfile });
				Assert.NotNull(gauge);
				gauge.Dispose();
				Assert.True(Directory.Exists(Path.Combine(Path.Combine(project.DirName, Gauge.GaugesRootDir), settings.GaugeName)));

				// The chart settings Save wrote are read back by the chart manager.
				project.ChartManager.DeSerialize(project, root.SelectSingleNode("ChartSettings"), new Dictionary<string, string>(), false);
			}
		}

		[Fact]
		public void TemplateLeavesOutDataAndBindingsAndRegistryListsProjectsAndTemplates()
		{
			ProjectManager manager = ProjectManager.Singleton;
			// The manager keeps the templates folder it found when first touched.
			string templateDir = Path.Combine(manager.TemplatesRootDir, "Club");
			try
			{
				string projectDir;
				using (Project project = CreateProject("Race2"))
				{
					AddDataFile(project, fixture.SampleFile);
					PlaceGauge(project, 5, 6);
					SaveProject(project, false);
					projectDir = project.DirName;

					// ProjectManager.SaveProjectAsTemplate's steps after its Load(true), which names
					// WPF message boxes.
					Directory.CreateDirectory(templateDir);
					// Pointing DirName at the template folder makes Save(true) write there; only
					// gauges are copied after it, since a template keeps no data files.
					project.DirName = templateDir;
					project.Save(true);
					ProjectManager.CopyAll(new DirectoryInfo(Path.Combine(projectDir, Gauge.GaugesRootDir)), new DirectoryInfo(Path.Combine(templateDir, Gauge.GaugesRootDir)));
				}
				XPathNavigator root = ReadProjectFile(templateDir);
				Assert.Null(root.SelectSingleNode("InputSettings/DataFiles"));
				Assert.Null(root.SelectSingleNode("InputSettings/VideoFiles"));
				Assert.Null(root.SelectSingleNode("Information/Notes"));
				XPathNavigator gaugeNode = root.SelectSingleNode("GaugeSettings/Gauge");
				Assert.Null(gaugeNode.SelectSingleNode("*/@dataFileIndex"));
				// true reads the node as a template; the bindings lose their data file, so the
				// index comes back as -1.
				GaugeSettings settings = new GaugeSettings(gaugeNode, true);
				Assert.Equal(-1, Assert.Single(settings.InputMappings).Value.DataFileIndex);
				Assert.True(Directory.Exists(Path.Combine(Path.Combine(templateDir, Gauge.GaugesRootDir), settings.GaugeName)));

				manager.EnumerateProjects();
				manager.EnumerateTemplates();
				Assert.Contains(manager.ProjectCache, p => p.Name == "Race2");
				// Index 0 of the template cache holds the none entry, ahead of the real templates.
				Assert.Equal(ProjectManager.PROJECT_NONE_STRING, manager.TemplateCache[0].Name);
				Assert.Contains(manager.TemplateCache, p => p.Name == "Club");

				// The project dialog's name checks against the caches.
				string error;
				// Name checks ignore case: race2 clashes with Race2, and CLUB with Club below.
				Assert.False(manager.IsProjectNameValid("race2", out error));
				Assert.Contains("already used", error);
				Assert.False(manager.IsProjectNameValid("", out error));
				// A hyphen is refused, and the error names the character.
				Assert.False(manager.IsProjectNameValid("my-race", out error));
				Assert.Contains("'-'", error);
				Assert.True(manager.IsProjectNameValid("Race3", out error));
				Assert.Null(error);
				Assert.False(manager.IsTemplateNameValid("CLUB", out error));
				Assert.True(manager.IsTemplateNameValid("Club2", out error));
			}
			finally
			{
				if (Directory.Exists(templateDir))
				{
					Directory.Delete(templateDir, true);
				}
			}
		}

		[Fact]
		public void ProjectDialogDefaultPlacementIsItsNamedSizeAndPosition()
		{
			// What the project dialog's ShowWindow applies while the settings hold their defaults.
			XmlDocument doc = new XmlDocument();
			XmlElement settings = doc.CreateElement("Settings");
			Configuration.LayoutSettings.Instance().NameSettings().SaveToXml(doc, settings);
			XmlElement window = (XmlElement)settings.SelectSingleNode("ProjectWindow");
			// Select calls GetAttribute once per name in order, so the expected values read as
			// left 0, top 400, width 175, height 450.
			Assert.Equal(new[] { "0", "400", "175", "450" }, new[] { "left", "top", "width", "height" }.Select(window.GetAttribute));
		}

		/// <summary>The colour DrawGauges leaves on a white frame at time t, away from the text.</summary>
		private static Color DrawnAt(Project project, double t)
		{
			// The frame takes its size from the RenderVideo statics, which the calling test sets
			// first.
			using (Bitmap frame = new Bitmap(RenderVideo.SourceWidth, RenderVideo.SourceHeight))
			using (Graphics g = Graphics.FromImage(frame))
			{
				g.Clear(Color.White);
				project.DrawGauges(g, frame.Width, frame.Height, t, false);
				// Pixel (2,2) sits in a corner, away from the centred text, so it shows only the
				// background's blend over white.
				return frame.GetPixel(2, 2);
			}
		}

		[Fact]
		public void DrawGaugesFadesTheStartTitleInAndOut()
		{
			// These statics are global and stay set after the test.
			RenderVideo.SourceWidth = RenderVideo.DestWidth = 64;
			RenderVideo.SourceHeight = RenderVideo.DestHeight = 48;
			using (Project project = CreateProject("Titles"))
			{
				project.StartTitle.Enabled = true;
				project.StartTitle.Text = "Heat 1";
				project.StartTitle.DurationSecs = 4;
				project.StartTitle.FadeInDurationSecs = 1;
				project.StartTitle.FadeOutDurationSecs = 2;
				// The window's OpenProject step that builds the titles' fonts and brushes.
				project.SetupTitles();

				// Black background over white: half faded is mid grey, full is black.
				Assert.InRange(DrawnAt(project, 0.5).R, 120, 135);
				Assert.Equal(0, DrawnAt(project, 1.5).R);
				Assert.InRange(DrawnAt(project, 3.5).R, 185, 195);
				Assert.Equal(255, DrawnAt(project, 4.5).R);
				// The title ends at 4 s, so 3.9 is inside and 4.1 is not.
				Assert.True(project.IsTitleTime(3.9));
				Assert.False(project.IsTitleTime(4.1));

				// The start trim (milliseconds) lengthens the title and moves its fade-out.
				project.VideoStartTrim = 2000;
				// With 2 s of trim the title lasts to 6 s and fades out from 4 s: 3.5 s is full
				// black, and 4.5 s is three-quarters on, 255 × 0.25 ≈ 64.
				Assert.Equal(0, DrawnAt(project, 3.5).R);
				Assert.InRange(DrawnAt(project, 4.5).R, 60, 68);
			}
		}

		[Fact]
		public void MapImageDrawsTheSampleGpsTrackWithEqualMetresOnBothAxes()
		{
			using (Project project = CreateProject("Map"))
			using (Pen trackPen = new Pen(Color.Red, 3))
			using (Pen lapPen = new Pen(Color.Blue, 3))
			{
				DataProfile profile = AddDataFile(project, fixture.SampleFile);
				Assert.True(profile.HasGpsXYData);
				// The preview's track map (UltraGaugeWindow.Preview) for the chosen logger.
				using (MapImage map = new MapImage(200, 200, trackPen, lapPen, profile, profile.GpsXColumnIndex, profile.GpsYColumnIndex))
				{
					Bitmap bitmap = map.MapBitmap;
					// The bitmap's corner is inside the margin and transparent, so only the track
					// itself draws with alpha.
					Assert.Equal(0, bitmap.GetPixel(0, 0).A);

					// The track spans 240 m east-west and 216 m north-south at 52 degrees north: the
					// longer side fills the bitmap inside the 16 px margin, the other is centred.
					PointF min = map.TranslateWorldToPixelCoords(profile, profile.MinGpsX, profile.MinGpsY);
					PointF max = map.TranslateWorldToPixelCoords(profile, profile.MaxGpsX, profile.MaxGpsY);
					// Scale 168 px (200 less two 16 px margins) over 240 m gives 0.7 px per metre;
					// 216 m × 0.7 = 151.2 px, centred as (200 − 151.2) / 2 ≈ 24.4 to 175.6.
					Assert.Equal(16f, min.X, 1);
					Assert.Equal(184f, max.X, 1);
					Assert.Equal(24.5f, min.Y, 0);
					Assert.Equal(175.5f, max.Y, 0);
					Assert.Equal(0.7, map.WorldToPixelDistance(1.0), 3);

					int last = profile.RowCount - 1;
					// The first, middle and last rows must all land on drawn pixels of the track.
					foreach (int row in new[] { 0, last / 2, last })
					{
						PointF p = map.TranslateWorldToPixelCoords(profile,
							profile.GetDataValueAtRowIndex(row, profile.GpsXColumnIndex),
							profile.GetDataValueAtRowIndex(row, profile.GpsYColumnIndex));
						// Y counts upwards on the map, downwards in the bitmap.
						Assert.NotEqual(0, bitmap.GetPixel((int)Math.Round(p.X), bitmap.Height - (int)Math.Round(p.Y)).A);
					}

					// The driver's marker (UltraGaugeWindow.RepositionDriver) sits at the row of the
					// logger's current time.
					profile.CurrentTime = 20.0;
					PointF expected = map.TranslateWorldToPixelCoords(profile,
						profile.GetDataValueAtRowIndex(200, profile.GpsXColumnIndex),
						profile.GetDataValueAtRowIndex(200, profile.GpsYColumnIndex));
					// At 20.0 s the current row is 200, so the marker must sit on that row's
					// point.
					Assert.Equal(expected, map.GetCurrentPosXY(profile));
					// Checks that row 200 does not fall on the corner point, so the position test
					// above is not trivially met.
					Assert.NotEqual(map.TranslateWorldToPixelCoords(profile, profile.MinGpsX, profile.MinGpsY), expected);
				}

				// The lap chosen in the window's list (0 "Merged", lap n at n) is drawn in the lap pen.
				profile.CurrentTime = 1.0;
				profile.SetOpenCourseStart();
				profile.CurrentTime = 3.0;
				profile.SetOpenCourseFinish();
				// Lap 0 draws the merged track in the track pen (red); lap 2 must draw row 20 (2.0
				// s, between start and finish) in the lap pen (blue).
				foreach (int lapToDraw in new[] { 0, 2 })
				{
					profile.LapToDraw = lapToDraw;
					using (MapImage map = new MapImage(200, 200, trackPen, lapPen, profile, profile.GpsXColumnIndex, profile.GpsYColumnIndex))
					{
						PointF inLap = map.TranslateWorldToPixelCoords(profile,
							profile.GetDataValueAtRowIndex(20, profile.GpsXColumnIndex),
							profile.GetDataValueAtRowIndex(20, profile.GpsYColumnIndex));
						// The Y flip matches the one used for the track rows above.
						Color drawn = map.MapBitmap.GetPixel((int)Math.Round(inLap.X), map.MapBitmap.Height - (int)Math.Round(inLap.Y));
						Assert.Equal(lapToDraw == 2, drawn.B > drawn.R);
					}
				}
			}
		}

		[Fact]
		public void VersionOneProjectUpgradesAndOpensWithItsDataFileLapsAndGauge()
		{
			// Three laps of a 100 m circle at 1 Hz, 40 rows each, ending back at the start.
			List<string> lines = new List<string> { "Time,Latitude,Longitude,Lateral G" };
			for (int t = 0; t <= 120; t++)
			{
				// One lap every 40 rows; the offsets turn 100 m into degrees, so each lap starts
				// and ends at 52 N, 4 E, and rows 0, 40, 80 and 120 pass the start.
				double a = 2 * Math.PI * t / 40;
				lines.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1:0.0000000},{2:0.0000000},0.5", t, 52.0 + 100.0 * Math.Sin(a) / 111320.0, 4.0 + 100.0 * (1 - Math.Cos(a)) / 68535.0));
			}
			string circuit = Path.Combine(fixture.TempRoot, "circuit.csv");
			File.WriteAllLines(circuit, lines.ToArray());

			string projectDir;
			using (Project project = CreateProject("Old"))
			{
				AddDataFile(project, circuit).Splits.Add(new DataProfile.SplitElement { Name = "Split 1", Number = 1, X = 4.0, Y = 52.0 });
				PlaceGauge(project, 5, 6);
				SaveProject(project, false);
				projectDir = project.DirName;
			}
			// Back to a version-1 file: its data file names no profile and the project keeps none.
			string projectFile = Path.Combine(projectDir, Project.PROJECT_FILENAME);
			XmlDocument doc = new XmlDocument();
			doc.Load(projectFile);
			doc.DocumentElement.SetAttribute("version", "1");
			XmlElement dataFile = (XmlElement)doc.SelectSingleNode("Project/InputSettings/DataFiles/DataFile");
			// The loop runs backwards so RemoveAt does not shift attributes that are still to be
			// visited.
			for (int i = dataFile.Attributes.Count - 1; i >= 0; i--)
			{
				string name = dataFile.Attributes[i].Name;
				if (name != "file" && name != "currentTime" && name != "syncOffset")
				{
					dataFile.Attributes.RemoveAt(i);
				}
			}
			dataFile.SetAttribute("type", "Other");
			doc.Save(projectFile);
			// With the TrackLayouts folder gone, any profile copy the project holds afterwards
			// must come from the upgrade and load steps.
			Directory.Delete(Path.Combine(projectDir, DataProfileManager.TrackLayoutsDirName), true);

			// DefaultVersionedFileSet.RotateVersionsWithTemplate's steps (its error path names a WPF
			// message box).
			File.Copy(projectFile, projectFile + ".bak.v1", true);
			// The upgrade reads the v1 backup and writes the v2 file, which then replaces the
			// project file, so a failed upgrade leaves the original in the .bak.v1 copy.
			new ProjectXmlUpgrader().Upgrade(projectFile + ".bak.v1", projectFile + ".bak.v2", false);
			File.Copy(projectFile + ".bak.v2", projectFile, true);

			// Project.Load's steps for the data file and the gauge.
			XPathNavigator root = ReadProjectFile(projectDir);
			Assert.Equal("2", root.GetAttribute("version", ""));
			XPathNavigator dataFileNode = root.SelectSingleNode("InputSettings/DataFiles/DataFile");
			DataProfile logger = DataProfileManager.Singleton.LoadProjectDataProfile(projectDir, dataFileNode.GetAttribute("name", ""));
			// A version-1 data file names no profile, so the upgraded file leads to the generic
			// one.
			Assert.Equal(DataProfileManager.GENERIC, logger.Name);
			// The project's own copy, not the library's.
			Assert.True(File.Exists(Path.Combine(Path.Combine(projectDir, DataProfileManager.TrackLayoutsDirName), logger.Name + DataProfileManager.ProfileFileExtension)));
			logger.DeSerializeProjectData(dataFileNode);
			// The upgrader's sync pair.
			Assert.True(logger.Synced);
			Assert.Null(logger.OpenDataFile(dataFileNode.GetAttribute("file", "")));
			// The start/finish lies at the start of the track, which the circuit passes three times.
			Assert.True(logger.ClosedCourse);
			// The start point is crossed at rows 40, 80 and 120, and the asserts count 4 laps with
			// lap 1 beginning at row 40.
			Assert.Equal(4, logger.LapCount);
			Assert.Equal(40, logger.GetLapOffset(1));
			Assert.Equal("Split 1", Assert.Single(logger.Splits).Name);

			GaugeSettings settings = new GaugeSettings(root.SelectSingleNode("GaugeSettings/Gauge"), false);
			Assert.Equal("Lateral G", Assert.Single(settings.InputMappings).Value.DataColumn);
			using (Gauge gauge = settings.GetConfiguredGauge(new List<DataProfile> { logger }))
			{
				Assert.NotNull(gauge);
			}
		}

		[Fact]
		public void ReopenedMapAndPlotGraphsKeepTheChartNamesAndTheFirstView()
		{
			using (Project project = CreateProject("Charts"))
			{
				DataProfile logger = AddDataFile(project, fixture.SampleFile);
				// ChartManager.AddInput's map and plot graphs (its line chart step names the WPF
				// WindowsFormsHost).
				ChartManager.ChartInfo charts = project.ChartManager.Charts[0];
				// The same lap list goes into the lap map and both graphs, so the chart settings
				// Save writes name the fastest lap for this data file.
				List<int> laps = new List<int> { logger.FastestLap };
				charts.InputsLapMap.Add(logger.DataFilename, laps);
				charts.MapChart.AddGraph(logger, null, Strings.Get("ui.chart.gps"), null, 0, logger.GpsXColumnIndex, logger.GpsYColumnIndex, laps);
				charts.PlotChart.AddGraph(logger, null, Strings.Get("ui.chart.gmeter"), null, 0, logger.LatGColumnIndex, logger.AccelGColumnIndex, laps);
				Scale x = charts.MapChart.ChartControl.GraphPane.XAxis.Scale;
				Scale y = charts.MapChart.ChartControl.GraphPane.YAxis.Scale;
				// The first view is captured before saving; the reload must bring back these exact
				// axis limits.
				double[] firstView = { x.Min, x.Max, y.Min, y.Max };
				Assert.True(x.Max > x.Min && y.Max > y.Min);
				XPathNavigator root = SaveProject(project, false);

				// Project.Load's chart step, once its data file is loaded.
				using (Project reopened = new Project(project.DirName))
				{
					// The logger is added before DeSerialize, so the chart settings find their
					// data file by name in the reopened project.
					reopened.AddDataProfile(logger, false);
					ChartManager manager = reopened.ChartManager;
					manager.DeSerialize(reopened, root.SelectSingleNode("ChartSettings"), new Dictionary<string, string>(), false);
					Assert.True(manager.IsMapGraphed(logger.DataFilename, 0));
					Assert.True(manager.IsPlotGraphed(logger.DataFilename, 0));
					GraphPane map = manager.Charts[0].MapChart.ChartControl.GraphPane;
					// Exact equality: the saved limits must come back unchanged, not just close.
					Assert.Equal(firstView, new[] { map.XAxis.Scale.Min, map.XAxis.Scale.Max, map.YAxis.Scale.Min, map.YAxis.Scale.Max });

					// Removing the data file takes its graphs off the map and plot charts.
					manager.RemoveInput(logger);
					Assert.False(manager.IsMapGraphed(logger.DataFilename, 0));
					Assert.False(manager.IsPlotGraphed(logger.DataFilename, 0));
					// The map held only this logger's curve, so removing it leaves the curve list
					// empty.
					Assert.Empty(map.CurveList);
				}
			}
		}
	}
}
