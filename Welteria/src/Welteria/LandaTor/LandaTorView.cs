/*
 * Hosts the video viewer in one Windows Forms control: the constructor creates the model, its
 * controller, the menu, the tool strip and the transport controls, and wires their events to
 * handlers here. Playback samples come back through ISampleHandler and are routed by a
 * stream-to-control dictionary that the playback thread shares under a lock. Model events may
 * arrive off the UI thread and are moved onto it with Invoke or BeginInvoke before they touch any
 * control. A selection change creates, hides or disposes the per-stream controls and then re-tiles
 * the cameras in a grid. Loading clears the error list, runs the controller's load task, fills the
 * tool strip and transport on success and only then tells the controller the load completed. The
 * remaining handlers run menu commands such as go to time, frame save and print, video export,
 * licensing and log files, mostly through modal dialogs, several of them built by AskFor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Welteria.CCTVModel;
using Welteria.LandaTor.Config;
using Welteria.LandaTor.Export;
using Welteria.LandaTor.Export.UI;
using Welteria.LandaTor.MVC.Controller;
using Welteria.LandaTor.PlaybackController;

namespace Welteria.LandaTor
{
    /// <summary>
    /// The viewer: the model and its controller, the menu, the tool strip, the transport controls,
    /// one VideoSampleControl per selected video stream and an AudioSamplePlayer per selected
    /// audio stream. It is the controller's sample handler: each sample goes to the control of its
    /// stream.
    /// </summary>
    public class LandaTorView : UserControl, ISampleHandler
    {
        /// <summary>
        /// Options the host passes to the constructor, tested bitwise; DebugMenu is the only bit
        /// read here.
        /// </summary>
        [Flags]
        public enum UIFlags
        {
            None = 0,
            /// <summary>The Debug menu (frame rate, decoder list, logging level) is shown.</summary>
            DebugMenu = 1
        }

        /// <summary>
        /// Raised only from the About item, after the modal About box has closed; Licensing shows
        /// the same box without raising it.
        /// </summary>
        public event EventHandler AboutClicked;

        private LandaTorModel model;
        private LandaTorController controller;
        private LandaTorMenu menu;
        private LandaTorToolStrip toolStrip;
        private LandaTorControls landaTorControls;
        private Panel videoPanel;
        private Panel controlsPanel;
        /// <summary>
        /// True only when the configuration enables audio and the product has the Plus feature; it
        /// is passed on to the camera selection form.
        /// </summary>
        private bool supportAudio;
        /// <summary>
        /// The control of each selected stream, and the hidden video control of each deselected
        /// stream of the recording, which Select Cameras still lists. Read by the playback thread,
        /// so kept under its own lock.
        /// </summary>
        private Dictionary<IStream, ISampleControl> sampleControls = new Dictionary<IStream, ISampleControl>();

        public LandaTorView(ProductIdentity productIdentity, UIFlags uiFlags, DecoderCollection decoders)
        {
            HostEnvironment hostEnvironment = productIdentity.HostEnvironment;
            // Audio is heard in LandaTor+ when the configuration allows it.
            bool productPlaysAudio = productIdentity.HasFeature(ProductIdentity.ProductFeatures.Plus);
            // For example, EnableAudio set but no Plus feature gives false here, while the tool
            // strip below still receives the two flags separately.
            supportAudio = LandaTorConfig.Current.EnableAudio && productPlaysAudio;

            model = new LandaTorModel(decoders);
            // The view follows the selection before the controller does, so the controls of newly
            // selected streams exist when the controller refreshes their samples.
            model.SelectedStreamsChanged += model_SelectedStreamsChanged;
            model.DisplayModeChanged += model_DisplayModeChanged;
            model.LoadStateChanged += model_LoadStateChanged;
            model.PlaybackSpeedChanged += model_PlaybackSpeedChanged;
            model.CurrentClockTimeChanged += model_CurrentClockTimeChanged;
            model.SelectedTrackChanged += model_SelectedTrackChanged;
            controller = new LandaTorController(model, this);
            // Playback failures reported by the controller are only logged; no message box is
            // shown.
            controller.OperationException += controller_OperationException;

            menu = new LandaTorMenu(hostEnvironment, model);
            menu.LoadFile += menu_LoadFile;
            menu.GoToTime += menu_GoToTime;
            menu.CloseFile += menu_CloseFile;
            menu.Quit += menu_Quit;
            menu.About += menu_About;
            menu.ExportFrame += menu_ExportFrame;
            menu.PrintFrame += menu_PrintFrame;
            menu.SetStartTimeClicked += menu_SetStartTimeClicked;
            menu.SetEndTimeClicked += menu_SetEndTimeClicked;
            menu.GotoStartTimeClicked += menu_GotoStartTimeClicked;
            menu.GotoEndTimeClicked += menu_GotoEndTimeClicked;
            menu.SaveVideo += menu_SaveVideo;
            menu.Licensing += menu_Licensing;
            menu.ShowFramerate += menu_ShowFramerate;
            menu.DecoderList += menu_DecoderList;
            menu.LogLevel += menu_LogLevel;
            menu.ConfigureFootpedal += menu_ConfigureFootpedal;
            menu.SendLogFiles += menu_SendLogFiles;
            menu.ShowLogFiles += menu_ShowLogFiles;
            menu.ClearLogFiles += menu_ClearLogFiles;
            menu.Summary += menu_Summary;
            menu.Help += menu_Help;
            menu.QuickStart += menu_QuickStart;
            // The Debug menu is added only when the host sets the DebugMenu bit.
            if ((uiFlags & UIFlags.DebugMenu) != 0)
                menu.ShowDebugMenu();
            menu.WizardLoadFile += menu_WizardLoadFile;

            // The tool strip gets the storyboard and audio settings and the product's audio
            // feature as separate flags, not the combined supportAudio.
            toolStrip = new LandaTorToolStrip(LandaTorConfig.Current.EnableStoryboard, LandaTorConfig.Current.EnableAudio,
                productPlaysAudio, hostEnvironment, model);
            // Tool strip buttons share the menu's handlers, so Open, Close, the wizard, a click on
            // the time display and frame save and print behave the same from either place.
            toolStrip.LoadFile += menu_LoadFile;
            toolStrip.CloseFile += menu_CloseFile;
            toolStrip.WizardLoadFile += menu_WizardLoadFile;
            toolStrip.SelectChannels += toolStrip_SelectChannels;
            toolStrip.SelectedTrackChanged += toolStrip_SelectedTrackChanged;
            toolStrip.TimeClick += menu_GoToTime;
            toolStrip.ExportFrame += menu_ExportFrame;
            toolStrip.PrintFrame += menu_PrintFrame;
            toolStrip.Alert += toolStrip_Alert;
            // Both are static events; Dispose removes them again.
            Logger.Message += Logger_Message;
            Application.Idle += Application_Idle;

            landaTorControls = new LandaTorControls(hostEnvironment);
            landaTorControls.Dock = DockStyle.Fill;
            // Dragging the position, changing the speed and stepping are passed on by the handlers
            // near the end of the event region.
            landaTorControls.PositionChanged += landaTorControls_PositionChanged;
            landaTorControls.SpeedChanged += landaTorControls_SpeedChanged;
            landaTorControls.StepForward += landaTorControls_StepForward;
            landaTorControls.StepBackward += landaTorControls_StepBackward;

            videoPanel = new Panel();
            videoPanel.Dock = DockStyle.Fill;
            videoPanel.BackColor = SyreNoResources.BackgroundColour;
            // Unlicensed, the empty view carries the unlicensed logo.
            if (WelteriaCoreGlobals.ShowWatermarks && SyreNoResources.UnlicensedLogoBitmap != null)
            {
                videoPanel.BackgroundImage = SyreNoResources.UnlicensedLogoBitmap;
                videoPanel.BackgroundImageLayout = ImageLayout.Center;
            }
            // Every resize re-tiles the camera controls to the panel's new client size.
            videoPanel.Resize += videoPanel_Resize;

            controlsPanel = new Panel();
            controlsPanel.Dock = DockStyle.Bottom;
            // The bottom panel takes the transport controls' height; the tool strip's time display
            // is docked at its right edge and the transport fills the rest.
            controlsPanel.Height = landaTorControls.Height;
            toolStrip.TimeDisplay.Dock = DockStyle.Right;
            controlsPanel.Controls.Add(landaTorControls);
            controlsPanel.Controls.Add(toolStrip.TimeDisplay);

            // Docked in reverse order of adding: the menu on top, then the tool strip, the
            // controls at the bottom and the video filling the rest.
            Controls.Add(videoPanel);
            Controls.Add(controlsPanel);
            Controls.Add(toolStrip.ToolStrip);
            Controls.Add(menu.MenuStrip);
            // Starting size until the host docks or resizes the view.
            Size = new Size(800, 600);
        }

        /// <summary>
        /// The one model the view and its controller share, set in the constructor and never
        /// replaced.
        /// </summary>
        public LandaTorModel Model
        {
            get { return model; }
        }

        /// <summary>
        /// The control that shows the given stream, hidden for a deselected camera of the
        /// recording, or null when the stream is neither selected nor such a camera.
        /// </summary>
        public ISampleControl GetSampleControl(IStream stream)
        {
            lock (sampleControls)
            {
                ISampleControl control;
                // TryGetValue leaves control null for a stream with no entry, which callers treat
                // as nothing to show.
                sampleControls.TryGetValue(stream, out control);
                return control;
            }
        }

        /// <summary>
        /// Loads the file with the decoder of that name, or with the detected decoder when no
        /// decoder has the name. A file that fails to load is reported and the view is left empty.
        /// </summary>
        public void LoadFile(string path, string decoderName)
        {
            // The name is looked up in the model's decoder collection, and the one-decoder
            // definition then takes the same path as the wizard's.
            LoadFile(new LoadDefinition(path, model.DecoderCollection.FindDecoder(decoderName)));
        }

        /// <summary>
        /// Loads the file with the decoders the definition lists, best first.
        /// </summary>
        private void LoadFile(LoadDefinition loadDefinition)
        {
            string path = loadDefinition.Path;
            // A second load while one is running is ignored, not queued.
            if (model.LoadState == LoadState.LoadInProgress)
                return;
            Cursor = Cursors.WaitCursor;
            TaskResult result;
            LoadTask task = null;
            // Errors from earlier files are dropped, so the toolbar alert lists only lines logged
            // since this load began.
            lock (errorMessages)
                errorMessages.Clear();
            try
            {
                // Creating the task and running it are both inside the try, so an exception from
                // either becomes a failed result that still reaches HandleLoadCompleted.
                task = controller.LoadVideo(loadDefinition);
                result = task.Begin();
            }
            catch (Exception ex)
            {
                Logger.WriteLine(LogLevel.Error, "LandaTorView::LoadFile > {0}", ex.Message);
                result = TaskResult.Failed(ex);
            }
            finally
            {
                // The wait cursor is restored whether the load returned or threw.
                Cursor = Cursors.Default;
            }
            // Only a successful load fills the tool strip and enables the transport, and this
            // happens before HandleLoadCompleted.
            if (result.TaskStatus == TaskStatus.Success)
                ShowLoadedVideo();
            controller.HandleLoadCompleted(result);
            // Only the Error status is reported to the user; the failure report is offered only
            // when a task was created and the configuration asks for it.
            if (result.TaskStatus == TaskStatus.Error)
            {
                UserMessage.Show(this, SyreNoResources.FailedToLoadText + Environment.NewLine + path, ApplicationResources.ApplicationTitle,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                if (task != null && LandaTorConfig.Current.ReportLoadFailures)
                    ShowLoadFailureReport(task);
            }
        }

        #region ISampleHandler

        public void SampleAvailable(ISample sample)
        {
            // The flag from TrySampleAvailable is dropped here.
            TrySampleAvailable(sample);
        }

        public bool TrySampleAvailable(ISample sample)
        {
            // sample.Parent is the stream the sample came from, the key of sampleControls.
            ISampleControl control = GetSampleControl(sample.Parent);
            if (control == null)
            {
                // A sample for a stream with no control, such as a deselected audio stream or a
                // stream of another type, is released here because nothing will show it, and false
                // tells the caller it was not taken.
                sample.Release();
                return false;
            }
            // Hidden video controls of deselected cameras are still found and still receive
            // samples; the control's own result is returned as is.
            return control.ShowSample(sample);
        }

        public ISampleControl GetControl(IStream stream)
        {
            // ISampleHandler's lookup, answered the same way as GetSampleControl.
            return GetSampleControl(stream);
        }

        #endregion

        /// <summary>
        /// The shortcuts the menu captions promise, such as "&amp;Open video (Ctrl+O)" or "Go to
        /// s&amp;tart time (Ctrl + Shift + N)": the key clicks the item that names it, when that item
        /// and the menus holding it are enabled.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // key is the key code with the modifiers stripped; only Ctrl plus a letter from A to Z
            // is matched against captions.
            Keys key = keyData & Keys.KeyCode;
            if ((keyData & Keys.Control) != 0 && key >= Keys.A && key <= Keys.Z)
            {
                // Ctrl+Shift+N gives "(CTRL+SHIFT+N)"; the caption "Go to s&tart time (Ctrl +
                // Shift + N)" with spaces removed and upper-cased is
                // "GOTOS&TARTTIME(CTRL+SHIFT+N)", which contains it. Alt is not examined, so
                // Ctrl+Alt+N tests the same text as Ctrl+N.
                string shortcut = "(CTRL+" + ((keyData & Keys.Shift) != 0 ? "SHIFT+" : "") + key + ")";
                ToolStripMenuItem item = MenuItems(menu.MenuStrip.Items)
                    .FirstOrDefault(i => i.Text.Replace(" ", "").ToUpperInvariant().Contains(shortcut));
                if (item != null)
                {
                    bool enabled = true;
                    // Walks from the item up through OwnerItem to the top-level menu; a single
                    // disabled or unavailable owner turns the shortcut off.
                    for (ToolStripItem owner = item; owner != null; owner = owner.OwnerItem)
                        enabled &= owner.Enabled && owner.Available;
                    if (enabled)
                        item.PerformClick();
                    // A matched shortcut is consumed even when disabled, so the key does not reach
                    // the focused control.
                    return true;
                }
            }
            // Keys with no matching caption take the normal route.
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Under Mono on X11 no control keeps the keyboard focus when a modal dialog closes or the
        /// focused camera view is disposed, and the shortcuts need it inside the view: while no
        /// form of the program holds it or is modal, and no other form is active, the view takes it.
        /// </summary>
        private void Application_Idle(object sender, EventArgs e)
        {
            // FindForm is null while the view is on no form, and then nothing happens; the test
            // runs on every idle pass, so the view only takes the focus once no form holds it.
            Form form = FindForm();
            if (form != null && Environment.OSVersion.Platform == PlatformID.Unix && (Form.ActiveForm == null || Form.ActiveForm == form)
                && !Application.OpenForms.Cast<Form>().Any(f => f.ContainsFocus || f.Modal))
                Focus();
        }

        private static IEnumerable<ToolStripMenuItem> MenuItems(ToolStripItemCollection items)
        {
            // Depth first: each menu item comes before its drop-down items, and separators, text
            // boxes and other non-menu items are skipped together with anything below them.
            foreach (ToolStripMenuItem item in items.OfType<ToolStripMenuItem>())
            {
                yield return item;
                foreach (ToolStripMenuItem child in MenuItems(item.DropDownItems))
                    yield return child;
            }
        }

        #region Model events

        private void model_SelectedStreamsChanged(object sender, EventArgs<IStream[]> e)
        {
            // Invoke rather than BeginInvoke, so the calling thread waits until controls have been
            // created or removed.
            if (InvokeRequired)
            {
                Invoke(new EventHandler<EventArgs<IStream[]>>(model_SelectedStreamsChanged), sender, e);
                return;
            }

            // Controls to dispose are gathered under the lock and disposed after it is released;
            // being out of the dictionary already, later lookups no longer find them.
            List<ISampleControl> removed = new List<ISampleControl>();
            lock (sampleControls)
            {
                // KnownStreams can be null; the empty array then keeps no deselected camera's
                // control.
                IStream[] known = model.KnownStreams ?? new IStream[0];
                // ToArray copies the keys first because the loop removes entries from the
                // dictionary it would otherwise be enumerating.
                foreach (IStream stream in sampleControls.Keys.Where(s => !e.Value.Contains(s)).ToArray())
                {
                    // A deselected camera of the loaded recording keeps its video control, only
                    // hidden; a deselected audio stream, or a camera no longer known, loses its
                    // control.
                    if (sampleControls[stream] is VideoSampleControl && known.Contains(stream))
                        continue;
                    removed.Add(sampleControls[stream]);
                    sampleControls.Remove(stream);
                }
                // Every kept video control is visible exactly when its stream is in the new
                // selection.
                foreach (KeyValuePair<IStream, ISampleControl> pair in sampleControls.Where(p => p.Value is VideoSampleControl))
                    ((Control)pair.Value).Visible = e.Value.Contains(pair.Key);
                // The loop enumerates the selection array, so adding to the dictionary inside it
                // is allowed; Where is evaluated per element after earlier adds, so a stream
                // listed twice is added once.
                foreach (IStream stream in e.Value.Where(s => !sampleControls.ContainsKey(s)))
                {
                    if (stream.StreamType == StreamType.Video)
                    {
                        var control = new VideoSampleControl(model.DecoderInfo.Name, (IVideoStream)stream);
                        // A new camera starts at the current clock time when one is known, rather
                        // than waiting for the next time change.
                        if (model.CurrentClockTime != SvSampleTime.Empty)
                            control.SetCurrentTime(model.CurrentClockTime);
                        videoPanel.Controls.Add(control);
                        sampleControls.Add(stream, control);
                    }
                    else if (stream.StreamType == StreamType.Audio)
                    {
                        // Audio gets a player that is not put on the video panel; streams of any
                        // other type get no control.
                        sampleControls.Add(stream, new AudioSamplePlayer(stream));
                    }
                }
            }
            foreach (ISampleControl control in removed)
            {
                ((Control)control).Dispose();
            }
            // Layout runs after the lock is released and takes the lock itself for its snapshot.
            LayoutSampleControls();
        }

        private void model_DisplayModeChanged(object sender, EventArgs<DisplayMode> e)
        {
            if (InvokeRequired)
            {
                // BeginInvoke: the layout happens later on the UI thread and the caller does not
                // wait.
                BeginInvoke(new EventHandler<EventArgs<DisplayMode>>(model_DisplayModeChanged), sender, e);
                return;
            }
            LayoutSampleControls();
        }

        private void model_LoadStateChanged(object sender, EventArgs<LoadState> e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<EventArgs<LoadState>>(model_LoadStateChanged), sender, e);
                return;
            }

            // Loaded is announced before the tracks are added: LoadFile sets the view up for them.
            if (e.Value == LoadState.NotLoaded)
            {
                // The hidden cameras of the closed recording go, even when none was selected.
                model_SelectedStreamsChanged(this, new EventArgs<IStream[]>(model.SelectedStreams));
                // Only NotLoaded resets the transport: disabled, no video or audio flags and
                // position 0; other load states change nothing here.
                landaTorControls.EnableControls(false);
                landaTorControls.SetStreamTypeFlags(false, false);
                landaTorControls.SetPosition(0);
            }
        }

        /// <summary>
        /// Offers the loaded tracks, the audio state and the recording's time span, and enables
        /// the transport controls.
        /// </summary>
        private void ShowLoadedVideo()
        {
            // A null KnownStreams counts as no streams, so both flags come out false.
            IStream[] streams = model.KnownStreams ?? new IStream[0];
            bool hasVideo = streams.Any(s => s.StreamType == StreamType.Video);
            bool hasAudio = streams.Any(s => s.StreamType == StreamType.Audio);
            // Every track of the recording is offered in the tool strip.
            foreach (ITrack track in model.KnownTracks)
            {
                toolStrip.AddTrack(track);
            }
            toolStrip.AudioPresent = hasAudio ? AudioPresentState.AudioAvailable : AudioPresentState.NoAudio;
            // The transport spans the recording's whole time range, whatever the export marks are.
            landaTorControls.SetStartAndEndTime(model.TimeRange.FirstTime, model.TimeRange.LastTime);
            landaTorControls.SetStreamTypeFlags(hasVideo, hasAudio);
            landaTorControls.EnableControls(true);
        }

        private void model_PlaybackSpeedChanged(object sender, EventArgs<double> e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<EventArgs<double>>(model_PlaybackSpeedChanged), sender, e);
                return;
            }
            // The transport shows the model's current speed, read from the model rather than from
            // e.Value.
            landaTorControls.Speed = model.PlaybackSpeed;
        }

        private void model_CurrentClockTimeChanged(object sender, EventArgs<SvSampleTime> e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<EventArgs<SvSampleTime>>(model_CurrentClockTimeChanged), sender, e);
                return;
            }
            // Empty times, and times that arrive while no recording is loaded, such as during a
            // load, are ignored.
            if (e.Value == SvSampleTime.Empty || model.LoadState != LoadState.Loaded)
                return;
            landaTorControls.SetCurrentTime(e.Value);
            lock (sampleControls)
            {
                // The audio players take the time from their own samples.
                foreach (VideoSampleControl control in sampleControls.Values.OfType<VideoSampleControl>())
                {
                    control.SetCurrentTime(e.Value);
                }
            }
        }

        private void model_SelectedTrackChanged(object sender, EventArgs<ITrack> e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<EventArgs<ITrack>>(model_SelectedTrackChanged), sender, e);
                return;
            }
            // A null track leaves the tool strip's selection as it is.
            if (e.Value != null)
                toolStrip.SelectTrack(e.Value);
        }

        private void controller_OperationException(object sender, EventArgs<Exception> e)
        {
            // Only the exception's message is logged, not its stack trace.
            Logger.WriteLine(LogLevel.Error, "LandaTorView > playback failed: {0}", e.Value.Message);
        }

        #endregion

        #region Menu, tool strip and control events

        private void menu_LoadFile(object sender, EventArgs e)
        {
            // The dialog is disposed when the block ends, after LoadFile has already run.
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = "Open CCTV video file";
                dialog.InitialDirectory = LandaTorConfig.Current.InitialOpenFilePath;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // No decoder is chosen here: the Unknown decoder's name goes to LoadFile.
                    LoadFile(dialog.FileName, DecoderInfo.Unknown.Name);
                }
            }
        }

        /// <summary>
        /// The last wizard started, kept so that a request while it is active is ignored and so it
        /// can be disposed when replaced or with the view.
        /// </summary>
        private FileOpenWizard.OpenVideoWizard openVideoWizard;

        /// <summary>
        /// The open video wizard searches a folder (the configured one, or a drive or folder the
        /// user chooses) with the decoders' search rules and lists what it finds. The video picked
        /// is loaded here: loaded, the wizard ends; not loaded, the user may pick again.
        /// </summary>
        private void menu_WizardLoadFile(object sender, EventArgs e)
        {
            if (openVideoWizard != null)
            {
                if (openVideoWizard.IsActive)
                    return;
                openVideoWizard.Dispose();
            }
            // Owned by the top-level form; TopLevelControl as Form gives null when that is not a
            // form.
            openVideoWizard = new FileOpenWizard.OpenVideoWizard(TopLevelControl as Form, model.DecoderCollection);
            openVideoWizard.wizardCompleteEvent += openVideoWizard_wizardCompleteEvent;
            openVideoWizard.SelectVideo();
        }

        private void openVideoWizard_wizardCompleteEvent(object sender, FileOpenWizard.VideoSearchWorkerEventArgs e)
        {
            FileOpenWizard.OpenVideoWizard wizard = (FileOpenWizard.OpenVideoWizard)sender;
            FileOpenWizard.LoadCandidate candidate = e.LoadCandidate;
            // Null when the wizard has ended (its "New Disk" may start it again); it is disposed when
            // the next one starts, or with the view.
            if (candidate == null)
                return;
            // The candidate's decoders are copied in the wizard's order, each with its rule number
            // and confidence.
            LoadDefinition loadDefinition = new LoadDefinition(candidate.Path);
            for (int i = 0; i < candidate.DecoderCount; i++)
                loadDefinition.Add(candidate.Decoder(i), candidate.RuleNumber(i), candidate.LoadConfidence(i));
            LoadFile(loadDefinition);
            // Success needs both the Loaded state and the candidate's path as the load URL; a
            // loaded recording with any other URL lets the user pick again.
            if (model.LoadState == LoadState.Loaded && model.LoadUrl == candidate.Path)
                wizard.ShutDownWizard();
            else
                wizard.AllowUserRetry();
        }

        /// <summary>
        /// File › View summary: the open recording's file, decoder, first and last time and streams.
        /// </summary>
        private void menu_Summary(object sender, EventArgs e)
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            // Outside the Loaded state only one line is shown, so nothing below reads a recording
            // that is not there.
            if (model.LoadState != LoadState.Loaded)
            {
                text.Append("No video is open.");
            }
            else
            {
                text.AppendLine("File: " + model.LoadUrl);
                text.AppendLine("Decoder: " + model.DecoderInfo.Name);
                text.AppendLine("First time: " + model.TimeRange.FirstTime.ToString(TimeBasis.DaysAndClockTime));
                text.AppendLine("Last time: " + model.TimeRange.LastTime.ToString(TimeBasis.DaysAndClockTime));
                foreach (IStream stream in model.KnownStreams)
                {
                    // Any stream that is not a VideoStream is labelled audio.
                    VideoStream video = stream as VideoStream;
                    text.AppendLine(stream.Number + ": " + stream.Name + (video != null
                        ? " (camera, " + video.Description.Width + "x" + video.Description.Height + ")" : " (audio)"));
                }
            }
            UserMessage.Show(this, text.ToString(), "Summary", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void menu_Help(object sender, EventArgs e)
        {
            // Both guides go through ShowDocument with a name or URL taken from the configuration.
            ShowDocument(LandaTorConfig.Current.HelpUrl);
        }

        private void menu_QuickStart(object sender, EventArgs e)
        {
            ShowDocument(LandaTorConfig.Current.QuickStartUrl);
        }

        /// <summary>
        /// Opens a guide with the system's handler for it; a relative name is taken from the
        /// program's folder.
        /// </summary>
        private void ShowDocument(string document)
        {
            string path = document;
            // Anything containing "://" is taken as a URL and a rooted path is used as it is;
            // otherwise a name such as "Guide.pdf" is looked up in the program's base directory.
            if (!document.Contains("://") && !System.IO.Path.IsPathRooted(document))
                path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, document);
            try
            {
                // Process.Start hands the path or URL to the system, which opens it with its
                // associated program.
                System.Diagnostics.Process.Start(path);
            }
            catch (Exception ex)
            {
                // A failure is both logged as a warning and shown to the user with its message.
                Logger.WriteLine(LogLevel.Warning, "LandaTorView > could not open {0}: {1}", path, ex.Message);
                UserMessage.Show(this, "Could not open " + path + ": " + ex.Message, ApplicationResources.ApplicationTitle,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void menu_CloseFile(object sender, EventArgs e)
        {
            // Closing is left to the controller; the view reacts only to the model's events.
            controller.CloseVideo();
        }

        private void menu_GoToTime(object sender, EventArgs e)
        {
            // Nothing is asked while no recording is loaded.
            if (model.LoadState != LoadState.Loaded)
                return;
            SvSampleTime time = model.CurrentClockTime;
            // new DateTime throws for ticks below zero or above DateTime.MaxValue.Ticks, so an
            // empty time, or one at long.MinValue or long.MaxValue, is replaced by the recording's
            // first time.
            if (time == SvSampleTime.Empty || time.PlaybackTime == long.MinValue || time.PlaybackTime == long.MaxValue)
                time = model.TimeRange.FirstTime;
            DateTimePicker picker = new DateTimePicker();
            picker.Format = DateTimePickerFormat.Custom;
            picker.CustomFormat = "dd/MM/yyyy HH:mm:ss";
            picker.ShowUpDown = true;
            // PlaybackTime is read as DateTime ticks, and the picked value goes back to the
            // controller as Ticks, so both sides use the same scale.
            picker.Value = new DateTime(time.PlaybackTime);
            picker.Width = 220;
            if (AskFor("Go to time", "Time:", picker))
            {
                controller.GoToTime(picker.Value.Ticks, this);
            }
        }

        private void menu_Quit(object sender, EventArgs e)
        {
            // Quit closes the form holding the view; with no form it does nothing.
            Form form = FindForm();
            if (form != null)
                form.Close();
        }

        private void menu_About(object sender, EventArgs e)
        {
            // AboutClicked is raised only after the modal About box has been closed.
            ShowAboutBox();
            if (AboutClicked != null)
                AboutClicked(this, EventArgs.Empty);
        }

        #region About, licence, debug menu, reports and foot pedal

        /// <summary>
        /// The last Error lines logged since the current file began to load: the toolbar's alert.
        /// </summary>
        private readonly List<string> errorMessages = new List<string>();

        private void menu_Licensing(object sender, EventArgs e)
        {
            ShowAboutBox();
        }

        /// <summary>
        /// The splash form as About box: the licence held, the node code to license this machine
        /// by, a link to buy a licence and one to activate one.
        /// </summary>
        private void ShowAboutBox()
        {
            EvmeMex.License license = EvmeMex.LicenseManager.CurrentLicense;
            // The custom logo is used when one is set, otherwise the default logo.
            using (SplashForm form = new SplashForm(ApplicationResources.ApplicationTitle, SyreNoResources.LegalText,
                SyreNoResources.CustomLogoBitmap ?? SyreNoResources.WelteriaLogoBitmap))
            {
                form.BackColor = SyreNoResources.BackgroundColour;
                form.ForeColor = SyreNoResources.ForegroundColour;
                form.LicenseHolder = license.LicensedUser;
                form.LicenseExpires = license.ExpiryDate;
                // Licensed shows the support text and a blank fourth line; unlicensed shows both
                // unlicensed texts.
                form.LicenseText3 = EvmeMex.LicenseManager.IsLicensed ? SyreNoResources.LicensedSupportText : SyreNoResources.UnlicensedText1;
                form.LicenseText4 = EvmeMex.LicenseManager.IsLicensed ? "" : SyreNoResources.UnlicensedText2;
                // Activation is started from the open splash form through
                // splashForm_ShowActivation.
                form.ShowActivation += splashForm_ShowActivation;
                // Yes from the About box opens the configured buy URL; a failure to open it is
                // only logged.
                if (form.ShowDialog(this) == DialogResult.Yes)
                {
                    try
                    {
                        System.Diagnostics.Process.Start(LandaTorConfig.Current.BuyUrl);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLine(LogLevel.Error, "LandaTorView > could not open {0}: {1}", LandaTorConfig.Current.BuyUrl, ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Asks for the licence code and activates it online with the Nalpeiron licence service. The
        /// licence found by that is read at the next start.
        /// </summary>
        private void splashForm_ShowActivation(object sender, EventArgs e)
        {
            TextBox code = new TextBox();
            code.Width = 300;
            // Cancel, or a code that is empty after trimming, stops here without contacting the
            // licence service.
            if (!AskFor("Activate a licence", "Licence code:", code) || code.Text.Trim() == "")
                return;
            // The trimmed code is activated, and the result messages are owned by the splash form
            // that raised the event.
            if (new EvmeMex.Nalpeiron.NalpeironLicenseManager().Activate(code.Text.Trim()))
            {
                UserMessage.Show((Form)sender, "The licence is activated. Start " + ApplicationResources.ApplicationTitle + " again to use it.",
                    "Activate a licence", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                UserMessage.Show((Form)sender, "The licence could not be activated. " + ApplicationResources.ApplicationTitle + " carries on unlicensed.",
                    "Activate a licence", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void menu_ShowFramerate(object sender, EventArgs e)
        {
            // Each click flips the configured flag.
            LandaTorConfig.Current.ShowFramerate = !LandaTorConfig.Current.ShowFramerate;
        }

        private void menu_DecoderList(object sender, EventArgs e)
        {
            // A new non-modal form on each click, owned by the view's form.
            new WelteriaDebug.DecoderInfoForm(model.DecoderCollection).Show(FindForm());
        }

        private void menu_LogLevel(object sender, EventArgs e)
        {
            WelteriaDebug.LoggerLevelControl form = new WelteriaDebug.LoggerLevelControl();
            form.Show(FindForm());
            form.LogLevel = Logger.MaximumLevel;
            // The handler is attached after the starting level is set, so setting that value
            // cannot reach the logger through it; later changes set Logger.MaximumLevel.
            form.LogLevelChanged += (s, level) => Logger.MaximumLevel = level.Value;
        }

        /// <summary>
        /// The foot pedal setting kept in the registry: how far releasing Play jumps back.
        /// </summary>
        private void menu_ConfigureFootpedal(object sender, EventArgs e)
        {
            FootPedal.FootPedalConfiguration configuration = new FootPedal.FootPedalConfiguration();
            NumericUpDown seconds = new NumericUpDown();
            seconds.Maximum = 3600;
            // NumericUpDown throws when Value lies outside Minimum (0 by default) and Maximum, so
            // the stored value is clamped first: 5000 is shown as 3600 and -5 as 0.
            seconds.Value = Math.Min(Math.Max(configuration.RewindSeconds, 0), 3600);
            if (AskFor("Configure footpedal", "Seconds to go back when Play is released:", seconds))
                configuration.RewindSeconds = (int)seconds.Value;
        }

        private void Logger_Message(LogLevel level, string message)
        {
            // Only Error lines are kept; every access to the list takes its lock, since LoadFile
            // clears it and the alert reads it too.
            if (level == LogLevel.Error)
            {
                lock (errorMessages)
                {
                    errorMessages.Add(message);
                    // A rolling window of 20 lines: the 21st error drops the oldest one.
                    if (errorMessages.Count > 20)
                        errorMessages.RemoveAt(0);
                }
            }
        }

        private void toolStrip_Alert(object sender, EventArgs e)
        {
            string text;
            // Joined under the lock; an empty list gives an empty message.
            lock (errorMessages)
                text = string.Join(Environment.NewLine, errorMessages);
            UserMessage.Show(this, text, "Problems playing this video", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Offers to send a report of the failed load, with a scan of the file's folder, by HTTP or
        /// mail as configured.
        /// </summary>
        private void ShowLoadFailureReport(LoadTask task)
        {
            // DecoderInfo is turned into text by its own ToString.
            string modelString = "Load URL: " + task.LoadDefinition.Path + Environment.NewLine + "Decoder Name: " + model.DecoderInfo;
            // The report form is shown non-modal, owned by the view's form.
            LoadFailureReportForm form = new LoadFailureReportForm(FindForm(), new LoadFailureReportTask(task, task.LoadDefinition.Path, modelString), null);
            form.Show();
        }

        /// <summary>
        /// The log files: the error log and the user event log, kept in one folder.
        /// </summary>
        private static string LogFolder
        {
            // The folder of the configured error log path.
            get { return System.IO.Path.GetDirectoryName(LandaTorConfig.Current.AppErrorLog); }
        }

        /// <summary>
        /// Sends the log files as a report, by HTTP or mail as the load-failure report goes.
        /// </summary>
        private void menu_SendLogFiles(object sender, EventArgs e)
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            text.AppendLine("Log files of " + ProductIdentity.Current.Name + " " + ProductIdentity.Current.Version + " on " + Environment.MachineName);
            // Both logs go into one text, each under a banner carrying its path.
            foreach (string file in new[] { LandaTorConfig.Current.AppErrorLog, LandaTorConfig.Current.LogFilePath })
            {
                text.AppendLine();
                text.AppendLine("**** " + file + " ****");
                try
                {
                    // The logs are open for writing while the program runs.
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(new System.IO.FileStream(file,
                        System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite)))
                    {
                        text.AppendLine(reader.ReadToEnd());
                    }
                }
                catch (Exception ex)
                {
                    text.AppendLine(ex.Message);
                }
            }
            // Delivery uses the same destination settings as the load-failure report: URL, email
            // choice, recipient, sender and pickup folder.
            SubmitReportTask submit = new SubmitReportTask(new SubmitReportParams
            {
                ReportText = text.ToString(),
                SubmissionURL = LandaTorConfig.Current.LoadFailureURL,
                SendViaEmail = LandaTorConfig.Current.LoadFailureUseEmail,
                RecipientAddress = LandaTorConfig.Current.LoadFailureRecipientAddress,
                SenderAddress = LandaTorConfig.Current.LoadFailureSenderAddress,
                PickupFolder = LandaTorConfig.Current.LoadFailureMailPickupFolder
            });
            // The completion handler tells the user the outcome, with the error's message when one
            // is given.
            submit.Completed += (s, result) =>
            {
                if (result.Value.TaskStatus == TaskStatus.Success)
                    UserMessage.Show(this, "The log files were sent.", "Send Log Files", MessageBoxButtons.OK, MessageBoxIcon.Information);
                else
                    UserMessage.Show(this, "The log files could not be sent: " + (result.Value.Error != null ? result.Value.Error.Message : ""),
                        "Send Log Files", MessageBoxButtons.OK, MessageBoxIcon.Error);
            };
            new WelteriaDebug.BackgroundTaskNotificationUI(submit).Show("Sending log files");
        }

        private void menu_ShowLogFiles(object sender, EventArgs e)
        {
            try
            {
                // Process.Start on a folder opens it in the system's file browser; when that
                // fails, the folder's path is shown instead.
                System.Diagnostics.Process.Start(LogFolder);
            }
            catch (Exception ex)
            {
                Logger.WriteLine(LogLevel.Warning, "LandaTorView > could not show {0}: {1}", LogFolder, ex.Message);
                UserMessage.Show(this, "The log files are in " + LogFolder, "Show Log Files", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Deletes the files in the log folder, all but the error log and the user event log being
        /// written.
        /// </summary>
        private void menu_ClearLogFiles(object sender, EventArgs e)
        {
            if (UserMessage.Show(this, "Delete the log files in " + LogFolder + "?", "Clear Log Files",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            // Counts only files that were actually deleted.
            int deleted = 0;
            // A missing folder deletes nothing, and zero is still logged.
            if (System.IO.Directory.Exists(LogFolder))
            {
                // Full paths are compared, so a relative configured path still matches the file
                // path GetFiles returns.
                string[] openLogs = { System.IO.Path.GetFullPath(LandaTorConfig.Current.AppErrorLog), System.IO.Path.GetFullPath(LandaTorConfig.Current.LogFilePath) };
                // Only files directly in the folder; subfolders are left alone.
                foreach (string file in System.IO.Directory.GetFiles(LogFolder))
                {
                    if (openLogs.Contains(System.IO.Path.GetFullPath(file)))
                        continue;
                    try
                    {
                        System.IO.File.Delete(file);
                        deleted++;
                    }
                    catch (Exception ex)
                    {
                        // A file that cannot be deleted is skipped with a warning and the rest are
                        // still tried.
                        Logger.WriteLine(LogLevel.Warning, "LandaTorView > could not delete {0}: {1}", file, ex.Message);
                    }
                }
            }
            // The count goes to the log, not to the user.
            Logger.WriteLine(LogLevel.Warning, "LandaTorView > {0} log files deleted", deleted);
        }

        /// <summary>
        /// A small dialog holding one labelled input. True when the user pressed OK.
        /// </summary>
        private bool AskFor(string title, string caption, Control input)
        {
            using (Form dialog = new Form())
            {
                Label label = new Label();
                label.Text = caption;
                label.AutoSize = true;
                label.Location = new Point(12, 12);
                // The label sits at the top and the input 24 pixels below it, both with a 12-pixel
                // margin.
                input.Location = new Point(12, 36);
                Button ok = new Button();
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                Button cancel = new Button();
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                // Width is the input's right edge, at least 250, plus a 12-pixel margin: a
                // 300-wide text box ends at 312, giving 324 with OK at 150 and Cancel at 237; a
                // narrow input still gets 262, with OK at 88 and Cancel at 175.
                int width = Math.Max(input.Right, 250) + 12;
                ok.SetBounds(width - 174, input.Bottom + 12, 75, 24);
                cancel.SetBounds(width - 87, input.Bottom + 12, 75, 24);

                dialog.Text = title;
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.MaximizeBox = false;
                dialog.MinimizeBox = false;
                dialog.StartPosition = FormStartPosition.CenterParent;
                // The dialog ends 12 pixels below the buttons.
                dialog.ClientSize = new Size(width, ok.Bottom + 12);
                // Enter presses OK and Escape presses Cancel.
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                dialog.Controls.AddRange(new Control[] { label, input, ok, cancel });
                // The owner is the active form, for example the splash form during activation,
                // else the view's form.
                return dialog.ShowDialog(Form.ActiveForm ?? FindForm()) == DialogResult.OK;
            }
        }

        #endregion

        private void toolStrip_SelectChannels(object sender, EventArgs e)
        {
            // Modal; the form gets the view and whether audio may be chosen.
            using (CameraSelectionForm form = new CameraSelectionForm(this, supportAudio))
            {
                form.ShowDialog(this);
            }
        }

        private void toolStrip_SelectedTrackChanged(object sender, EventArgs<ITrack> e)
        {
            // The tool strip's choice is stored in the model.
            model.SelectedTrack = e.Value;
        }

        private void landaTorControls_PositionChanged(object sender, EventArgs e)
        {
            // Moving the position seeks the controller to the transport's time.
            controller.GoToTime(landaTorControls.Time, this);
        }

        private void landaTorControls_SpeedChanged(object sender, EventArgs e)
        {
            // The transport's speed is stored in the model, not sent to the controller.
            model.PlaybackSpeed = landaTorControls.Speed;
        }

        private void landaTorControls_StepForward(object sender, EventArgs e)
        {
            controller.StepForward(this);
        }

        private void landaTorControls_StepBackward(object sender, EventArgs e)
        {
            controller.StepBackward(this);
        }

        private void videoPanel_Resize(object sender, EventArgs e)
        {
            LayoutSampleControls();
        }

        #endregion

        #region Save and print frame, Convert menu

        /// <summary>
        /// The frame shown for the one selected camera (save and print need exactly one), ready
        /// to be written to path; null when no frame is shown.
        /// </summary>
        private ExportSampleDefinition CurrentFrame(string path)
        {
            // Save and print need exactly one selected camera; none or several give null.
            if (model.SelectedVideoStreams.Length != 1)
                return null;
            VideoStream stream = model.SelectedVideoStreams[0] as VideoStream;
            VideoSampleControl control = GetSampleControl(stream) as VideoSampleControl;
            // A missing control, or a sample that is not a VideoSample, gives null.
            VideoSample sample = control != null ? control.GetSample() as VideoSample : null;
            if (sample == null)
                return null;
            // The selected track's name, or null with no track, goes to the frame exporter.
            string trackName = model.SelectedTrack != null ? model.SelectedTrack.Name : null;
            return new ExportSampleDefinition(path, stream, sample, new TrackedFrameExporter(sample, stream, trackName));
        }

        private void menu_ExportFrame(object sender, EventArgs e)
        {
            // The frame is checked before the dialog so nothing is asked when none is shown; it is
            // fetched again once the path is chosen.
            if (CurrentFrame(null) == null)
                return;
            string path;
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Title = "Save frame";
                dialog.Filter = "Bitmap (*.bmp)|*.bmp|JPEG (*.jpg)|*.jpg";
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                path = dialog.FileName;
            }
            // Save failures are logged with the full exception and shown with its message.
            try
            {
                controller.SaveFrame(CurrentFrame(path));
            }
            catch (Exception ex)
            {
                Logger.WriteLine(LogLevel.Error, "LandaTorView::SaveFrame > {0}", ex.ToString());
                UserMessage.Show(this, "The frame could not be saved: " + ex.Message, ApplicationResources.ApplicationTitle,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void menu_PrintFrame(object sender, EventArgs e)
        {
            // Printing needs no path, so null is passed.
            ExportSampleDefinition frame = CurrentFrame(null);
            if (frame == null)
                return;
            try
            {
                controller.PrintFrame(frame);
            }
            catch (Exception ex)
            {
                Logger.WriteLine(LogLevel.Error, "LandaTorView::PrintFrame > {0}", ex.ToString());
                UserMessage.Show(this, "The frame could not be printed: " + ex.Message, ApplicationResources.ApplicationTitle,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void menu_SetStartTimeClicked(object sender, EventArgs e)
        {
            // The mark copies the current clock time, which is Empty when none is known.
            model.ExportStartTime = model.CurrentClockTime;
        }

        private void menu_SetEndTimeClicked(object sender, EventArgs e)
        {
            model.ExportEndTime = model.CurrentClockTime;
        }

        private void menu_GotoStartTimeClicked(object sender, EventArgs e)
        {
            // An unset mark is ignored.
            if (model.ExportStartTime != SvSampleTime.Empty)
                controller.GoToTime(model.ExportStartTime.PlaybackTime, this);
        }

        private void menu_GotoEndTimeClicked(object sender, EventArgs e)
        {
            if (model.ExportEndTime != SvSampleTime.Empty)
                controller.GoToTime(model.ExportEndTime.PlaybackTime, this);
        }

        /// <summary>
        /// Convert › Save video: the part and the configuration (SaveVideoDialog, from the start
        /// and end points, else the whole recording), where to save it (or, for a disc, the burner),
        /// then the export of the selected streams with its progress (ExportProgressDialog2).
        /// </summary>
        private void menu_SaveVideo(object sender, EventArgs e)
        {
            TimeRange range = model.TimeRange;
            // Without marks the whole recording is proposed: no start mark gives the first time
            // and no end mark the last.
            SvSampleTime start = model.ExportStartTime != SvSampleTime.Empty ? model.ExportStartTime : range.FirstTime;
            SvSampleTime end = model.ExportEndTime != SvSampleTime.Empty ? model.ExportEndTime : range.LastTime;
            ExportConfiguration configuration;
            try
            {
                using (SaveVideoDialog dialog = new SaveVideoDialog(range.FirstTime, range.LastTime, start, end, model.SelectedStreams))
                {
                    // Cancel, or OK without a configuration, stops here; the finally block still
                    // runs.
                    if (dialog.ShowDialog(this) != DialogResult.OK || dialog.ExportConfiguration == null)
                        return;
                    configuration = dialog.ExportConfiguration;
                    start = dialog.StartTime;
                    end = dialog.EndTime;
                }

                ExportDefinition definition = new ExportDefinition(start, end, model.SelectedStreams, configuration, null);
                ExportDestination.ExportDestinationType destinationType = ExportDestination.ExportDestinationType.File;
                // The destination kind follows the engine: a file set writes a folder, the FFMPEG
                // exporter decides from the definition, the encoder server needs a folder when it
                // makes more than one file, and any other case writes one file.
                if (configuration.Engine == ExportEngine.FILESET)
                    destinationType = ExportDestination.ExportDestinationType.Folder;
                else if (configuration.Engine == ExportEngine.FFMPEG)
                    destinationType = Export.FFMpegExporter.FFMpegExporter.GetExportDestinationType(definition);
                else if (configuration.Engine == ExportEngine.ENCODERSERVER && EncoderServerExporter.GetFileExportersCount(definition) > 1)
                    destinationType = ExportDestination.ExportDestinationType.Folder;
                if (configuration.FileFormat is Export.FileFormats.BURN)
                {
                    // Burned to a disc: the burner is chosen instead of a file, and the disc image
                    // is made in the staging folder.
                    if (!Export.DVD.DVDService.Initialise())
                    {
                        UserMessage.Show(this, "No DVD burner was found.", ApplicationResources.ApplicationTitle,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    using (Export.DVD.DVDDeviceDialog dialog = new Export.DVD.DVDDeviceDialog())
                    {
                        if (dialog.ShowDialog(this) != DialogResult.OK)
                            return;
                        // The destination names the chosen device, the staging folder and the
                        // image's file name.
                        definition.Destination = new ExportDestination(dialog.SelectedDeviceID, LandaTorConfig.Current.ExportTempPath, "LandaTor Disc.iso");
                    }
                }
                else
                using (SaveFileDialog dialog = new SaveFileDialog())
                {
                    dialog.Title = "Save video";
                    // A filter is set only for a single-file destination with a known format;
                    // otherwise the dialog shows every file.
                    if (destinationType == ExportDestination.ExportDestinationType.File && configuration.FileFormat != null)
                        dialog.Filter = configuration.FileFormat.Description + "|*." + configuration.FileFormat.PermittedExtension;
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                        return;
                    // The chosen file name is split into folder and name; the staging folder comes
                    // from the configuration.
                    definition.Destination = new ExportDestination(LandaTorConfig.Current.ExportTempPath,
                        System.IO.Path.GetDirectoryName(dialog.FileName), System.IO.Path.GetFileName(dialog.FileName), destinationType);
                }

                // The export task from the controller is handed to the modal progress dialog.
                using (ExportProgressDialog2 progress = new ExportProgressDialog2(controller.ExportVideo(definition), false))
                {
                    progress.ShowDialog(this);
                }
            }
            finally
            {
                // The thumbnails and the export read the streams themselves: the view goes back to
                // the frame it showed.
                if (model.CurrentClockTime != SvSampleTime.Empty)
                    controller.GoToTime(model.CurrentClockTime.PlaybackTime, this);
            }
        }

        #endregion

        /// <summary>
        /// Tiles the video controls of the selected streams in a grid, in stream number order; in
        /// OneStream mode the one camera selected fills the view.
        /// </summary>
        private void LayoutSampleControls()
        {
            List<VideoSampleControl> controls;
            IStream[] selected = model.SelectedStreams;
            lock (sampleControls)
            {
                // A snapshot under the lock of the video controls of selected streams only, so
                // hidden cameras and audio players are left out.
                controls = sampleControls.Where(p => selected.Contains(p.Key)).Select(p => p.Value).OfType<VideoSampleControl>().ToList();
            }
            controls.Sort();
            // Columns are the square root rounded up and rows just enough for the rest: 5 cameras
            // give 3 columns and 2 rows, 4 give 2 by 2, 1 gives 1 by 1.
            int columns = (int)Math.Ceiling(Math.Sqrt(controls.Count));
            // With no cameras both are 0 and the loop below never runs, so nothing divides by
            // zero.
            int rows = columns == 0 ? 0 : (controls.Count + columns - 1) / columns;
            Size area = videoPanel.ClientSize;
            for (int i = 0; i < controls.Count; i++)
            {
                // Filled row by row: with 5 cameras on a 900x600 panel the fifth (i = 4) is column
                // 1, row 1, placed at (300, 300) and sized 300 by 300.
                int column = i % columns, row = i / columns;
                controls[i].Bounds = new Rectangle(column * area.Width / columns, row * area.Height / rows,
                    area.Width / columns, area.Height / rows);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The controller is closed with the view before it is disposed; then the menu, any
                // wizard and the tool strip are disposed.
                controller.Close(this);
                controller.Dispose();
                menu.Dispose();
                if (openVideoWizard != null)
                    openVideoWizard.Dispose();
                toolStrip.Dispose();
                // Removing the static handlers stops the logger and the idle loop from calling
                // into the disposed view and from keeping it reachable.
                Logger.Message -= Logger_Message;
                Application.Idle -= Application_Idle;
            }
            base.Dispose(disposing);
        }
    }
}
