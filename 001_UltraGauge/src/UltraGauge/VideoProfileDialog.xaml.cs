/*
 * Lets the user edit, create, clone and delete the video profiles held by
 * FilterHolder.PathsProvider, then save them all. Picking a profile in the profile combo box loads
 * its output type, filter names, WMV profile and resize flag into the other controls. Picking an
 * item in a filter combo box writes that item's DirectShow filter back into the selected profile
 * and raises ProfileChanged, which drives the title marker and the Apply button. OK and Apply copy
 * the edited fields into the selected profile, validate its name, save every profile and delete
 * profile files that no longer match a profile. A private filter graph whose source reads
 * blackframe.avi gives one encoder an upstream connection before its property page is shown; the
 * graph is rebuilt after each video encoder page.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Collections.ObjectModel;
using DirectShowLib;
using DirectShowLib.Utils;
using Microsoft.Win32;

namespace UltraGauge
{
    public partial class VideoProfileDialog :  System.Windows.Window
    {
        /// <summary>
        /// Returns the static list, so every instance of the dialog exposes the same collection; it
        /// is null until the first constructor has run.
        /// </summary>
        public ObservableCollection<FilterElement> FilterList { get { return m_filterList; } }
        /// <summary>
        /// Only files whose extension equals this string exactly (case-sensitive) are candidates
        /// for deletion in SaveAllProfiles, so ".XML" files and every other file type are left
        /// alone.
        /// </summary>
        const string ProfileExtension = ".xml";

        /// <summary>
        /// Static, so it is filled once from the first constructor's argument; the filterList
        /// passed to later dialogs is ignored.
        /// </summary>
        private static ObservableCollection<FilterElement> m_filterList;
        /// <summary>
        /// Indexed by each FilterTypes value cast to int. The loops over the enum dereference every
        /// slot, so each enum value must be a valid index and must have a box assigned in the
        /// constructor.
        /// </summary>
        private ComboBox[] m_FilterDefaultComboBox = new ComboBox[Enum.GetValues(typeof(VideoProfile.FilterTypes)).Length];
        private DSFilterProperties m_PropertyPageForm;
        /// <summary>
        /// Replaced by InitializeFilterGraph at construction and again after every video encoder
        /// property page.
        /// </summary>
        private IFilterGraph2 m_IFilterGraph;
        private IBaseFilter m_IFileSourceBaseFilter;

        public VideoProfileDialog(IList<string> filterList)
        {
            // InitializeFilterGraph throws if the source file cannot be loaded, and nothing here
            // catches it, so the dialog cannot be constructed without blackframe.avi in the
            // profile directory.
            InitializeComponent();
            InitializeFilterGraph();
            this.DataContext = this;

            // Stored output types are matched to these entries by substring in
            // VideoProfileComboBoxSelectionChanged, while the WMV entry is compared by its full
            // text elsewhere, so these strings must stay in step with those checks.
            outputFileTypeComboBox.Items.Add("AVI");
            outputFileTypeComboBox.Items.Add("MPEG");
            outputFileTypeComboBox.Items.Add("MP4");
            outputFileTypeComboBox.Items.Add("WMV (Windows Media Video File Format)");

            m_FilterDefaultComboBox[(int)VideoProfile.FilterTypes.VideoEncoderFilter] = videoEncoderComboBox;
            m_FilterDefaultComboBox[(int)VideoProfile.FilterTypes.AudioEncoderFilter] = audioEncoderComboBox;
            m_FilterDefaultComboBox[(int)VideoProfile.FilterTypes.MuxerFilter] = videoMuxerComboBox;
            m_FilterDefaultComboBox[(int)VideoProfile.FilterTypes.FileWriterFilter] = fileWriterComboBox;

            //The filter list is shared by all dialogs, so build it only once.
            if (m_filterList == null)
            {
                // Each element starts with a null filter; the filter is created later, either when
                // the item is picked in VideoProfileComboBoxChanged or when a profile naming it is
                // selected.
                m_filterList = new ObservableCollection<FilterElement>();
                foreach (string filterName in filterList)
                {
                    try
                    {
                        IBaseFilter filter = null;
                        FilterElement element = new FilterElement(filterName, filter);
                        m_filterList.Add(element);
                    }
                    catch (Exception x)
                    {
                        // A name that fails is traced and skipped, and the rest of the list is
                        // still built.
                        System.Diagnostics.Trace.WriteLine(x.StackTrace);
                    }
                }
            }

            // The WMV profile list is reloaded on every construction before it is bound to its
            // combo box.
            FilterHolder.PathsProvider.GetInstance().LoadWMVProfileList();
            wmvProfileComboBox.ItemsSource = FilterHolder.PathsProvider.GetInstance().WMVProfileList;

            // The property page host is added to mainGrid at run time, so it is not part of the
            // XAML layout.
            m_PropertyPageForm = new DSFilterProperties();
            mainGrid.Children.Add(m_PropertyPageForm);

            // The profile combo box takes its data context from the PathsProvider singleton
            // instead of from this window.
            videoProfileComboBox.DataContext = FilterHolder.PathsProvider.GetInstance();
            videoProfileComboBox.Focus();
        }

        /// <summary>
        /// Set on the first activation so the saved layout is applied only once; later activations
        /// leave the window where the user moved it.
        /// </summary>
        private bool m_IsWindowLoaded = false;
        protected override void OnActivated(EventArgs e)
        {
            try
            {
                base.OnActivated(e);
                if (videoProfileComboBox.SelectedItem == null)
                {
                    // Selecting index 0 raises VideoProfileComboBoxSelectionChanged, which fills
                    // the rest of the controls for that profile.
                    videoProfileComboBox.SelectedIndex = 0;
                }
                if (!m_IsWindowLoaded)
                {
                    m_IsWindowLoaded = true;
                    Configuration.LayoutSettings.Instance().VideoProfileLayout().ApplyToWindow(this);
                }
            }
            catch (Exception x)
            {
                System.Windows.Forms.MessageBox.Show("OnActivated failed with exception: " + x.Message);
                System.Diagnostics.Trace.WriteLine(x.Message + x.StackTrace);
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                base.OnClosing(e);
                // OkToClose may ask to save. Cancel, or a failed save after Yes, keeps the window
                // open and skips capturing the layout.
                if (!OkToClose())
                {
                    e.Cancel = true;
                    return;
                }
                // The layout is captured only when the close goes ahead.
                Configuration.LayoutSettings.Instance().VideoProfileLayout().CaptureFromWindow(this);
            }
            catch (Exception x)
            {
                System.Windows.Forms.MessageBox.Show("OnClosing failed with exception: " + x.Message);
                System.Diagnostics.Trace.WriteLine(x.Message + x.StackTrace);
            }
        }

        bool m_ProfileChanged = false;
        /// <summary>
        /// Holds the value the title was last drawn for, so RefreshTitle runs only on a change:
        /// false to true adds "*", true to true does nothing, and true to false removes it.
        /// </summary>
        bool m_prevProfileChanged = false;
        public bool ProfileChanged
        {
            get { return m_ProfileChanged; }
            set
            {
                m_ProfileChanged = value;
                if (ProfileChanged != m_prevProfileChanged)
                {
                    RefreshTitle();
                    m_prevProfileChanged = ProfileChanged;
                }
                // Unlike the title, the Apply button is updated on every set.
                applyButton.IsEnabled = ProfileChanged;
            }
        }

        private void AudioEncoderSettingsButtonClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                VideoProfile currentProfile = (VideoProfile)videoProfileComboBox.SelectedItem;
                if (currentProfile != null)
                {
                    // Shows the configured audio encoder's page, then CacheProfile records
                    // whatever settings the page left in the filter.
                    m_PropertyPageForm.DisplayPropertyPage(currentProfile.GetAndConfigureFilter(VideoProfile.FilterTypes.AudioEncoderFilter));
                    currentProfile.CacheProfile();
                }
            }
            catch (Exception x)
            {
                System.Windows.Forms.MessageBox.Show("ConfigureAudioEncoderClicked failed with exception: " + x.Message);
                System.Diagnostics.Trace.WriteLine(x.Message + x.StackTrace);
            }

        }

        private void VideoEncoderSettingsButtonClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                VideoProfile currentProfile = (VideoProfile)videoProfileComboBox.SelectedItem;
                if (currentProfile != null)
                {
                    // Used only when the video encoder is the one special-cased below; for every
                    // other encoder no filter is added to the graph.
                    ICaptureGraphBuilder2 captureGraphBuilder = null;
                    // Videocodec doesn't show dialog unless its connected, so lets create
                    // a set of dummy filters to connect to it with.
                    if (currentProfile.VideoEncoderName == ("Microsoft Video 1 Encoder"))
                    {
                        int hr = 0;
                        // The encoder joins the graph that already holds the file source loaded in
                        // InitializeFilterGraph.
                        hr = m_IFilterGraph.AddFilter(currentProfile.VideoEncoder, null);
                        DsError.ThrowExceptionForHR(hr);

                        captureGraphBuilder = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
                        hr = captureGraphBuilder.SetFiltergraph(m_IFilterGraph);

                        // With null category and media type, RenderStream connects the file source
                        // to the encoder, inserting whatever intermediate filters it needs, so the
                        // encoder has a connected input when its page opens.
                        hr = captureGraphBuilder.RenderStream(null, null, (object)m_IFileSourceBaseFilter, currentProfile.VideoEncoder, null);
                        DsError.ThrowExceptionForHR(hr);
                    }

                    m_PropertyPageForm.DisplayPropertyPage(currentProfile.GetAndConfigureFilter(VideoProfile.FilterTypes.VideoEncoderFilter));
                    // Removing every filter and building a new graph leaves the next press
                    // starting from the file source alone, whether or not the encoder was added
                    // above.
                    FilterGraphTools.RemoveAllFilters(m_IFilterGraph);
                    InitializeFilterGraph();

                    currentProfile.CacheProfile();
                }
            }
            catch (Exception x)
            {
                System.Windows.Forms.MessageBox.Show("VideoEncoderSettingsButtonClicked failed with exception: " + x.Message);
                System.Diagnostics.Trace.WriteLine(x.Message + x.StackTrace);
            }
        }

        private void MuxerSettingsButtonClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                VideoProfile currentProfile = (VideoProfile)videoProfileComboBox.SelectedItem;
                if (currentProfile != null)
                {
                    // Same pattern as the audio encoder: show the muxer's page, then cache the
                    // profile so its settings are kept.
                    m_PropertyPageForm.DisplayPropertyPage(currentProfile.GetAndConfigureFilter(VideoProfile.FilterTypes.MuxerFilter));
                    currentProfile.CacheProfile();
                }
            }
            catch (Exception x)
            {
                System.Windows.Forms.MessageBox.Show("ConfigureMuxerClicked failed with exception: " + x.Message);
                System.Diagnostics.Trace.WriteLine(x.Message + x.StackTrace);
            }
        }

        private void ResizeButtonClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                VideoProfile currentProfile = (VideoProfile)videoProfileComboBox.SelectedItem;
                if (currentProfile != null)
                {
                    // The resizing filter comes from its own getter instead of a FilterTypes slot,
                    // but its settings are cached the same way.
                    m_PropertyPageForm.DisplayPropertyPage(currentProfile.GetAndConfigureResizingFilter());
                    currentProfile.CacheProfile();
                }
            }
            catch (Exception x)
            {
                System.Windows.Forms.MessageBox.Show("ConfigureResize failed with exception: " + x.Message);
                System.Diagnostics.Trace.WriteLine(x.Message + x.StackTrace);
            }
        }

        private void FileWriterSettingsButtonClicked(object sender, RoutedEventArgs e)
        {
        }

        private void OkClicked(object sender, RoutedEventArgs e)
        {
            VideoProfile currentProfile = null;
            try
            {
                // The order is copy the edits, validate the name, save everything, notify the
                // provider, then close. Any exception, such as an unset filter box thrown by
                // SaveCurrentProfile, skips the remaining steps and leaves the window open. With
                // no profile selected, SaveCurrentProfile dereferences null and the catch reports
                // it.
                currentProfile = (VideoProfile)videoProfileComboBox.SelectedItem;
                SaveCurrentProfile(currentProfile);
                // Validates the name that SaveCurrentProfile has just copied from the text box. If
                // validation fails, that name stays in the profile and the dialog stays open.
                if (currentProfile != null && !ValidateProfile(currentProfile.ProfileName))
                {
                    return;
                }
                if (!SaveAllProfiles())
                {
                    return;
                }
                // Reached only when every profile was saved and stale files were removed.
                FilterHolder.PathsProvider.GetInstance().HandleProfilesChanged();
                this.Close();
            }
            catch (Exception x)
            {
                System.Windows.Forms.MessageBox.Show("OkClicked failed with exception: " + x.Message);
                System.Diagnostics.Trace.WriteLine(x.Message + x.StackTrace);
                if (currentProfile != null)
                {
                    // Reselects the profile being saved so the controls keep showing it after the
                    // error.
                    videoProfileComboBox.SelectedIndex = videoProfileComboBox.Items.IndexOf(currentProfile);
                }
            }
        }

        private void ApplyClicked(object sender, RoutedEventArgs e)
        {
            VideoProfile currentProfile = null;
            try
            {
                currentProfile = (VideoProfile)videoProfileComboBox.SelectedItem;
                SaveCurrentProfile(currentProfile);
                // Apply follows the same steps as OK, but keeps the window open. The save clears
                // the changed flag only when every profile was saved.
                if (currentProfile != null && !ValidateProfile(currentProfile.ProfileName))
                {
                    return;
                }
                // The return value is not needed here: SaveAllProfiles has already reported any
                // failure, and the window stays open in either case.
                SaveAllProfiles();
            }
            catch (Exception x)
            {
                System.Windows.Forms.MessageBox.Show("ApplyClicked failed with exception: " + x.Message);
                System.Diagnostics.Trace.WriteLine(x.Message + x.StackTrace);
                if (currentProfile != null)
                {
                    videoProfileComboBox.SelectedIndex = videoProfileComboBox.Items.IndexOf(currentProfile);
                }
            }
        }

        private void NewButtonClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                VideoProfile newProfile = new VideoProfile();
                string newProfileName = "New Profile";
                newProfile.ProfileName = newProfileName;
                // If "New Profile" is taken, GetUniqueProfileName returns "New Profile 1 " (with a
                // trailing space), or "New Profile 2 " if that is taken too.
                newProfile.ProfileName = GetUniqueProfileName(newProfile.ProfileName);
                newProfile.IsEditable = true;

                FilterHolder.PathsProvider.GetInstance().ProfileList.Add(newProfile);
                // Selecting the new profile runs VideoProfileComboBoxSelectionChanged before the
                // resets below.
                videoProfileComboBox.SelectedItem = newProfile;

                //reset any fields that are dependant on the source
                profileNameTextBox.IsEnabled = true;
                // Clearing the output type raises OutputFileTypeSelectionChanged with a null item,
                // which does not match the WMV text, so the filter controls become visible.
                outputFileTypeComboBox.SelectedIndex = -1;
                foreach (ComboBox cb in m_FilterDefaultComboBox)
                {
                    // Clearing a filter box raises VideoProfileComboBoxChanged with a null item,
                    // which returns without touching the profile.
                    cb.SelectedIndex = -1;
                }
            }
            catch (Exception x)
            {
                System.Windows.Forms.MessageBox.Show("NewButtonClicked failed with exception: " + x.Message);
                System.Diagnostics.Trace.WriteLine(x.Message + x.StackTrace);
            }
        }

        private void DeleteButtonClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                VideoProfile currentProfile = (VideoProfile)videoProfileComboBox.SelectedItem;
                if (currentProfile != null)
                {
                    // Only the in-memory list changes here. The profile's file is removed later by
                    // SaveAllProfiles, because its name is then missing from the saved names, so
                    // the delete is kept only after OK, Apply or Yes on close.
                    FilterHolder.PathsProvider.GetInstance().ProfileList.Remove(currentProfile);
                    // Selecting the first remaining profile reloads the controls for it.
                    videoProfileComboBox.SelectedIndex = 0;
                    ProfileChanged = true;
                }
            }
            catch (Exception x)
            {
                System.Windows.Forms.MessageBox.Show("DeleteButtonClicked failed with exception: " + x.Message);
                System.Diagnostics.Trace.WriteLine(x.Message + x.StackTrace);
            }
        }

        private void CloneButtonClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                VideoProfile currentProfile = (VideoProfile)videoProfileComboBox.SelectedItem;
                if (currentProfile != null)
                {
                    string reason;
                    // The source profile's current name must pass the same check as a saved name
                    // before it can be cloned.
                    if (!FilterHolder.PathsProvider.GetInstance().VerifyProfileName(currentProfile.ProfileName, out reason))
                    {
                        MessageBox.Show(reason);
                        return;
                    }

                    VideoProfile newProfile = (VideoProfile)currentProfile.Clone();
                    // For a source named "Default" the clone is named "Default Clone", or "Default
                    // Clone 1 " if that name is taken.
                    newProfile.ProfileName = currentProfile.ProfileName + " Clone";
                    newProfile.ProfileName = GetUniqueProfileName(newProfile.ProfileName);
                    // The clone is always editable, even when its source is not, so read-only
                    // profiles can be copied and then changed.
                    newProfile.IsEditable = true;
                    // Caches the cloned settings so the copy carries them without the user opening
                    // any filter page.
                    newProfile.CacheProfile();

                    FilterHolder.PathsProvider.GetInstance().ProfileList.Add(newProfile);
                    videoProfileComboBox.SelectedIndex = videoProfileComboBox.Items.IndexOf(newProfile);

                    profileNameTextBox.IsEnabled = true;
                    ProfileChanged = true;
                }
            }
            catch (Exception x)
            {
                System.Windows.Forms.MessageBox.Show("CloneClicked failed with exception: " + x.Message);
                System.Diagnostics.Trace.WriteLine(x.Message + x.StackTrace);
            }
        }

        private void WmvProfileComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                VideoProfile currentProfile = (VideoProfile)videoProfileComboBox.SelectedItem;
                if (currentProfile != null)
                {
                    // Stores the selected WMV profile name, which is null when the selection is
                    // cleared.
                    currentProfile.WMVProfileName = (string)wmvProfileComboBox.SelectedItem;
                    resizeCheckBox.DataContext = currentProfile;
                }
            }
            catch (Exception x)
            {
                System.Windows.Forms.MessageBox.Show("WmvProfileComboBoxSelectionChanged failed with exception: " + x.Message);
                System.Diagnostics.Trace.WriteLine(x.Message + x.StackTrace);
            }
        }

        private void ResizeCheckBoxClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                VideoProfile currentProfile = (VideoProfile)videoProfileComboBox.SelectedItem;
                if (currentProfile != null)
                {
                    // IsChecked.Value throws if the box is indeterminate, and the catch below
                    // reports it.
                    currentProfile.Resize = resizeCheckBox.IsChecked.Value;
                }
            }
            catch (Exception x)
            {
                System.Windows.Forms.MessageBox.Show("ResizeCheckBoxClicked failed with exception: " + x.Message);
                System.Diagnostics.Trace.WriteLine(x.Message + x.StackTrace);
            }
        }

        private void VideoProfileComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                VideoProfile selectedProfile = (VideoProfile)videoProfileComboBox.SelectedItem;
                if (selectedProfile != null)
                {
                    resizeCheckBox.IsChecked = selectedProfile.Resize;
                    // Locks the settings group and the Delete button for profiles that are not
                    // editable.
                    EnableProfileWindow(selectedProfile.IsEditable);
                    profileNameTextBox.DataContext = selectedProfile;

                    //Lets see if we can match the profile description name to one of the items in the file type combo box.
                    if(selectedProfile.OutputFileType == null)
                    {
                        outputFileTypeComboBox.SelectedIndex = -1;
                    }
                    else
                    {
                        // Takes the first entry whose text contains the stored type: "MPEG"
                        // selects index 1 and "MP4" selects index 2. If nothing matches, the
                        // previous selection stays.
                        for (int fileIdx = 0; fileIdx < outputFileTypeComboBox.Items.Count; fileIdx++)
                        {
                            string comboBoxText = outputFileTypeComboBox.Items[fileIdx].ToString();
                            if (comboBoxText.Contains(selectedProfile.OutputFileType))
                            {
                                outputFileTypeComboBox.SelectedIndex = fileIdx;
                                break;
                            }
                        }
                    }

                    // For WMV profiles the filter boxes are left as they were, because
                    // OutputFileTypeSelectionChanged hides them.
                    if (selectedProfile.OutputFileType != "WMV (Windows Media Video File Format)")
                    {
                        //Now find the named filters in the filter lists
                        foreach (VideoProfile.FilterTypes filterType in Enum.GetValues(typeof(VideoProfile.FilterTypes)))
                        {
                            ComboBox profileFilterComboBox = m_FilterDefaultComboBox[(int)filterType];
                            profileFilterComboBox.SelectedIndex = -1;  // failsafe until a match is found.
                            // A null description leaves the box cleared, because the match below
                            // requires a description.
                            FilterDescription filterDesciption = selectedProfile.GetFilterDescription(filterType);

                            //We need to iterate through the items in the combo list and find the display name for the current filter type as it's stored
                            foreach (FilterElement element in profileFilterComboBox.Items)
                            {
                                if (filterDesciption != null && element.DisplayName == filterDesciption.name)
                                {
                                    //We'll connect up the filter for use here.
                                    element.filter = filterDesciption.GetAndConfigureFilter();
                                    // Setting the index raises VideoProfileComboBoxChanged. That
                                    // handler compares the profile's stored FilterName with the
                                    // element's name and marks a change only when they differ. If
                                    // several items match, the last one stays selected.
                                    profileFilterComboBox.SelectedIndex = profileFilterComboBox.Items.IndexOf(element);
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (string item in wmvProfileComboBox.Items)
                        {
                            // A C# string == compares values, so any entry with the same text as
                            // the stored WMV profile name is selected.
                            if (item != null && item == selectedProfile.WMVProfileName)
                            {
                                wmvProfileComboBox.SelectedIndex = wmvProfileComboBox.Items.IndexOf(item);
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                System.Windows.Forms.MessageBox.Show("VideoProfileComboBoxSelectionChanged failed with exception: " + x.Message);
                System.Diagnostics.Trace.WriteLine(x.Message + x.StackTrace);
            }
        }

        private void OutputFileTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                String currentItemString = (string)outputFileTypeComboBox.SelectedItem;

                // Only the exact WMV entry hides the filter controls. Any other value, including
                // null after a reset, shows them. Hidden keeps the controls' layout space, so the
                // window does not reflow.
                if (currentItemString == "WMV (Windows Media Video File Format)")
                {
                    videoEncoderComboBox.Visibility = System.Windows.Visibility.Hidden;
                    videoEncoderLabel.Visibility = System.Windows.Visibility.Hidden;
                    videoEncoderSettingsButton.Visibility = System.Windows.Visibility.Hidden;
                    audioEncoderComboBox.Visibility = System.Windows.Visibility.Hidden;
                    audioEncoderLabel.Visibility = System.Windows.Visibility.Hidden;
                    audioEncoderSettingsButton.Visibility = System.Windows.Visibility.Hidden;
                    videoMuxerComboBox.Visibility = System.Windows.Visibility.Hidden;
                    videoMuxerLabel.Visibility = System.Windows.Visibility.Hidden;
                    muxerSettingsButton.Visibility = System.Windows.Visibility.Hidden;
                    fileWriterComboBox.Visibility = System.Windows.Visibility.Hidden;
                    fileWriterSettingsButton.Visibility = System.Windows.Visibility.Hidden;
                    fileWriterLabel.Visibility = System.Windows.Visibility.Hidden;
                    resizeCheckBox.Visibility = System.Windows.Visibility.Hidden;
                    resizeButton.Visibility = System.Windows.Visibility.Hidden;

                    wmvProfileComboBox.Visibility = System.Windows.Visibility.Visible;
                    wmvProfileLabel.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    videoEncoderComboBox.Visibility = System.Windows.Visibility.Visible;
                    videoEncoderLabel.Visibility = System.Windows.Visibility.Visible;
                    videoEncoderSettingsButton.Visibility = System.Windows.Visibility.Visible;
                    audioEncoderComboBox.Visibility = System.Windows.Visibility.Visible;
                    audioEncoderLabel.Visibility = System.Windows.Visibility.Visible;
                    audioEncoderSettingsButton.Visibility = System.Windows.Visibility.Visible;
                    videoMuxerComboBox.Visibility = System.Windows.Visibility.Visible;
                    videoMuxerLabel.Visibility = System.Windows.Visibility.Visible;
                    muxerSettingsButton.Visibility = System.Windows.Visibility.Visible;
                    fileWriterComboBox.Visibility = System.Windows.Visibility.Visible;
                    fileWriterSettingsButton.Visibility = System.Windows.Visibility.Visible;
                    fileWriterLabel.Visibility = System.Windows.Visibility.Visible;
                    resizeCheckBox.Visibility = System.Windows.Visibility.Visible;
                    resizeButton.Visibility = System.Windows.Visibility.Visible;

                    wmvProfileComboBox.Visibility = System.Windows.Visibility.Hidden;
                    wmvProfileLabel.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception x)
            {
                System.Windows.Forms.MessageBox.Show("OutputFileTypeSelectionChanged failed with exception: " + x.Message);
                System.Diagnostics.Trace.WriteLine(x.Message + x.StackTrace);
            }
        }

        private void VideoProfileComboBoxChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // One handler serves all four filter combo boxes, and sender tells which one
                // fired.
                ComboBox comboBox = (ComboBox)sender;
                FilterElement selectedElement = (FilterElement)comboBox.SelectedItem;
                if (selectedElement != null)
                {
                    // The filter is created once per element and then reused. Because the element
                    // list is static, later dialogs reuse it as well.
                    if (selectedElement.filter == null)
                    {
                        if (selectedElement.DisplayName == "Local Video Codec")
                        {
                            selectedElement.filter = FilterHolder.PathsProvider.GetInstance().CreateLocalVideoCodecFilter();
                        }
                        else
                        {
                            // The filter is looked up by display name in the legacy filter
                            // category first, then among video compressors. If both lookups fail,
                            // the filter stays null and is still stored in the profile below.
                            selectedElement.filter = FilterGraphTools.GetFilter(selectedElement.DisplayName, FilterCategory.LegacyAmFilterCategory);
                            if (selectedElement.filter == null)
                            {
                                selectedElement.filter = FilterGraphTools.GetFilter(selectedElement.DisplayName, FilterCategory.VideoCompressorCategory);
                            }
                        }
                    }

                    //Now override the stored filter in the profile...
                    foreach (VideoProfile.FilterTypes filterType in Enum.GetValues(typeof(VideoProfile.FilterTypes)))
                    {
                        ComboBox profileFilterComboBox = m_FilterDefaultComboBox[(int)filterType];
                        // Maps the sending box back to its FilterTypes value through
                        // m_FilterDefaultComboBox.
                        if (profileFilterComboBox == comboBox)
                        {
                            VideoProfile profile = (VideoProfile)videoProfileComboBox.SelectedItem;
                            FilterDescription filterDesciption = profile.GetFilterDescription(filterType);

                            // Reselecting the name the profile already stores, as the selection
                            // handler does when loading a profile, changes nothing and does not
                            // set ProfileChanged.
                            if (filterDesciption.FilterName != selectedElement.DisplayName)
                            {
                                profile.SetFilter(filterType, selectedElement.filter);
                                profile.SetFilterName(filterType, selectedElement.DisplayName);
                                ProfileChanged = true;
                                profile.CacheProfile();
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                System.Windows.Forms.MessageBox.Show("ComboxBoxChanged failed with exception: " + x.Message);
                System.Diagnostics.Trace.WriteLine(x.Message + x.StackTrace);
            }
        }

        private void EnableProfileWindow(bool isEnabled)
        {
            // Only the settings group and the Delete button change; New, Clone and the profile
            // list stay available for read-only profiles.
            profileSettingsGroupBox.IsEnabled = isEnabled;
            deleteButton.IsEnabled = isEnabled;
        }

        private void SaveCurrentProfile(VideoProfile currentProfile)
        {
            //Since we are saving the curent profile we'd take any edited changes regarding the name, et. al. and
            //then cache the data in preparation of saving it out.
            currentProfile.ProfileName = profileNameTextBox.Text;
            currentProfile.OutputFileType = (String)outputFileTypeComboBox.SelectedItem;
            foreach (VideoProfile.FilterTypes filterType in Enum.GetValues(typeof(VideoProfile.FilterTypes)))
            {
                ComboBox profileFilterComboBox = m_FilterDefaultComboBox[(int)filterType];
                FilterElement element = (FilterElement)profileFilterComboBox.SelectedItem;
                // Every filter combo box must have a selection unless the output type is WMV. Any
                // other empty box throws here, and the caller's catch shows the message and aborts the
                // save.
                if (element == null)
                {
                    // The WMV entry is the only output type that allows empty filter boxes; those
                    // filter types are skipped after caching.
                    if (currentProfile.OutputFileType == "WMV (Windows Media Video File Format)")
                    {
                        currentProfile.CacheProfile();
                        continue;
                    }
                    throw new Exception(filterType.ToString() + " is not set. Please choose a valid one.");
                }
                // The element's filter may still be null if neither category lookup found it, and
                // that null is stored in the profile.
                currentProfile.SetFilter(filterType, element.filter);
                currentProfile.SetFilterName(filterType, element.DisplayName);
                currentProfile.CacheProfile();
            }
        }

        private string GetUniqueProfileName(string profileName)
        {
            string newProfileName = profileName;
            int itemIter = 1;
            // The counter is always appended to the original name, never to the previous attempt:
            // "X" becomes "X 1 " and then "X 2 ", not "X 1  2 ".
            while (!FilterHolder.PathsProvider.GetInstance().IsProfileNameUnique(newProfileName))
            {
                newProfileName = profileName + " " + itemIter + " ";
                ++itemIter;
            }
            return newProfileName;
        }

        private bool ValidateProfile(string profileName)
        {
            // The trimmed string is used only for this check, so a name with only surrounding
            // spaces added passes the check as if they were absent.
            profileName = profileName.Trim();    // trim leading and trailing white space.

            string reason = null;
            if (!FilterHolder.PathsProvider.GetInstance().VerifyProfileName(profileName, out reason))
            {
                MessageBox.Show(reason, "Invalid Profile Name");
                return false;
            }
            return true;
        }

        private bool OkToClose()
        {
            if (ProfileChanged)
            {
                // No closes the window without saving. Yes saves the profiles as they stand,
                // without first copying the text box and combo box values as OK does.
                MessageBoxResult result = MessageBox.Show("The video profiles have changed. Do you want to save the changes?", "Save Changes", MessageBoxButton.YesNoCancel);
                if (result == MessageBoxResult.Cancel)
                {
                    return false;
                }
                if (result == MessageBoxResult.Yes)
                {
                    return SaveAllProfiles();
                }
            }
            return true;
        }

        private void RefreshTitle()
        {
            Title = "Video Profiles";
            if (ProfileChanged)
            {
                Title += "*";
            }
        }

        private bool SaveAllProfiles()
        {
            ArrayList addedProfileList = new ArrayList();
            // Saving stops at the first profile that throws. The method then returns false before
            // the deletion pass, so no files are removed and ProfileChanged stays set.
            foreach (VideoProfile profile in videoProfileComboBox.Items)
            {
                try
                {
                    //AlmeVo needs some flag values set.
                    if (profile.OutputFileType != "MPEG")
                    {
                        // SetAlmeVoFilterFlags is called for every profile whose output type is
                        // not exactly "MPEG", including WMV profiles and profiles with a null
                        // output type.
                        profile.SetAlmeVoFilterFlags();
                    }
                    FilterHolder.PathsProvider.GetInstance().SaveProfile(profile);

                    // These names decide which files survive the deletion pass below.
                    addedProfileList.Add(profile.ProfileName);

                }
                catch (Exception x)
                {
                    System.Windows.Forms.MessageBox.Show("Unable to save " + profile.ProfileName + " due to the following error:" + x.Message);
                    System.Diagnostics.Trace.WriteLine(x.StackTrace);
                    return false;
                }
            }


            //Now remove any deleted profiles
            String[] profileFiles = Directory.GetFiles(FilterHolder.PathsProvider.GetInstance().GetProfileDirectory());
            foreach (string profileFile in profileFiles)
            {
                string baseFileName = Path.GetFileNameWithoutExtension(profileFile); // no extension
                string currFileExtension = Path.GetExtension(profileFile);
                if (currFileExtension == ProfileExtension && !addedProfileList.Contains(baseFileName))
                {
                    File.Delete(profileFile);
                }
            }
            // Clearing the flag also restores the plain title and disables Apply through the
            // property setter.
            ProfileChanged = false;
            return true;
        }

        private void InitializeFilterGraph()
        {
            int hr = 0;
            // Builds a new graph each time; the previous graph and source fields are simply
            // overwritten.
            m_IFilterGraph = (IFilterGraph2)new FilterGraph();

            IFileSourceFilter fileSource = null;
            fileSource = (IFileSourceFilter)new AsyncReader();
            m_IFileSourceBaseFilter = (IBaseFilter)fileSource;

            // The source is registered under the name "Source". RenderStream in
            // VideoEncoderSettingsButtonClicked starts from this filter.
            hr = m_IFilterGraph.AddFilter((IBaseFilter)fileSource, "Source");
            DsError.ThrowExceptionForHR(hr);

            // Loads blackframe.avi from the profile directory. A failing HRESULT becomes an
            // exception through DsError.
            hr = fileSource.Load(Path.Combine(FilterHolder.PathsProvider.GetInstance().GetProfileDirectory(), "blackframe.avi"), null);
            DsError.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// Pairs a filter's display name with a filter instance that is created lazily and shared
        /// by every dialog through the static list. CompareTo orders elements by display name using
        /// the culture-sensitive string comparison, and a non-FilterElement argument throws on the
        /// cast.
        /// </summary>
        public class FilterElement : IComparable
        {
            public string displayName;
            /// <summary>
            /// Null until a profile selection or a combo box pick creates it; it may stay null if
            /// no category lookup finds the name.
            /// </summary>
            public IBaseFilter filter;

            public string DisplayName
            {
                get { return displayName; }
                set { displayName = value; }
            }

            public FilterElement(string name, IBaseFilter filter)
            {
                displayName = name;
                this.filter = filter;
            }

            public int CompareTo(object obj)
            {
                FilterElement other = (FilterElement)obj;
                return displayName.CompareTo(other.displayName);
            }
        }
    }
}
