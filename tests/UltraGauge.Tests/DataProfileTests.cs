using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using FileVersions;
using DistanceCalculators;
using Xunit;
using static UltraGauge.Tests.TestSteps;

namespace UltraGauge.Tests
{
	[Collection("Program")]
	public class DataProfileTests
	{
		private readonly ProgramFixture fixture;

		public DataProfileTests(ProgramFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>Writes a data file of the given lines in a temp folder of its own.</summary>
		private string WriteFile(string name, IEnumerable<string> lines)
		{
			string path = Path.Combine(Path.Combine(fixture.TempRoot, Guid.NewGuid().ToString("N")), name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllLines(path, lines.ToArray());
			return path;
		}

		private static string F(double value)
		{
			return value.ToString("0.0000000", CultureInfo.InvariantCulture);
		}

		/// <summary>Opens a file through the profile FindBestProfile picks, as the window does.</summary>
		private DataProfile Open(string path)
		{
			DataProfile profile = DataProfileManager.Singleton.FindBestProfile(path);
			Assert.NotNull(profile);
			Assert.Null(profile.OpenDataFile(path));
			return profile;
		}

		/// <summary>
		/// Three laps of a 100 m circle at 1 Hz (60, 50 and 55 rows), then 5 rows into a fourth
		/// lap. Every row of lap k has that lap's speed (m/s).
		/// </summary>
		private string WriteCircuit(out double[] lapSpeeds)
		{
			int[] lapRows = { 60, 50, 55, 5 };
			int[] fullLapRows = { 60, 50, 55, 55 };
			double radius = 100.0;
			lapSpeeds = fullLapRows.Select(n => 2 * Math.PI * radius / n).ToArray();
			List<string> lines = new List<string> { "Time,Latitude,Longitude,Speed" };
			int t = 0;
			for (int lap = 0; lap < lapRows.Length; lap++)
			{
				for (int i = 0; i < lapRows[lap]; i++, t++)
				{
					double a = 2 * Math.PI * i / fullLapRows[lap];
					double lat = 52.0 + radius * (1 - Math.Cos(a)) / 111320.0;
					double lon = 4.0 + radius * Math.Sin(a) / (111320.0 * Math.Cos(52.0 * Math.PI / 180.0));
					lines.Add(t + "," + F(lat) + "," + F(lon) + "," + lapSpeeds[lap].ToString(CultureInfo.InvariantCulture));
				}
			}
			return WriteFile("circuit.csv", lines);
		}

		[Fact]
		public void SampleFileOpensThroughThePreviewProfileWithItsColumnsMapped()
		{
			DataProfile profile = Open(fixture.SampleFile);

			// The preview profile's line matcher makes it a better fit than the generic profile.
			Assert.Equal(ProfileNameStrings.DefaultGaugePreviewProfileName, profile.Name);
			Assert.Equal(8, profile.RawHeaderCount);
			string[] lapNames = DataProfileManager.LAP_RELATED_CALCULATED_DATA_TYPE_NAMES;
			Assert.Equal(8 + lapNames.Length, profile.DataColumns.Count);
			Assert.Equal(lapNames, profile.ColumnNames.Skip(8).ToArray());
			Assert.Equal(0, profile.TimeColumnIndex);
			Assert.Equal(2, profile.GpsXColumnIndex);
			Assert.Equal(1, profile.GpsYColumnIndex);
			Assert.Equal(6, profile.LatGColumnIndex);
			Assert.Equal(7, profile.AccelGColumnIndex);
			Assert.Equal(4, profile.GetMappedColumnIndex(new DataProfileManager.DataType("Engine", "RPM", false)));
			Assert.Equal(-1, profile.GetMappedColumnIndex(new DataProfileManager.DataType("Body", "Power", false)));
			Assert.Equal(-1, profile.GetColumnIndex("No such column"));

			// The file opens at its start; setting the time moves the current row.
			Assert.Equal(profile.StartTime, profile.CurrentTime);
			profile.CurrentTime = 1.05;
			Assert.Equal(10, profile.CurrentRow);
			Assert.Equal(2.78, profile.GetCurrentDataValue(profile.GetColumnIndex("Speed")));
			Assert.Equal(1.0, profile.GetDataValueAtRowIndex(profile.CurrentRow, profile.TimeColumnIndex));
			Assert.True(double.IsNaN(profile.GetRawDataValueAtRowIndex(profile.RowCount, 0)));
		}

		[Fact]
		public void FileWithoutThePreviewLineGetsTheGenericProfileAndUnreadableFilesAnError()
		{
			string generic = WriteFile("generic.csv", new[] { "Time,GPS Speed (MPH),Heart Rate", "0,1,", "1,2,90" });
			DataProfile profile = Open(generic);
			Assert.Equal(DataProfileManager.GENERIC, profile.Name);
			Assert.Equal(1, profile.GetMappedColumnIndex(new DataProfileManager.DataType("GPS", "Speed", false)));
			Assert.True(double.IsNaN(profile.GetDataValueAtRowIndex(0, 2)));

			// OpenDataFile reports (Project.Load shows the text and drops the file), it doesn't throw.
			string noRows = WriteFile("text.csv", new[] { "Just text", "Time,Speed", "a,b" });
			Assert.NotNull(new DataProfile(profile).OpenDataFile(noRows));
			Assert.NotNull(new DataProfile(profile).OpenDataFile(noRows + ".missing"));
		}

		[Fact]
		public void ProfileSavedInTheProjectIsTheOneItLoads()
		{
			DataProfile library = DataProfileManager.Singleton.GetProfile(ProfileNameStrings.DefaultGaugePreviewProfileName);
			DataProfile copy = new DataProfile(library);
			copy.ColumnMappings.RemoveAt(copy.ColumnMappings.IndexOf(copy.GetColumnMapping("RPM")));
			string projectDir = Path.Combine(fixture.TempRoot, Guid.NewGuid().ToString("N"));
			copy.Save(Path.Combine(projectDir, DataProfileManager.TrackLayoutsDirName));

			DataProfile loaded = DataProfileManager.Singleton.LoadProjectDataProfile(projectDir, copy.Name);
			Assert.Null(loaded.OpenDataFile(fixture.SampleFile));
			Assert.Equal(-1, loaded.GetMappedColumnIndex(new DataProfileManager.DataType("Engine", "RPM", false)));
			Assert.Equal(library.ColumnMappings.Count - 1, loaded.ColumnMappings.Count);
			Assert.Equal(library.LineMatchers.Single().MatchString, loaded.LineMatchers.Single().MatchString);

			Assert.Throws<Exception>(() => DataProfileManager.Singleton.LoadProjectDataProfile(projectDir, "No such profile"));
		}

		[Fact]
		public void ExtractedDataAndItsAuxDataMergeInTimeOrder()
		{
			// What the extraction writes beside the video: a six-line preamble, a header and rows
			// (column 0 the time), and the aux file. The merger reads both through the profiles
			// shipped in the root folder. (With the stand-in, its separators are hidden-id names.)
			string primary = WriteFile("run.csv", new[] { "UniqueID,1234", "StartTime,2020-01-01 10:00:00", "A,1", "B,2", "C,3", "D,4", "Time,Speed", "0,10", "2,12" });
			string aux = Path.Combine(Path.GetDirectoryName(primary), "run-aux.csv");
			File.WriteAllLines(aux, new[] { "Time,Boost", "1,0.5", "3,0.7" });

			string merged = ProfileMerge.ProfileMerger.MergeProfiles(primary, aux);
			string[] lines = File.ReadAllLines(merged);
			Assert.Equal("UniqueID,1234", lines[1]);
			Assert.Equal(new[] { "0", "1", "2", "3" }, lines.Skip(8).Select(line => line.Substring(0, line.IndexOf('S'))).ToArray());
		}

		[Fact]
		public void RemovingADataFileKeepsTheSandboxProfileAnotherFileStillReadsThrough()
		{
			// AddDataInputFileAction.Do for two files of one profile, then DataLoggerInputAction.Do's
			// (or the add's Undo's) steps without the charts: the actions' IActionHandler names WPF
			// types, which Mono cannot load.
			string projectDir = Path.Combine(fixture.TempRoot, Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(projectDir);
			using (Project project = new Project(projectDir))
			{
				ProjectManager.Singleton.DeleteProjectSandboxDir();
				string sandbox = Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, DataProfileManager.TrackLayoutsDirName);
				foreach (string file in new[] { fixture.SampleFile, WriteFile("second.csv", File.ReadAllLines(fixture.SampleFile)) })
				{
					AddDataFile(project, file);
				}
				string name = project.DataLoggerList[0].Name;
				string saved = Path.Combine(sandbox, name + DataProfileManager.ProfileFileExtension);

				project.RemoveDataProfile(1, false);
				DataProfileManager.Singleton.DeleteUnusedSandboxDataProfile(project, name);
				Assert.True(File.Exists(saved));
				project.RemoveDataProfile(0, false);
				DataProfileManager.Singleton.DeleteUnusedSandboxDataProfile(project, name);
				Assert.False(File.Exists(saved));
			}
		}

		[Fact]
		public void ClosedCourseSplitsIntoLapsAndFindsTheFastest()
		{
			double[] lapSpeeds;
			DataProfile profile = Open(WriteCircuit(out lapSpeeds));

			// The start/finish defaults to the first point of the track.
			Assert.True(profile.ClosedCourse);
			Assert.Equal(4, profile.LapCount);
			Assert.Equal(new[] { 0, 60, 110, 165, 170 }, Enumerable.Range(0, 5).Select(profile.GetLapOffset).ToArray());
			Assert.Equal(50.0, profile.GetLapTime(1));
			profile.IgnoreLastLap = true;
			Assert.Equal(1, profile.FastestLap);

			int lapNumber = profile.GetColumnIndex("Lap Number");
			int lapTime = profile.GetColumnIndex("Lap Time");
			int distance = profile.GetColumnIndex("Distance From Start");
			profile.CurrentTime = 70.0;
			Assert.Equal(1, profile.CurrentLap);
			Assert.Equal(1.0, profile.GetCurrentDataValue(lapNumber));
			Assert.Equal(10.0, profile.GetCurrentDataValue(lapTime));
			Assert.Equal(0.0, profile.GetDataValueAtRowIndex(60, distance));
			Assert.InRange(profile.GetDataValueAtRowIndex(85, distance), 300.0, 320.0);

			// An input reading from the fastest lap at the same point of the lap.
			Input gaugeInput = new Input("Speed");
			gaugeInput.Configure(new InputMapping("Speed", 0, "Speed", true));
			Input input = new Input("Speed");
			input.Configure(new[] { gaugeInput }, new[] { profile });
			profile.CurrentTime = 10.0;
			Assert.Equal(lapSpeeds[0], profile.GetCurrentDataValue(input.DataColumnIndex), 6);
			Assert.Equal(lapSpeeds[1], input.GetCurrentValue(new[] { profile }), 6);
		}

		[Fact]
		public void OpenCourseTimesOnlyTheRunFromStartToFinish()
		{
			// North at 10 m a second; start placed at 20 s, finish at 70 s (as the window does, at
			// the current position).
			string path = WriteFile("straight.csv", Enumerable.Range(0, 100)
				.Select(i => i + "," + F(52.0 + i * 10.0 / 111320.0) + ",4.0000000")
				.Prepend("Time,Latitude,Longitude"));
			DataProfile profile = Open(path);
			profile.CurrentTime = 20.0;
			profile.SetOpenCourseStart();
			profile.CurrentTime = 70.0;
			profile.SetOpenCourseFinish();

			Assert.False(profile.ClosedCourse);
			Assert.Equal(3, profile.LapCount);
			Assert.Equal(20, profile.GetLapOffset(1));
			Assert.Equal(70, profile.GetLapOffset(2));
			Assert.Equal(1, profile.FastestLap);
			Assert.Equal(50.0, profile.GetLapTime(profile.FastestLap));
		}

		[Fact]
		public void PlainLoggerSyncedFromTheWindowFollowsTheVideoAndReopensSynced()
		{
			DataProfile profile = Open(fixture.SampleFile);
			Assert.False(profile.Synced);
			// The window: the time slider moves the unsynced logger (OnTimerSliderChanged), then the
			// Synced box switches its AutoSync on (OnSyncedClick), the slider giving the offset.
			profile.CurrentTime = 1.0;
			profile.AutoSync = true;
			Assert.True(profile.Synced);

			// The window's (and the render's) step while the video plays (slider in milliseconds), and back.
			profile.CurrentTime = profile.GetVideoTimeValue(1500 / 1000.0);
			Assert.Equal(25, profile.CurrentRow);
			Assert.Equal(1.5, profile.GetVideoTimeFromData(profile.CurrentTime), 9);

			// Project.Save's node read back as Project.Load reads it; then the node of a project the
			// version-1 upgrader wrote (its sync pair, defaulted, and the offset it works out).
			XmlDocument doc = new XmlDocument();
			XmlElement node = XMLTools.AddSubNode(doc, doc, "DataFile");
			profile.SerializeProjectData(doc, node);
			DataProfile reopened = DataProfileManager.Singleton.FindBestProfile(fixture.SampleFile);
			reopened.DeSerializeProjectData(node.CreateNavigator());
			Assert.Null(reopened.OpenDataFile(fixture.SampleFile));
			Assert.True(reopened.Synced);
			Assert.Equal(-1.0, reopened.SyncOffset);
			node.RemoveAllAttributes();
			foreach (string name in new[] { Names.PROJ_USER_DATA_TRIGGER_TIME, Names.PROJ_USER_MEDIA_TRIGGER_TIME, Names.PROJ_SYNC_DATA_TRIGGER_TIME_OFFSET, Names.PROJ_SYNC_MEDIA_TRIGGER_TIME_OFFSET })
				XMLTools.AddAttribute(doc, node, name, 0);
			XMLTools.AddAttribute(doc, node, Names.PROJ_SYNC_OFFSET_ATTR, 10.5);
			reopened.DeSerializeProjectData(node.CreateNavigator());
			Assert.True(reopened.Synced);
			Assert.Equal(10.5, reopened.SyncOffset);
		}

		[Fact]
		public void ComponentInputReadsTheColumnItsGaugeInputIsMappedTo()
		{
			DataProfile profile = Open(fixture.SampleFile);
			IList<DataProfile> loggers = new[] { profile };
			Input speed = new Input("Speed", new DataProfileManager.DataType("GPS", "Speed", false), false);
			Input rpm = new Input("RPM", new DataProfileManager.DataType("Engine", "RPM", false), false);
			speed.Configure(new InputMapping("Speed", 0, "Speed", false));
			rpm.Configure(new InputMapping("RPM", -1, "RPM", false));
			Input[] gaugeInputs = { speed, rpm };

			Input needle = new Input("Speed");
			needle.Configure(gaugeInputs, loggers);
			Assert.Equal(3, needle.DataColumnIndex);
			Assert.Equal("GPS", needle.Type.Category);
			profile.CurrentTime = 1.0;
			Assert.Equal(2.78, needle.GetCurrentValue(loggers));

			// Unbound: no data file chosen, no gauge input of that name, no such column.
			Input unmappedFile = new Input("RPM");
			unmappedFile.Configure(gaugeInputs, loggers);
			Assert.True(double.IsNaN(unmappedFile.GetCurrentValue(loggers)));
			Input noGaugeInput = new Input("Throttle");
			noGaugeInput.Configure(gaugeInputs, loggers);
			Assert.True(double.IsNaN(noGaugeInput.GetCurrentValue(loggers)));
			speed.Configure(new InputMapping("Speed", 0, "Boost", false));
			needle.Configure(gaugeInputs, loggers);
			Assert.True(double.IsNaN(needle.GetCurrentValue(loggers)));
		}

		[Fact]
		public void CalculatorsAddDerivedColumnsThatLaterCalculatorsRead()
		{
			// 0.01 mile a second: converted to km, then to km/h (57.936).
			string path = WriteFile("distance.csv", Enumerable.Range(0, 20)
				.Select(i => i + "," + (i * 0.01).ToString(CultureInfo.InvariantCulture))
				.Prepend("Time,Distance"));
			DataProfile profile = new DataProfile(DataProfileManager.Singleton.FindBestProfile(path));
			// As the data-profile dialog adds them (a new one from its prototype, its properties set
			// by the property editors).
			profile.Calculators.Add(new DistanceConversion.DistanceCalculator
			{
				InputDistanceColumnName = "Distance",
				OutputDistanceColumnName = "Distance km",
			});
			profile.Calculators.Add(new DistanceToSpeedCalculator
			{
				InputDistanceColumnName = "Distance km",
				OutputSpeedColumnName = "Speed km/h",
				InputUnit = DistanceToSpeedCalculator.DistanceUnit.Kilometers,
				OutputUnit = DistanceToSpeedCalculator.SpeedUnit.KPH,
			});
			Assert.Null(profile.OpenDataFile(path));

			Assert.Equal(new[] { "Time", "Distance", "Distance km", "Speed km/h" }, profile.ColumnNames.Take(4).ToArray());
			Assert.Equal(2 + 2 + DataProfileManager.LAP_RELATED_CALCULATED_DATA_TYPE_NAMES.Length, profile.DataColumns.Count);
			int speed = profile.GetColumnIndex("Speed km/h");
			Assert.Equal(0.05 * 1.609344, profile.GetDataValueAtRowIndex(5, 2), 9);
			profile.CurrentTime = 5.0;
			Assert.Equal(57.936, profile.GetCurrentDataValue(speed), 3);
			Assert.Equal(57.936, profile.GetDataValueAtRowIndex(0, speed), 3);
			// An undo snapshot (DataLoggerInputAction's copy) computes the same columns.
			Assert.Equal(57.936, new DataProfile(profile).GetDataValueAtRowIndex(12, speed), 3);
		}

		[Fact]
		public void CalculatorSavedInAProjectProfileComputesInTheFileItOpens()
		{
			// The prototype EnumerateCalculators registers (it cannot run under Mono: ProgramFixture).
			DataProfileManager.Singleton.Calculators.Add(new DistanceConversion.DistanceCalculator());
			string path = WriteFile("miles.csv", Enumerable.Range(0, 10).Select(i => i + "," + i).Prepend("Time,Distance"));
			DataProfile profile = DataProfileManager.Singleton.FindBestProfile(path);
			profile.Calculators.Add(new DistanceConversion.DistanceCalculator
			{
				InputDistanceColumnName = "Distance",
				OutputDistanceColumnName = "Distance km",
			});
			string projectDir = Path.Combine(fixture.TempRoot, Guid.NewGuid().ToString("N"));
			profile.Save(Path.Combine(projectDir, DataProfileManager.TrackLayoutsDirName));

			DataProfile loaded = DataProfileManager.Singleton.LoadProjectDataProfile(projectDir, profile.Name);
			Assert.Null(loaded.OpenDataFile(path));
			Assert.Equal(5 * 1.609344, loaded.GetDataValueAtRowIndex(5, loaded.GetColumnIndex("Distance km")), 9);
		}

		[Fact]
		public void PressureAndAveragingColumnsGiveEachRowItsOwnValue()
		{
			string path = WriteFile("pressure.csv", Enumerable.Range(0, 10).Select(i => i + "," + (30 + i * i)).Prepend("Time,Pressure"));
			DataProfile profile = DataProfileManager.Singleton.FindBestProfile(path);
			// psi to kPa by default; an averaging window of 1.5 s each way holds the row and its two neighbours at 1 Hz.
			Calculator kpa = new PressureCalculators.PressureConverter();
			kpa.InputColumnNames[0] = "Pressure";
			kpa.OutputColumnNames[0] = "Pressure kPa";
			profile.Calculators.Add(kpa);
			profile.Calculators.Add(new Calculators.AveragingCalculator { InputValueColumnName = "Pressure", OutputValueColumnName = "Mean", Parameter = 1.5 });
			Assert.Null(profile.OpenDataFile(path));

			Assert.Equal(55 * 6.89475, profile.GetDataValueAtRowIndex(5, profile.GetColumnIndex("Pressure kPa")), 9);
			Assert.Equal((46 + 55 + 66) / 3.0, profile.GetDataValueAtRowIndex(5, profile.GetColumnIndex("Mean")), 9);
		}

		[Fact]
		public void ConvertedNmeaLogOpensThroughItsProfile()
		{
			// LogConverter.ConvertFile names WPF's Mouse, so it cannot run under Mono: its header lines
			// are written here as it writes them, its rows by its own UpdateValue, called once per
			// sentence as its RMC branch calls it (the next time step writes the row before it).
			string path = WriteFile("log-converted.txt", new[] { "Time:", "NumberSat:CurLatitude:CurLongitude:Altitude:" +
				"Longitude:Latitude:DOP:Used:Speed:G-LateralG:G-VerticalG:Gauge1:Gauge2:DiffValue-2minus1:CadenceAverage:" +
				"CadenceRear:CadenceFront:CadenceRight:CadenceLeft:HeartRate:Temperature:Sensor:DashBeat:" +
				"TotalTimeSec:TimestampOrig:Two-second:TL Pressure:TR Pressure:BL Pressure:BR Pressure:NS" });
			MethodInfo updateValue = typeof(GpsLog.LogConverter).GetMethod("UpdateValue", BindingFlags.NonPublic | BindingFlags.Static);
			MethodInfo convertLatitude = typeof(GpsLog.LogConverter).GetMethod("ConvertLatitude", BindingFlags.NonPublic | BindingFlags.Static);
			// On a machine whose culture writes a decimal comma, as NMEA's dots are read and written.
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				object[] latitude = { "5206.000", "N", "" };
				Assert.True((bool)convertLatitude.Invoke(null, latitude));
				using (StreamWriter writer = File.AppendText(path))
				{
					// gpsTime, speedKmh, latitude, longitude, speed, time, timeend, the writer
					object[] state = { null, "", "", "", "", null, null, writer };
					for (int i = 0; i < 4; i++)
					{
						state[0] = "13000" + i + ".000";
						Assert.True((bool)updateValue.Invoke(null, state));
						state[1] = (18.5 + i).ToString(CultureInfo.InvariantCulture);
						state[2] = latitude[2];
						state[3] = (4.2 + i).ToString(CultureInfo.InvariantCulture);
					}
				}
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}

			DataProfile profile = Open(path);
			Assert.Equal("NMEA Log", profile.Name);
			Assert.Equal(3, profile.RowCount);
			profile.CurrentTime = 1.0;
			Assert.Equal(52.1, profile.GetCurrentDataValue(profile.GpsYColumnIndex));
			Assert.Equal(5.2, profile.GetCurrentDataValue(profile.GpsXColumnIndex));
			Assert.Equal(19.5, profile.GetCurrentDataValue(profile.GetMappedColumnIndex(new DataProfileManager.DataType("GPS", "Speed", false))));
		}
	}
}
