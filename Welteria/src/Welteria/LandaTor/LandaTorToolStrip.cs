/*
 * Builds and owns a WinForms ToolStrip for a CCTV video viewer. It turns button clicks and combo
 * box choices into public events or direct changes on the shared LandaTorModel. It also mirrors
 * model changes (load state, display mode, selected streams, clock time, newly available streams)
 * and error log messages back into button states, the camera and track combo boxes, the decoder
 * label and a separate time label. Handlers that touch controls re-post themselves onto the
 * toolstrip's thread with BeginInvoke when called from elsewhere. The flags hasStream, mayExport
 * and allChannels feed UpdateEnabledState, while the propagate flags stop code-driven combo
 * selections from acting like user choices. Dispose detaches every model and Logger subscription
 * made in the constructor.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using Welteria.CCTVModel;
using Welteria.CCTVModel.Decoder;
using Welteria.LandaTor.Properties;
using System.Resources;
using System.Management;
using System.Linq;
using System.IO;

namespace Welteria.LandaTor
{
    /// <summary>
    /// A container for a ToolStrip.
    /// </summary>
    internal class LandaTorToolStrip : IDisposable
    {
        /// <summary>
        /// Fires when the user wants to load a file into the system,
        /// meaning they've clicked on the Open File button.
        /// </summary>
        public event EventHandler LoadFile;

        /// <summary>
        /// Fires when the user wants to load a file into the system,
        /// using the wizard.
        /// </summary>
        public event EventHandler WizardLoadFile;

        /// <summary>
        /// Fires when the user wants to alert the use that something
        /// unexpected happened.
        /// </summary>
        public event EventHandler Alert;

        /// <summary>
        /// Fires when the user wants to close the loaded file,
        /// meaning they've clicked on the Close File button.
        /// </summary>
        public event EventHandler CloseFile;

        /// <summary>
        /// Fires when the user wants to export the current frame to an image file,
        /// meaning they've clicked on the Export Frame button.
        /// </summary>
        public event EventHandler ExportFrame;

        /// <summary>
        /// Fires when the user wants to print the current frame,
        /// meaning they've clicked on the Print Frame button.
        /// </summary>
        public event EventHandler PrintFrame;

        /// <summary>
        /// Fires when the user wants to view the selected channels in
        /// multiple screen tiles,
        /// meaning they've clicked on the View Selected Channels button.
        /// </summary>
        public event EventHandler ViewSelectedChannels;

        /// <summary>
        /// Fires when the user wants to view just one channel in a
        /// full-screen view,
        /// meaning they've click on the View One Channel button.
        /// </summary>
        public event EventHandler ViewOneChannel;

        /// <summary>
        /// Fires when the user wants to select all channels to view,
        /// meaning they've click on the Select All Channels button.
        /// </summary>
        public event EventHandler SelectAllChannels;

        /// <summary>
        /// Fires when the user wants to select no channels to view,
        /// meaning they've click on the Select No Channels button.
        /// </summary>
        public event EventHandler SelectNoChannels;

        /// <summary>
        /// Fires when the user wants to select one or more channels to view,
        /// meaning they've click on the Select Channels button.
        /// </summary>
        public event EventHandler SelectChannels;

        /// <summary>
        /// Fires after the user chooses to show the split-screen view,
        /// that is, wants to see the split-screen video view.
        /// </summary>
        public event EventHandler ShowSplitScreen;

        /// <summary>
        /// Fires after the user chooses to show the bookmarks view,
        /// that is, selects the Show Bookmarks button.
        /// </summary>
        public event EventHandler ShowBookmarks;

        /// <summary>
        /// Fires after the user chooses to hide the bookmarks view,
        /// that is, unselects the Show Bookmarks button.
        /// </summary>
        public event EventHandler HideBookmarks;

        /// <summary>
        /// Fires after the user chooses to add a bookmark for the current frame.
        /// </summary>
        public event EventHandler BookmarkFrame;

        /// <summary>
        /// Fires after the user selects a track, either via the dropdown control,
        /// or by double clicking on a bookmark in the Show Bookmarks view.
        /// </summary>
        public event EventHandler<EventArgs<ITrack>> SelectedTrackChanged;

        /// <summary>
        /// Fires after the user chooses to change the current time,
        /// by clicking the Time display.
        /// </summary>
        public event EventHandler TimeClick;

        /// <summary>
        /// Shared model that this class both listens to and drives directly, through
        /// SetSelectedStreams, SelectAllStreams and DisplayMode.
        /// </summary>
        private LandaTorModel model;
        private ToolStrip toolStrip;
        private ToolStripButton openFileButton;
        private ToolStripButton openWizardButton;
        private ToolStripButton closeFileButton;
        private ToolStripButton exportFrameButton;
        private ToolStripButton printFrameButton;
        private ToolStripButton viewSelectedChannelsButton;
        private ToolStripButton selectChannelsButton;
        private ToolStripButton viewOneChannelButton;
        private ToolStripButton alertUserButton;
        private ToolStripButton loudspeakerButton;
        private ToolStripComboBox camerasComboBox;
        private ToolStripComboBox tracksComboBox;
        private ToolStripButton bookmarkFrameButton;
        private ToolStripButton showBookmarksButton;
        private ToolStripLabel labelSelectedDecoderName;
        /// <summary>
        /// A plain Label rather than a ToolStripItem, so it is never added to toolStrip; the host
        /// gets it through TimeDisplay and places it itself.
        /// </summary>
        private Label labelTime;
        /// <summary>
        /// Read together with the Storyboard product feature in three places (control creation,
        /// item layout, UpdateEnabledState); when the pair is false, bookmarkFrameButton and
        /// showBookmarksButton stay null, so the three checks must keep agreeing.
        /// </summary>
        private bool configEnableStoryboard;
        private bool configEnableAudio;
        private bool productPlaysAudio;
        private HostEnvironment hostEnvironment;
        /// <summary>
        /// Cached delegate used to re-post Logger_Message onto the UI thread with BeginInvoke.
        /// </summary>
        private Logger.MessageEventHandler loggerMessageHandler;
        /// <summary>
        /// Stream number last shown on its own, or -1 when there is none; OnViewOneChannel uses it
        /// to return to that camera while the All Cameras entry is selected.
        /// </summary>
        private int singleSelectedChannel = -1;

        /// <summary>
        /// Camera combo box item pairing a stream number with a display name; the number -1 marks
        /// the single All Cameras entry.
        /// </summary>
        private class CameraInfo
        {
            private int cameraNumber;
            private string cameraName;

            public CameraInfo(int cameraNumber, string cameraName)
            {
                this.cameraName = cameraName;
                this.cameraNumber = cameraNumber;
            }

            public int CameraNumber { get { return cameraNumber; } }
            public string CameraName { get { return cameraName; } set { cameraName = value; } }

            /// <summary>
            /// The combo box shows and sorts items by this text. Camera 3 named "Entrance" gives
            /// "03: Entrance", and the -1 entry gives just its name. The two-digit padding keeps
            /// numbers 0 to 99 in numeric order under text sorting.
            /// </summary>
            public override string ToString()
            {
                if (cameraNumber != -1)
                {
                    return cameraNumber.ToString("00") + ": " + cameraName;
                }
                else
                {
                    return cameraName;
                }
            }
        }

        /// <summary>
        /// True while the tiled all-streams view is in effect; SelectCamera does nothing while it
        /// is set, and the bookmark button stays disabled.
        /// </summary>
        private bool allChannels = true;
        private AudioPresentState audioPresent;
        /// <summary>
        /// True only in single-channel view; it gates the export and print buttons in
        /// UpdateEnabledState.
        /// </summary>
        private bool mayExport;
        private bool mayConvert;
        /// <summary>
        /// While false, camera combo selection changes made by code do not reach
        /// OnSelectedCameraChanged and so do not change the model.
        /// </summary>
        private bool propagateCameraSelection = true;
        /// <summary>
        /// While false, track combo selection changes made by code do not raise
        /// SelectedTrackChanged.
        /// </summary>
        private bool propagateTrackSelection = true;
        /// <summary>
        /// Whether the loaded file has produced any stream; most buttons are enabled only while
        /// this is true.
        /// </summary>
        private bool hasStream;
        /// <summary>
        /// Last time written to labelTime; model_CurrentClockTimeChanged compares new times against
        /// it.
        /// </summary>
        private SvSampleTime sampleTime;
        /// <summary>
        /// Created once and added back after every ClearCameras, so the camera list always starts
        /// with this entry.
        /// </summary>
        private CameraInfo allCameras;

        /// <summary>
        /// Initialises a new instance of the LandaTorToolStrip class.
        /// </summary>
        public LandaTorToolStrip(bool configEnableStoryboard, bool configEnableAudio, bool productPlaysAudio, HostEnvironment hostEnvironment, LandaTorModel model)
        {
            this.configEnableAudio = configEnableAudio;
            this.configEnableStoryboard = configEnableStoryboard;
            this.productPlaysAudio = productPlaysAudio;
            this.hostEnvironment = hostEnvironment;
            this.model = model;

            toolStrip = new ToolStrip();
            toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip.Stretch = true;

            toolStrip.ImageList = new ImageList();
            toolStrip.ImageList.Images.Add(ApplicationResources.AllChannelsImage);
            toolStrip.ImageList.Images.Add(ApplicationResources.OneChannelImage);

            this.openFileButton = new ToolStripButton(ApplicationResources.OpenFileImage);
            this.openFileButton.ToolTipText = "Open CCTV video file";
            this.openFileButton.Click += new EventHandler(openFileButton_Click);

            this.openWizardButton = new ToolStripButton(ApplicationResources.OpenWizardImage);
            this.openWizardButton.ToolTipText = "Wizard for Opening CCTV video files";
            this.openWizardButton.Click += new EventHandler(openWizardButton_Click);

            this.closeFileButton = new ToolStripButton(ApplicationResources.CloseFileImage);
            this.closeFileButton.ToolTipText = "Close file";
            this.closeFileButton.Click += new EventHandler(closeFileButton_Click);

            this.exportFrameButton = new ToolStripButton(ApplicationResources.SaveFrameImage);
            this.exportFrameButton.ToolTipText = "Save still frame";
            this.exportFrameButton.Click += new EventHandler(exportFrameButton_Click);

            this.printFrameButton = new ToolStripButton(ApplicationResources.PrintFrameImage);
            this.printFrameButton.ToolTipText = "Print frame";
            this.printFrameButton.Click += new EventHandler(printFrameButton_Click);

            this.viewOneChannelButton = new ToolStripButton(ApplicationResources.OneChannelImage);
            this.viewOneChannelButton.ToolTipText = "Show selected camera full screen";
            this.viewOneChannelButton.Click += new EventHandler(viewOneChannelButton_Click);

            this.viewSelectedChannelsButton = new ToolStripButton(ApplicationResources.AllChannelsImage);
            this.viewSelectedChannelsButton.ToolTipText = "Show all cameras";
            this.viewSelectedChannelsButton.Click += new EventHandler(viewSelectedChannelsButton_Click);

            this.selectChannelsButton = new ToolStripButton(ApplicationResources.CameraIconImage);
            this.selectChannelsButton.ToolTipText = "Select which cameras to show";
            this.selectChannelsButton.Click += new EventHandler(selectChannelsButton_Click);

            this.alertUserButton = new ToolStripButton(ApplicationResources.AlertImage);
            this.alertUserButton.ToolTipText = "There were some problems playing this video. Click to find out more.";
            this.alertUserButton.Click += new EventHandler(alertUserButton_Click);
            // Hidden until an error-level log message reaches Logger_Message.
            this.alertUserButton.Visible = false;

            // Starts hidden with the "no audio" image; the AudioPresent setter swaps the image and
            // shows the button.
            this.loudspeakerButton = new ToolStripButton(ApplicationResources.LoudspeakerImageNo);
            this.loudspeakerButton.ToolTipText = "Audio is present in this video. Click to find out more.";
            this.loudspeakerButton.Click += new EventHandler(loudspeakerButton_Click);
            this.loudspeakerButton.Visible = false;

            this.camerasComboBox = new ToolStripComboBox("Cameras");
            this.camerasComboBox.ToolTipText = "Selected camera";
            this.camerasComboBox.SelectedIndexChanged += new EventHandler(camerasComboBox_SelectedIndexChanged);
            // Sorted by CameraInfo.ToString, so cameras appear by number whatever order
            // StreamAvailable reports them in.
            this.camerasComboBox.Sorted = true;
            this.camerasComboBox.AutoSize = false;
            // DropDownList lets the user pick only existing entries and not type free text.
            this.camerasComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.camerasComboBox.Width = 120;
            this.camerasComboBox.Enabled = false;

            this.tracksComboBox = new ToolStripComboBox("Tracks");
            this.tracksComboBox.ToolTipText = "Selected track";
            this.tracksComboBox.SelectedIndexChanged += new EventHandler(tracksComboBox_SelectedIndexChanged);
            // Tracks keep the order AddTrack adds them in.
            this.tracksComboBox.Sorted = false;
            this.tracksComboBox.AutoSize = false;
            this.tracksComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.tracksComboBox.Width = 250;
            this.tracksComboBox.Enabled = false;
            // Stays hidden until AddTrack sees more than one track.
            this.tracksComboBox.Visible = false;
            // The combo box shows each track's FormattedName property instead of its ToString.
            this.tracksComboBox.ComboBox.DisplayMember = "FormattedName";

            this.labelSelectedDecoderName = new ToolStripLabel();
            labelSelectedDecoderName.Text = "Using decoder: Unknown";
            labelSelectedDecoderName.ToolTipText = "Detected file format";
            labelSelectedDecoderName.AutoSize = true;

            // Bookmark buttons exist only when storyboard is enabled in configuration and the
            // product licenses the feature.
            if (configEnableStoryboard && ProductIdentity.Current.HasFeature(ProductIdentity.ProductFeatures.Storyboard))
            {
                this.bookmarkFrameButton = new ToolStripButton();
                this.bookmarkFrameButton.ToolTipText = "Add this frame to bookmarks";
                this.bookmarkFrameButton.Image = ApplicationResources.BookmarkImage;
                this.bookmarkFrameButton.Click += new EventHandler(bookmarkFrameButton_Click);

                this.showBookmarksButton = new ToolStripButton();
                this.showBookmarksButton.ToolTipText = "Toggle bookmarks";
                this.showBookmarksButton.Image = ApplicationResources.ShowbookmarksImage;
                this.showBookmarksButton.Click += new EventHandler(showBookmarksButton_Click);
            }


            this.labelTime = new Label();
            labelTime.AutoSize = true;
            // Shows the empty sample time until the model reports a clock time.
            labelTime.Text = SvSampleTime.Empty.ToString();
            labelTime.Font = new Font("Arial", 16, FontStyle.Bold);
            labelTime.Click += new EventHandler(labelTime_Click);
            // Copies the decoder label's back colour onto the time label.
            labelTime.BackColor = labelSelectedDecoderName.BackColor;

            // The order of these Items.Add calls sets the left-to-right layout of the toolstrip.
            this.toolStrip.Items.Add(openFileButton);
            this.toolStrip.Items.Add(openWizardButton);
            this.toolStrip.Items.Add(closeFileButton);
            this.toolStrip.Items.Add(new ToolStripSeparator());
            this.toolStrip.Items.Add(exportFrameButton);
            this.toolStrip.Items.Add(printFrameButton);
            this.toolStrip.Items.Add(new ToolStripSeparator());
            this.toolStrip.Items.Add(selectChannelsButton);
            this.toolStrip.Items.Add(viewSelectedChannelsButton);
            this.toolStrip.Items.Add(viewOneChannelButton);
            this.toolStrip.Items.Add(new ToolStripSeparator());
            this.toolStrip.Items.Add(camerasComboBox);
            this.toolStrip.Items.Add(tracksComboBox);
            this.toolStrip.Items.Add(labelSelectedDecoderName);

            this.toolStrip.Items.Add(alertUserButton);
            this.toolStrip.Items.Add(loudspeakerButton);

            if (configEnableStoryboard && ProductIdentity.Current.HasFeature(ProductIdentity.ProductFeatures.Storyboard))
            {

                this.toolStrip.Items.Add(new ToolStripSeparator());
                this.toolStrip.Items.Add(bookmarkFrameButton);
                this.toolStrip.Items.Add(showBookmarksButton);
                this.toolStrip.Items.Add(new ToolStripSeparator());
            }

            // Order matters here: allCameras must exist before ClearCameras adds it.
            // UpdateEnabledState runs after ClearCameras has set hasStream false, so every
            // stream-dependent button starts disabled, and the all-channels view button starts
            // checked.
            allCameras = new CameraInfo(-1, "All Cameras");
            PushSingleButton(viewSelectedChannelsButton);
            ClearCameras();
            UpdateEnabledState();
            // Cached before the Logger subscription so the handler can re-post itself from the
            // first message on.
            loggerMessageHandler = Logger_Message;

            // Subscribing comes last, so no model event can reach a handler before every control
            // above exists.
            model.StreamAvailable += new EventHandler<EventArgs<IStream>>(model_StreamAvailable);
            model.SelectedVideoStreamsChanged += new EventHandler<EventArgs<IStream[]>>(model_SelectedVideoStreamsChanged);
            model.DisplayModeChanged += new EventHandler<EventArgs<DisplayMode>>(model_DisplayModeChanged);
            model.CurrentSampleTimeChanged += new EventHandler<EventArgs<SvSampleTime>>(model_CurrentSampleTimeChanged);
            model.CurrentClockTimeChanged += new EventHandler<EventArgs<SvSampleTime>>(model_CurrentClockTimeChanged);
            model.LoadStateChanged += new EventHandler<EventArgs<LoadState>>(model_LoadStateChanged);
            Logger.Message += new Logger.MessageEventHandler(Logger_Message);
        }

        public void Dispose()
        {
            // Logger.Message is static, so without this removal the static event would keep this
            // instance reachable and still calling into its controls.
            model.StreamAvailable -= model_StreamAvailable;
            model.SelectedVideoStreamsChanged -= model_SelectedVideoStreamsChanged;
            model.DisplayModeChanged -= model_DisplayModeChanged;
            model.CurrentSampleTimeChanged -= model_CurrentSampleTimeChanged;
            model.CurrentClockTimeChanged -= model_CurrentClockTimeChanged;
            model.LoadStateChanged -= model_LoadStateChanged;
            Logger.Message -= Logger_Message;
        }

        public Label TimeDisplay
        {
            get
            {
                return labelTime;
            }
        }

        #region Events Handlers

        #region Model Events

        /// <summary>
        /// Resets or fills the toolstrip as a file unloads or finishes loading; any other LoadState
        /// value is ignored.
        /// </summary>
        private void model_LoadStateChanged(object sender, EventArgs<LoadState> e)
        {
            if (toolStrip.InvokeRequired)
            {
                // Re-runs this handler on the toolstrip's thread with the same arguments and
                // returns at once, without waiting.
                toolStrip.BeginInvoke(new EventHandler<EventArgs<LoadState>>(model_LoadStateChanged), sender, e);
                return;
            }
            switch (e.Value)
            {
                case LoadState.NotLoaded:
                    labelTime.Text = SvSampleTime.Empty.ToString();

                    // On unload, SetAllChannels runs before ClearCameras and while allChannels may
                    // still be false, so a single-camera selection first moves back to All
                    // Cameras. ClearCameras then leaves hasStream false without refreshing
                    // buttons, so the UpdateEnabledState call below is what disables them.
                    ResetAlert();
                    SetAllChannels();
                    ClearCameras();
                    ClearTracks();
                    AudioPresent = AudioPresentState.NoAudio;
                    DecoderName = "";
                    UpdateEnabledState();
                    // SetAllChannels keeps singleSelectedChannel, so it is only forgotten here,
                    // when the file is unloaded.
                    singleSelectedChannel = -1;
                    break;

                case LoadState.Loaded:
                    if (model != null && (model.Decoder != null) && (model.Decoder.Info != null))
                    {
                        // A decoder whose name is "X" with version 2.5 makes the label read "Using
                        // decoder: X (2.5)"; if the decoder or its Info is missing, the label
                        // keeps its previous text.
                        DecoderName = model.Decoder.Info.Name + " (" + model.Decoder.Info.VersionMajor + "." + model.Decoder.Info.VersionMinor + ")";
                    }
                    break;
            }
        }

        /// <summary>
        /// Sample time changes do not touch the display; the time label follows clock time in
        /// model_CurrentClockTimeChanged instead.
        /// </summary>
        private void model_CurrentSampleTimeChanged(object sender, EventArgs<SvSampleTime> e)
        {
        }

        private void model_CurrentClockTimeChanged(object sender, EventArgs<SvSampleTime> e)
        {
            var time = e.Value;
            // Throttles label updates: the label changes only when the new playback time differs
            // from the shown one by more than 1,000,000, or playback is paused (speed 0). If the
            // shown time is 5,000,000, then 5,400,000 is skipped while playing but 6,100,000 is
            // shown. The decimal cast keeps the difference from overflowing when either value is a
            // long.MaxValue or long.MinValue marker. The test runs before marshalling, so skipped
            // updates never queue a UI post.
            if (Math.Abs((decimal)SampleTime.PlaybackTime - time.PlaybackTime) > 1000000 || model.PlaybackSpeed == 0)
            {
                if (toolStrip.InvokeRequired)
                {
                    toolStrip.BeginInvoke(new EventHandler<EventArgs<SvSampleTime>>(model_CurrentClockTimeChanged), sender, e);
                    return;
                }
                // The extreme long values serve as past-the-end and before-the-start markers; they
                // are swapped for the model's last or first time before display.
                if (time.PlaybackTime == long.MaxValue)
                {
                    time = model.TimeRange.LastTime;
                }
                else if (time.PlaybackTime == long.MinValue)
                {
                    time = model.TimeRange.FirstTime;
                }
                SampleTime = time;
            }
        }



        private void model_DisplayModeChanged(object sender, EventArgs<DisplayMode> e)
        {
            if (toolStrip.InvokeRequired)
            {
                toolStrip.BeginInvoke(new EventHandler<EventArgs<DisplayMode>>(model_DisplayModeChanged), sender, e);
                return;
            }

            // Only AllStreams and OneStream are mirrored; any other mode leaves the toolstrip as
            // it is.
            switch (e.Value)
            {
                case DisplayMode.AllStreams:
                    SetAllChannels();
                    UpdateEnabledState();
                    break;

                case DisplayMode.OneStream:
                    // OneStream reads the first selected stream, so the model must have at least
                    // one selected stream when it reports this mode.
                    SetOneChannel(model.SelectedVideoStreams[0].Number);
                    UpdateEnabledState();
                    break;

                default:
                    return;
            }
        }

        private void model_SelectedVideoStreamsChanged(object sender, EventArgs<IStream[]> e)
        {
            if (toolStrip.InvokeRequired)
            {
                toolStrip.BeginInvoke(new EventHandler<EventArgs<IStream[]>>(model_SelectedVideoStreamsChanged), sender, e);
                return;
            }

            // Exactly one selected stream puts the toolstrip into single-camera state; zero or
            // several streams give the all-channels state.
            if (e.Value.Count() == 1)
            {
                SetOneChannel(e.Value[0].Number);
                UpdateEnabledState();
            }
            else
            {
                SetAllChannels();
                UpdateEnabledState();
            }
        }

        private void model_StreamAvailable(object sender, EventArgs<IStream> e)
        {
            if (toolStrip.InvokeRequired)
            {
                toolStrip.BeginInvoke(new EventHandler<EventArgs<IStream>>(model_StreamAvailable), sender, e);
                return;
            }

            // Video streams become camera entries, and AddCamera refreshes the button states. Any
            // other stream type only sets the hasStream field, so the buttons follow on the next
            // UpdateEnabledState call.
            if (e.Value.StreamType == StreamType.Video)
            {
                AddCamera(new CameraInfo(e.Value.Number, e.Value.Name));
            }
            else
            {
                hasStream = true;
            }
        }
        #endregion


        #region Logger Events
        private void Logger_Message(LogLevel level, string message)
        {
            if (toolStrip.InvokeRequired)
            {
                // BeginInvoke, as we only care passing the message along, and carrying on
                toolStrip.BeginInvoke(loggerMessageHandler, new object[] { level, message });
                return;
            }

            // Only errors show the alert button, and it stays visible until ResetAlert runs when
            // the file is unloaded.
            if (level == LogLevel.Error)
            {
                AlertUser();
            }
        }

        #endregion
        #endregion

        #region Properties


        /// <summary>
        /// Gets the <see cref="ToolStrip"/> that this class is using.
        /// </summary>
        public ToolStrip ToolStrip
        {
            get { return this.toolStrip; }
        }
        #endregion

        #region Button event handlers

        private void openFileButton_Click(object sender, System.EventArgs e)
        {
            OnLoadFile();
        }

        private void openWizardButton_Click(object sender, System.EventArgs e)
        {
            OnWizardLoadFile();
        }

        private void closeFileButton_Click(object sender, System.EventArgs e)
        {
            OnCloseFile();
        }


        private void viewSelectedChannelsButton_Click(object sender, System.EventArgs e)
        {
            // The model change comes first, in OnViewSelectedChannels, and then the tiled-view
            // button is checked.
            OnViewSelectedChannels();
            PushSingleButton(viewSelectedChannelsButton);
        }

        private void viewOneChannelButton_Click(object sender, System.EventArgs e)
        {
            OnViewOneChannel();
            PushSingleButton(viewOneChannelButton);
        }

        private void selectChannelsButton_Click(object sender, System.EventArgs e)
        {
            // Picking cameras checks the tiled-view button, but the model is changed only by
            // whoever handles SelectChannels.
            OnSelectChannels();
            PushSingleButton(viewSelectedChannelsButton);
        }

        private void selectAllChannelsButton_Click(object sender, System.EventArgs e)
        {
            OnSelectAllChannels();
        }

        private void selectNoChannelsButton_Click(object sender, System.EventArgs e)
        {
            OnSelectNoChannels();
        }

        private void showBookmarksButton_Click(object sender, System.EventArgs e)
        {
            // The button has no CheckOnClick set, so Checked changes only through
            // PushSingleBookmarkButton and reflects the state before this click. A checked button
            // is unchecked and HideBookmarks is raised; an unchecked one is checked and
            // ShowSplitScreen is raised.
            if (showBookmarksButton.Checked)
            {
                PushSingleBookmarkButton(null);
                OnHideBookmarks();
            }
            else
            {
                PushSingleBookmarkButton(showBookmarksButton);
                OnShowSplitScreen();
            }

        }

        private void bookmarkFrameButton_Click(object sender, EventArgs e)
        {
            OnBookmarkFrame();
        }
        private void exportFrameButton_Click(object sender, System.EventArgs e)
        {
            OnExportFrame();
        }

        private void printFrameButton_Click(object sender, System.EventArgs e)
        {
            OnPrintFrame();
        }

        private void alertUserButton_Click(object sender, System.EventArgs e)
        {
            OnAlert();
        }

        private void loudspeakerButton_Click(object sender, System.EventArgs e)
        {
            // The message depends on whether the product can play audio, whether audio is enabled
            // in configuration, and the audio state. Each branch gives AudioAvailable its own
            // text, and every other state shares the "cannot play it" text.
            if (productPlaysAudio)
            {
                if (configEnableAudio)
                {
                    switch (audioPresent)
                    {
                        case AudioPresentState.AudioAvailable:
                            UserMessage.Show("This video has audio data available. If you cannot hear it, " +
                                "please check that your computer is properly configured to play sounds.",
                                "Audio present and playing", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                        default:
                            UserMessage.Show("This video has audio data present, but this version of LandaTor cannot " +
                                "play it. Please submit an example of this format to Welteria " +
                                "for future inclusion.",
                                "Audio detected", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                    }
                }
                else
                {
                    switch (audioPresent)
                    {
                        case AudioPresentState.AudioAvailable:
                            UserMessage.Show("This video has audio data available, but LandaTor has been configured not " +
                                "to play audio.",
                                "Audio present but not playing", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                        default:
                            UserMessage.Show("This video has audio data present, but this version of LandaTor cannot " +
                                "play it. Please submit an example of this format to Welteria " +
                                "for future inclusion.",
                                "Audio detected", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                    }
                }
            }
            else
            {
                switch (audioPresent)
                {
                    case AudioPresentState.AudioAvailable:
                        UserMessage.Show("This video has audio data available. To hear audio, you will need to upgrade " +
                            "to LandaTor+. Visit www.landator.example for more details.",
                            "Audio present - upgrade required", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;
                    default:
                        UserMessage.Show("This video has audio data present, but the current version of LandaTorPlus " +
                            "will not play it. Please submit an example of this format to Welteria " +
                            "for future inclusion.",
                            "Audio detected", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;
                }
            }
        }

        private void labelTime_Click(object sender, EventArgs e)
        {
            OnTimeClick();
        }
        #endregion

        #region Event raisers
        /// <summary>
        /// Each raiser checks for null because an event with no subscribers holds no delegate;
        /// raisers with extra work change the model before they raise their event.
        /// </summary>
        protected virtual void OnAlert()
        {
            if (Alert != null)
            {
                Alert(this, EventArgs.Empty);
            }
        }

        protected virtual void OnLoadFile()
        {
            if (LoadFile != null)
            {
                LoadFile(this, EventArgs.Empty);
            }
        }

        protected virtual void OnWizardLoadFile()
        {
            if (WizardLoadFile != null)
            {
                WizardLoadFile(this, EventArgs.Empty);
            }
        }

        protected virtual void OnCloseFile()
        {
            if (CloseFile != null)
            {
                CloseFile(this, EventArgs.Empty);
            }
        }

        protected virtual void OnExportFrame()
        {
            if (ExportFrame != null)
            {
                ExportFrame(this, EventArgs.Empty);
            }
        }

        protected virtual void OnPrintFrame()
        {
            if (PrintFrame != null)
            {
                PrintFrame(this, EventArgs.Empty);
            }
        }

        protected virtual void OnViewSelectedChannels()
        {
            // Selecting all streams and switching to the tiled mode both happen between
            // SuspendEvents and ResumeEvents; any change events the model raises reach the model_
            // handlers above, which realign the combo box and buttons.
            model.SuspendEvents();
            model.SelectAllStreams();
            model.DisplayMode = DisplayMode.AllStreams;
            model.ResumeEvents();

            if (ViewSelectedChannels != null)
            {
                ViewSelectedChannels(this, EventArgs.Empty);
            }
        }

        protected virtual void OnSelectChannels()
        {
            if (SelectChannels != null)
            {
                SelectChannels(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Chooses which single stream to show. With a numbered camera selected, the video stream
        /// with that number is used. With All Cameras (-1) selected, the remembered
        /// singleSelectedChannel is used if set; otherwise the first video stream in KnownStreams
        /// is used and remembered. For example, with video streams 2 and 5 and nothing remembered,
        /// stream 2 is shown and 2 is remembered for next time. If no stream matches, the model is
        /// left unchanged but ViewOneChannel still fires.
        /// </summary>
        protected virtual void OnViewOneChannel()
        {
            VideoStream videoStream;
            foreach (var stream in model.KnownStreams)
            {
                if (stream is VideoStream)
                {
                    videoStream = stream as VideoStream;
                    if (this.SelectedCamera.CameraNumber == -1)
                    {
                        // Once a channel is remembered, every other video stream is skipped until
                        // the remembered one is found.
                        if (stream.Number != singleSelectedChannel && singleSelectedChannel != -1)
                            continue;
                        singleSelectedChannel = stream.Number;
                        model.SuspendEvents();
                        model.SetSelectedStreams(new IStream[] { videoStream });
                        model.DisplayMode = DisplayMode.OneStream;
                        model.ResumeEvents();
                        break;
                    }
                    if (stream.Number == this.SelectedCamera.CameraNumber)
                    {
                        model.SuspendEvents();
                        model.SetSelectedStreams(new IStream[] { videoStream });
                        model.DisplayMode = DisplayMode.OneStream;
                        model.ResumeEvents();
                        break;
                    }
                }
            }

            if (ViewOneChannel != null)
            {
                ViewOneChannel(this, EventArgs.Empty);
            }
        }

        protected virtual void OnSelectAllChannels()
        {
            if (SelectAllChannels != null)
            {
                SelectAllChannels(this, EventArgs.Empty);
            }
        }

        protected virtual void OnSelectNoChannels()
        {
            if (SelectNoChannels != null)
            {
                SelectNoChannels(this, EventArgs.Empty);
            }
        }

        protected virtual void OnShowSplitScreen()
        {
            if (ShowSplitScreen != null)
            {
                ShowSplitScreen(this, EventArgs.Empty);
            }
        }

        protected virtual void OnShowBookmarks()
        {
            if (ShowBookmarks != null)
            {
                ShowBookmarks(this, EventArgs.Empty);
            }
        }

        protected virtual void OnHideBookmarks()
        {
            if (HideBookmarks != null)
            {
                HideBookmarks(this, EventArgs.Empty);
            }
        }

        protected virtual void OnBookmarkFrame()
        {
            if (BookmarkFrame != null)
            {
                BookmarkFrame(this, EventArgs.Empty);
            }
        }

        protected virtual void OnTimeClick()
        {
            if (TimeClick != null)
            {
                TimeClick(this, EventArgs.Empty);
            }
        }

        protected virtual void OnSelectedCameraChanged()
        {
            // Runs only for user-driven selections, because code-driven ones switch
            // propagateCameraSelection off first.
            var camera = camerasComboBox.SelectedItem as CameraInfo;
            if (camera != null)
            {
                // Choosing All Cameras checks the tiled-view button and selects every stream in
                // the tiled mode.
                if (camera.CameraNumber == -1)
                {
                    PushSingleButton(viewSelectedChannelsButton);
                    OnViewSelectedChannels();
                }
                else
                {
                    // Any known stream with the chosen number is made the only selection in
                    // OneStream mode. OnViewOneChannel then repeats the selection using the
                    // matching video stream and raises ViewOneChannel.
                    foreach (var stream in model.KnownStreams)
                    {
                        if (stream.Number == camera.CameraNumber)
                        {
                            model.SuspendEvents();
                            model.SetSelectedStreams(new IStream[] { stream });
                            model.DisplayMode = DisplayMode.OneStream;
                            model.ResumeEvents();
                            break;
                        }
                    }
                    PushSingleButton(viewOneChannelButton);
                    OnViewOneChannel();
                }
            }
        }

        protected virtual void OnSelectedTrackChanged()
        {
            var track = tracksComboBox.SelectedItem as ITrack;
            if (track != null)
            {
                // Switching track empties the camera list back to All Cameras and clears hasStream
                // before subscribers hear about the new track.
                ClearCameras();

                if (SelectedTrackChanged != null)
                {
                    SelectedTrackChanged(this, new EventArgs<ITrack>(track));
                }
            }
        }
        #endregion

        /// <summary>
        /// Sets the user selection to a single specified camera.
        /// </summary>
        /// <param name="channel">
        /// The camera number to view.
        /// </param>
        private void SetOneChannel(int channel)
        {
            // allChannels must be false before SelectCamera runs, because SelectCamera ignores
            // calls while it is true.
            allChannels = false;
            PushSingleButton(viewOneChannelButton);
            singleSelectedChannel = channel;
            SelectCamera(channel);
            // Set through the field rather than MayExport, so callers follow with
            // UpdateEnabledState to refresh the export and print buttons.
            mayExport = true;
        }

        private void SetAllChannels()
        {
            // Runs before allChannels becomes true: coming from single-camera view, the combo box
            // moves back to All Cameras; already in tiled view, nothing changes.
            SelectCamera(-1);
            allChannels = true;
            PushSingleButton(viewSelectedChannelsButton);
            mayExport = false;
        }

        private void camerasComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Code-driven selections turn this flag off so they do not feed back into the model.
            if (this.propagateCameraSelection)
            {
                OnSelectedCameraChanged();
            }
        }
        private void tracksComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (this.propagateTrackSelection)
            {
                // SelectedItem is null after the list is cleared, and the tooltip then falls back
                // to a prompt.
                if (tracksComboBox.SelectedItem != null)
                {
                    tracksComboBox.ToolTipText = (tracksComboBox.SelectedItem as ITrack).Name;
                }
                else
                {
                    tracksComboBox.ToolTipText = "Select Track";
                }
                OnSelectedTrackChanged();
            }
        }

        /// <summary>
        /// Adds the specified ITrack to the internal control.
        /// </summary>
        public void AddTrack(ITrack track)
        {
            // Propagation stays off while adding, so auto-selecting the first track does not raise
            // SelectedTrackChanged or clear the cameras. With one track it is selected and the
            // combo stays hidden; from the second track on, the combo is shown and enabled.
            this.propagateTrackSelection = false;
            track.InfoChanged += this.track_InfoChanged;
            tracksComboBox.Items.Add(track);

            if (tracksComboBox.Items.Count == 1)
            {
                tracksComboBox.SelectedItem = track;
            }

            if (tracksComboBox.Items.Count > 1)
            {
                tracksComboBox.Enabled = true;
                tracksComboBox.Visible = true;
            }
            else
            {
                tracksComboBox.Enabled = false;
                tracksComboBox.Visible = false;
            }
            this.propagateTrackSelection = true;
        }

        private void track_InfoChanged(object sender, EventArgs<SvTrackInfo> e)
        {
            if (toolStrip.InvokeRequired)
            {
                // The handler re-posts itself through an Action with a matching signature, because
                // EventArgs<SvTrackInfo> does not fit a plain EventHandler.
                toolStrip.BeginInvoke(new Action<object, EventArgs<SvTrackInfo>>(track_InfoChanged), sender, e);
                return;
            }

            // Writing the same track object back at its own index makes the combo box re-read its
            // FormattedName text; tracks not in the list are ignored.
            if (tracksComboBox.Items.Contains(sender))
            {
                int index = tracksComboBox.Items.IndexOf(sender);
                // SelectedIndexChanged may fire on this reassignment; with propagateTrackSelection
                // off it does not raise SelectedTrackChanged, as no track was chosen.
                this.propagateTrackSelection = false;
                tracksComboBox.Items[index] = sender;
                this.propagateTrackSelection = true;
            }
        }

        private void ClearTracks()
        {
            // The InfoChanged subscriptions made in AddTrack are left as they are here.
            tracksComboBox.Items.Clear();
            tracksComboBox.Enabled = false;
            tracksComboBox.Visible = false;
        }

        private void AddCamera(CameraInfo camera)
        {
            // Every added camera enables the combo box, including the All Cameras entry added by
            // ClearCameras, which switches it off again afterwards.
            camerasComboBox.Enabled = true;
            camerasComboBox.Items.Add(camera);

            // Only the first entry is auto-selected, and it is selected silently; later cameras
            // leave the current selection unchanged.
            if (camerasComboBox.Items.Count == 1)
            {
                propagateCameraSelection = false;
                this.camerasComboBox.SelectedItem = camera;
                propagateCameraSelection = true;
            }
            // Goes through the HasStream property, so the button states are refreshed at once.
            this.HasStream = true;
        }

        public void SelectTrack(ITrack track)
        {
            // Propagation is on here, so a selection change raises SelectedIndexChanged, and
            // through it OnSelectedTrackChanged and SelectedTrackChanged, as if the user had
            // chosen the track.
            this.tracksComboBox.SelectedItem = track;
        }

        private void SelectCamera(int cameraNumber)
        {
            // Does nothing in tiled view. Otherwise it silently selects the first entry with the
            // given number, and leaves the selection unchanged if none matches.
            if (!allChannels)
            {
                foreach (var item in camerasComboBox.Items)
                {
                    var camera = item as CameraInfo;
                    if (camera != null)
                    {
                        if (camera.CameraNumber == cameraNumber)
                        {
                            propagateCameraSelection = false;
                            this.camerasComboBox.SelectedItem = camera;
                            propagateCameraSelection = true;
                            break;
                        }
                    }
                }
            }
        }

        private void ClearCameras()
        {
            // Clearing the items also drops the selection; the All Cameras entry added next
            // becomes the only item and so is selected.
            this.camerasComboBox.Items.Clear();

            propagateCameraSelection = false;
            AddCamera(allCameras);
            propagateCameraSelection = true;

            this.camerasComboBox.Enabled = false;
            // Set on the field after AddCamera has set HasStream true, so no refresh runs here;
            // callers run UpdateEnabledState themselves, as the constructor and the NotLoaded
            // branch do.
            this.hasStream = false;
        }



        private CameraInfo SelectedCamera
        {
            get
            {
                // Null when no camera entry is selected.
                return this.camerasComboBox.SelectedItem as CameraInfo;
            }
        }

        private string DecoderName
        {
            // The getter returns the whole label text with its prefix: setting "X (2.5)" then
            // reading gives "Using decoder: X (2.5)".
            get
            {
                return labelSelectedDecoderName.Text;
            }
            set
            {
                // An empty name shows "Unknown" instead of leaving the label as a bare prefix.
                if (value == "")
                {
                    labelSelectedDecoderName.Text = "Using decoder: Unknown";
                }
                else
                {
                    labelSelectedDecoderName.Text = "Using decoder: " + value;
                }
            }
        }

        private void AlertUser()
        {
            alertUserButton.Visible = true;
        }
        private void ResetAlert()
        {
            alertUserButton.Visible = false;
        }

        /// <summary>
        /// Public so the host can report the audio state; the setter also picks the loudspeaker
        /// image and visibility.
        /// </summary>
        public AudioPresentState AudioPresent
        {
            get
            {
                return audioPresent;
            }
            set
            {
                audioPresent = value;

                // Only when the product plays audio and configuration enables it do AudioAvailable
                // (full image) and AudioDetected (grey image) look different; in every other setup
                // both show the "no" image. NoAudio hides the button, and any other value leaves
                // it as it was.
                if (productPlaysAudio)
                {
                    if (configEnableAudio)
                    {
                        switch (audioPresent)
                        {
                            case AudioPresentState.AudioAvailable:
                                loudspeakerButton.Image = ApplicationResources.LoudspeakerImage;
                                loudspeakerButton.Visible = true;
                                break;
                            case AudioPresentState.AudioDetected:
                                loudspeakerButton.Image = ApplicationResources.LoudspeakerImageGrey;
                                loudspeakerButton.Visible = true;
                                break;
                            case AudioPresentState.NoAudio:
                                loudspeakerButton.Visible = false;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        switch (audioPresent)
                        {
                            case AudioPresentState.AudioDetected:
                            case AudioPresentState.AudioAvailable:
                                loudspeakerButton.Image = ApplicationResources.LoudspeakerImageNo;
                                loudspeakerButton.Visible = true;
                                break;
                            case AudioPresentState.NoAudio:
                                loudspeakerButton.Visible = false;
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    switch (audioPresent)
                    {
                        case AudioPresentState.AudioDetected:
                        case AudioPresentState.AudioAvailable:
                            loudspeakerButton.Image = ApplicationResources.LoudspeakerImageNo;
                            loudspeakerButton.Visible = true;
                            break;
                        case AudioPresentState.NoAudio:
                            loudspeakerButton.Visible = false;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private void PushSingleButton(ToolStripButton button)
        {
            // Makes the two view buttons act as a radio pair: both are unchecked and then only the
            // given one is checked.
            viewOneChannelButton.Checked = false;
            viewSelectedChannelsButton.Checked = false;

            button.Checked = true;
        }

        /// <summary>
        /// Passing null unchecks the show-bookmarks button; it is only called from that button's
        /// click handler, which exists only when the button was created.
        /// </summary>
        private void PushSingleBookmarkButton(ToolStripButton button)
        {
            this.showBookmarksButton.Checked = false;
            if (button != null)
            {
                button.Checked = true;
            }
        }

        /// <summary>
        /// Unlike direct field writes elsewhere, these setters refresh the button states at once.
        /// </summary>
        private bool MayExport
        {
            get
            {
                return this.mayExport;
            }
            set
            {
                this.mayExport = value;
                UpdateEnabledState();
            }
        }

        private bool MayConvert
        {
            get
            {
                return this.mayConvert;
            }
            set
            {
                this.mayConvert = value;
                UpdateEnabledState();
            }
        }

        private bool HasStream
        {
            get
            {
                return this.hasStream;
            }
            set
            {
                this.hasStream = value;
                UpdateEnabledState();
            }
        }

        /// <summary>
        /// Recomputes every stream-dependent button from the flags. With hasStream true in tiled
        /// view (mayExport false, allChannels true), export, print and bookmark are disabled while
        /// the view, select and close buttons are enabled. With hasStream false, all of them are
        /// disabled.
        /// </summary>
        private void UpdateEnabledState()
        {
            exportFrameButton.Enabled = hasStream && mayExport;
            printFrameButton.Enabled = hasStream && mayExport;
            viewSelectedChannelsButton.Enabled = hasStream;
            viewOneChannelButton.Enabled = hasStream;
            selectChannelsButton.Enabled = hasStream;
            closeFileButton.Enabled = hasStream;
            // Repeats the constructor's condition, so bookmarkFrameButton is touched only when it
            // was created.
            if (configEnableStoryboard && ProductIdentity.Current.HasFeature(ProductIdentity.ProductFeatures.Storyboard))
            {
                bookmarkFrameButton.Enabled = hasStream && !allChannels;
            }
        }

        private SvSampleTime SampleTime
        {
            get
            {
                return this.sampleTime;
            }
            set
            {
                // The label is rewritten only when the time actually changes, and its text uses
                // the clock time basis.
                if (sampleTime != value)
                {
                    sampleTime = value;
                    labelTime.Text = sampleTime.ToString(TimeBasis.Clock);
                    // Refresh repaints the label at once instead of waiting for a queued paint, so
                    // the time keeps up while other UI work is pending.
                    labelTime.Refresh();
                }
            }
        }
    }
}
