/*
 * Runs the main window's lifecycle and its media preview. On the first activation it builds the
 * workspace, the slider range adorner and its bindings, and the export adorner, then marks the
 * window initialized and applies any PlaybackState built from the first command-line argument. On
 * closing it pauses playback and lets CanCloseProject veto the close; otherwise it saves the
 * splitter layout (only once initialized) and ends the process. The video slider, the adorner's
 * selection range and MediaPosition share state: slider changes push MediaPosition under the
 * isSyncingSlider guard, and the step and seek handlers clamp to the adorner's selection. Render
 * progress reaches the progress dialog only through mainGrid's dispatcher.
 */
namespace UltraGauge
{
    using Actions;
    using Configuration;
    using Automation;
    using GaugeLayoutSettings;
    using UltraGauge.Hosting;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using System.Windows.Markup;
    using UltraGaugeBridge;

    public partial class UltraGaugeWindow : Window, Actions.MainWindowActions.IActionHandler, 
                       INotifyPropertyChanged, IGaugeResizeHandler, 
                       IComponentConnector
    {
        /// <summary>
        /// Stores each splitter as the result of LayoutSettings.ComputeFraction, given the
        /// previously saved value and the current actual sizes of the two grid tracks beside that
        /// splitter: rows 1 and 2 for the horizontal ones, columns 0 and 1 for the vertical ones.
        /// ActualWidth and ActualHeight are only meaningful after layout, which is why OnClosing
        /// calls this only once isInitialized is set and before Environment.Exit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveLayout()
        {
            WindowLayoutSettings settings = LayoutSettings.Instance().ColorChooserSettings();
            settings.SetMainSplitterPosition(LayoutSettings.ComputeFraction(settings.MainSplitterPosition(), this.mainGrid.ColumnDefinitions[0].ActualWidth, this.mainGrid.ColumnDefinitions[1].ActualWidth));
            settings.SetProjectGaugeSplitterPosition(LayoutSettings.ComputeFraction(settings.ProjectGaugeSplitterPosition(), this.timelineLayoutGrid.ColumnDefinitions[0].ActualWidth, this.timelineLayoutGrid.ColumnDefinitions[1].ActualWidth));
            settings.SetSyncSplitterPosition(LayoutSettings.ComputeFraction(settings.SyncSplitterPosition(), this.dataGrid.ColumnDefinitions[0].ActualWidth, this.dataGrid.ColumnDefinitions[1].ActualWidth));
            settings.SetTimeAnalysisHorizontalSplitterPosition(LayoutSettings.ComputeFraction(settings.TimeAnalysisHorizontalSplitterPosition(), this.RootGrid.RowDefinitions[1].ActualHeight, this.RootGrid.RowDefinitions[2].ActualHeight));
            settings.SetTimeAnalysisVerticalSplitterPosition(LayoutSettings.ComputeFraction(settings.TimeAnalysisVerticalSplitterPosition(), this.settingsGrid.ColumnDefinitions[0].ActualWidth, this.settingsGrid.ColumnDefinitions[1].ActualWidth));
            settings.SetPositionAnalysisHorizontalSplitterPosition(LayoutSettings.ComputeFraction(settings.PositionAnalysisHorizontalSplitterPosition(), this.SecondGrid.RowDefinitions[1].ActualHeight, this.SecondGrid.RowDefinitions[2].ActualHeight));
            settings.SetPositionAnalysisVerticalSplitterPosition(LayoutSettings.ComputeFraction(settings.PositionAnalysisVerticalSplitterPosition(), this.analysisDetailGrid.ColumnDefinitions[0].ActualWidth, this.analysisDetailGrid.ColumnDefinitions[1].ActualWidth));
            // Each setting is paired with the control read here exactly as written:
            // timelineSlider's value is saved as the video volume and creditsTemplateComboBox's
            // index as the thumb size index, so moving either control in markup changes what is
            // persisted.
            settings.SetVideoVolume(this.timelineSlider.Value);
            settings.SetCenterSyncMapOnPosition(this.isAutoSyncEnabled);
            // IsChecked is a nullable bool, and .Value requires the check box to hold true or
            // false. An indeterminate (null) state makes .Value throw InvalidOperationException,
            // and that exception propagates out of this method.
            settings.SetTrackPosition(this.autoSyncCheckBox.IsChecked.Value);
            settings.SetGaugeThumbSizeIndex(this.creditsTemplateComboBox.SelectedIndex);
            // Window state is captured after every setter above, and SaveSettings runs last so
            // that all of these values are in place before anything is persisted.
            settings.CaptureFromWindow(this);
            LayoutSettings.Instance().SaveSettings();
        }
        
        /// <summary>
        /// An exception from base initialization is shown with its message and stack trace instead
        /// of propagating, so window construction carries on past a failing Initialized handler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnInitialized(EventArgs e)
        {
            try
            {
                base.OnInitialized(e);
            }
            catch (Exception Exc)
            {
                MessageBox.Show(StringTable.StringTable.Get(113832) + Exc.Message + StringTable.StringTable.Get(113858) + Exc.StackTrace);
            }
        }

        /// <summary>
        /// Activated is raised each time the window gains focus, and hasActivated confines the
        /// setup to the first time. The flag is set before any setup step runs, so a failure
        /// part-way through is never retried. The outer catch ends the process with exit code 1 in
        /// that case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (!this.hasActivated)
            {
                try
                {
                    Trace.WriteLine(StringTable.StringTable.Get(113864));
                    this.hasActivated = true;
                    Trace.WriteLine(StringTable.StringTable.Get(113920));
                    this.ApplyLayoutSizes();
                    // PathsProvider is initialized before the profile enumeration and before its
                    // ProfileList is bound to ProfileComboBox further down.
                    FilterHolder.PathsProvider.GetInstance().Initialize();
                    DataProfileManager.Singleton.EnumerateDataTypes();
                    DataProfileManager.Singleton.EnumerateCalculators();
                    DataProfileManager.Singleton.EnumerateProfiles();
                    Component.LoadSampleData();
                    this.InitializeWorkspace();
                    Style style = (Style)base.FindResource(StringTable.StringTable.Get(113986));
                    Style adornerStyle = (Style)base.FindResource(StringTable.StringTable.Get(114018));
                    // The adorner layer is taken from videoSlider, so the slider must already sit
                    // under an adorner decorator in the visual tree. Otherwise GetAdornerLayer
                    // returns null, the Add below throws, and the outer catch exits the process.
                    this.adornerLayer = AdornerLayer.GetAdornerLayer(this.videoSlider);
                    this.videoSliderAdorner = new SliderRangeAdorner(this, this.videoSlider, style, adornerStyle);
                    this.adornerLayer.Add(this.videoSliderAdorner);
                    // The slider's SelectionStart and SelectionEnd are bound to properties of the
                    // adorner. This makes the adorner the place where the step, seek and
                    // end-of-selection checks read the selection range.
                    Binding binding = new Binding(StringTable.StringTable.Get(114046));
                    binding.Source = this.videoSliderAdorner;
                    this.videoSlider.SetBinding(Slider.SelectionStartProperty, binding);
                    Binding binding2 = new Binding(StringTable.StringTable.Get(114078));
                    binding2.Source = this.videoSliderAdorner;
                    this.videoSlider.SetBinding(Slider.SelectionEndProperty, binding2);
                    // Sets the selection end to the slider's Maximum, so the selection initially
                    // runs to the end of the slider's range.
                    this.videoSlider.SelectionEnd = this.videoSlider.Maximum;
                    // The adorner's IsEnabled is bound to a property of videoSlider, so the range
                    // handles follow the slider's enabled state.
                    Binding binding3 = new Binding(StringTable.StringTable.Get(114106));
                    binding3.Source = this.videoSlider;
                    this.videoSliderAdorner.SetBinding(UIElement.IsEnabledProperty, binding3);
                    // MediaIsLoaded stays false until media is loaded; ResetMedia sets it back to
                    // false.
                    this.MediaIsLoaded = false;
                    Binding binding4 = new Binding
                    {
                        Source = FilterHolder.PathsProvider.GetInstance().ProfileList
                    };
                    this.ProfileComboBox.SetBinding(ItemsControl.ItemsSourceProperty, binding4);
                    // isLicensed starts as true and is passed by reference to GetIsActivated.
                    // markerImage is hidden only when it is still true afterwards. Any exception
                    // from these licence calls is traced and reported, and it ends the process
                    // with code 1 here rather than reaching the outer catch.
                    try
                    {
                        bool isLicensed = true;
                        Licensing.LicenseManager.GetInstance().CheckLicense(); Licensing.LicenseManager.GetInstance().GetIsActivated(ref isLicensed);
                        if (isLicensed)
                        {
                            this.markerImage.Visibility = Visibility.Hidden;
                        }
                    }
                    catch (Exception exception)
                    {
                        Trace.WriteLine(StringTable.StringTable.Get(114128) + exception);
                        System.Windows.Forms.MessageBox.Show(StringTable.StringTable.Get(114226));
                        Environment.Exit(1);
                    }
                    // Element 0 of GetCommandLineArgs is the program itself, so Length > 1 means
                    // at least one real argument. Only the first argument is used. When one is
                    // given, the quick project step is skipped whatever the setting says.
                    string[] commandLineArgs = Environment.GetCommandLineArgs();
                    if (commandLineArgs.Length > 1)
                    {
                        // The PlaybackState is only created here. It is applied at the end, after
                        // the export adorner exists and isInitialized is set.
                        this.playbackState = new PlaybackState(commandLineArgs[1]);
                    }
                    else if (!LayoutSettings.Instance().ColorChooserSettings().QuickProjectCreatorDontShowAtStartup())
                    {
                        // The handler is called directly, with null for both the sender and the
                        // event arguments.
                        this.CreateQuickProject(null, null);
                    }
                    // ExportSettings is added to the adorner layer over SelectionRectangle.
                    // overlayViewBoxLayoutUpdated checks it for null because layout passes can run
                    // before this point.
                    this.exportSettings = new ExportSettings(this, this.SelectionRectangle);
                    AdornerLayer.GetAdornerLayer(this.SelectionRectangle).Add(this.exportSettings);
                    // isInitialized gates SaveLayout in OnClosing, so a window closed before setup
                    // reaches this line saves no layout.
                    this.isInitialized = true;
                    Trace.WriteLine(StringTable.StringTable.Get(114312));
                    if (this.playbackState != null)
                    {
                        this.playbackState.Apply(this);
                    }
                }
                catch (Exception exc)
                {
                    // Any failure in first-activation setup is fatal: it is traced, a message is
                    // shown, and the process exits with code 1.
                    Trace.WriteLine(StringTable.StringTable.Get(114386) + exc);
                    System.Windows.Forms.MessageBox.Show(StringTable.StringTable.Get(114466));
                    Environment.Exit(1);
                }
            }
        }

        /// <summary>
        /// While isDragStarted is set, losing activation ends the drag in progress through
        /// EndRubberBand or EndGaugeDrag, each given true. Without an active drag nothing happens.
        /// Errors are shown in a message box instead of being thrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            try
            {
                // Only an in-progress rubber band or gauge drag is ended, chosen by
                // isRubberBandSelecting.
                if (this.isDragStarted)
                {
                    if (this.isRubberBandSelecting)
                    {
                        this.EndRubberBand(true);
                    }
                    else
                    {
                        this.EndGaugeDrag(true);
                    }
                }
            }
            catch (Exception ec)
            {
                MessageBox.Show(StringTable.StringTable.Get(114548) + ec.Message + StringTable.StringTable.Get(114574) + ec.StackTrace);
            }
        }

        /// <summary>
        /// base.OnClosing runs first, then media and playback are paused before CanCloseProject is
        /// asked. If CanCloseProject returns false, e.Cancel keeps the window open and nothing is
        /// closed or saved. Otherwise the project is closed only if one exists, and the layout is
        /// saved only after full initialization.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            try
            {
                this.PauseMedia();
                this.PausePlayback();
                if (!this.CanCloseProject())
                {
                    e.Cancel = true;
                }
                else
                {
                    if (this.project != null)
                    {
                        this.CloseProject();
                    }
                    if (this.isInitialized)
                    {
                        this.SaveLayout();
                    }
                    // Environment.Exit ends the process with code 0 here, so nothing that would
                    // normally follow the window closing is reached.
                    Environment.Exit(0);
                }
            }
            catch (Exception ec)
            {
                MessageBox.Show(StringTable.StringTable.Get(114580) + ec.Message + StringTable.StringTable.Get(114606) + ec.StackTrace);
            }
        }

        /// <summary>
        /// The export scale is the videoCanvas width divided by the overlayViewbox width; for
        /// example, 1920 / 960 gives 2.0. Both widths must be nonzero: a zero canvas width would
        /// give a scale of 0, and a zero viewbox width would give infinity. This runs on every
        /// layout pass but does nothing until exportSettings exists.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void overlayViewBoxLayoutUpdated(object sender, EventArgs a)
        {
            if ((this.exportSettings != null) && ((this.videoCanvas.ActualWidth != 0.0) && (this.overlayViewbox.ActualWidth != 0.0)))
            {
                this.exportSettings.SetScale(this.videoCanvas.ActualWidth / this.overlayViewbox.ActualWidth);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetProgressDuration(double duration)
        {
            this.progressDialog.Duration = duration;
        }

        /// <summary>
        /// BeginInvoke queues UpdateProgressBar on mainGrid's dispatcher and returns without
        /// waiting. This lets the progress source report from any thread while the dialog is only
        /// touched on the UI thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReportProgress(double position)
        {
            this.mainGrid.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new UpdateProgressBarDelegate(this.UpdateProgressBar), position);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoNothing()
        {
        }

        /// <summary>
        /// Does nothing when there is no progress dialog or it isn't visible. Completion needs
        /// position strictly greater than the Duration given to SetProgressDuration. With Duration
        /// 120.0, a position of 120.0 only moves the bar, while 120.5 closes renderVideo and
        /// completes the dialog.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateProgressBar(double position)
        {
            if ((this.progressDialog != null) && this.progressDialog.IsVisible)
            {
                this.progressDialog.UpdateProgressBar(position);
                if (position > this.progressDialog.Duration)
                {
                    this.renderVideo.Close();
                    this.progressDialog.Complete();
                }
            }
        }
        
        /// <summary>
        /// The position argument is ignored. It exists only so the method matches
        /// UpdateProgressBarDelegate, which OnRenderFinished uses to queue it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CompleteProgress(double position)
        {
            this.progressDialog.Complete();
        }

        /// <summary>
        /// Stops renderVideo on the thread that raised the event, then queues CompleteProgress on
        /// the UI dispatcher with 0 as a placeholder position.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRenderFinished(object sender, EventArgs e)
        {
            this.renderVideo.Stop();
            this.mainGrid.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new UpdateProgressBarDelegate(this.CompleteProgress), 0);
        }

        /// <summary>
        /// Clears overlayBitmap to transparent, then converts it into a WPF BitmapSource and
        /// assigns it to OverlayImage. Freezing the source, when it can be frozen, makes it
        /// read-only and usable across threads.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshOverlayBitmap()
        {
            using (Graphics g = Graphics.FromImage(this.overlayBitmap))
            {
                ImageManager.SetGraphicsOptions(g);
                g.Clear(Color.Transparent);
                IntPtr HBitmap = IntPtr.Zero;
                try
                {
                    // The background colour passed is fully transparent black, so the cleared
                    // bitmap stays transparent.
                    HBitmap = this.overlayBitmap.GetHbitmap(Color.FromArgb(0, 0, 0, 0));
                    BitmapSource source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(HBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions
                        .FromEmptyOptions());
                    if (source.CanFreeze)
                    {
                        source.Freeze();
                    }
                    this.OverlayImage.Source = source;
                }
                finally
                {
                    // The HBITMAP from GetHbitmap is a GDI object that the garbage collector does
                    // not release. The finally block hands it to Component.DeleteObject even when
                    // the conversion throws.
                    if (HBitmap != IntPtr.Zero)
                    {
                        Component.DeleteObject(HBitmap);
                    }
                }
            }
        }

        /// <summary>
        /// isDragging is true from the start of a thumb drag until it completes.
        /// OnVideoSliderValueChanged applies modifier-key jumps only while it is set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSliderDragStarted(object sender, DragStartedEventArgs e)
        {
            this.isDragging = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSliderDragCompleted2(object sender, DragCompletedEventArgs e)
        {
            this.isDragging = false;
        }

        /// <summary>
        /// When isSyncingSlider is clear, the slider value becomes MediaPosition. During a thumb
        /// drag a held modifier replaces it with a jump from the current position: Alt takes
        /// priority over Ctrl, and Ctrl over Shift. For example, dragging right with Ctrl held from
        /// MediaPosition 10000 gives 14000, and dragging left gives 6000. When isSyncingSlider is
        /// already set, nothing is pushed; instead, reaching the adorner's SelectionEnd pauses
        /// playback and clamps the position to it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnVideoSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                double mediaPosition;
                if (e != null)
                {
                    // Marks the routed event as handled so it stops here.
                    e.Handled = true;
                }
                if (!this.isSyncingSlider)
                {
                    mediaPosition = this.videoSlider.Value;
                    if ((e != null) && this.isDragging)
                    {
                        bool shift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
                        bool control = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
                        bool alt = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);
                        int change = 0;
                        if (alt)
                        {
                            change = 60000;
                        }
                        else if (control)
                        {
                            change = 4000;
                        }
                        else if (shift)
                        {
                            change = 1000;
                        }
                        if (change > 0)
                        {
                            mediaPosition = this.MediaPosition + (change * ((e.NewValue >= e.OldValue) ? 1 : -1));
                        }
                    }
                    // The guard is set around the assignment. If setting MediaPosition changes
                    // videoSlider.Value and re-enters this handler, the nested call takes the
                    // other branch instead of assigning again. The finally block clears the guard
                    // even when the setter throws.
                    try
                    {
                        this.isSyncingSlider = true;
                        this.MediaPosition = mediaPosition;
                    }
                    finally
                    {
                        this.isSyncingSlider = false;
                    }
                }
                else if (this.MediaPosition >= this.videoSliderAdorner.SelectionEnd)
                {
                    this.PauseMedia();
                    this.MediaPosition = this.videoSliderAdorner.SelectionEnd;
                }
                bool refreshData = false;
                bool refreshLiveBar = false;
                // Every synced profile other than the selected one has its CurrentTime set from
                // the slider value divided by 1000. Each such profile requests both an overlay
                // render and a live bar refresh.
                foreach (DataProfile profile in this.loggerComboBox.Items)
                {
                    if ((profile != this.loggerComboBox.SelectedItem) && profile.Synced)
                    {
                        profile.CurrentTime = profile.GetVideoTimeValue(this.videoSlider.Value / 1000.0);
                        refreshData = true;
                        refreshLiveBar = true;
                    }
                }
                if (this.loggerComboBox.SelectedIndex != -1)
                {
                    DataProfile selectedProfile = (DataProfile)this.loggerComboBox.SelectedItem;
                    if (selectedProfile.Synced)
                    {
                        this.timeSlider.Value = selectedProfile.GetVideoTimeValue(this.videoSlider.Value / 1000.0);
                        // The selected profile updates timeSlider directly. Here refreshData is
                        // cleared, so only a title-time change or wasTitleTime forces the overlay
                        // render below. The live bar is still refreshed.
                        refreshData = false;
                        refreshLiveBar = true;
                    }
                }
                // Despite its name, this is true whenever the current position is in title time,
                // not only when that state changes. It is false when there is no project.
                bool titleTimeChanged = (this.project != null) && this.project.IsTitleTime((this.videoSlider.Value / 1000.0));
                if ((refreshData || titleTimeChanged) || this.wasTitleTime)
                {
                    this.RenderOverlay();
                }
                if (refreshLiveBar)
                {
                    this.RefreshLiveBar();
                }
                // wasTitleTime keeps whether the last position was in title time. The next change
                // after leaving title time therefore still renders once.
                this.wasTitleTime = titleTimeChanged;
            }
            catch (Exception ec)
            {
                MessageBox.Show(StringTable.StringTable.Get(114612) + ec.Message + StringTable.StringTable.Get(114638) + ec.StackTrace);
            }
        }

        /// <summary>
        /// Exceptions rethrown by PlayMedia or PauseMedia are shown in a message box here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPlayPauseClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // isMediaPaused is true after PauseMedia and false after PlayMedia, so this
                // button toggles play and pause.
                if (this.isMediaPaused)
                {
                    this.PlayMedia();
                }
                else
                {
                    this.PauseMedia();
                }
            }
            catch (Exception ec)
            {
                MessageBox.Show(StringTable.StringTable.Get(114644) + ec.Message + StringTable.StringTable.Get(114670) + ec.StackTrace);
            }
        }

        /// <summary>
        /// Switches the button image, starts sliderSyncTimer and clears isMediaPaused before
        /// starting the player, so the timer runs only while playing. A failure is traced and
        /// rethrown to the caller, which reports it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PlayMedia()
        {
            try
            {
                this.playPauseImage.Source = new BitmapImage(new Uri(StringTable.StringTable.Get(114676), UriKind.Relative));
                this.sliderSyncTimer.Start();
                this.isMediaPaused = false;
                this.PreviewPlayer.Play();
            }
            catch (Exception exc)
            {
                Trace.WriteLine(StringTable.StringTable.Get(114726) + exc.Message);
                Trace.WriteLine(exc.StackTrace);
                throw exc;
            }
        }

        /// <summary>
        /// Pauses the player first, then sets the play image, sets isMediaPaused and stops
        /// sliderSyncTimer. A failure is traced and rethrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PauseMedia()
        {
            try
            {
                this.PreviewPlayer.Pause();
                this.playPauseImage.Source = new BitmapImage(new Uri(StringTable.StringTable.Get(114802), UriKind.Relative));
                this.isMediaPaused = true;
                this.sliderSyncTimer.Stop();
            }
            catch (Exception exc)
            {
                Trace.WriteLine(StringTable.StringTable.Get(114850) + exc.Message);
                Trace.WriteLine(exc.StackTrace);
                throw exc;
            }
        }

        /// <summary>
        /// Assigns MediaPosition only when it differs from the selection start, so an equal
        /// position triggers no update. StepBackward calls this with null arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SeekToSelectionStart(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.MediaPosition != this.videoSliderAdorner.SelectionStart)
                {
                    this.MediaPosition = this.videoSliderAdorner.SelectionStart;
                }
            }
            catch (Exception ec)
            {
                MessageBox.Show(StringTable.StringTable.Get(114928) + ec.Message + StringTable.StringTable.Get(114954) + ec.StackTrace);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SeekToSelectionEnd(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.MediaPosition != this.videoSliderAdorner.SelectionEnd)
                {
                    this.MediaPosition = this.videoSliderAdorner.SelectionEnd;
                }
            }
            catch (Exception ec)
            {
                MessageBox.Show(StringTable.StringTable.Get(114960) + ec.Message + StringTable.StringTable.Get(114986) + ec.StackTrace);
            }
        }

        /// <summary>
        /// The base step is 100. Alt makes it 1000, Shift 10 and Ctrl 1, with Shift taking priority
        /// over Ctrl here, unlike the drag jumps. For example, from 5000 with Alt and a
        /// SelectionStart of 4950, 4000 falls below the start, so the position is clamped to 4950.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StepBackward(object sender, RoutedEventArgs e)
        {
            try
            {
                double step = 100.0;
                bool shift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
                bool control = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
                bool alt = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);
                if (alt)
                {
                    step *= 10.0;
                }
                else if (shift)
                {
                    step /= 10.0;
                }
                else if (control)
                {
                    step /= 100.0;
                }
                double newPosition = this.MediaPosition - step;
                if (newPosition < this.videoSliderAdorner.SelectionStart)
                {
                    this.SeekToSelectionStart(null, null);
                }
                else
                {
                    this.MediaPosition = newPosition;
                }
            }
            catch (Exception ec)
            {
                MessageBox.Show(StringTable.StringTable.Get(114992) + ec.Message + StringTable.StringTable.Get(115018) + ec.StackTrace);
            }
        }

        /// <summary>
        /// Mirrors StepBackward. For example, from 9950 with no modifier and a SelectionEnd of
        /// 10000, the target of 10050 passes the end, so the position is set to 10000.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StepForward(object sender, RoutedEventArgs e)
        {
            try
            {
                double step = 100.0;
                bool shift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
                bool control = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
                bool alt = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);
                if (alt)
                {
                    step *= 10.0;
                }
                else if (shift)
                {
                    step /= 10.0;
                }
                else if (control)
                {
                    step /= 100.0;
                }
                double newPosition = this.MediaPosition + step;
                if (newPosition > this.videoSliderAdorner.SelectionEnd)
                {
                    this.SeekToSelectionEnd(null, null);
                }
                else
                {
                    this.MediaPosition = newPosition;
                }
            }
            catch (Exception ec)
            {
                MessageBox.Show(StringTable.StringTable.Get(115024) + ec.Message + StringTable.StringTable.Get(115050) + ec.StackTrace);
            }
        }

        
        /// <summary>
        /// Only pauses and never resumes. Errors are shown in a message box instead of propagating.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPauseRequested(object sender, RoutedEventArgs e)
        {
            try
            {
                this.PauseMedia();
            }
            catch (Exception ec)
            {
                MessageBox.Show(StringTable.StringTable.Get(115056) + ec.Message + StringTable.StringTable.Get(115082) + ec.StackTrace);
            }
        }

        
        /// <summary>
        /// The callback is registered under the table string before that same string becomes the
        /// player's Source, so BuildFilterGraph is in place when the player opens it. Calling Play
        /// and then Pause leaves the player open but paused. Failures are shown and traced, not
        /// rethrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadMediaSource(string filepath)
        {
            try
            {
                Trace.WriteLine(StringTable.StringTable.Get(115088));
                string s = StringTable.StringTable.Get(115124);
                BridgeManager.RegisterCallback(s, new BridgeManager.NewMediaGraphInfo(this.BuildFilterGraph));
                this.PreviewPlayer.Source = new Uri(s);
                this.PreviewPlayer.Play();
                this.PreviewPlayer.Pause();
            }
            catch (Exception ec)
            {
                System.Windows.Forms.MessageBox.Show(StringTable.StringTable.Get(115192) + ec.Message);
                Trace.WriteLine(ec.StackTrace);
            }
        }

        
        /// <summary>
        /// PauseMedia runs first, so the timer stops and the play image returns before the source
        /// is cleared. Maximum is set to 1.0 before the selection is reset, so SelectionEnd takes
        /// the new maximum. ArrangeAdorners then repositions the range handles for that range.
        /// Failures are shown and traced, not rethrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetMedia()
        {
            try
            {
                this.PauseMedia();
                this.MediaIsLoaded = false;
                this.PreviewPlayer.Close();
                this.PreviewPlayer.Source = null;
                this.videoSlider.Maximum = 1.0;
                this.videoSlider.SelectionStart = this.videoSlider.Minimum;
                this.videoSlider.SelectionEnd = this.videoSlider.Maximum;
                this.videoSliderAdorner.ArrangeAdorners();
            }
            catch (Exception ec)
            {
                System.Windows.Forms.MessageBox.Show(StringTable.StringTable.Get(115248) + ec.Message);
                Trace.WriteLine(ec.StackTrace);
            }
        }
    }
}
