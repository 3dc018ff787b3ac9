/*
 * Builds the DirectShow graph used for encoding, and drives the video preview window: its sizing,
 * gauge overlay, time scrubbing, timed playback, map image and slider markers. BuildFilterGraph
 * wraps a graph created by unmanaged code, adds a file reader and wires the filters by hand,
 * falling back to automatic rendering, then releases every managed COM wrapper it took. On the
 * preview side, OnMediaOpened calls ResizeForMedia, which rebuilds overlayBitmap and then calls
 * UpdateSafeArea and RenderOverlay. RenderOverlay does nothing until that bitmap exists. Playback
 * shares isPaused, animationStopwatch and frameTimer across StartPlayback, PausePlayback and the
 * tick handler. Map and marker code read project's logger list by combo box index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Diagnostics;
using System.Threading;
using System.Globalization;

namespace UltraGauge
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class UltraGaugeWindow : Window
    {
        /// <summary>
        /// Takes the unmanaged graph pointer from bridgeGraphInfo.FilterGraph and adds a file
        /// reader for project.VideoInputFile. It first tries fixed pin-by-pin connections between
        /// filters that must already be in the graph, then falls back to RenderStream if any step
        /// throws. Any other failure is traced and shown, and the reader filter is taken back out
        /// of the graph. The finally block releases only the managed wrappers, so the graph object
        /// stays alive for whatever unmanaged code still references it.
        /// </summary>
        private void BuildFilterGraph(UltraGaugeBridge.BridgeGraphInfo bridgeGraphInfo)
        {
            Trace.WriteLine("Entering: PrepareFilterGraph");

            //on the off chance the user is running en_AU windows, force this thread to run using en-US culture
            // in order to parse source timestamps into DateTime correctly.
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            // Both cultures are set on the calling thread and are not restored on exit, so they
            // remain in force for later work on this thread.
            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;

            // Every COM reference starts as null so that the catch and finally blocks can tell
            // which ones were actually obtained before a failure.
            DirectShowLib.IFilterGraph pc_filter_graph = null;
            DirectShowLib.IGraphBuilder graphBuilder = null;
            DirectShowLib.ICaptureGraphBuilder2 pBuilder = null;
            DirectShowLib.IBaseFilter readerFilter = null;
            DirectShowLib.IBaseFilter mux = null;
            DirectShowLib.IBaseFilter nullRenderer = null;
            DirectShowLib.IFileSourceFilter inFilter = null;

            int hr = 0;

            try
            {
                //Get a filter graph built by unmanaged code
                pc_filter_graph = (DirectShowLib.IFilterGraph)Marshal.GetObjectForIUnknown(
                    bridgeGraphInfo.FilterGraph);

                // Casting the wrapper queries the same graph object for IGraphBuilder. No new
                // graph is created.
                graphBuilder = (DirectShowLib.IGraphBuilder)pc_filter_graph;

                // The capture graph builder is attached to the existing graph. It is only used by
                // the RenderStream fallback in the inner catch.
                pBuilder = (DirectShowLib.ICaptureGraphBuilder2)new DirectShowLib.CaptureGraphBuilder2();
                hr = pBuilder.SetFiltergraph(graphBuilder);
                DirectShowLib.DsError.ThrowExceptionForHR(hr);

                try
                {
                    //Must call this before adding filters to ensure correct order
                    renderVideo.AddLocalAlmeVoFilters((DirectShowLib.IFilterGraph2)pc_filter_graph);
                }
                catch (Exception ex)
                {
                    // A failure here is only traced, and the build continues. Filters that were
                    // not added will later be missing from the by-class-id lookups, which pushes
                    // the build into the RenderStream fallback.
                    Trace.WriteLine("Creating local audio encoder filters ERROR: " + ex.Message);
                }

                // The async reader is the file source. The as-casts give null if an interface is
                // missing, and the following AddFilter or Load call then throws into the outer
                // catch.
                inFilter = new DirectShowLib.AsyncReader() as DirectShowLib.IFileSourceFilter;
                readerFilter = inFilter as DirectShowLib.IBaseFilter;

                //Must add this after adding graph filters and before connecting graph filters
                //to ensure correct pin connections
                hr = graphBuilder.AddFilter(readerFilter, "ENCODER INPUT FILTER");
                DirectShowLib.DsError.ThrowExceptionForHR(hr);

                // Loads the project's video file into the reader. A failing HRESULT becomes an
                // exception and aborts the whole build.
                hr = inFilter.Load(project.VideoInputFile, null);
                DirectShowLib.DsError.ThrowExceptionForHR(hr);

                // The demultiplexer is found by its name in the graph, so something earlier must
                // already have added it. Both a failing HRESULT and a null result abort the build.
                hr = pc_filter_graph.FindFilterByName("Mpeg2 Demultiplexer", out mux);
                DirectShowLib.DsError.ThrowExceptionForHR(hr);
                if (mux == null)
                {
                    throw new Exception("Unable to find Mpeg2 Demultiplexer");
                }

                try
                {
                    // The null audio renderer is added by its friendly name from the audio
                    // renderer category. If this fails, nullRenderer stays null, and the
                    // connection to it below then throws into the RenderStream fallback.
                    nullRenderer = DirectShowLib.Utils.FilterGraphTools.AddFilterByName(
                        graphBuilder, DirectShowLib.FilterCategory.AudioRendererCategory,
                        "NULL Audio Renderer");
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Creating NULL Audio Renderer filter ERROR: " + ex);
                }

                #region Manual connect filters

                // The fixed chain is: reader out 0 to pOverlayMixer in 0; pOverlayMixer out 1 to
                // pOverlayMixer9 in 0; pOverlayMixer9 out 0 to nullRenderer in 0; pOverlayMixer
                // out 0 to mux_output in 0; mux_output out 0 to mux in 0. The false argument
                // connects each pair directly, with no intelligent connect inserting filters in
                // between. Connections made before a failing step stay in place when the fallback
                // runs.
                try
                {
                    DirectShowLib.Utils.FilterGraphTools.TraceFilterGraph(graphBuilder);

                    // These filters are looked up by class id, so they must already be in the
                    // graph. They are expected to come from AddLocalAlmeVoFilters above. A
                    // missing one comes back as null, and the pin lookups and connections that use
                    // it then fail into the catch below.
                    DirectShowLib.IBaseFilter pOverlayMixer9 =
                        DirectShowLib.Utils.FilterGraphTools.FindFilterByClsid(graphBuilder,
                            new Guid("B87BEB7B-8D29-423F-AE4D-6582C10175AC"));

                    DirectShowLib.IBaseFilter pOverlayMixer =
                        DirectShowLib.Utils.FilterGraphTools.FindFilterByClsid(graphBuilder,
                            new Guid("96BD2FAE-7E80-45B2-94C7-39EFD04ABC02"));

                    DirectShowLib.IBaseFilter mux_output =
                        DirectShowLib.Utils.FilterGraphTools.FindFilterByClsid(graphBuilder,
                        new Guid("552C3378-A2DD-44C3-940F-1CACEC00BB85"));

                    DirectShowLib.Utils.FilterGraphTools.ConnectFilters(graphBuilder,
                        DirectShowLib.DsFindPin.ByDirection(readerFilter, DirectShowLib.PinDirection.Output, 0),
                            DirectShowLib.DsFindPin.ByDirection(pOverlayMixer, DirectShowLib.PinDirection.Input, 0),
                                false);

                    Trace.WriteLine("Connected MPEG2 Video Stream 01 directly to the Madshi OverlayMixer2 filter (no DMO)");

                    DirectShowLib.Utils.FilterGraphTools.ConnectFilters(graphBuilder,
                        DirectShowLib.DsFindPin.ByDirection(pOverlayMixer, DirectShowLib.PinDirection.Output, 1),
                            DirectShowLib.DsFindPin.ByDirection(pOverlayMixer9, DirectShowLib.PinDirection.Input, 0),
                                false);

                    Trace.WriteLine("Connected OverlayMixer Output Pin 1 to OverlayMixer Input Pin 0");

                    DirectShowLib.Utils.FilterGraphTools.ConnectFilters(graphBuilder,
                        DirectShowLib.DsFindPin.ByDirection(pOverlayMixer9, DirectShowLib.PinDirection.Output, 0),
                            DirectShowLib.DsFindPin.ByDirection(nullRenderer, DirectShowLib.PinDirection.Input, 0),
                                false);

                    Trace.WriteLine("Connected OverlayMixer Output Pin 0 to ffdshow Input Pin 0");

                    DirectShowLib.Utils.FilterGraphTools.ConnectFilters(graphBuilder,
                        DirectShowLib.DsFindPin.ByDirection(pOverlayMixer, DirectShowLib.PinDirection.Output, 0),
                            DirectShowLib.DsFindPin.ByDirection(mux_output, DirectShowLib.PinDirection.Input, 0),
                                false);

                    Trace.WriteLine("Connected OverlayMixer Output Pin 0 to ffdshow Input Pin 0");

                    DirectShowLib.Utils.FilterGraphTools.ConnectFilters(graphBuilder,
                        DirectShowLib.DsFindPin.ByDirection(mux_output, DirectShowLib.PinDirection.Output, 0),
                            DirectShowLib.DsFindPin.ByDirection(mux, DirectShowLib.PinDirection.Input, 0),
                                false);

                    Trace.WriteLine("Connected ffdshow MPEG-4 Video Decoder to AlmeVo MPEG-2 DeMultiplexer");

                    DirectShowLib.Utils.FilterGraphTools.TraceFilterGraph(graphBuilder);
                    #endregion
                }
                catch (Exception comE)
                {
                    Trace.WriteLine("COM EXCEPTION IN CONFIGURE" + comE);
                    // Fallback path. The capture graph builder renders the reader's output first
                    // to the null renderer and then to the demultiplexer, and may insert
                    // intermediate filters on the way. A failure here escapes to the outer catch.
                    hr = pBuilder.RenderStream(null, null, readerFilter, null, nullRenderer);
                    DirectShowLib.DsError.ThrowExceptionForHR(hr);
        
                    hr = pBuilder.RenderStream(null, null, readerFilter, null, mux);
                    DirectShowLib.DsError.ThrowExceptionForHR(hr);
                }

                //Remove filters that ffdshow likes to add later.
                renderVideo.RemoveUnusedFilters(pc_filter_graph);

                //Must be done last
                renderVideo.ConfigureFilter(graphBuilder, Configuration.LayoutSettings.Instance().VideoDecoderFilterNodes());
                // The graph is dumped to the trace a final time only when this layout setting is
                // enabled.
                if (Configuration.LayoutSettings.Instance().DalteNoDataEnabled())
                {
                    DirectShowLib.Utils.FilterGraphTools.TraceFilterGraph(graphBuilder);
                }
            }
            catch (Exception eError)
            {
                // Only a fixed text is shown to the user, while the exception message goes to the
                // trace.
                Trace.WriteLine("PrepareFilterGraph ERROR: " + eError.Message);

                MessageBox.Show("PrepareFilterGraph ERROR: ");

                #region Free filter connections
                // Removes the reader by its class id so a failed build does not leave the reader
                // in the graph. If GetClassID fails, the resulting exception leaves this catch,
                // the finally block still runs, and the exception then propagates to the caller.
                if (readerFilter != null)
                {
                    Guid filterGuid;
                    hr = readerFilter.GetClassID(out filterGuid);
                    DirectShowLib.DsError.ThrowExceptionForHR(hr);

                    renderVideo.RemoveFilter(graphBuilder, filterGuid);
                    GC.SuppressFinalize(filterGuid);
                }
                #endregion
            }
            finally
            {
                Trace.WriteLine("PrepareFilterGraph: Releasing COM objects");

                #region COM Objects

                // Each wrapper is released only if it really is a COM object, and the variable is
                // then cleared. ReleaseComObject lowers the managed wrapper's reference count. It
                // does not destroy a COM object that other code still holds.
                if (readerFilter != null)
                {
                    if (Marshal.IsComObject(readerFilter)) Marshal.ReleaseComObject(readerFilter);
                    GC.SuppressFinalize(readerFilter);
                    readerFilter = null;
                }
                if (inFilter != null)
                {
                    if (Marshal.IsComObject(inFilter)) Marshal.ReleaseComObject(inFilter);
                    GC.SuppressFinalize(inFilter);
                    inFilter = null;
                }
                if (mux != null)
                {
                    if (Marshal.IsComObject(mux)) Marshal.ReleaseComObject(mux);
                    GC.SuppressFinalize(mux);
                    mux = null;
                }

                if (nullRenderer != null)
                {
                    if (Marshal.IsComObject(nullRenderer)) Marshal.ReleaseComObject(nullRenderer);
                    GC.SuppressFinalize(nullRenderer);
                    nullRenderer = null;
                }

                if (graphBuilder != null)
                {
                    if (Marshal.IsComObject(graphBuilder)) Marshal.ReleaseComObject(graphBuilder);
                    GC.SuppressFinalize(graphBuilder);
                    graphBuilder = null;
                }

                if (pBuilder != null)
                {
                    if (Marshal.IsComObject(pBuilder)) Marshal.ReleaseComObject(pBuilder);
                    GC.SuppressFinalize(pBuilder);
                    pBuilder = null;
                }

                if (pc_filter_graph != null)
                {
                    if (Marshal.IsComObject(pc_filter_graph)) Marshal.ReleaseComObject(pc_filter_graph);
                    GC.SuppressFinalize(pc_filter_graph);
                    pc_filter_graph = null;
                }

                #endregion
            }
        }

        /// <summary>
        /// Moves the video slider to the current media position.
        /// </summary>
        private void SyncSliderToPosition(object sender, EventArgs e)
        {
            // isSyncingSlider is true only while this assignment runs. Anything that reads the
            // flag during the slider's change can therefore tell that the value came from
            // MediaPosition.
            try
            {
                isSyncingSlider = true;
                videoSlider.Value = MediaPosition;
                isSyncingSlider = false;
            }
            catch (Exception eError)
            {
                MessageBox.Show("videoTimer_Tick ERROR: " + eError.Message + "\n\n" + eError.StackTrace);
            }
        }

        /// <summary>
        /// Returns the overscan margin for one side, which is half of the percentage of the canvas
        /// width, truncated to an int. Example: width 640 at 10 percent gives 640 * 0.10 / 2 = 32
        /// pixels. A missing project or a zero percentage gives 0.
        /// </summary>
        private int GetHorizontalOverscan()
        {
            if (project == null)
            {
                return 0;
            }

            if (project.OverscanPercentage == 0)
            {
                return 0;
            }

            return (int)(videoCanvas.Width * ((double)project.OverscanPercentage / 100.0) / 2.0);
        }

        /// <summary>
        /// Same rule as the horizontal margin, applied to the canvas height. Example: height 480 at
        /// 10 percent gives 24 pixels per side.
        /// </summary>
        private int GetVerticalOverscan()
        {
            if (project == null)
            {
                return 0;
            }

            if (project.OverscanPercentage == 0)
            {
                return 0;
            }

            return (int)(videoCanvas.Height * ((double)project.OverscanPercentage / 100.0) / 2.0);
        }

        /// <summary>
        /// Insets the safe-area rectangle by the two margins on every side. Example: a 640x480
        /// canvas at 10 percent puts it at (32, 24) with a size of 576x432. It reads videoCanvas
        /// size, so that size must be set before this is called.
        /// </summary>
        private void UpdateSafeArea()
        {
            int leftRight = GetHorizontalOverscan();
            int topBottom = GetVerticalOverscan();

            Canvas.SetLeft(SafeAreaRectangle, leftRight);
            Canvas.SetTop(SafeAreaRectangle, topBottom);
            SafeAreaRectangle.Width = videoCanvas.Width - (leftRight * 2);
            SafeAreaRectangle.Height = videoCanvas.Height - (topBottom * 2);
        }

        /// <summary>
        /// Sizes the player, canvas, RenderVideo source and destination, and overlay to a single
        /// size. That size is the media's natural size once it has loaded, and 640x480 otherwise.
        /// </summary>
        private void ResizeForMedia()
        {
            int width = 640, height = 480; //defaults

            //delay setting up functions until we know the media has loaded
            if (MediaIsLoaded)
            {
                // Playback is paused before the natural size is read and everything is resized.
                PauseMedia();

                width = PreviewPlayer.NaturalVideoWidth;
                height = PreviewPlayer.NaturalVideoHeight;
            }

            PreviewPlayer.Width = width;
            PreviewPlayer.Height = height;
            videoCanvas.Width = width;
            videoCanvas.Height = height;

            RenderVideo.SourceWidth = width;
            RenderVideo.SourceHeight = height;

            RenderVideo.DestWidth = width;
            RenderVideo.DestHeight = height;

            // The old bitmap is disposed before a new 32-bit ARGB one of the new size replaces it.
            // Its alpha channel lets the cleared background stay transparent behind the gauges.
            if (overlayBitmap != null)
            {
                overlayBitmap.Dispose();
                overlayBitmap = null;
            }

            overlayBitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            OverlayImage.Width = width;
            OverlayImage.Height = height;

            // Canvas and bitmap sizes are already final at this point, which both calls depend on.
            UpdateSafeArea();
            RenderOverlay();
        }

        /// <summary>
        /// Runs when the preview media opens. Without a project it returns early and leaves
        /// MediaIsLoaded false, so ResizeForMedia keeps using the default size.
        /// </summary>
        private void OnMediaOpened(object sender, EventArgs e)
        {
            try
            {
                if (project == null)
                {
                    return;
                }

                MediaIsLoaded = true;

                ResizeForMedia();

                // The slider works in milliseconds and stops 500 ms short of the end. Example: a
                // 60 s clip gives a maximum of 59500.
                videoSlider.Maximum = PreviewPlayer.NaturalDuration.TimeSpan.TotalMilliseconds - 500;

                videoSlider.SelectionStart = project.VideoStartTrim;
                //-1 means to the end of the video
                if (project.VideoEndTrim < 0)
                {
                    // An end trim of -1 is replaced by the slider maximum, and that value is also
                    // written back into project.VideoEndTrim.
                    videoSlider.SelectionEnd = project.VideoEndTrim = videoSlider.Maximum;
                }
                else
                {
                    // A stored end trim past the end of the media is clamped to the slider
                    // maximum, but the project value is left unchanged. The start trim is not
                    // clamped.
                    videoSlider.SelectionEnd = Math.Min(
                        project.VideoEndTrim, videoSlider.Maximum);
                }

                // The slider is moved to the start of the trimmed range before the data and
                // overlay refresh, so both reflect that position.
                videoSliderAdorner.ArrangeAdorners();
                videoSlider.Value = videoSlider.SelectionStart;
                UpdateFromDataLogger();
                RenderOverlay();
            }
            catch (Exception eError)
            {
                Trace.WriteLine("OnLoaded_MediaOpened ERROR: " + eError.Message);
                Trace.WriteLine(eError.StackTrace);
            }
        }

        /// <summary>
        /// Draws the gauges for the current slider position onto the overlay image.
        /// </summary>
        private void RenderOverlay()
        {
            try
            {
                if (project == null)
                {
                    return;
                }

                if (!drawOverlay)
                {
                    return;
                }

                //no point in updating a graphic it doesn't exist
                if (overlayBitmap == null)
                {
                    return;
                }

                using (Graphics g = Graphics.FromImage(overlayBitmap))
                {
                    ImageManager.SetGraphicsOptions(g);
                    // The bitmap is cleared to fully transparent so gauges from the previous
                    // position do not remain.
                    g.Clear(System.Drawing.Color.FromArgb(0, 0, 0, 0));
                    // The slider value is converted from milliseconds to seconds for DrawGauges.
                    // Example: 12500 becomes 12.5.
                    project.DrawGauges(g, overlayBitmap.Width, overlayBitmap.Height,
                        videoSlider.Value / 1000.0, false);

                    IntPtr hBitmap = IntPtr.Zero;

                    try
                    {
                        // GetHbitmap creates a new GDI bitmap on every call, and the caller must
                        // delete it. The finally below hands it to Component.DeleteObject even if
                        // the conversion throws.
                        hBitmap = overlayBitmap.GetHbitmap(System.Drawing.Color.FromArgb(0, 0, 0, 0));
                        System.Windows.Media.Imaging.BitmapSource bitmapSource =
                            System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                hBitmap,
                                IntPtr.Zero,
                                Int32Rect.Empty,
                                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

                        // Freezing makes the BitmapSource immutable, so WPF can use it without
                        // tracking changes.
                        if (bitmapSource.CanFreeze)
                        {
                            bitmapSource.Freeze();
                        }

                        OverlayImage.Source = bitmapSource;
                    }
                    finally
                    {
                        if (hBitmap != IntPtr.Zero)
                        {
                            Component.DeleteObject(hBitmap);
                        }
                    }
                }
            }
            catch (Exception eError)
            {
                // Drawing errors are only traced, so a failed frame leaves the previous overlay
                // image on screen.
                Trace.WriteLine("FindFrameSize ERROR: " + eError.Message);
                Trace.WriteLine(eError.StackTrace);
            }
        }

        private void SetScrubEnabled(bool enabled)
        {
            timeSlider.IsEnabled = enabled;
        }

        private void ScrubToStart(object sender, RoutedEventArgs e)
        {
            try
            {
                // The slider is assigned only when it is not already at its minimum.
                if (timeSlider.Value != timeSlider.Minimum)
                {
                    timeSlider.Value = timeSlider.Minimum;
                }
            }
            catch (Exception eError)
            {
                MessageBox.Show("parameter_move_left_from_first_MouseLeftButtonDown ERROR: " + eError.Message + "\n\n" + eError.StackTrace);
            }
        }

        private void ScrubToEnd(object sender, RoutedEventArgs e)
        {
            try
            {
                if (timeSlider.Value != timeSlider.Maximum)
                {
                    timeSlider.Value = timeSlider.Maximum;
                }
            }
            catch (Exception eError)
            {
                MessageBox.Show("parameter_move_right_from_first_MouseLeftButtonDown ERROR: " + eError.Message + "\n\n" + eError.StackTrace);
            }
        }

        /// <summary>
        /// Steps the time slider back by 0.1 by default. A modifier key changes the step, checked
        /// in this order: Alt gives 1.0, Shift gives 0.01, Ctrl gives 0.001. Example: a value of
        /// 5.0 with Shift held becomes 4.99. A step that would pass the minimum snaps to the
        /// minimum through ScrubToStart.
        /// </summary>
        private void NudgeScrubBack(object sender, RoutedEventArgs e)
        {
            try
            {
                double dSmallerMovement = 0.1;

                bool bShiftPressed = (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) ||
                                      System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift));
                bool bCtrlPressed = (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) ||
                                     System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl));
                bool bAltPressed = (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt) ||
                                    System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightAlt));

                if (bAltPressed)
                {
                    dSmallerMovement *= 10.0;
                }
                else if (bShiftPressed)
                {
                    dSmallerMovement /= 10.0;
                }
                else if (bCtrlPressed)
                {
                    dSmallerMovement /= 100.0;
                }

                double dNewValue = timeSlider.Value - dSmallerMovement;
                if (dNewValue < timeSlider.Minimum)
                {
                    // ScrubToStart ignores its arguments, so passing null is enough.
                    ScrubToStart(null, null);
                }
                else
                {
                    timeSlider.Value = dNewValue;
                }
            }
            catch (Exception eError)
            {
                MessageBox.Show("parameter_move_subtract_from_first_MouseLeftButtonDown ERROR: " + eError.Message + "\n\n" + eError.StackTrace);
            }
        }

        /// <summary>
        /// Mirror of NudgeScrubBack. It uses the same step sizes and modifier order, and snaps to
        /// the maximum through ScrubToEnd instead of overshooting.
        /// </summary>
        private void NudgeScrubForward(object sender, RoutedEventArgs e)
        {
            try
            {
                double dSmallerMovement = 0.1;

                bool bShiftPressed = (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) ||
                                      System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift));
                bool bCtrlPressed = (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) ||
                                     System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl));
                bool bAltPressed = (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt) ||
                                    System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightAlt));

                if (bAltPressed)
                {
                    dSmallerMovement *= 10.0;
                }
                else if (bShiftPressed)
                {
                    dSmallerMovement /= 10.0;
                }
                else if (bCtrlPressed)
                {
                    dSmallerMovement /= 100.0;
                }

                double dNewValue = timeSlider.Value + dSmallerMovement;
                if (dNewValue > timeSlider.Maximum)
                {
                    ScrubToEnd(null, null);
                }
                else
                {
                    timeSlider.Value = dNewValue;
                }
            }
            catch (Exception eError)
            {
                MessageBox.Show("parameter_move_add_from_first_MouseLeftButtonDown ERROR: " + eError.Message + "\n\n" + eError.StackTrace);
            }
        }

        /// <summary>
        /// isPaused alone decides which way this toggles, so it must stay in step with the timer
        /// state set by StartPlayback and PausePlayback.
        /// </summary>
        private void TogglePlayback(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isPaused)
                {
                    StartPlayback();
                }
                else
                {
                    PausePlayback();
                }
            }
            catch (Exception eError)
            {
                MessageBox.Show("playButton_Click ERROR: " + eError.Message + "\n\n" + eError.StackTrace);
            }
        }

        private void StartPlayback()
        {
            // The button shows the pause icon while playing and the play icon while paused.
            PlayPauseImage.Source = new System.Windows.Media.Imaging.BitmapImage(new
                   Uri("/LanvaVan;component/Images/SmallIconSlice_Pause.png", UriKind.Relative));

            isPaused = false;

            // The stopwatch is restarted from zero so the first tick measures only the time since
            // playback started, not time left over from before a pause.
            animationStopwatch.Reset();
            animationStopwatch.Start();

            frameTimer.Start();
        }

        private void PausePlayback()
        {
            // The frame timer is stopped first, so no further ticks advance the slider once the
            // paused state is set.
            frameTimer.Stop();

            isPaused = true;

            animationStopwatch.Stop();

            PlayPauseImage.Source = new System.Windows.Media.Imaging.BitmapImage(new
                   Uri("/LanvaVan;component/Images/SmallIconSlice_Play.png", UriKind.Relative));

        }

        /// <summary>
        /// Adds the real time since the previous tick, in seconds, to the time slider, then
        /// restarts the stopwatch for the next interval. The advance therefore follows wall-clock
        /// time even if ticks arrive late. Example: 40 ms since the last tick adds 0.04. Reaching
        /// or passing the maximum pauses playback and pins the slider at the maximum.
        /// </summary>
        private void AdvanceScrubOnTick(object sender, EventArgs e)
        {
            try
            {
                double elapsed = (double)(animationStopwatch.ElapsedMilliseconds) / 1000.0;
                animationStopwatch.Reset();
                animationStopwatch.Start();

                double dNewValue = timeSlider.Value + elapsed;
                if (dNewValue >= timeSlider.Maximum)
                {
                    PausePlayback();
                    timeSlider.Value = timeSlider.Maximum;
                }
                else
                {
                    timeSlider.Value = dNewValue;
                }
            }
            catch (Exception eError)
            {
                MessageBox.Show("playbackTimer_Tick ERROR: " + eError.Message + "\n\n" + eError.StackTrace);
            }
        }

        /// <summary>
        /// Creates three markers: two plain ones and a translucent green one.
        /// </summary>
        private void CreateLegendMarkers()
        {
            try
            {
                // The courseMarkers array is replaced. Ellipses from an earlier array stay on
                // MarkerCanvas unless RemoveMarkers was called on it first.
                courseMarkers = new Ellipse[3];
                for (int i = 0; i < 3; i++)
                {
                    Ellipse marker = new Ellipse();
                    courseMarkers[i] = marker;
                    marker.Width = 16;
                    marker.Height = 16;
                    if (i < 2)
                    {
                        marker.Fill = System.Windows.Media.Brushes.NavajoWhite;
                    }
                    else
                    {
                        System.Windows.Media.Color c = System.Windows.Media.Colors.ForestGreen;
                        // Alpha 127 makes the third marker about half transparent.
                        marker.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(127, c.R, c.G, c.B));
                    }
                    MarkerCanvas.Children.Add(marker);

                    // Every marker starts at the canvas origin until something else positions it.
                    Canvas.SetLeft(marker, 0);
                    Canvas.SetTop(marker, 0);
                }
            }
            catch (Exception eSystem)
            {
                System.Windows.Forms.MessageBox.Show("prepareSliderImageMarkers Exception: " + eSystem.Message);
            }
        }

        /// <summary>
        /// Creates one marker per data logger, hidden for loggers without GPS data.
        /// </summary>
        private void CreateLoggerMarkers()
        {
            try
            {
                // Marker i matches DataLoggerList[i], so the two must keep the same order. If
                // there is no project, the resulting exception is caught and shown.
                loggerMarkers = new Ellipse[project.DataLoggerList.Count];

                for (int i = 0; i < project.DataLoggerList.Count; i++)
                {
                    Ellipse marker = new Ellipse();
                    loggerMarkers[i] = marker;
                    marker.Width = 16;
                    marker.Height = 16;
                    // Colors cycle through Palette by index. Example: with a four-entry palette,
                    // logger 5 gets Palette[1].
                    marker.Fill = Palette[i % Palette.Length];

                    MarkerCanvas.Children.Add(marker);

                    Canvas.SetLeft(marker, 0);
                    Canvas.SetTop(marker, 0);

                    // Loggers without GPS X/Y data still get a marker, so indices stay aligned,
                    // but it is collapsed and takes no space.
                    if (!project.DataLoggerList[i].HasGpsXYData)
                    {
                        marker.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
            catch (Exception eSystem)
            {
                System.Windows.Forms.MessageBox.Show("prepareSliderImageMarkers Exception: " + eSystem.Message);
            }
        }

        /// <summary>
        /// A null array is accepted and does nothing. The ellipses are only taken off the canvas;
        /// the array itself is left as it is.
        /// </summary>
        private void RemoveMarkers(Ellipse[] markers)
        {
            if (markers != null)
            {
                foreach (Ellipse e in markers)
                {
                    MarkerCanvas.Children.Remove(e);
                }
            }
        }

        private void RefreshMap()
        {
            try
            {
                // The old map is cleared and disposed before any checks, so an early return leaves
                // no stale map on screen.
                MapBrush.ImageSource = null;
                if (mapImage != null)
                {
                    mapImage.Dispose();
                    mapImage = null;
                }

                // A map is drawn only with a project, at least one lap entry, and both a lap and a
                // logger selected.
                if (project == null || lapComboBox2.Items.Count == 0
                    || lapComboBox2.SelectedIndex == -1
                    || loggerComboBox.SelectedIndex == -1)
                {
                    return;
                }

                // The logger combo box index is used directly into DataLoggerList, so the two must
                // list loggers in the same order.
                DataProfile dataLogger = project.DataLoggerList[loggerComboBox.SelectedIndex];
                if (dataLogger.HasGpsXYData)
                {
                    // The map is rendered at 1024x1024 from the logger's GPS X and Y columns. A
                    // logger without GPS data leaves the map empty.
                    mapImage = new MapImage(1024, 1024, gridPen, secondaryPen, dataLogger,
                            dataLogger.GpsXColumnIndex, dataLogger.GpsYColumnIndex);

                    IntPtr hBitmap = IntPtr.Zero;

                    try
                    {
                        // This is the same HBITMAP-to-BitmapSource hand-off as in RenderOverlay:
                        // freeze the result, then hand the GDI handle to Component.DeleteObject in
                        // finally.
                        hBitmap = mapImage.MapBitmap.GetHbitmap(System.Drawing.Color.FromArgb(0, 0, 0, 0));
                        System.Windows.Media.Imaging.BitmapSource bitmapSource =
                            System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                            IntPtr.Zero, Int32Rect.Empty,
                            System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

                        if (bitmapSource.CanFreeze)
                        {
                            bitmapSource.Freeze();
                        }

                        MapBrush.ImageSource = bitmapSource;
                    }
                    finally
                    {
                        if (hBitmap != IntPtr.Zero)
                        {
                            Component.DeleteObject(hBitmap);
                        }
                    }

                    // LoadMapImage is called only after the brush holds the new map image.
                    LoadMapImage();
                }
            }
            catch (Exception eError)
            {
                System.Windows.Forms.MessageBox.Show("updateUIFromDataLogger_graphsActive ERROR: " + eError);
            }
        }

        private void OnLapSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marking the event handled stops this selection change from bubbling to parent
            // elements.
            e.Handled = true;

            try
            {
                if (lapComboBox2.SelectedIndex < 0)
                {
                    return;
                }

                // The logger comes from SelectedItem here, but the undo action below receives
                // SelectedIndex. Both must refer to the same logger.
                DataProfile data = (DataProfile)loggerComboBox.SelectedItem;
                // While the logger is loaded into the UI, the lap is set directly and no undo entry
                // is recorded.
                if (isLoadingLoggerUi)
                {
                    data.LapToDraw = lapComboBox2.SelectedIndex;
                }
                else
                {
                    int oldLap = data.LapToDraw;
                    int newLap = lapComboBox2.SelectedIndex;
                    // Choosing the lap that is already set records nothing. Otherwise the action
                    // is applied with Do and then passed to AddAction.
                    if (newLap != oldLap)
                    {
                        LapEdits.SetLapToDrawAction action =
                            new LapEdits.SetLapToDrawAction(this,
                            loggerComboBox.SelectedIndex, oldLap, newLap);
                        action.Do();
                        AddAction(action);
                    }
                }
            }
            catch (Exception eError)
            {
                MessageBox.Show("comboBox2_SelectionChanged ERROR: " + eError.Message + "\n\n" + eError.StackTrace);
            }
        }
    }
}
