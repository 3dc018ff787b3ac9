/*
 * Sets up the main editor window. The static constructor builds a shared sixteen-brush palette and
 * the window's routed UI commands, each with text and a name from the string table and, for many,
 * a default key gesture. The instance constructor creates timers, collections, an action stack and
 * a background worker, then loads the XAML tree and wires timer ticks, render callbacks and the
 * worker to handler methods. It also sizes an overlay bitmap to the video canvas. ApplyLayoutSizes
 * reloads saved layout settings, turns each stored splitter fraction into a pair of star-sized
 * grid lengths, and restores a few control values.
 */
namespace UltraGauge
{
	public partial class UltraGaugeWindow : System.Windows.Window, UltraGauge.Actions.MainWindowActions.IActionHandler, System.ComponentModel.INotifyPropertyChanged , UltraGauge.Hosting.IGaugeResizeHandler, System.Windows.Markup.IComponentConnector
	{
		/// <summary>
		/// Runs once per AppDomain, before the first instance or static member of the window is
		/// used, so every window shares the same palette, the same command objects and the same
		/// inActionStack flag.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static UltraGaugeWindow()
		{
			// Sixteen brushes in fixed order, indexed by position; code that reads this array by
			// index must stay below Palette.Length.
			Palette = new System.Windows.Media.Brush[] {
					System.Windows.Media.Brushes.Red,
					System.Windows.Media.Brushes.Blue,
					System.Windows.Media.Brushes.Green,
					System.Windows.Media.Brushes.Orange,
					System.Windows.Media.Brushes.Violet,
					System.Windows.Media.Brushes.YellowGreen,
					System.Windows.Media.Brushes.Aqua,
					System.Windows.Media.Brushes.Beige,
					System.Windows.Media.Brushes.LightBlue,
					System.Windows.Media.Brushes.Coral,
					System.Windows.Media.Brushes.DarkMagenta,
					System.Windows.Media.Brushes.DarkSeaGreen,
					System.Windows.Media.Brushes.Gold,
					System.Windows.Media.Brushes.IndianRed,
					System.Windows.Media.Brushes.PeachPuff,
					System.Windows.Media.Brushes.Teal
				};
			// Static, so the flag is shared by all windows rather than held per instance, and it
			// starts cleared.
			inActionStack = false;
			// A fresh collection is created before each gesture-bearing command, so no two
			// commands share one gesture list. The same local is simply reassigned each time.
			System.Windows.Input.InputGestureCollection gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F4, System.Windows.Input.ModifierKeys.Control));
			// RoutedUICommand takes display text first, then the command name, then the owning
			// type; the owner ties each command to this window class for routing and lookup. Here
			// Ctrl+F4 becomes the default gesture.
			CloseProjectCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(110128), StringTable.StringTable.Get(110160), typeof(UltraGaugeWindow), gestures);
			gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.N, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift));
			QuickProjectCreatorCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(110202), StringTable.StringTable.Get(110256), typeof(UltraGaugeWindow), gestures);
			gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.S, System.Windows.Input.ModifierKeys.Alt | System.Windows.Input.ModifierKeys.Control));
			SaveAsTemplateCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(110312), StringTable.StringTable.Get(110372), typeof(UltraGaugeWindow), gestures);
			gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.C, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift));
			CreateVideoCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(110418), StringTable.StringTable.Get(110454), typeof(UltraGaugeWindow), gestures);
			// No gesture collection is passed here, so these two commands start without a default
			// key gesture.
			EditDataProfilesCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(110494), StringTable.StringTable.Get(110542), typeof(UltraGaugeWindow));
			EditDataTypesCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(110592), StringTable.StringTable.Get(110634), typeof(UltraGaugeWindow));
			gestures = new System.Windows.Input.InputGestureCollection();
			// A KeyGesture with no modifier, so a bare Escape press is enough to invoke the
			// deselect command.
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Escape));
			DeselectAllCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(110678), StringTable.StringTable.Get(110708), typeof(UltraGaugeWindow), gestures);
			gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.S, System.Windows.Input.ModifierKeys.Alt));
			EditStartTitleCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(110748), StringTable.StringTable.Get(110792), typeof(UltraGaugeWindow), gestures);
			gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.E, System.Windows.Input.ModifierKeys.Alt));
			EditEndCreditsCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(110838), StringTable.StringTable.Get(110882), typeof(UltraGaugeWindow), gestures);
			gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.V, System.Windows.Input.ModifierKeys.Alt));
			AddVideoCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(110928), StringTable.StringTable.Get(110990), typeof(UltraGaugeWindow), gestures);
			RemoveVideoCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(111024), StringTable.StringTable.Get(111090), typeof(UltraGaugeWindow));
			gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.L, System.Windows.Input.ModifierKeys.Alt));
			AddDataLoggerCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(111130), StringTable.StringTable.Get(111204), typeof(UltraGaugeWindow), gestures);
			RemoveDataLoggerCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(111248), StringTable.StringTable.Get(111322), typeof(UltraGaugeWindow));
			gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Return, System.Windows.Input.ModifierKeys.Alt));
			EditGaugeInputsCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(111372), StringTable.StringTable.Get(111440), typeof(UltraGaugeWindow), gestures);
			gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.C, System.Windows.Input.ModifierKeys.Alt));
			CloneProjectGaugeCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(111488), StringTable.StringTable.Get(111538), typeof(UltraGaugeWindow), gestures);
			gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.G, System.Windows.Input.ModifierKeys.Alt));
			EditProjectGaugeCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(111590), StringTable.StringTable.Get(111638), typeof(UltraGaugeWindow), gestures);
			gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Up, System.Windows.Input.ModifierKeys.Alt));
			MoveGaugeBackwardCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(111688), StringTable.StringTable.Get(111732), typeof(UltraGaugeWindow), gestures);
			gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Up, System.Windows.Input.ModifierKeys.Alt | System.Windows.Input.ModifierKeys.Control));
			MoveGaugeToBackCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(111784), StringTable.StringTable.Get(111826), typeof(UltraGaugeWindow), gestures);
			gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Down, System.Windows.Input.ModifierKeys.Alt));
			MoveGaugeForwardCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(111874), StringTable.StringTable.Get(111916), typeof(UltraGaugeWindow), gestures);
			gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Down, System.Windows.Input.ModifierKeys.Alt | System.Windows.Input.ModifierKeys.Control));
			MoveGaugeToFrontCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(111966), StringTable.StringTable.Get(112010), typeof(UltraGaugeWindow), gestures);
			RemoveProjectGaugeCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(112060), StringTable.StringTable.Get(112122), typeof(UltraGaugeWindow));
			gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.T, System.Windows.Input.ModifierKeys.Alt));
			CopyProjectGaugeToToolboxCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(112176), StringTable.StringTable.Get(112246), typeof(UltraGaugeWindow), gestures);
			// The six alignment commands all use the overload without gestures.
			AlignHorizontalLeftCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(112314), StringTable.StringTable.Get(112328), typeof(UltraGaugeWindow));
			AlignHorizontalCenterCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(112384), StringTable.StringTable.Get(112402), typeof(UltraGaugeWindow));
			AlignHorizontalRightCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(112462), StringTable.StringTable.Get(112478), typeof(UltraGaugeWindow));
			AlignVerticalTopCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(112536), StringTable.StringTable.Get(112548), typeof(UltraGaugeWindow));
			AlignVerticalCenterCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(112598), StringTable.StringTable.Get(112616), typeof(UltraGaugeWindow));
			AlignVerticalBottomCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(112672), StringTable.StringTable.Get(112690), typeof(UltraGaugeWindow));
			gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.S, System.Windows.Input.ModifierKeys.Alt | System.Windows.Input.ModifierKeys.Control));
			SetStartCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(112746), StringTable.StringTable.Get(112770), typeof(UltraGaugeWindow), gestures);
			gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F, System.Windows.Input.ModifierKeys.Alt | System.Windows.Input.ModifierKeys.Control));
			SetFinishCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(112804), StringTable.StringTable.Get(112830), typeof(UltraGaugeWindow), gestures);
			gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.T, System.Windows.Input.ModifierKeys.Alt | System.Windows.Input.ModifierKeys.Control));
			AddSplitCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(112866), StringTable.StringTable.Get(112904), typeof(UltraGaugeWindow), gestures);
			RemoveSplitCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(112938), StringTable.StringTable.Get(112980), typeof(UltraGaugeWindow));
			gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.P, System.Windows.Input.ModifierKeys.Alt | System.Windows.Input.ModifierKeys.Shift));
			CopyGaugeToProjectCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(113020), StringTable.StringTable.Get(113068), typeof(UltraGaugeWindow), gestures);
			gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.N, System.Windows.Input.ModifierKeys.Alt | System.Windows.Input.ModifierKeys.Shift));
			CreateNewGaugeCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(113122), StringTable.StringTable.Get(113170), typeof(UltraGaugeWindow), gestures);
			gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.C, System.Windows.Input.ModifierKeys.Alt | System.Windows.Input.ModifierKeys.Shift));
			CloneGaugeCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(113216), StringTable.StringTable.Get(113250), typeof(UltraGaugeWindow), gestures);
			gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.G, System.Windows.Input.ModifierKeys.Alt | System.Windows.Input.ModifierKeys.Shift));
			EditGaugeCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(113288), StringTable.StringTable.Get(113320), typeof(UltraGaugeWindow), gestures);
			gestures = new System.Windows.Input.InputGestureCollection();
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.N, System.Windows.Input.ModifierKeys.Alt | System.Windows.Input.ModifierKeys.Shift));
			RenameGaugeCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(113356), StringTable.StringTable.Get(113392), typeof(UltraGaugeWindow), gestures);
			DeleteGaugeCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(113432), StringTable.StringTable.Get(113468), typeof(UltraGaugeWindow));
			gestures = new System.Windows.Input.InputGestureCollection();
			// Another modifier-free gesture: plain F5.
			gestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F5));
			RefreshGaugeToolboxCommand = new System.Windows.Input.RoutedUICommand(StringTable.StringTable.Get(113508), StringTable.StringTable.Get(113544), typeof(UltraGaugeWindow), gestures);
		}

		/// <summary>
		/// The fields below are assigned before the try block. They therefore exist even when
		/// InitializeComponent or a later step throws, and also before any XAML event handler can
		/// run.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public UltraGaugeWindow()
		{
			frameTimer = new System.Windows.Threading.DispatcherTimer();
			sliderSyncTimer = new System.Windows.Threading.DispatcherTimer();
			previewTimer = new System.Windows.Threading.DispatcherTimer();
			// Media and playback both start paused. The three DispatcherTimers are created here
			// but not yet configured.
			isMediaPaused = true;
			lapItems = new System.Collections.ObjectModel.ObservableCollection<string>();
			actionStack = new UltraGauge.Actions.ActionStack();
			isPaused = true;
			followSelectedMarker = true;
			isAutoSyncEnabled = true;
			animationStopwatch = new System.Diagnostics.Stopwatch();
			drawOverlay = true;
			// Starts at 1, a step count rather than zero, so anything that multiplies or advances
			// by it moves from the outset.
			repeatStep = 1;
			animationTimer = new System.Windows.Threading.DispatcherTimer();
			analysisTabs = new System.Collections.Generic.List<UltraGaugeWindow.AnalysisTabInfo>();
			// The worker gets its DoWork handler only at the end of the try block; if any earlier
			// step throws, RunWorkerAsync would do no work.
			backgroundWorker = new System.ComponentModel.BackgroundWorker();
			try
			{
				System.Diagnostics.Trace.WriteLine(StringTable.StringTable.Get(113600));
				// Builds the XAML element tree and assigns the named fields; every line after this
				// that touches gaugeGrid, videoCanvas, ProfileComboBox and the like depends on it
				// having succeeded.
				InitializeComponent();
				// OnActivated finds the trim thumbs' styles under the string table's keys.
				Resources.Add(StringTable.StringTable.Get(113986), Resources["trimStartThumbStyle"]);
				Resources.Add(StringTable.StringTable.Get(114018), Resources["trimEndThumbStyle"]);
				// The gauge grid starts disabled. It does not react to input until code elsewhere
				// enables it.
				gaugeGrid.IsEnabled = false;
				// The renderer receives three callbacks: one to set the progress duration, one to
				// report progress, and one that does nothing. Its completion event is routed to
				// OnRenderFinished.
				renderVideo = new RenderVideo(SetProgressDuration, ReportProgress, DoNothing);
				renderVideo.videoCompleteEvent += OnRenderFinished;
				// sliderSyncTimer drives SyncSliderToPosition every 100 ms. The timers are
				// configured here but not started.
				sliderSyncTimer.Tick += SyncSliderToPosition;
				sliderSyncTimer.Interval = System.TimeSpan.FromMilliseconds(100);
				// The frame timer also ticks every 100 ms, calling AdvanceScrubOnTick. Only Start
				// on the timer makes it fire.
				frameTimer.Tick += AdvanceScrubOnTick;
				frameTimer.Interval = System.TimeSpan.FromMilliseconds(100);
				// A third 100 ms timer, this one for OnWizardAnimationTick; animationStopwatch is
				// a separate clock and is not tied to this interval.
				animationTimer.Tick += OnWizardAnimationTick;
				animationTimer.Interval = System.TimeSpan.FromMilliseconds(100);
				// These are GDI+ pens from System.Drawing, not WPF pens, with a width of 4 in GDI+
				// units: black for the grid and red for the secondary one. Being Disposable, they
				// live as long as the fields hold them.
				gridPen = new System.Drawing.Pen(System.Drawing.Color.Black, 4);
				secondaryPen = new System.Drawing.Pen(System.Drawing.Color.Red, 4);
				// XAML bindings without an explicit source resolve against the window's own
				// properties, and the INotifyPropertyChanged implementation keeps them updated.
				this.DataContext = this;
				// Only the frame rectangle binds against the canvas instead, so its bindings read
				// canvas properties such as Width and Height.
				videoFrameRectangle.DataContext = videoCanvas;
				// The canvas Width and Height (doubles) are truncated toward zero. For example,
				// 640.7 by 360.2 gives a 640 by 360 ARGB bitmap. A canvas size below 1 gives 0,
				// which Bitmap rejects, and the resulting exception lands in the catch below.
				overlayBitmap = new System.Drawing.Bitmap((int)(videoCanvas.Width), (int)(videoCanvas.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				// Called after the overlay bitmap exists, as the safe-area update follows the
				// canvas size that was just captured.
				UpdateSafeArea();
				// Adds Ctrl+Shift+S as an extra window-level key binding for the built-in SaveAs
				// command. Being an input binding, it applies only while focus is inside this
				// window.
				this.InputBindings.Add(new System.Windows.Input.KeyBinding(System.Windows.Input.ApplicationCommands.SaveAs, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.S, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift)));
				// The profile list view sorts ascending by the property named by the string-table
				// key. The sort applies to the items view, not to the underlying source order.
				ProfileComboBox.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription(StringTable.StringTable.Get(113656), System.ComponentModel.ListSortDirection.Ascending));
				UpdateWindowTitle();
				InitializeState();
				backgroundWorker.DoWork += BackgroundWorkerDoWork;
				System.Diagnostics.Trace.WriteLine(StringTable.StringTable.Get(113682));
			}
			catch (System.Exception exception)
			{
				// The first box, from Windows Forms, shows only the message. The second, from WPF,
				// adds the stack trace. The Trace line repeats the stack trace for logs.
				System.Windows.Forms.MessageBox.Show(StringTable.StringTable.Get(113750) + exception.Message);
				System.Windows.MessageBox.Show(StringTable.StringTable.Get(113800) + exception.Message + StringTable.StringTable.Get(113826) + exception.StackTrace);
				System.Diagnostics.Trace.WriteLine(exception.StackTrace);
			}
		}

		/// <summary>
		/// Must run after InitializeComponent, because it indexes the named grids' column and row
		/// definitions directly and each grid needs at least two of them, or three rows for
		/// RootGrid and SecondGrid.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void ApplyLayoutSizes()
		{
			// Settings are reloaded from storage before any value is read, so the layout reflects
			// what was last saved rather than an in-memory copy.
			Configuration.LayoutSettings.Instance().LoadSettings();
			GaugeLayoutSettings.WindowLayoutSettings layout = Configuration.LayoutSettings.Instance().ColorChooserSettings();
			// Each splitter fraction p becomes two star weights, p and 1 - p. For example, p = 0.3
			// gives 0.3* and 0.7*, a 30/70 split of the available width. p must stay within 0..1:
			// a value above 1 makes 1 - p negative, and GridLength throws for negative, NaN or
			// infinite values.
			mainGrid.ColumnDefinitions[0].Width = new System.Windows.GridLength(layout.MainSplitterPosition(), System.Windows.GridUnitType.Star);
			mainGrid.ColumnDefinitions[1].Width = new System.Windows.GridLength(1 - layout.MainSplitterPosition(), System.Windows.GridUnitType.Star);
			timelineLayoutGrid.ColumnDefinitions[0].Width = new System.Windows.GridLength(layout.ProjectGaugeSplitterPosition(), System.Windows.GridUnitType.Star);
			timelineLayoutGrid.ColumnDefinitions[1].Width = new System.Windows.GridLength(1 - layout.ProjectGaugeSplitterPosition(), System.Windows.GridUnitType.Star);
			dataGrid.ColumnDefinitions[0].Width = new System.Windows.GridLength(layout.SyncSplitterPosition(), System.Windows.GridUnitType.Star);
			dataGrid.ColumnDefinitions[1].Width = new System.Windows.GridLength(1 - layout.SyncSplitterPosition(), System.Windows.GridUnitType.Star);
			// The same split applies to rows here. Row 0 of RootGrid keeps its own definition, and
			// only rows 1 and 2 share the remaining height in the stored proportion.
			RootGrid.RowDefinitions[1].Height = new System.Windows.GridLength(layout.TimeAnalysisHorizontalSplitterPosition(), System.Windows.GridUnitType.Star);
			RootGrid.RowDefinitions[2].Height = new System.Windows.GridLength(1 - layout.TimeAnalysisHorizontalSplitterPosition(), System.Windows.GridUnitType.Star);
			settingsGrid.ColumnDefinitions[0].Width = new System.Windows.GridLength(layout.TimeAnalysisVerticalSplitterPosition(), System.Windows.GridUnitType.Star);
			settingsGrid.ColumnDefinitions[1].Width = new System.Windows.GridLength(1 - layout.TimeAnalysisVerticalSplitterPosition(), System.Windows.GridUnitType.Star);
			// SecondGrid follows the RootGrid pattern, with rows 1 and 2 split by a stored
			// fraction.
			SecondGrid.RowDefinitions[1].Height = new System.Windows.GridLength(layout.PositionAnalysisHorizontalSplitterPosition(), System.Windows.GridUnitType.Star);
			SecondGrid.RowDefinitions[2].Height = new System.Windows.GridLength(1 - layout.PositionAnalysisHorizontalSplitterPosition(), System.Windows.GridUnitType.Star);
			analysisDetailGrid.ColumnDefinitions[0].Width = new System.Windows.GridLength(layout.PositionAnalysisVerticalSplitterPosition(), System.Windows.GridUnitType.Star);
			analysisDetailGrid.ColumnDefinitions[1].Width = new System.Windows.GridLength(1 - layout.PositionAnalysisVerticalSplitterPosition(), System.Windows.GridUnitType.Star);
			// Control values are restored straight from the layout object. Assigning them can
			// raise the controls' change events, such as ValueChanged and Checked, before the
			// window finishes applying the rest of the layout.
			timelineSlider.Value = layout.VideoVolume();
			TrackPosition = layout.CenterSyncMapOnPosition();
			autoSyncCheckBox.IsChecked = layout.TrackPosition();
			// The combo box index must be within its item count or -1. An index out of range
			// throws ArgumentException.
			creditsTemplateComboBox.SelectedIndex = layout.GaugeThumbSizeIndex();
			// Assigning an index the box already has raises no SelectionChanged. For index 0 the
			// handler is therefore called directly with a null sender and null arguments, and it
			// must tolerate both.
			if (creditsTemplateComboBox.SelectedIndex == 0)
			{
				CreditsTemplateSelectionChanged(null, null);
			}
			// Applied last, after all splitter sizes and control values are in place, so the
			// window-level settings work on the fully restored layout.
			layout.ApplyToWindow(this);
		}
	}
}
