using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Welteria.CCTVModel;
using Welteria.LandaTor.Config;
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
        [Flags]
        public enum UIFlags
        {
            None = 0
        }

        public event EventHandler AboutClicked;

        private LandaTorModel model;
        private LandaTorController controller;
        private LandaTorMenu menu;
        private LandaTorToolStrip toolStrip;
        private LandaTorControls landaTorControls;
        private Panel videoPanel;
        private Panel controlsPanel;
        private bool supportAudio;
        /// <summary>
        /// The control of each selected stream. Read by the playback thread, so kept under its own
        /// lock.
        /// </summary>
        private Dictionary<IStream, ISampleControl> sampleControls = new Dictionary<IStream, ISampleControl>();

        public LandaTorView(ProductIdentity productIdentity, UIFlags uiFlags, DecoderCollection decoders)
        {
            HostEnvironment hostEnvironment = productIdentity.HostEnvironment;
            // Audio is heard in LandaTor+ when the configuration allows it.
            bool productPlaysAudio = productIdentity.HasFeature(ProductIdentity.ProductFeatures.Plus);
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
            controller.OperationException += controller_OperationException;

            menu = new LandaTorMenu(hostEnvironment, model);
            menu.LoadFile += menu_LoadFile;
            menu.GoToTime += menu_GoToTime;
            menu.CloseFile += menu_CloseFile;
            menu.Quit += menu_Quit;
            menu.About += menu_About;

            toolStrip = new LandaTorToolStrip(LandaTorConfig.Current.EnableStoryboard, LandaTorConfig.Current.EnableAudio,
                productPlaysAudio, hostEnvironment, model);
            toolStrip.LoadFile += menu_LoadFile;
            toolStrip.CloseFile += menu_CloseFile;
            toolStrip.SelectChannels += toolStrip_SelectChannels;
            toolStrip.SelectedTrackChanged += toolStrip_SelectedTrackChanged;
            toolStrip.TimeClick += menu_GoToTime;

            landaTorControls = new LandaTorControls(hostEnvironment);
            landaTorControls.Dock = DockStyle.Fill;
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
            videoPanel.Resize += videoPanel_Resize;

            controlsPanel = new Panel();
            controlsPanel.Dock = DockStyle.Bottom;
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
            Size = new Size(800, 600);
        }

        public LandaTorModel Model
        {
            get { return model; }
        }

        /// <summary>
        /// The control that shows the given stream, or null when the stream is not selected.
        /// </summary>
        public ISampleControl GetSampleControl(IStream stream)
        {
            lock (sampleControls)
            {
                ISampleControl control;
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
            if (model.LoadState == LoadState.LoadInProgress)
                return;
            DecoderInfo decoderInfo = model.DecoderCollection.FindDecoder(decoderName);
            Cursor = Cursors.WaitCursor;
            TaskResult result;
            try
            {
                LoadTask task = controller.LoadVideo(new LoadDefinition(path, decoderInfo));
                result = task.Begin();
            }
            catch (Exception ex)
            {
                Logger.WriteLine(LogLevel.Error, "LandaTorView::LoadFile > {0}", ex.Message);
                result = TaskResult.Failed(ex);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            if (result.TaskStatus == TaskStatus.Success)
                ShowLoadedVideo();
            controller.HandleLoadCompleted(result);
            if (result.TaskStatus == TaskStatus.Error)
            {
                UserMessage.Show(this, SyreNoResources.FailedToLoadText + Environment.NewLine + path, ApplicationResources.ApplicationTitle,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        #region ISampleHandler

        public void SampleAvailable(ISample sample)
        {
            TrySampleAvailable(sample);
        }

        public bool TrySampleAvailable(ISample sample)
        {
            ISampleControl control = GetSampleControl(sample.Parent);
            if (control == null)
            {
                sample.Release();
                return false;
            }
            return control.ShowSample(sample);
        }

        public ISampleControl GetControl(IStream stream)
        {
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
            Keys key = keyData & Keys.KeyCode;
            if ((keyData & Keys.Control) != 0 && key >= Keys.A && key <= Keys.Z)
            {
                string shortcut = "(CTRL+" + ((keyData & Keys.Shift) != 0 ? "SHIFT+" : "") + key + ")";
                ToolStripMenuItem item = MenuItems(menu.MenuStrip.Items)
                    .FirstOrDefault(i => i.Text.Replace(" ", "").ToUpperInvariant().Contains(shortcut));
                if (item != null)
                {
                    bool enabled = true;
                    for (ToolStripItem owner = item; owner != null; owner = owner.OwnerItem)
                        enabled &= owner.Enabled && owner.Available;
                    if (enabled)
                        item.PerformClick();
                    return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private static IEnumerable<ToolStripMenuItem> MenuItems(ToolStripItemCollection items)
        {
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
            if (InvokeRequired)
            {
                Invoke(new EventHandler<EventArgs<IStream[]>>(model_SelectedStreamsChanged), sender, e);
                return;
            }

            List<ISampleControl> removed = new List<ISampleControl>();
            lock (sampleControls)
            {
                foreach (IStream stream in sampleControls.Keys.Where(s => !e.Value.Contains(s)).ToArray())
                {
                    removed.Add(sampleControls[stream]);
                    sampleControls.Remove(stream);
                }
                foreach (IStream stream in e.Value.Where(s => !sampleControls.ContainsKey(s)))
                {
                    if (stream.StreamType == StreamType.Video)
                    {
                        var control = new VideoSampleControl(model.DecoderInfo.Name, (IVideoStream)stream);
                        videoPanel.Controls.Add(control);
                        sampleControls.Add(stream, control);
                    }
                    else if (stream.StreamType == StreamType.Audio)
                    {
                        sampleControls.Add(stream, new AudioSamplePlayer(stream));
                    }
                }
            }
            foreach (ISampleControl control in removed)
            {
                ((Control)control).Dispose();
            }
            LayoutSampleControls();
        }

        private void model_DisplayModeChanged(object sender, EventArgs<DisplayMode> e)
        {
            if (InvokeRequired)
            {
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
            IStream[] streams = model.KnownStreams ?? new IStream[0];
            bool hasVideo = streams.Any(s => s.StreamType == StreamType.Video);
            bool hasAudio = streams.Any(s => s.StreamType == StreamType.Audio);
            foreach (ITrack track in model.KnownTracks)
            {
                toolStrip.AddTrack(track);
            }
            toolStrip.AudioPresent = hasAudio ? AudioPresentState.AudioAvailable : AudioPresentState.NoAudio;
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
            landaTorControls.Speed = model.PlaybackSpeed;
        }

        private void model_CurrentClockTimeChanged(object sender, EventArgs<SvSampleTime> e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<EventArgs<SvSampleTime>>(model_CurrentClockTimeChanged), sender, e);
                return;
            }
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
            if (e.Value != null)
                toolStrip.SelectTrack(e.Value);
        }

        private void controller_OperationException(object sender, EventArgs<Exception> e)
        {
            Logger.WriteLine(LogLevel.Error, "LandaTorView > playback failed: {0}", e.Value.Message);
        }

        #endregion

        #region Menu, tool strip and control events

        private void menu_LoadFile(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = "Open CCTV video file";
                dialog.InitialDirectory = LandaTorConfig.Current.InitialOpenFilePath;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    LoadFile(dialog.FileName, DecoderInfo.Unknown.Name);
                }
            }
        }

        private void menu_CloseFile(object sender, EventArgs e)
        {
            controller.CloseVideo();
        }

        private void menu_GoToTime(object sender, EventArgs e)
        {
            if (model.LoadState != LoadState.Loaded)
                return;
            SvSampleTime time = model.CurrentClockTime;
            if (time == SvSampleTime.Empty || time.PlaybackTime == long.MinValue || time.PlaybackTime == long.MaxValue)
                time = model.TimeRange.FirstTime;
            DateTime? chosen = AskForTime(new DateTime(time.PlaybackTime));
            if (chosen.HasValue)
            {
                controller.GoToTime(chosen.Value.Ticks, this);
            }
        }

        private void menu_Quit(object sender, EventArgs e)
        {
            Form form = FindForm();
            if (form != null)
                form.Close();
        }

        private void menu_About(object sender, EventArgs e)
        {
            if (AboutClicked != null)
                AboutClicked(this, EventArgs.Empty);
        }

        private void toolStrip_SelectChannels(object sender, EventArgs e)
        {
            using (CameraSelectionForm form = new CameraSelectionForm(this, supportAudio))
            {
                form.ShowDialog(this);
            }
        }

        private void toolStrip_SelectedTrackChanged(object sender, EventArgs<ITrack> e)
        {
            model.SelectedTrack = e.Value;
        }

        private void landaTorControls_PositionChanged(object sender, EventArgs e)
        {
            controller.GoToTime(landaTorControls.Time, this);
        }

        private void landaTorControls_SpeedChanged(object sender, EventArgs e)
        {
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

        /// <summary>
        /// Tiles the video controls of the selected streams in a grid, in stream number order; in
        /// OneStream mode the one camera selected fills the view.
        /// </summary>
        private void LayoutSampleControls()
        {
            List<VideoSampleControl> controls;
            lock (sampleControls)
            {
                controls = sampleControls.Values.OfType<VideoSampleControl>().ToList();
            }
            controls.Sort();
            int columns = (int)Math.Ceiling(Math.Sqrt(controls.Count));
            int rows = columns == 0 ? 0 : (controls.Count + columns - 1) / columns;
            Size area = videoPanel.ClientSize;
            for (int i = 0; i < controls.Count; i++)
            {
                int column = i % columns, row = i / columns;
                controls[i].Bounds = new Rectangle(column * area.Width / columns, row * area.Height / rows,
                    area.Width / columns, area.Height / rows);
            }
        }

        /// <summary>
        /// Asks for the time to go to, starting from the given one. Null when cancelled.
        /// </summary>
        private DateTime? AskForTime(DateTime initial)
        {
            using (Form dialog = new Form())
            {
                DateTimePicker picker = new DateTimePicker();
                picker.Format = DateTimePickerFormat.Custom;
                picker.CustomFormat = "dd/MM/yyyy HH:mm:ss";
                picker.ShowUpDown = true;
                picker.Value = initial;
                picker.SetBounds(12, 12, 220, 24);

                Button ok = new Button();
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.SetBounds(76, 48, 75, 24);
                Button cancel = new Button();
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.SetBounds(157, 48, 75, 24);

                dialog.Text = "Go to time";
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.MaximizeBox = false;
                dialog.MinimizeBox = false;
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.ClientSize = new Size(244, 84);
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                dialog.Controls.AddRange(new Control[] { picker, ok, cancel });
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return null;
                return picker.Value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                controller.Close(this);
                controller.Dispose();
                menu.Dispose();
                toolStrip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
