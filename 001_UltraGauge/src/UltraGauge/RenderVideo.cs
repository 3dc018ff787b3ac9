/*
 * Transcodes a project's video through a DirectShow filter graph and draws gauges onto every frame
 * on the way through. BuildAlmeVoGraph, which reads the project's input file, and BuildDataGraph,
 * which starts from the filter that addFilterToBuildGraph loads, build the graph in the same
 * order. They create the graph manager, add the configured local filters and an RGB24 sample
 * grabber, and wire either an encoder, muxer and file writer chain or a profile-driven ASF writer
 * for WMV. They then drop unconnected filters, read the frame size and give every filter one
 * system clock. StartFilterGraph applies the trim, reports the duration and runs the graph;
 * BufferCB then edits each frame, and CheckForAsyncEvents raises videoCompleteEvent when a
 * terminal graph event arrives. The flags videoComplete, videoStarted and trimByGaugeFilters carry
 * state from building and starting into the per-frame callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using DirectShowLib;
using System.Diagnostics;
using System.IO;
using DirectShowLib.Utils;
using System.Xml.XPath;
using AlmeVo.ModuleConfigInterface;
using System.Runtime.CompilerServices;
using App.Filters;
using ComFactories;
using Configuration;
using FilterHolder;

namespace UltraGauge
{
    /// <summary>
    /// Owns one filter graph at a time: its fields are replaced each time a Build method runs, and
    /// the same instance is registered as the sample grabber's callback so that BufferCB can reach
    /// the project and frame geometry.
    /// </summary>
    public class RenderVideo : ISampleGrabberCB
    {
        // trim tolerance in seconds
        public const double TRIM_VS_SAMPLE_TOLERANCE = .1;

        /// <summary>
        /// Called from BufferCB once per frame with the progress position in seconds, already
        /// shifted by the trim when seeking is used.
        /// </summary>
        public delegate void StreamUpdate(double currentPos);
        /// <summary>
        /// Called once from StartFilterGraph, before the graph runs, with the expected output
        /// length in seconds.
        /// </summary>
        public delegate void VideoStartWrite(double duration);
        public delegate void VideoWriteComplete();

        /// <summary>
        /// Times passed into StartFilterGraph and UpdateInterface, and the project's trim, are in
        /// milliseconds; dividing by this gives seconds.
        /// </summary>
        public const long MILLISECONDS = 1000; // 10 ^ 3
        public const long NANOSECONDS = 1000000000; // 10 ^ 9
        /// <summary>
        /// DirectShow reference time counts 100-nanosecond units, so there are 10^7 per second.
        /// Example: 1500 ms becomes 1500 / 1000 * 10,000,000 = 15,000,000 units.
        /// </summary>
        public const long UNITS = 10000000; // 10 ^ 7
        public const int DEFAULT_FPS = 30;
        public const int OUTPUT_VIDEO_TYPES = 2;

        public const string AVI_FILE_TYPE = "avi";
        public const string WMV_FILE_TYPE = "wmv";

        /* MICROSOFT TIMEBASE FILTER: { 74B02B41-042E-40FE-9F36-64E5CFFF0E01 } */
        const string sMICROSOFT_TIMEBASE_FILTER_GUID = "74B02B41-042E-40FE-9F36-64E5CFFF0E01";

        public const string MP4_MUX_GUID = "B4633EA7-2795-4120-8DB1-55A3B1510B61";

        /* MONOGRAM MPEG MUX FILTER { DD01EDDB-8942-4632-A3FB-4E30A59FF8F2 } */
        const string sMONOGRAM_MPEG4_MUX_FILTER_GUID = "DD01EDDB-8942-4632-A3FB-4E30A59FF8F2";
        const string sTIMECODE_WRITER_FILTER = "9880DD26-C0AE-40D2-A1A1-8A22718297C4";

        /* INFINITE PIN TEE FILTER: { 79DF8A70-E7D5-49DB-ADC4-A4BE0E193AA2 } */
        const string sINFINITE_PIN_TEE_FILTER_GUID = "79DF8A70-E7D5-49DB-ADC4-A4BE0E193AA2";

        /* AVI MUX FILTER: { 1B544C20-FD0B-11CE-8C63-00AA0044B51E } */
        const string sAVI_MUX_FILTER_GUID = "1B544C20-FD0B-11CE-8C63-00AA0044B51E";

        /* H264 DECODER FILTER: { 535FD577-2F68-4FDC-934D-CEB0642D0D33 } */
        public const string H264_DECODER_GUID = "535FD577-2F68-4FDC-934D-CEB0642D0D33";

        /* MUX FILTER: { BC4EB322-771F-4E9F-AF67-37C631ECA107 } */
        const string sMUX_FILTER_GUID = "BC4EB322-771F-4E9F-AF67-37C631ECA107";

        /* MPEG 2 MUX FILTER */
        const string sMPEG2_MUX_FILTER_GUID = "B1B77C00-C3E4-11CF-AF79-00AA00B67A42";

        /* ALMEVO H264 ENCODER: { 669EB16A-BBC0-4416-9909-33C8E1DEC617 } */
        public const string H264_ENCODER_GUID = "669EB16A-BBC0-4416-9909-33C8E1DEC617";

        /* ALMEVO MPEG SPLITTER: { 272D77A0-A852-4851-ADA4-9091FEAD4C86 } */
        const string sALMEVO_MPEG2_DEMUX_FILTER = "272D77A0-A852-4851-ADA4-9091FEAD4C86";

        const string sDIRECT_SPLITTER = "mc_trans_video_colorspace_ds.ax";

        /* ALMEVO H264 ENCODER FILTER: { EDEE9686-1FE3-420D-A7BA-ADC57BD943DB } */
        const string sH264_ENCODER_FILTER_GUID = "EDEE9686-1FE3-420D-A7BA-ADC57BD943DB";

        public const string AAC_AUDIO_ENCODER_GUID = "3584BA08-5B83-4E6A-BC91-4586972AE239";
        /// <summary>
        /// Holds the same class id that BuildMP4AudioGraph writes as a literal when it looks up the
        /// audio decoder, so changing this constant alone does not change that lookup.
        /// </summary>
        public const string AAC_AUDIO_DECODER_GUID = "6AC7C19E-8CA0-4E3D-9A9F-2881DE29E0AC";

        /// <summary>
        /// Holds the same id that SetAspectForMpg2InputMp4Output builds from a literal string; Guid
        /// parsing ignores the case difference.
        /// </summary>
        const string sASPECT_RATIO_PARAM_GUID = "4017B706-7E3E-4cd2-93CB-31F366822D7B";
        const string sAUX_FILTER_GUID = "2BE4D130-6F2E-4B3A-B0BD-E880917238DC";

        const string sPROFILE_ATTRIBUTE = "profile";
        const string sNAME_ATTRIBUTE = "name";

        /// <summary>
        /// IPin.ConnectedTo returns this for a pin with no peer; the pin-scanning methods compare
        /// against it so that an unconnected pin is counted instead of thrown as an error.
        /// </summary>
        private const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);
        /// <summary>
        /// IMediaEvent.GetEvent returns this when its timeout passes with no event queued;
        /// CheckForAsyncEvents treats it as "keep polling" rather than a failure.
        /// </summary>
        private const int E_ABORT = unchecked((int)0x80004004);

        /// <summary>
        /// These sizes are static, so they are shared by every RenderVideo instance;
        /// ConfigurePreview overwrites DestWidth and DestHeight with the grabbed frame size on
        /// every build.
        /// </summary>
        public static int SourceWidth { get; set; }
        public static int SourceHeight { get; set; }
        public static int DestWidth { get; set; }
        public static int DestHeight { get; set; }
        /// <summary>
        /// Ratio of destination to source width. Example: DestWidth 1280 over SourceWidth 640 gives
        /// 2.0; with the static constructor's values of 1 it is 1.0.
        /// </summary>
        public static double XAspect { get { return ((double)DestWidth) / ((double)SourceWidth); } }
        public static double YAspect { get { return ((double)DestHeight) / ((double)SourceHeight); } }

        /// <summary>The interface for the Capture Graph Builder.</summary>
        private ICaptureGraphBuilder2 captureGraphBuilder = null;

        /// <summary>The interface for the Filter Graph Manager.</summary>
        private IFilterGraph2 filterGraphManager = null;

        /// <summary>
        /// Together with videoStarted, arms a one-time check in BufferCB. Stop, Close and
        /// StartFilterGraph set this true, and the first frame afterwards decides whether a seek
        /// offset must be added to the sample times, then clears it.
        /// </summary>
        private bool videoComplete = false;
        /// <summary>
        /// True when BufferCB found that the first sample time lies well before the trim start,
        /// which means sample times restart from zero after the seek and the trim must be added
        /// back for gauge sync.
        /// </summary>
        private bool videoStarted = false;

        /// <summary>The interface to control the DirectShow streams.</summary>
        private IMediaControl mediaControl = null;

        // local filter placed between the source and the encoder
        private IBaseFilter pinTeeFilter = null;

        /// <summary>Filter used to add audio data to the file.</summary>
        private IBaseFilter videoAudioSource = null;

        /// <summary>Filter used to add image data to the file.</summary>
        private IBaseFilter imageSource = null;

        /// <summary>
        /// Backing field for videoCompleteEvent; it is invoked from the background event thread,
        /// not from the thread that started the graph.
        /// </summary>
        private EventHandler videoCompleteDelegate;

        /// <summary>
        /// Replaced by a new grabber on each build; ConfigurePreview reads the media type it
        /// actually connected with.
        /// </summary>
        ISampleGrabber pSampleGrabber;

        /// <summary>
        /// Frame geometry read by ConfigurePreview from the connected format; CopyFrame and
        /// project.DrawGauges both depend on it, so it must be set before the graph runs.
        /// </summary>
        private int VideoWidth = 0;
        private int VideoHeight = 0;
        /// <summary>
        /// Bytes per row of the grabbed buffer, including padding to a multiple of 4.
        /// </summary>
        private int VideoStride = 0;
        // The bitmap each frame is drawn on, made by ConfigurePreview once the frame size is known.
        private Bitmap frameBitmap = null;
        /// <summary>
        /// Holds the whole-second part of the most recent sample time, updated in BufferCB.
        /// </summary>
        private uint previousSecond = 0;
        /// <summary>
        /// Set by either Build method; BufferCB reads the trim, data loggers and gauges from it on
        /// every frame.
        /// </summary>
        private Project project;

        StreamUpdate streamUpdateDelegate;
        VideoWriteComplete writeCompleteDelegate;
        VideoStartWrite videoStartDelegate;
        /// <summary>
        /// Set only by BuildAlmeVoGraph from the graph's seeking capabilities, and false until
        /// then. StartFilterGraph and BufferCB branch on it to choose between seek-based trimming
        /// and gauge-filter trimming.
        /// </summary>
        bool trimByGaugeFilters = false;

        /// <summary>
        /// Starts all four sizes at 1 so XAspect and YAspect return 1.0 before any size is known,
        /// instead of 0.0 / 0.0 giving NaN.
        /// </summary>
        static RenderVideo()
        {
            SourceWidth = 1;
            SourceHeight = 1;
            DestWidth = 1;
            DestHeight = 1;
        }

        /// <summary>
        /// Creates the two gauge filters up front. They only enter a graph when BuildAlmeVoGraph
        /// finds that absolute seeking is unavailable and splices them before the encoders or the
        /// ASF writer inputs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RenderVideo(VideoStartWrite videoStartDelegate, StreamUpdate streamUpdateDelegate, VideoWriteComplete completeDelegate)
        {
            videoAudioSource = (IBaseFilter)new UGaugeFilter();
            imageSource = (IBaseFilter)new UGaugeFilter();

            this.videoStartDelegate = videoStartDelegate;
            this.streamUpdateDelegate = streamUpdateDelegate;
            this.writeCompleteDelegate = completeDelegate;
        }

        #region LoadingRenderFilters

        /// <summary>
        /// Creates the appropriate entries needed for manual loading of a filter.
        /// </summary>
        /// <param name="path">The path for the filter.</param>
        /// <param name="guidString">The GUID for the COM object in the format that is returned by the Guid.ToString function
        /// from the Format "B"</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IBaseFilter CreateLocalComObject(string path, string guidString)
        {
            // A missing path or class id is only traced; LoadFilter is still called with the null
            // value, so any failure surfaces there.
            if (path == null) Trace.WriteLine("Could not find the url in the xml attributes.");
            if (guidString == null) Trace.WriteLine("Could not find the classId in the xml attributes.");
            Trace.WriteLine("path = " + path + ": guidString = " + guidString);

            IClassFactory iClassFactory;
            object filter;
            // Loads the class factory for guidString directly from the .ax file at path, so the
            // filter does not have to be registered with COM.
            iClassFactory = ClassFactories.LoadFilter(path, guidString);
            // Interface id passed to CreateInstance; the returned object is then cast to
            // IBaseFilter, which throws InvalidCastException if the object lacks that interface.
            Guid baseFilterGuid = new Guid("56a86895-0ad4-11ce-b03a-0020af0ba770");
            iClassFactory.CreateInstance(null, ref baseFilterGuid, out filter);

            return (IBaseFilter)filter;
        }

        /// <summary>
        /// Applies XML parameter settings to filters that are already in the graph, matched by
        /// their graph name. Nodes with use set false, and nodes whose name matches no filter in
        /// the graph, are skipped without error.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ConfigureFilter(IGraphBuilder graphBuilder, XPathNodeIterator iterator)
        {
            while (iterator.MoveNext())
            {
                bool use = XMLTools.GetRequiredBoolAttribute(iterator.Current, "use");

                if (use)
                {
                    String name = XMLTools.GetRequiredStringAttribute(iterator.Current, "name");
                    IBaseFilter existingFilter = FilterGraphTools.FindFilterByName(graphBuilder, name);
                    if (existingFilter != null)
                    {
                        FilterXmlHelper.ApplyParameterSettings(iterator.Current, existingFilter);
                    }
                }
            }
        }

        /// <summary>
        /// The HRESULT is checked before the flags change, so a failed stop throws and leaves
        /// videoComplete and videoStarted as they were. On success the flags re-arm the first-frame
        /// trim check in BufferCB for the next run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop()
        {
            int hr = mediaControl.Stop();
            DsError.ThrowExceptionForHR(hr);
            videoComplete = true;
            videoStarted = false;
        }

        #endregion


        #region BuildingGraphs

        /// <summary>
        /// Appends the friendly name of every device in the given category to encoderList. Any
        /// failure, including an empty category, is shown as a warning message box instead of
        /// thrown, and names added before the failure stay in the list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetFilterList(Guid category, IList<string> encoderList)
        {
            try
            {
                int hr;

                // Create the enumerator
                IEnumMoniker enumerator = null;

                // Make an array of monikers to use in pulling filters (only ask for 1 at a time, though)
                IMoniker[] monikers = new IMoniker[1];

                // Get a filter enumerator
                ICreateDevEnum createDevEnum = (ICreateDevEnum)new CreateDevEnum();
                // Zero flags means no CDef filtering options are passed to CreateClassEnumerator.
                CDef enumCreateFlags = 0;

                hr = createDevEnum.CreateClassEnumerator(category, out enumerator, enumCreateFlags);
                DsError.ThrowExceptionForHR(hr);

                // For an empty category CreateClassEnumerator returns S_FALSE, which is a success
                // code and passes ThrowExceptionForHR, with a null enumerator; this check turns
                // that case into the "no encoders" message.
                if (enumerator == null)
                {
                    throw new ApplicationException("No file encoders found!" + Environment.NewLine
                        + "Please install a file encoder to save to video formats.");
                }

                // Walk the monikers
                while (enumerator.Next(monikers.Length, monikers, System.IntPtr.Zero) == 0)
                {
                    IPropertyBag iPropertyBag = null;

                    object bagObj = null;
                    Guid bagGuid = typeof(IPropertyBag).GUID;
                    monikers[0].BindToStorage(null, null, ref bagGuid, out bagObj);
                    iPropertyBag = bagObj as IPropertyBag;

                    hr = iPropertyBag.Read("FriendlyName", out bagObj, null);
                    DsError.ThrowExceptionForHR(hr);

                    String name = bagObj as String;

                    // Two devices that share a friendly name produce a single entry, and names
                    // already in the caller's list are not added again.
                    if (!encoderList.Contains(name))
                    {
                        encoderList.Add(name);
                    }
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Warning: " + e.Message);
            }
        }

        /// <summary>
        /// Builds the graph from the filter loaded by addFilterToBuildGraph as the render source
        /// rather than from an input file. Graph snapshots are saved at each stage when the layout
        /// setting enables them. Any exception is traced with its stack and thrown again to the
        /// caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BuildDataGraph(Project project, VideoProfile videoProfile, string destVideoFileName, double startTime, double endTime)
        {
            try
            {
                int hr;
                Guid eType;

                this.project = project;
                
                filterGraphManager = (IFilterGraph2)new FilterGraph();
                captureGraphBuilder = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
                hr = captureGraphBuilder.SetFiltergraph(filterGraphManager);
                DsError.ThrowExceptionForHR(hr);
                mediaControl = (IMediaControl)filterGraphManager;

                // This filter is the starting point for RenderStream below, so it must be in the
                // graph before any rendering call.
                IBaseFilter aviMuxer = addFilterToBuildGraph();

                // Each SaveGraphFile call in the build methods writes a .GRF snapshot next to the
                // output file only when the layout setting is on, so the graph can be inspected at
                // that stage.
                if (LayoutSettings.Instance().DalteNoDataEnabled()) FilterGraphTools.SaveGraphFile(filterGraphManager, destVideoFileName + "_StartDataGraph.GRF");

                // Adds the configured demuxer and decoder filters plus the tee, which sets
                // pinTeeFilter; that field must be set before the non-resize branch below renders
                // through it.
                AddLocalFilters(destVideoFileName);

                pSampleGrabber = (ISampleGrabber)new SampleGrabber();
                IBaseFilter sampleGrabberFilter = (IBaseFilter)pSampleGrabber;
                // The media type and callback are set before the grabber is connected, so later
                // connections can only reach it with RGB24 video.
                SetupSampleGrabber(pSampleGrabber);

                hr = filterGraphManager.AddFilter(sampleGrabberFilter, "C1F400A0-3F08-11D3-9F0B-006008039E37");
                DsError.ThrowExceptionForHR(hr);

                if (LayoutSettings.Instance().DalteNoDataEnabled()) FilterGraphTools.SaveGraphFile(filterGraphManager, destVideoFileName + "_AfterAddLocal.GRF");

                // Any output type other than WMV goes through an encoder, muxer and file
                // writer taken from the profile. WMV goes to the ASF writer configured
                // from a profile file.
                if (videoProfile.OutputFileType != OgmConvertorVB.ProfileSettings.CT_WMV) // for all but WMV
                {
                    IBaseFilter videoEncoderFilter = videoProfile.GetFilter(VideoProfile.FilterTypes.VideoEncoderFilter);
                    hr = filterGraphManager.AddFilter(videoEncoderFilter, videoProfile.VideoEncoder.ToString());
                    DsError.ThrowExceptionForHR(hr);

                    // The encoder is configured once with base settings before any pins connect,
                    // and again with ConfigureFilter after the video path is wired.
                    videoProfile.ConfigureFilterAsBase(VideoProfile.FilterTypes.VideoEncoderFilter);

                    hr = filterGraphManager.AddFilter(videoProfile.GetAndConfigureFilter(VideoProfile.FilterTypes.MuxerFilter), null);
                    DsError.ThrowExceptionForHR(hr);

                    // With resizing, the stream is rendered from the source through the grabber
                    // into the resizer, and the resizer's first output is joined to the encoder's
                    // first input by hand.
                    if (videoProfile.Resize)
                    {
                        hr = filterGraphManager.AddFilter(videoProfile.GetAndConfigureResizingFilter(), null);
                        DsError.ThrowExceptionForHR(hr); 

                        hr = captureGraphBuilder.RenderStream(null, null, aviMuxer, sampleGrabberFilter, videoProfile.ResizingFilter);
                        DsError.ThrowExceptionForHR(hr);

                        if (LayoutSettings.Instance().DalteNoDataEnabled()) FilterGraphTools.SaveGraphFile(filterGraphManager, destVideoFileName + "_AddedResizeFilter.GRF");

                        FilterGraphTools.ConnectFilters(filterGraphManager,
                            DsFindPin.ByDirection(videoProfile.ResizingFilter, PinDirection.Output, 0),
                            DsFindPin.ByDirection(videoProfile.VideoEncoder, PinDirection.Input, 0), false);
                    }
                    else
                    {
                        // Without resizing, the stream is rendered through the tee into the
                        // encoder, and ConnectVideoEncoderIO then splices the grabber between the
                        // encoder input and whatever fed it. Example: source to tee to encoder
                        // becomes source to tee to grabber to encoder.
                        hr = captureGraphBuilder.RenderStream(null, null, aviMuxer, pinTeeFilter, videoProfile.VideoEncoder); 
                        DsError.ThrowExceptionForHR(hr);

                        ConnectVideoEncoderIO(videoProfile.VideoEncoder, sampleGrabberFilter, 0);
                    }

                    if (LayoutSettings.Instance().DalteNoDataEnabled()) FilterGraphTools.SaveGraphFile(filterGraphManager, destVideoFileName + "_AfterVideoRendering.GRF");

                    videoProfile.ConfigureFilter(VideoProfile.FilterTypes.VideoEncoderFilter);

                    // hook up muxer
                    videoProfile.VideoEncoder.GetClassID(out eType);
                    videoProfile.VideoMuxer.GetClassID(out eType);
                    // Encoder output 0 goes to muxer input 0; the audio branch in BuildAlmeVoGraph
                    // uses muxer input 1.
                    FilterGraphTools.ConnectFilters(filterGraphManager,
                            DsFindPin.ByDirection(videoProfile.VideoEncoder, PinDirection.Output, 0),
                            DsFindPin.ByDirection(videoProfile.VideoMuxer, PinDirection.Input, 0), false);


                    if (LayoutSettings.Instance().DalteNoDataEnabled()) FilterGraphTools.SaveGraphFile(filterGraphManager, destVideoFileName + "_AfterAudioHook.GRF");
                                        
                    if (LayoutSettings.Instance().DalteNoDataEnabled()) FilterGraphTools.SaveGraphFile(filterGraphManager, destVideoFileName + "_AfterAudioRendering.GRF");

                    // configuring the file output
                    IFileSinkFilter fileWriter_SinkFilter = (IFileSinkFilter)videoProfile.FileWriter;
                    // The output path is set on the writer before it is added and connected.
                    fileWriter_SinkFilter.SetFileName(destVideoFileName, null);

                    hr = filterGraphManager.AddFilter(videoProfile.FileWriter, "Dest");
                    DsError.ThrowExceptionForHR(hr);

                    FilterGraphTools.ConnectFilters(filterGraphManager,
                        DsFindPin.ByDirection(videoProfile.VideoMuxer, PinDirection.Output, 0),
                        DsFindPin.ByDirection(videoProfile.FileWriter, PinDirection.Input, 0), false);

                    if (LayoutSettings.Instance().DalteNoDataEnabled()) FilterGraphTools.SaveGraphFile(filterGraphManager, destVideoFileName + "_AfterFileWriter.GRF");
                }
                else  // wmv has to go outside this path because of the win media writer
                {
                    // The grabber takes the source output directly here; the ASF writer is
                    // attached to the grabber's output once the profile exists.
                    FilterGraphTools.ConnectFilters(filterGraphManager,
                        DsFindPin.ByDirection(aviMuxer, PinDirection.Output, 0),
                        DsFindPin.ByDirection(sampleGrabberFilter, PinDirection.Input, 0), true);

                    WindowsMediaLib.IWMProfileManager pProfileManager = null;
                    hr = WindowsMediaLib.WMUtils.WMCreateProfileManager(out pProfileManager);
                    DsError.ThrowExceptionForHR(hr);

                    // The WMV profile XML is read from the Quality folder under the installation
                    // directory, named by the profile's WMVProfileName.
                    String path = PathsProvider.GetInstance().InstallationDirectory() + "\\Quality\\" + videoProfile.WMVProfileName;
                    StreamReader reader = new StreamReader(path);
                    String profileXml = reader.ReadToEnd();

                    IBaseFilter asfWriter;
                    IFileSinkFilter fileWriter_SinkFilter;
                    // SetOutputFileName both creates the ASF writer and adds it to the graph,
                    // returning its file sink interface.
                    hr = captureGraphBuilder.SetOutputFileName(MediaSubType.Asf, destVideoFileName, out asfWriter, out fileWriter_SinkFilter);
                    DsError.ThrowExceptionForHR(hr);

                    WindowsMediaLib.IConfigAsfWriter configWriter = (WindowsMediaLib.IConfigAsfWriter)fileWriter_SinkFilter;

                    WindowsMediaLib.IWMProfile oIWMProfile = null;
                    hr = pProfileManager.LoadProfileByData(profileXml, out oIWMProfile);
                    DsError.ThrowExceptionForHR(hr);

                    // The writer's input pins follow the loaded profile's streams, so the profile
                    // must be applied before connecting to the pin named "Video Input 01".
                    hr = configWriter.ConfigureFilterUsingProfile(oIWMProfile);
                    DsError.ThrowExceptionForHR(hr);

                    reader.Close();

                    if (LayoutSettings.Instance().DalteNoDataEnabled()) FilterGraphTools.SaveGraphFile(filterGraphManager, destVideoFileName + "_AfterWMVConfig.GRF");
                    
                    FilterGraphTools.ConnectFilters(filterGraphManager,
                            DsFindPin.ByDirection(sampleGrabberFilter, PinDirection.Output, 0),
                            DsFindPin.ByName(fileWriter_SinkFilter as IBaseFilter, "Video Input 01"), false);
                }

                // remove extraneous filters from the graph
                RemoveUnusedFilters(filterGraphManager);

                // after everything else.. add it in and save
                if (LayoutSettings.Instance().DalteNoDataEnabled()) FilterGraphTools.SaveGraphFile(filterGraphManager, destVideoFileName + "_EndData.GRF");

                // Must follow all connections, because it reads the grabber's connected media type
                // to size the frame bitmap; GetConnectedMediaType fails on an unconnected grabber.
                ConfigurePreview(pSampleGrabber);

                ConfigSyncInGraph(filterGraphManager);

                if (LayoutSettings.Instance().DalteNoDataEnabled()) FilterGraphTools.SaveGraphFile(filterGraphManager, destVideoFileName + "_EndGraph.GRF");
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error building data graph for writing to file - " + e.Message);
                Trace.WriteLine(e.StackTrace);
                throw e;
            }
        }

        /// <summary>
        /// Wires the audio path by hand between filters already in the graph: splitter output 1 to
        /// the decoder, decoder to audioEncoder, and audioEncoder to muxer input 1. Any exception
        /// returns false so the caller can fall back to RenderStream; connections made before the
        /// failure stay in the graph.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool BuildMP4AudioGraph(IGraphBuilder graphBuilder, IBaseFilter audioEncoder, IBaseFilter muxer)
        {
            try
            {
                /* MPEG SPLITTER */
                IBaseFilter mpegSplitter = FilterGraphTools.FindFilterByClsid(graphBuilder, new Guid("272D77A0-A852-4851-ADA4-9091FEAD4C86"));

                /* AUDIO DECODER */
                IBaseFilter audioDecoder = FilterGraphTools.FindFilterByClsid(graphBuilder, new Guid("6AC7C19E-8CA0-4E3D-9A9F-2881DE29E0AC"));

                // mpg audio -> audio decoder
                FilterGraphTools.ConnectFilters(graphBuilder,
                    DsFindPin.ByDirection(mpegSplitter, PinDirection.Output, 1),
                    DsFindPin.ByDirection(audioDecoder, PinDirection.Input, 0), false);

                // audio decoder -> audio encoder
                FilterGraphTools.ConnectFilters(graphBuilder, DsFindPin.ByDirection(audioDecoder, PinDirection.Output, 0),
                    DsFindPin.ByDirection(audioEncoder, PinDirection.Input, 0), false);

                // audio encoder -> muxer
                FilterGraphTools.ConnectFilters(graphBuilder, DsFindPin.ByDirection(audioEncoder, PinDirection.Output, 0),
                    DsFindPin.ByDirection(muxer, PinDirection.Input, 1), false);

                // Writes the resulting graph to the trace for diagnosis.
                FilterGraphTools.TraceFilterGraph(graphBuilder);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Wires source to splitter, splitter output 0 to the H.264 decoder, then the decoder to
        /// overlayFilter, to colorConverter and to endFilter, each between first pins. Both callers
        /// pass the sample grabber as overlayFilter and the tee as colorConverter. Any exception
        /// returns false, and the caller then falls back to RenderStream.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool BuildMP4VideoGraph(IGraphBuilder graphBuilder, IBaseFilter sourceFilter, IBaseFilter overlayFilter, IBaseFilter colorConverter, IBaseFilter endFilter)
        {
            try
            {
                /* MPEG SPLITTER */
                IBaseFilter mpegSplitter = FilterGraphTools.FindFilterByClsid(graphBuilder, new Guid("272D77A0-A852-4851-ADA4-9091FEAD4C86"));

                /* H264 DECODER */
                IBaseFilter h264Filter = FilterGraphTools.FindFilterByClsid(graphBuilder, new Guid("6CB20241-DB9A-45F4-8377-48F0772E3F19"));

                // source -> mpg splitter
                FilterGraphTools.ConnectFilters(graphBuilder,
                    DsFindPin.ByDirection(sourceFilter, PinDirection.Output, 0),
                    DsFindPin.ByDirection(mpegSplitter, PinDirection.Input, 0), false);

                // mpg video -> h264 decoder
                FilterGraphTools.ConnectFilters(graphBuilder,
                    DsFindPin.ByDirection(mpegSplitter, PinDirection.Output, 0),
                    DsFindPin.ByDirection(h264Filter, PinDirection.Input, 0), false);

                // The decoder's output feeds the overlay filter, which in both callers is the
                // sample grabber that draws the gauges.
                FilterGraphTools.ConnectFilters(graphBuilder,
                    DsFindPin.ByDirection(h264Filter, PinDirection.Output, 0),
                    DsFindPin.ByDirection(overlayFilter, PinDirection.Input, 0), false);

                // sample grabber -> color space converter
                FilterGraphTools.ConnectFilters(graphBuilder,
                    DsFindPin.ByDirection(overlayFilter, PinDirection.Output, 0),
                    DsFindPin.ByDirection(colorConverter, PinDirection.Input, 0), false);

                // color space converter -> end filter
                FilterGraphTools.ConnectFilters(graphBuilder,
                    DsFindPin.ByDirection(colorConverter, PinDirection.Output, 0),
                    DsFindPin.ByDirection(endFilter, PinDirection.Input, 0), false);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the graph from the project's input file through a file source. The outline
        /// matches BuildDataGraph, with audio encoding added and an audio pin routed to the ASF
        /// writer for WMV. It ends by choosing how the trim will be applied. Errors are traced and
        /// thrown again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BuildAlmeVoGraph(Project project, VideoProfile videoProfile, string destVideoFileName, double startTime, double endTime)
        {
            try
            {
                int hr;
                Guid eType;
                IFileSinkFilter fileWriter_SinkFilter = null;

                this.project = project;

                // Instantiate the graph
                filterGraphManager = (IFilterGraph2)new FilterGraph();
                captureGraphBuilder = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
                hr = captureGraphBuilder.SetFiltergraph(filterGraphManager);
                DsError.ThrowExceptionForHR(hr);
                mediaControl = (IMediaControl)filterGraphManager;

                #region add input filter and complete if using using

                IBaseFilter splitterFilter;
                // The async reader is both the file source and the filter passed around as
                // splitterFilter; the real splitter comes from the configured demuxer filters.
                IFileSourceFilter asyncReader = (IFileSourceFilter)new AsyncReader();
                splitterFilter = (IBaseFilter)asyncReader;

                hr = filterGraphManager.AddFilter(asyncReader as IBaseFilter, "FileSource");
                DsError.ThrowExceptionForHR(hr);

                // Loading the project's input file fixes the source's output type, so it comes
                // before any connection.
                hr = asyncReader.Load(this.project.VideoInputFile, null);
                DsError.ThrowExceptionForHR(hr);

                if (LayoutSettings.Instance().DalteNoDataEnabled()) FilterGraphTools.SaveGraphFile(filterGraphManager, destVideoFileName + "_StartMain.GRF");

                #endregion

                AddLocalFilters(destVideoFileName);

                pSampleGrabber = (ISampleGrabber)new SampleGrabber();
                IBaseFilter sampleGrabberFilter = (IBaseFilter)pSampleGrabber;
                SetupSampleGrabber(pSampleGrabber);

                hr = filterGraphManager.AddFilter(sampleGrabberFilter, "C1F400A0-3F08-11D3-9F0B-006008039E37");
                DsError.ThrowExceptionForHR(hr);

                if (LayoutSettings.Instance().DalteNoDataEnabled()) FilterGraphTools.SaveGraphFile(filterGraphManager, destVideoFileName + "_AfterMain.GRF");

                if (videoProfile.OutputFileType != OgmConvertorVB.ProfileSettings.CT_WMV) // for all but WMV
                {
                    IBaseFilter videoEncoderFilter = videoProfile.GetFilter(VideoProfile.FilterTypes.VideoEncoderFilter);
                    hr = filterGraphManager.AddFilter(videoEncoderFilter, videoProfile.VideoEncoder.ToString());
                    DsError.ThrowExceptionForHR(hr);

                    videoProfile.ConfigureFilterAsBase(VideoProfile.FilterTypes.VideoEncoderFilter);

                    // The audio encoder is added even when the audio path is later built by
                    // RenderStream; an unconnected one is removed by RemoveUnusedFilters.
                    hr = filterGraphManager.AddFilter(videoProfile.GetAndConfigureFilter(VideoProfile.FilterTypes.AudioEncoderFilter),
                        videoProfile.AudioEncoder.ToString());
                    DsError.ThrowExceptionForHR(hr);

                    hr = filterGraphManager.AddFilter(videoProfile.GetAndConfigureFilter(VideoProfile.FilterTypes.MuxerFilter), null);
                    DsError.ThrowExceptionForHR(hr);

                    // The compare is case-insensitive through ToUpper, so ".mpg" matches, while
                    // ".mpeg" does not.
                    string ext = System.IO.Path.GetExtension(project.VideoInputFile).ToUpper();
                    if (ext == ".MPG")
                    {
                        // Encoder names are compared exactly, so only these two names get the
                        // aspect parameter set; other encoders keep their own settings.
                        if (videoProfile.VideoEncoderName == "Mpg2-Mp4")
                        {
                            SetAspectForMpg2InputMp4Output(videoProfile.VideoEncoder);
                        }
                        else if (videoProfile.VideoEncoderName == "Mpg2-Mpg2")
                        {
                            SetAspectForMpg2InputMpg2Output(videoProfile.VideoEncoder);
                        }
                    }


                    if (videoProfile.Resize)
                    {
                        hr = filterGraphManager.AddFilter(videoProfile.GetAndConfigureResizingFilter(), null);
                        DsError.ThrowExceptionForHR(hr);

                        // Tries the explicit splitter and decoder chain first and renders
                        // automatically only when that returns false.
                        if (!BuildMP4VideoGraph(filterGraphManager, splitterFilter, sampleGrabberFilter,
                            pinTeeFilter, videoProfile.ResizingFilter))
                        {
                            hr = captureGraphBuilder.RenderStream(null, null, splitterFilter, sampleGrabberFilter, videoProfile.ResizingFilter);
                            DsError.ThrowExceptionForHR(hr);
                        }

                        if (LayoutSettings.Instance().DalteNoDataEnabled()) FilterGraphTools.SaveGraphFile(filterGraphManager, destVideoFileName + "_AddedResizeFilter.GRF");

                        FilterGraphTools.ConnectFilters(filterGraphManager,
                            DsFindPin.ByDirection(videoProfile.ResizingFilter, PinDirection.Output, 0),
                            DsFindPin.ByDirection(videoProfile.VideoEncoder, PinDirection.Input, 0), false);
                    }
                    else
                    {
                        if (!BuildMP4VideoGraph(filterGraphManager, splitterFilter, sampleGrabberFilter,
                            pinTeeFilter, videoProfile.VideoEncoder))
                        {
                            hr = captureGraphBuilder.RenderStream(null, null, splitterFilter, pinTeeFilter, videoProfile.VideoEncoder);
                            DsError.ThrowExceptionForHR(hr);

                            ConnectVideoEncoderIO(videoProfile.VideoEncoder, sampleGrabberFilter, 0);
                        }
                    }

                    if (LayoutSettings.Instance().DalteNoDataEnabled()) FilterGraphTools.SaveGraphFile(filterGraphManager, destVideoFileName + "_AfterVideoRendering.GRF");

                    videoProfile.ConfigureFilter(VideoProfile.FilterTypes.VideoEncoderFilter);

                    // hook up muxer
                    videoProfile.VideoEncoder.GetClassID(out eType);
                    videoProfile.VideoMuxer.GetClassID(out eType);
                    FilterGraphTools.ConnectFilters(filterGraphManager,
                            DsFindPin.ByDirection(videoProfile.VideoEncoder, PinDirection.Output, 0),
                            DsFindPin.ByDirection(videoProfile.VideoMuxer, PinDirection.Input, 0), false);


                    if (LayoutSettings.Instance().DalteNoDataEnabled()) FilterGraphTools.SaveGraphFile(filterGraphManager, destVideoFileName + "_AfterVideoHook.GRF");
                    
                    // With no audio encoder in the profile no audio path is built, and the output
                    // holds video only.
                    if (videoProfile.AudioEncoder != null)
                    {
                        if (!BuildMP4AudioGraph(filterGraphManager, videoProfile.AudioEncoder, videoProfile.VideoMuxer))
                        {
                            // Fallback when the explicit audio chain fails: the graph builder
                            // chooses the filters between the source and the audio encoder, then
                            // continues on to the muxer.
                            hr = captureGraphBuilder.RenderStream(null, null, splitterFilter, videoProfile.AudioEncoder, videoProfile.VideoMuxer);
                        }
                        videoProfile.AudioEncoder.GetClassID(out eType);
                    }

                    if (LayoutSettings.Instance().DalteNoDataEnabled()) FilterGraphTools.SaveGraphFile(filterGraphManager, destVideoFileName + "_AfterAudioRendering.GRF");

                    // configuring the file output
                    IFileSinkFilter fileWriterSink = (IFileSinkFilter)videoProfile.FileWriter;
                    fileWriterSink.SetFileName(destVideoFileName, null);

                    hr = filterGraphManager.AddFilter(videoProfile.FileWriter, "Dest");
                    DsError.ThrowExceptionForHR(hr);

                    FilterGraphTools.ConnectFilters(filterGraphManager,
                        DsFindPin.ByDirection(videoProfile.VideoMuxer, PinDirection.Output, 0),
                        DsFindPin.ByDirection(videoProfile.FileWriter, PinDirection.Input, 0), false);

                    if (LayoutSettings.Instance().DalteNoDataEnabled()) FilterGraphTools.SaveGraphFile(filterGraphManager, destVideoFileName + "_AfterFileWriter.GRF");
                }
                else  // wmv has to go outside this path because of the win media writer
                {
                    FilterGraphTools.ConnectFilters(filterGraphManager,
                        DsFindPin.ByDirection(splitterFilter, PinDirection.Output, 0),
                        DsFindPin.ByDirection(sampleGrabberFilter, PinDirection.Input, 0), true);

                    WindowsMediaLib.IWMProfileManager pProfileManager = null;
                    hr = WindowsMediaLib.WMUtils.WMCreateProfileManager(out pProfileManager);
                    DsError.ThrowExceptionForHR(hr);

                    String path = PathsProvider.GetInstance().InstallationDirectory() + "\\Quality\\" + videoProfile.WMVProfileName;
                    StreamReader reader = new StreamReader(path);
                    String profileXml = reader.ReadToEnd();

                    IBaseFilter asfWriter;
                    hr = captureGraphBuilder.SetOutputFileName(MediaSubType.Asf, destVideoFileName, out asfWriter, out fileWriter_SinkFilter);
                    DsError.ThrowExceptionForHR(hr);

                    WindowsMediaLib.IConfigAsfWriter configWriter = (WindowsMediaLib.IConfigAsfWriter)fileWriter_SinkFilter;

                    WindowsMediaLib.IWMProfile oIWMProfile = null;
                    hr = pProfileManager.LoadProfileByData(profileXml, out oIWMProfile);
                    DsError.ThrowExceptionForHR(hr);

                    hr = configWriter.ConfigureFilterUsingProfile(oIWMProfile);
                    DsError.ThrowExceptionForHR(hr);

                    reader.Close();

                    if (LayoutSettings.Instance().DalteNoDataEnabled()) FilterGraphTools.SaveGraphFile(filterGraphManager, destVideoFileName + "_AfterWMVConfig.GRF");

                    FilterGraphTools.ConnectFilters(filterGraphManager,
                            DsFindPin.ByDirection(sampleGrabberFilter, PinDirection.Output, 0),
                            DsFindPin.ByName(fileWriter_SinkFilter as IBaseFilter, "Video Input 01"), false);

                    // Finds an audio output pin on a filter fed directly by the source, such as a
                    // splitter's audio pin, so the ASF writer also receives audio.
                    IPin splitterOutPin = FindSplitterOutPin(filterGraphManager, MediaType.Audio, splitterFilter);

                    FilterGraphTools.ConnectFilters(filterGraphManager,
                        splitterOutPin,
                       DsFindPin.ByName(fileWriter_SinkFilter as IBaseFilter, "Audio Input 01"), true);
                }

                // remove extraneous filters from the graph
                RemoveUnusedFilters(filterGraphManager);

                // after everything else.. add it in and save
                if (LayoutSettings.Instance().DalteNoDataEnabled()) FilterGraphTools.SaveGraphFile(filterGraphManager, destVideoFileName + "_EndMainGraph.GRF");

                ConfigurePreview(pSampleGrabber);

                ConfigSyncInGraph(filterGraphManager);

                // Capabilities are queried only once the graph is complete, because they depend on
                // the filters actually connected.
                IMediaSeeking IMseek = (IMediaSeeking)filterGraphManager;

                AMSeekingSeekingCapabilities pCapabilities;
                IMseek.GetCapabilities(out pCapabilities);            

                // When the graph reports no absolute seeking, the trim cannot be applied by
                // SetPositions. Instead the two gauge filters are spliced into the stream and
                // given the interval themselves. trimByGaugeFilters records that choice for
                // StartFilterGraph and BufferCB, which then skip the seek and trim arithmetic.
                if ((pCapabilities & AMSeekingSeekingCapabilities.CanSeekAbsolute) != AMSeekingSeekingCapabilities.CanSeekAbsolute)
                {
                    trimByGaugeFilters = true;

                    if (videoProfile.OutputFileType != OgmConvertorVB.ProfileSettings.CT_WMV) // for all but WMV
                    {
                        // Puts videoAudioSource before encoder input 0 and imageSource before
                        // audio encoder input 0, each holding the trim interval.
                        UpdateInterface(videoProfile.VideoEncoder, 0, videoAudioSource, startTime, endTime);
                        UpdateInterface(videoProfile.AudioEncoder, 0, imageSource, startTime, endTime);
                    }
                    else
                    {
                        // For WMV the gauge filters sit before the ASF writer's inputs 0 and 1
                        // instead, because no separate encoder filters are in this path.
                        UpdateInterface(fileWriter_SinkFilter as IBaseFilter, 0, videoAudioSource, startTime, endTime);
                        UpdateInterface(fileWriter_SinkFilter as IBaseFilter, 1, imageSource, startTime, endTime);
                    }
                }
                else
                {
                    trimByGaugeFilters = false;
                }

                if (LayoutSettings.Instance().DalteNoDataEnabled()) FilterGraphTools.SaveGraphFile(filterGraphManager, destVideoFileName + "_EndMainGraphUpdateSource.GRF");
            
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error building almevo graph = " + e.Message);
                Trace.WriteLine(e.StackTrace);
                throw e;
            }
        }

        /// <summary>
        /// Pin-based splice: adds gaugeFilter to the graph, sets its interval, then joins inputPin
        /// to the gauge's input and the gauge's output to inputPin's former peer. Reconnection
        /// errors are traced and swallowed, so the caller carries on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateInterface(IPin inputPin, IBaseFilter gaugeFilter, double startTime, double endTime)
        {
            PinInfo pi;

            int hr = filterGraphManager.AddFilter(gaugeFilter, "UGAUGE SOURCE");
            DsError.ThrowExceptionForHR(hr);

            IUGaugeFilter iugaugeFilter = (IUGaugeFilter)gaugeFilter;
            // Milliseconds are converted to seconds and then to reference time. Example: startTime
            // 2500 gives 2.5 s and then 25,000,000 units; any fraction of a unit is truncated by
            // the cast to long.
            iugaugeFilter.SetInterval((long)((startTime / MILLISECONDS) * UNITS), (long)((endTime/MILLISECONDS)*UNITS));

            inputPin.QueryPinInfo(out pi);

            try
            {
                if (inputPin != null)
                {
                    IPin connectedPin;

                    hr = inputPin.ConnectedTo(out connectedPin);
                    DsError.ThrowExceptionForHR(hr);

                    hr = connectedPin.Disconnect();
                    DsError.ThrowExceptionForHR(hr);

                    hr = inputPin.Disconnect();

                    connectedPin.QueryPinInfo(out pi);

                    FilterGraphTools.ConnectFilters(filterGraphManager, inputPin, DsFindPin.ByDirection(gaugeFilter, PinDirection.Input, 0), false);
                    FilterGraphTools.ConnectFilters(filterGraphManager, DsFindPin.ByDirection(gaugeFilter, PinDirection.Output, 0), connectedPin, false);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.StackTrace);
                System.Diagnostics.Trace.WriteLine("Warning updating" + e.ToString()); 
            }
            finally
            {
                DsUtils.FreePinInfo(pi);
            }
        }

        /// <summary>
        /// Filter-based splice: adds gaugeFilter and sets its interval, then lets
        /// ConnectVideoEncoderIO reconnect around input inIndex of downstreamFilter. Unlike the pin
        /// overload, a reconnection failure is thrown again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateInterface(IBaseFilter downstreamFilter, int inIndex, IBaseFilter gaugeFilter, double startTime, double endTime)
        {
            int hr;

            hr = filterGraphManager.AddFilter(gaugeFilter, "UGAUGE SOURCE");
            DsError.ThrowExceptionForHR(hr);

            IUGaugeFilter iugaugeFilter = (IUGaugeFilter)gaugeFilter;
            iugaugeFilter.SetInterval((long)((startTime / MILLISECONDS) * UNITS), (long)((endTime / MILLISECONDS) * UNITS));
            
            // Splices gaugeFilter between downstreamFilter's input pin at inIndex and whatever
            // currently feeds that pin. The gauge filter must already be in the graph, which the
            // AddFilter above ensures.
            ConnectVideoEncoderIO(downstreamFilter, gaugeFilter, inIndex);
        }

        #endregion

        #region Filter Graph Operations

        /// <summary>
        /// Arms the first-frame trim check, applies the trim by seeking unless gauge filters handle
        /// it, reports the expected duration, then starts the event thread and runs the graph. This
        /// must follow a successful Build call, because it casts filterGraphManager.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartFilterGraph(double videoStart, double videoStop)
        {
            videoComplete = true;
            videoStarted = false;

            IMediaSeeking IMseek = (IMediaSeeking)filterGraphManager;

            int hr;
            double durationAsDouble = 0;

            if (trimByGaugeFilters)
            {
                // With gauge-filter trimming the reported duration is videoStop converted to
                // seconds; videoStart is not subtracted in this branch.
                durationAsDouble = videoStop / MILLISECONDS;
            }
            else
            {
                #region UsingSeekValues
                // Example: start 10,000 ms and stop 70,000 ms give a 60 s duration, and the
                // positions become 100,000,000 and 700,000,000 units.
                durationAsDouble = (videoStop - videoStart) / MILLISECONDS;

                videoStart = videoStart * UNITS/MILLISECONDS;
                videoStop = videoStop * UNITS/MILLISECONDS;

                // Both positions are absolute in reference time; a failing HRESULT throws before
                // the delegate is called or the graph runs.
                hr = IMseek.SetPositions((DsLong)(long)videoStart, AMSeekingSeekingFlags.AbsolutePositioning,
                    (DsLong)(long)videoStop, AMSeekingSeekingFlags.AbsolutePositioning);
                DsError.ThrowExceptionForHR(hr);
                #endregion
            }

            videoStartDelegate(durationAsDouble);

            // The event thread starts before Run, so completion is watched from the moment the
            // graph starts.
            SetupNotifications();
        }

        #region EventHandling

        /// <summary>
        /// Add and remove are synchronized on the instance, so handlers can be attached from any
        /// thread while the event thread may raise the event.
        /// </summary>
        public event EventHandler videoCompleteEvent
        {
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
            add { videoCompleteDelegate += value; }
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
            remove { videoCompleteDelegate -= value; }
        }
        #endregion

        /// <summary>
        /// Unlike Stop, the HRESULT of the stop here is not checked. All filters are then removed
        /// and the flags re-armed, so the instance needs a new Build call before it can run again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        { 
            mediaControl.Stop();

            ReleaseInterfaces();

            videoComplete = true;
            videoStarted = false;
        }

        /// <summary>
        /// Removes every filter from the current graph; a failure is traced under this method's
        /// name and thrown again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReleaseInterfaces()
        {
            try
            {
                FilterGraphTools.RemoveAllFilters(filterGraphManager); 
            }
            catch (Exception e)
            {
                System.Reflection.MethodBase method = System.Reflection.MethodBase.GetCurrentMethod();
                Trace.WriteLine(method.Name + " failed to release stencil interfaces.");
                throw e;
            }
        }

        /// <summary>
        /// Adds the demuxer, video decoder and audio decoder filters described in the layout
        /// settings, then loads a timecode writer and two tee instances from the filters folder,
        /// each .ax file named by its class id. The AddFilter results in this method are not
        /// checked, and filters left unconnected are later removed by RemoveUnusedFilters.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void AddLocalFilters(string destFilename)
        {
            AddFilterToGraph(filterGraphManager, LayoutSettings.Instance().DeMuxerFilterNodes());
            AddFilterToGraph(filterGraphManager, LayoutSettings.Instance().VideoDecoderFilterNodes());
            AddFilterToGraph(filterGraphManager, LayoutSettings.Instance().AudioDecoderFilterNodes());
           
            string existingFilePath = LayoutSettings.Instance().RootDirectory() + "\\filters\\";
            IBaseFilter pDShowInputSource = CreateLocalComObject(existingFilePath + sTIMECODE_WRITER_FILTER + ".ax", sTIMECODE_WRITER_FILTER);
            filterGraphManager.AddFilter(pDShowInputSource, sTIMECODE_WRITER_FILTER);

            // pinTeeFilter is kept, because later steps splice it into the video path.
            pinTeeFilter = CreateLocalComObject(existingFilePath + sINFINITE_PIN_TEE_FILTER_GUID + ".ax", sINFINITE_PIN_TEE_FILTER_GUID);
            filterGraphManager.AddFilter(pinTeeFilter, sINFINITE_PIN_TEE_FILTER_GUID);
            
            pDShowInputSource = CreateLocalComObject(existingFilePath + sINFINITE_PIN_TEE_FILTER_GUID + ".ax", sINFINITE_PIN_TEE_FILTER_GUID);
            filterGraphManager.AddFilter(pDShowInputSource, sINFINITE_PIN_TEE_FILTER_GUID);
        }

        #region SampleGrabberMethods

        /// <summary>
        /// Runs once per frame on a streaming thread. It works out the gauge time and the progress
        /// time for the frame, copies the frame into frameBitmap, sets the synced data loggers,
        /// draws the gauges and copies the pixels back into the buffer. It returns 0 so streaming
        /// continues.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        int ISampleGrabberCB.BufferCB(double sampleTime, IntPtr pBuffer, int BufferLen)
        {
            // Truncates to whole seconds; for example 12.7 becomes 12.
            uint currentSecond = (uint)sampleTime;
            
            double syncTime = 0;
            double progressTime = 0;

            // With gauge filters doing the trim, no seek offset applies, so sample time is both
            // the progress time and the gauge time.
            if (trimByGaugeFilters)
            {
                progressTime = sampleTime;
                syncTime = 0;
            }
            else
            {
                #region UsingSeekValues

                // Example: VideoStartTrim is 30,000 ms, which is 30 s, and the first sample time
                // is 0.0. Then 30 minus 0 exceeds 0.1, so videoStarted is set and 30 s is added to
                // later sample times. If the first sample came at 30.0, the difference would be 0
                // and no offset is added.
                if (videoComplete)
                {
                    if (((project.VideoStartTrim / MILLISECONDS) - sampleTime) > TRIM_VS_SAMPLE_TOLERANCE)
                    {
                        videoStarted = true;
                    }
                    videoComplete = false;
                }

                if (videoStarted)
                {
                    // Adds the trim start to sample times for gauges and data lookup, so they
                    // follow source-file time when samples restart from zero after the seek.
                    syncTime = (project.VideoStartTrim / MILLISECONDS);
                    progressTime = sampleTime;
                }
                else
                {
                    // Sample times already follow source time here, so progress is measured from
                    // the trim start. Example: sample 45 s with a 30 s trim reports 15 s.
                    progressTime = sampleTime - (project.VideoStartTrim / MILLISECONDS);
                }

                #endregion
            }

            if (currentSecond != previousSecond)
            {
                previousSecond = currentSecond;
            }

            // The frame is drawn on in a bitmap that owns its memory (GDI+ under Mono cannot draw on
            // one over the caller's buffer): copied in, then back. Every pixel is copied in, so the
            // one bitmap serves every frame.
            Bitmap bmp = frameBitmap;
            CopyFrame(bmp, pBuffer, true);

            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bmp))
            {
                ImageManager.SetGraphicsOptions(graphics);
              
                //load sync data profiles here
                foreach (DataProfile dataLogger in project.DataLoggerList)
                {
                    if (dataLogger.Synced)
                    {
                        dataLogger.CurrentTime = dataLogger.GetVideoTimeValue(sampleTime+syncTime);
                    }
                }

                // Gauges are drawn at the frame's own size, read in ConfigurePreview, and at the
                // synced time.
                project.DrawGauges(graphics, VideoWidth, VideoHeight, sampleTime+syncTime, true);
            }
            // Copies the drawn pixels back into the buffer supplied for the frame.
            CopyFrame(bmp, pBuffer, false);

            // Reports progress after the frame has been written back.
            streamUpdateDelegate(progressTime);
            return 0;
        }
        
        /// <summary>Copies the frame's rows into the bitmap, or (toBitmap false) the bitmap's back.</summary>
        private void CopyFrame(Bitmap bmp, IntPtr pBuffer, bool toBitmap)
        {
            // Locks the whole frame: write-only while filling the bitmap, read-only while reading
            // it back. The bitmap is unlocked after the copy.
            System.Drawing.Imaging.BitmapData data = bmp.LockBits(new Rectangle(0, 0, VideoWidth, VideoHeight),
                toBitmap ? System.Drawing.Imaging.ImageLockMode.WriteOnly : System.Drawing.Imaging.ImageLockMode.ReadOnly, bmp.PixelFormat);
            // The buffer's stride and the bitmap's stride can differ, so rows go one at a time
            // through a managed array of VideoStride bytes, and row y of the buffer maps to row y
            // of the bitmap. Example: a 642-pixel frame at 24 bits copies 1928 bytes per row.
            byte[] row = new byte[VideoStride];
            for (int y = 0; y < VideoHeight; y++)
            {
                Marshal.Copy(toBitmap ? pBuffer + y * VideoStride : data.Scan0 + y * data.Stride, row, 0, row.Length);
                Marshal.Copy(row, 0, toBitmap ? data.Scan0 + y * data.Stride : pBuffer + y * VideoStride, row.Length);
            }
            bmp.UnlockBits(data);
        }

        /// <summary>
        /// Not used for frame processing: SetupSampleGrabber selects BufferCB, and this only
        /// returns 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        int ISampleGrabberCB.SampleCB(double SampleTime, IMediaSample pSample)
        {
            return 0;
        }

        /// <summary>
        /// Reads the width, height and bit depth of the grabber's connected format into the frame
        /// fields and static destination sizes, and creates a matching 24-bit bitmap. It needs a
        /// connected grabber and a VideoInfo format, and throws otherwise.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ConfigurePreview(ISampleGrabber sampGrabber)
        {
            int hr;

            AMMediaType mediaType = new AMMediaType();

            // Get the output format size
            hr = sampGrabber.GetConnectedMediaType(mediaType);
            DsError.ThrowExceptionForHR(hr);

            // Only a VideoInfo header with a format block can be read below; any other format type
            // throws NotSupportedException.
            if ((mediaType.formatType != FormatType.VideoInfo) || (mediaType.formatPtr == IntPtr.Zero))
            {
               throw new NotSupportedException("Unknown Grabber Media Format");
            }

           // Get the image properties from the SampleGrabber results
            VideoInfoHeader videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(mediaType.formatPtr, typeof(VideoInfoHeader));
            VideoWidth = videoInfoHeader.BmiHeader.Width;
            VideoHeight = videoInfoHeader.BmiHeader.Height;
            // Bytes per row from width and bit depth, padded to a multiple of 4 as the rows come.
            // Example: 642 pixels at 24 bits gives 642 * 3 = 1926, padded to 1928. This matches the
            // RGB24 type requested in SetupSampleGrabber.
            VideoStride = (VideoWidth * (videoInfoHeader.BmiHeader.BitCount / 8) + 3) & ~3;
            // The destination sizes shared by every instance change on each build, which also
            // changes XAspect and YAspect.
            DestWidth = VideoWidth;
            DestHeight = VideoHeight;
            // A bitmap left from an earlier build is disposed before it is replaced.
            if (frameBitmap != null) frameBitmap.Dispose();
            frameBitmap = new Bitmap(VideoWidth, VideoHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            // Frees the format block that GetConnectedMediaType allocated.
            DsUtils.FreeAMMediaType(mediaType);
            mediaType = null;
        }

        /// <summary>
        /// Limits the grabber to RGB24 video and registers this object as its callback. It must run
        /// before the grabber is connected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void SetupSampleGrabber(ISampleGrabber sampGrabber)
        {
            int hr;

             // Set the media type to Video/RBG24
            AMMediaType mediaType = new AMMediaType();
            mediaType.majorType = MediaType.Video;
            mediaType.subType = MediaSubType.RGB24;
            mediaType.formatType = FormatType.VideoInfo;
            // Forces RGB24 so that BufferCB can copy each buffer as Format24bppRgb. The grabber
            // only accepts connections that can deliver that type.
            hr = sampGrabber.SetMediaType(mediaType);
            DsError.ThrowExceptionForHR(hr);

            // SetMediaType keeps the grabber's own copy of the type, so the local type can be
            // freed.
            DsUtils.FreeAMMediaType(mediaType);
            mediaType = null;

            // The value 1 selects BufferCB; 0 would select SampleCB.
            hr = sampGrabber.SetCallback(this, 1);
            DsError.ThrowExceptionForHR(hr);
        }
        #endregion

        /// <summary>
        /// Starts the background event thread and then runs the graph. As a background thread it
        /// does not keep the process alive, and a failing Run throws after the thread has started.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetupNotifications()
        {
            int hr;

            Thread eventThread = new Thread(new ThreadStart(CheckForAsyncEvents));
            eventThread.Name = "Video Rendering Events Thread";
            eventThread.IsBackground = true;
            eventThread.Start();

            hr = mediaControl.Run();
            DsError.ThrowExceptionForHR(hr);
        }

        #endregion

        #region CaptureStateFunctions

        /// <summary>
        /// Adds the image and audio filters to the given graph.
        /// </summary>
        /// <param name="graphBuilder">The IGraphBuilder interface of the graph to build.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddLocalAlmeVoFilters(IGraphBuilder graphBuilder)
        {
            XPathNodeIterator filterIterator;

            filterIterator = LayoutSettings.Instance().DeMuxerFilterNodes();
            AddFilterToGraph(graphBuilder, filterIterator);

            filterIterator = LayoutSettings.Instance().VideoDecoderFilterNodes();
            AddFilterToGraph(graphBuilder, filterIterator);

            filterIterator = LayoutSettings.Instance().AudioDecoderFilterNodes();
            AddFilterToGraph(graphBuilder, filterIterator);

            String path = LayoutSettings.Instance().RootDirectory() + "\\filters\\";
            IBaseFilter encoderFilter = CreateLocalComObject(path + H264_ENCODER_GUID + ".ax", "669EB16A-BBC0-4416-9909-33C8E1DEC617");
            graphBuilder.AddFilter(encoderFilter, "AlmeVo AVC / H.264 Encoder");

            encoderFilter = CreateLocalComObject(path + H264_ENCODER_GUID + ".ax", "669EB16A-BBC0-4416-9909-33C8E1DEC617");
            graphBuilder.AddFilter(pinTeeFilter, "AlmeVo AVC / H.264 Encoder 2");

            encoderFilter = CreateLocalComObject(path + H264_ENCODER_GUID + ".ax", "669EB16A-BBC0-4416-9909-33C8E1DEC617");
            graphBuilder.AddFilter(encoderFilter, "AlmeVo AVC / H.264 Encoder");
            GC.SuppressFinalize(graphBuilder);
        }

        // remove a particular filter from a filtergraph
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveFilter(IGraphBuilder graphBuilder, Guid filterToRemoveGuid)
        {
            int hr = 0;
            IEnumFilters enumFilters;
            ArrayList foundFilters = new ArrayList();

            if (graphBuilder == null)
            {
                // A null graph throws ArgumentNullException before anything is enumerated.
                throw new ArgumentNullException("Unexpected null value: filterGraph");
            }

            hr = graphBuilder.EnumFilters(out enumFilters);
            DsError.ThrowExceptionForHR(hr);
            try
            {
                IBaseFilter[] filter = new IBaseFilter[1];
                while (enumFilters.Next(filter.Length, filter, IntPtr.Zero) == 0)
                {
                    Guid filterGuid;
                    filter[0].GetClassID(out filterGuid);
                    if (filterToRemoveGuid == filterGuid)
                    {
                        foundFilters.Add(filter[0]);
                    }
                }
            }
            finally
            {
                // The enumerator is released even if reading a class id throws.
                if (Marshal.IsComObject(enumFilters)) Marshal.ReleaseComObject(enumFilters);
            }

            foreach (IBaseFilter filter in foundFilters)
            {
                // The RemoveFilter result is not checked, and the filter's runtime wrapper is
                // released right after removal.
                hr = graphBuilder.RemoveFilter(filter);
                if (Marshal.IsComObject(filter)) Marshal.ReleaseComObject(filter);
            }
        }

        // ************************************************************************
        /// <summary>
        /// Removes every filter that has no connected pins from the given graph.
        /// </summary>
        /// <param name="graph">The graph that should be inspected.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveUnusedFiltersAndReleaseCOM(IFilterGraph graph)
        {
            IEnumFilters ppEnum;
            IBaseFilter[] filters = new IBaseFilter[1];
            ArrayList toBeReleased = new ArrayList();
            int hr;
            int connectedPinCount = 0;

            hr = graph.EnumFilters(out ppEnum);
            while (ppEnum.Next(1, filters, System.IntPtr.Zero) == 0)
            {
                IEnumPins pinEnum;
                IPin[] ppPins = new IPin[1];

                hr = filters[0].EnumPins(out pinEnum);
                DsError.ThrowExceptionForHR(hr);

                FilterInfo ppFI;
                filters[0].QueryFilterInfo(out ppFI);

                Console.WriteLine("filterInfo = " + ppFI.achName + ".");

                connectedPinCount = 0;

                while (pinEnum.Next(1, ppPins, System.IntPtr.Zero) == 0)
                {
                    IPin ppPin;

                    hr = ppPins[0].ConnectedTo(out ppPin);

                    // Any ConnectedTo result other than "not connected" counts as connected; a
                    // different failure throws.
                    if (hr != VFW_E_NOT_CONNECTED)
                    {
                        DsError.ThrowExceptionForHR(hr);

                        connectedPinCount++;
                    }
                }

                if (Marshal.IsComObject(pinEnum)) Marshal.ReleaseComObject(pinEnum);

                if (connectedPinCount == 0)
                {
                    toBeReleased.Add(filters[0]);
                }
            }

            if (Marshal.IsComObject(ppEnum)) Marshal.ReleaseComObject(ppEnum);

            for (int i = 0; i < toBeReleased.Count; i++)
            {
                // remove it from the graph
                hr = graph.RemoveFilter((IBaseFilter)toBeReleased[i]);
                DsError.ThrowExceptionForHR(hr);
            }
        }

        // ************************************************************************
        /// <summary>
        /// Removes every filter that has no connected pins from the given graph.
        /// </summary>
        /// <param name="graph">The graph that should be inspected.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveUnusedFilters(IFilterGraph graph)
        {
            IEnumFilters ppEnum;
            IBaseFilter[] filters = new IBaseFilter[1];
            ArrayList toBeReleased = new ArrayList();
            int hr;
            int connectedPinCount = 0;

            hr = graph.EnumFilters(out ppEnum);
            while (ppEnum.Next(1, filters, System.IntPtr.Zero) == 0)
            {
                IEnumPins pinEnum;
                IPin[] ppPins = new IPin[1];

                hr = filters[0].EnumPins(out pinEnum);
                DsError.ThrowExceptionForHR(hr);

                FilterInfo ppFI;
                filters[0].QueryFilterInfo(out ppFI);

                // Each inspected filter's name is written to the console as a diagnostic.
                Console.WriteLine("filterInfo = " + ppFI.achName + ".");

                connectedPinCount = 0;

                while (pinEnum.Next(1, ppPins, System.IntPtr.Zero) == 0)
                {
                    IPin ppPin;

                    hr = ppPins[0].ConnectedTo(out ppPin);

                    if (hr != VFW_E_NOT_CONNECTED)
                    {
                        DsError.ThrowExceptionForHR(hr);

                        connectedPinCount++;
                    }
                }

                if (Marshal.IsComObject(pinEnum)) Marshal.ReleaseComObject(pinEnum);

                if (connectedPinCount == 0)
                {
                    toBeReleased.Add(filters[0]);
                }
            }

            if (Marshal.IsComObject(ppEnum)) Marshal.ReleaseComObject(ppEnum);

            for (int i = 0; i < toBeReleased.Count; i++)
            {
                // remove it from the graph
                hr = graph.RemoveFilter((IBaseFilter)toBeReleased[i]);
                DsError.ThrowExceptionForHR(hr);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IPin FindSplitterOutPin(IFilterGraph graph, Guid mediaType, IBaseFilter sourceFilter)
        {
            IEnumFilters ppEnum;
            IBaseFilter[] filters = new IBaseFilter[1];

            int hr;

            hr = graph.EnumFilters(out ppEnum);
            while (ppEnum.Next(1, filters, System.IntPtr.Zero) == 0)
            {
                IEnumPins pinEnum;
                IPin[] ppPins = new IPin[1];

                hr = filters[0].EnumPins(out pinEnum);
                DsError.ThrowExceptionForHR(hr);

                FilterInfo ppFI;
                filters[0].QueryFilterInfo(out ppFI);

                Console.WriteLine("filterInfo = " + ppFI.achName);

                while (pinEnum.Next(1, ppPins, System.IntPtr.Zero) == 0)
                {

                    PinDirection pPinDir;

                    hr = ppPins[0].QueryDirection(out pPinDir);
                    DsError.ThrowExceptionForHR(hr);

                    if (pPinDir == PinDirection.Output)
                    {
                        IEnumMediaTypes enumMediaTypes;

                        // A pin that cannot enumerate media types leaves enumMediaTypes null and
                        // is skipped.
                        ppPins[0].EnumMediaTypes(out enumMediaTypes);

                        AMMediaType[] mediaTypes = new AMMediaType[1];

                        if (enumMediaTypes != null)
                        {
                            while (enumMediaTypes.Next(1, mediaTypes, System.IntPtr.Zero) == 0)
                            {
                                // The upstream check looks only at the filter's first input pin.
                                IPin pinTo = DsFindPin.ByDirection(filters[0], PinDirection.Input, 0);

                                if (pinTo != null)
                                {
                                    IPin pinToConnect;

                                    // An unconnected input pin is skipped; any other failure from
                                    // ConnectedTo throws.
                                    hr = pinTo.ConnectedTo(out pinToConnect);

                                    if (hr != VFW_E_NOT_CONNECTED)
                                    {
                                        DsError.ThrowExceptionForHR(hr);

                                        PinInfo pPinInfo;

                                        pinToConnect.QueryPinInfo(out pPinInfo);

                                        // Compares the major type and the owning filter of the
                                        // upstream pin. Example: a splitter whose input is fed by
                                        // the file source and whose audio pin offers an Audio type
                                        // returns that audio pin.
                                        if (mediaTypes[0].majorType == mediaType && sourceFilter.Equals(pPinInfo.filter))
                                        {
                                            return ppPins[0];
                                        }

                                        DsUtils.FreePinInfo(pPinInfo);
                                    }
                                }
                                else
                                {
                                    if (mediaTypes[0].majorType == mediaType && sourceFilter.Equals(filters[0]))
                                    {
                                        return ppPins[0];
                                    }
                                }

                            }
                        }
                    }
                }
            }
            // nothing found
            return null;
        }

        /// <summary>
        /// Gets the module configuration interface from the filter's IBaseFilter pointer, sets one
        /// parameter found by its id, and disposes the configuration object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetAspectForMpg2InputMpg2Output(IBaseFilter filter)
        {
            IntPtr pInterface = Marshal.GetComInterfaceForObject(filter, typeof(IBaseFilter));
            AlmeVo.ModuleConfigInterface.ModuleConfig ptr = ModuleConfigAdapter.GetConfigInterface(pInterface);

            // The parameter id is built from numeric fields rather than parsed from a string.
            Guid guid = new Guid(4018193164U, 4181, 0x4dab, 0xa6, 0x50, 0x1e, 0x3f, 0x3, 0xab, 90, 0xa8);
            ParamConfig param = ptr.GetParamConfig(guid);
            param.SetValue(2, true);

            ((IDisposable)ptr).Dispose();
        }

        /// <summary>
        /// Same steps as SetAspectForMpg2InputMpg2Output, but the parameter is found by
        /// sASPECT_RATIO_PARAM_GUID's value and set to a named option string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetAspectForMpg2InputMp4Output(IBaseFilter filter)
        {
            IntPtr pInterface = Marshal.GetComInterfaceForObject(filter, typeof(IBaseFilter));
            AlmeVo.ModuleConfigInterface.ModuleConfig ptr = ModuleConfigAdapter.GetConfigInterface(pInterface);

            Guid guid = new Guid("4017B706-7E3E-4cd2-93CB-31F366822D7B");
            ParamConfig param = ptr.GetParamConfig(guid);
            param.SetValue("2.55:1 = 19:6 (2.67:1) HBO-India, DTV-HDTV, DCI-HDTV", true);

            ((IDisposable)ptr).Dispose();
        }

        /// <summary>
        /// For each XML node this builds a filter description in the legacy filter category,
        /// creates and configures the filter, and adds it with a null name so the graph assigns
        /// one. A failing AddFilter throws and stops the remaining nodes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddFilterToGraph(IGraphBuilder graphBuilder, XPathNodeIterator iterator)
        {
            while (iterator.MoveNext())
            {
                FilterDescription fd = FilterXmlHelper.CreateFilterDescription(iterator.Current, FilterCategory.LegacyAmFilterCategory);

                Guid classId;

                IBaseFilter localComObj = fd.GetAndConfigureFilter();
                localComObj.GetClassID(out classId);

                int hr = graphBuilder.AddFilter(localComObj, null);
                DsError.ThrowExceptionForHR(hr);
            }
        }

        /// <summary>
        /// Gives every filter in the graph the same new system clock, so all filters follow one
        /// reference clock.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ConfigSyncInGraph(IFilterGraph filterGraph)
        {
            IEnumFilters filterEnumerator;
            IBaseFilter[] filter = new IBaseFilter[1];
            IReferenceClock gSystemClock = (IReferenceClock)new SystemClock();
            filterGraph.EnumFilters(out filterEnumerator);
            while (filterEnumerator.Next(1, filter, System.IntPtr.Zero) == 0)
            {
                filter[0].SetSyncSource(gSystemClock);
            }
        }

        /// <summary>
        /// Builds an uncompressed video media type from the width, height, planes and bit depth in
        /// an existing VideoInfo format. Example: 640x480 at 24 bits gives RGB24 with a sample size
        /// of 640 * 480 * 3 = 921,600 bytes.
        /// </summary>
        private AMMediaType CreateVideoMediaType(AMMediaType amMediaType)
        {
            Guid type;
            AMMediaType mediaType = new AMMediaType();
            VideoInfoHeader vih2 = new VideoInfoHeader();

            Marshal.PtrToStructure(amMediaType.formatPtr, vih2);

            // Bit depth alone picks the subtype: 16, 24, 32 and 12 bits map as listed, and any
            // other depth throws.
            switch (vih2.BmiHeader.BitCount)
            {
                case 16: type = MediaSubType.RGB555; break;
                case 24: type = MediaSubType.RGB24; break;
                case 32: type = MediaSubType.RGB32; break;
                case 12: // IYUV
                    type = MediaSubType.YV12; break;
                default:
                    throw new Exception("Unsupported bit depth");
            }
            mediaType.majorType = MediaType.Video;
            mediaType.subType = type;
            mediaType.formatType = FormatType.VideoInfo;
            mediaType.fixedSizeSamples = true;
            mediaType.formatSize = Marshal.SizeOf(typeof(VideoInfoHeader));

            VideoInfoHeader vih = new VideoInfoHeader();
            vih.BmiHeader = new BitmapInfoHeader();
            vih.BmiHeader.Size = Marshal.SizeOf(typeof(BitmapInfoHeader));
            vih.BmiHeader.Compression = 0;
            vih.BmiHeader.BitCount = vih2.BmiHeader.BitCount;

            vih.BmiHeader.Width = vih2.BmiHeader.Width;
            vih.BmiHeader.Height = vih2.BmiHeader.Height;
            vih.BmiHeader.Planes = vih2.BmiHeader.Planes;
            int imageSize = vih.BmiHeader.Width * vih.BmiHeader.Height * (vih.BmiHeader.BitCount / 8);
            vih.BmiHeader.ImageSize = imageSize;
            mediaType.sampleSize = imageSize;

            // The format block is allocated with AllocCoTaskMem and belongs to the caller, who
            // must free it, for example with FreeAMMediaType.
            mediaType.formatPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(vih));
            Marshal.StructureToPtr(vih, mediaType.formatPtr, false);

            return mediaType;
        }

        /// <summary>
        /// Sets only the major type, so the subtype and format stay at their defaults.
        /// </summary>
        private AMMediaType CreateAudioMediaType()
        {
            AMMediaType mediaType = new AMMediaType();
            mediaType.majorType = MediaType.Audio;
            return mediaType;
        }

        /// <summary>
        /// Loads the mux filter from the filters folder under its class id and adds it to the
        /// current graph, which must exist first. BuildDataGraph uses the returned filter as its
        /// render source.
        /// </summary>
        private IBaseFilter addFilterToBuildGraph()
        {
                String path = LayoutSettings.Instance().RootDirectory() + "\\filters\\";
                String fileName = sMONOGRAM_MPEG4_MUX_FILTER_GUID + ".ax";
                IBaseFilter filter = CreateLocalComObject(path + fileName, sMONOGRAM_MPEG4_MUX_FILTER_GUID);
                filterGraphManager.AddFilter(filter, sMONOGRAM_MPEG4_MUX_FILTER_GUID);

                return filter;
        }

        /// <summary>
        /// Splices output between the input filter's pin at inputIndex and that pin's current
        /// upstream peer: the peer goes to output's input 0, and output's output 0 goes to the pin
        /// at inputIndex. The pin must already be connected, or ConnectedTo fails and the error is
        /// thrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ConnectVideoEncoderIO(IBaseFilter input, IBaseFilter output, int inputIndex)
        {
            int hr;
            PinInfo pi;
            IPin inputPin = DsFindPin.ByDirection(input, PinDirection.Input, inputIndex);
            inputPin.QueryPinInfo(out pi);

            try
            {
                if (inputPin != null)
                {
                    IPin connectedPin;

                    hr = inputPin.ConnectedTo(out connectedPin);
                    DsError.ThrowExceptionForHR(hr);

                    // Both ends are disconnected so that each pin is free for its new connection.
                    hr = connectedPin.Disconnect();
                    DsError.ThrowExceptionForHR(hr);

                    hr = inputPin.Disconnect();

                    connectedPin.QueryPinInfo(out pi);

                    // The former upstream pin now feeds the spliced filter's first input.
                    FilterGraphTools.ConnectFilters(filterGraphManager, connectedPin,
                        DsFindPin.ByDirection(output, PinDirection.Input, 0),
                        true);

                    DsFindPin.ByDirection(input, PinDirection.Input, inputIndex).QueryPinInfo(out pi);

                    FilterGraphTools.ConnectFilters(filterGraphManager,
                        DsFindPin.ByDirection(output, PinDirection.Output, 0),
                        DsFindPin.ByDirection(input, PinDirection.Input, inputIndex),
                        true);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.StackTrace);
                System.Diagnostics.Trace.WriteLine("Error reconnecting filter pins: " + e.ToString());
                throw e;
            }
            finally
            {
                DsUtils.FreePinInfo(pi);
            }
        }
        #endregion

        #region NotificationHandling

        /// <summary>
        /// Runs on the background event thread. It polls the graph's events with a 100 ms timeout
        /// and frees the parameters of each event. It remembers the first completion, error-abort
        /// or user-abort code, then raises videoCompleteEvent once with that code.
        /// </summary>
        void CheckForAsyncEvents()
        {
            int hr;
            IntPtr p1, p2;
            EventCode ec;
            EventCode result = 0;

            IMediaEvent pMediaEvent = (IMediaEvent)filterGraphManager;

            do
            {
                hr = pMediaEvent.GetEvent(out ec, out p1, out p2, 100);

                // Drains every queued event before checking for a terminal one, so events that
                // arrive in the same burst are freed too.
                while (hr >= 0)
                {
                    switch (ec)
                    {
                        case EventCode.Complete:
                        case EventCode.ErrorAbort:
                        case EventCode.UserAbort:
                            result = ec;

                            hr = pMediaEvent.FreeEventParams(ec, p1, p2);
                            DsError.ThrowExceptionForHR(hr);

                            break;

                        default:

                            hr = pMediaEvent.FreeEventParams(ec, p1, p2);
                            DsError.ThrowExceptionForHR(hr);

                            break;
                    }

                    hr = pMediaEvent.GetEvent(out ec, out p1, out p2, 100);
                }

                // A timeout (E_ABORT) just means no event was queued; any other failure throws on
                // this background thread and ends the loop.
                if (hr != E_ABORT)
                {
                    DsError.ThrowExceptionForHR(hr);
                }
            }
            while (result == 0);

            // The handler runs on this event thread, so code that updates UI controls has to
            // marshal to the UI thread itself.
            if (videoCompleteDelegate != null)
            {
                CompletedArgs eargs = new CompletedArgs(result);
                videoCompleteDelegate(this, eargs);
            }
        }

        /// <summary>
        /// Carries the event code that ended the run: completion, error abort or user abort.
        /// </summary>
        public class CompletedArgs : EventArgs
        {
            public EventCode Result;
            internal CompletedArgs(EventCode ec) { Result = ec; }
        }
        #endregion
    }
}
