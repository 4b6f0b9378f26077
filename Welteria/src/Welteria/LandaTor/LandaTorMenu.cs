/*
 * Builds and maintains the main window's menu strip for a video player, and turns each menu click
 * into a public event that the host handles. The constructor creates every item, assembles the
 * File, Convert, Footpedal, Help and Debug menus plus a hidden spinner, and shows or hides parts
 * according to configuration, licensed features and files on disk. It subscribes to six model
 * events; their handlers hop onto the UI thread and then either relabel the start and end items,
 * toggle the foot pedal menu, or recompute three flags (stream loaded, may export, may convert).
 * Those flags feed UpdateEnabledState, which is the only place items are enabled or disabled.
 * Dispose must be called to detach the model subscriptions.
 */
using System;
using System.Windows.Forms;
using Welteria.CCTVModel;
using Welteria.Controls;
using Welteria.LandaTor.Config;
using Welteria.LandaTor.Export;
using System.Reflection;
using System.IO;

namespace Welteria.LandaTor
{
	internal class LandaTorMenu : IDisposable
	{
		/// <summary>
		/// Raised by the click handlers below, each with this menu as sender and EventArgs.Empty,
		/// except SetFileAssociations, which carries the path of the file-association helper.
		/// </summary>
		public event EventHandler LoadFile;
		public event EventHandler WizardLoadFile;
		public event EventHandler Summary;
		public event EventHandler GoToTime;
		public event EventHandler CloseFile;
		public event EventHandler ExportFrame;
		public event EventHandler PrintFrame;
		public event EventHandler Quit;
		public event EventHandler SetStartTimeClicked;
		public event EventHandler SetEndTimeClicked;
		public event EventHandler GotoStartTimeClicked;
		public event EventHandler GotoEndTimeClicked;
		public event EventHandler SaveVideo;
		public event EventHandler About;
		public event EventHandler Licensing;
		public event EventHandler<EventArgs<string>> SetFileAssociations;
		public event EventHandler SendLogFiles;
		public event EventHandler ShowLogFiles;
		public event EventHandler ClearLogFiles;
		public event EventHandler Help;
		public event EventHandler QuickStart;
		public event EventHandler TimeClick;
		public event EventHandler ConfigureFootpedal;
		public event EventHandler ShowFramerate;
		public event EventHandler DecoderList;
		public event EventHandler LogLevel;

		private System.Windows.Forms.MenuStrip menuStrip;
		private System.Windows.Forms.ToolStripMenuItem fileMenu;
		private System.Windows.Forms.ToolStripMenuItem convertMenu;
		private System.Windows.Forms.ToolStripMenuItem helpMenu;
		private System.Windows.Forms.ToolStripMenuItem footPedalMenu;
		private System.Windows.Forms.ToolStripMenuItem openMenuItem;
		private System.Windows.Forms.ToolStripMenuItem openWizardMenuItem;
		private System.Windows.Forms.ToolStripMenuItem summaryMenuItem;
		private System.Windows.Forms.ToolStripMenuItem gotoTimeMenuItem;
		private System.Windows.Forms.ToolStripMenuItem closeMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveMenuItem;
		private System.Windows.Forms.ToolStripMenuItem printMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exitMenuItem;
		private System.Windows.Forms.ToolStripMenuItem setStartTimeMenuItem;
		private System.Windows.Forms.ToolStripMenuItem setEndTimeMenuItem;
		private System.Windows.Forms.ToolStripMenuItem gotoStartTimeMenuItem;
		private System.Windows.Forms.ToolStripMenuItem gotoEndTimeMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveVideoMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpMenuItem;
		private System.Windows.Forms.ToolStripMenuItem quickStartMenuItem;
		private System.Windows.Forms.ToolStripMenuItem aboutMenuItem;
		private System.Windows.Forms.ToolStripMenuItem licensingMenuItem;
		private System.Windows.Forms.ToolStripMenuItem setFileAssociationsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem sendLogFilesMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showLogFilesMenuItem;
		private System.Windows.Forms.ToolStripMenuItem clearLogFilesMenuItem;
		private System.Windows.Forms.ToolStripMenuItem debugMenu;
		private System.Windows.Forms.ToolStripMenuItem decoderListItem;
		private System.Windows.Forms.ToolStripMenuItem logLevelItem;
		private System.Windows.Forms.ToolStripMenuItem showFrameRate;
		private System.Windows.Forms.ToolStripMenuItem footPedalConfigureMenuItem;
		private System.Windows.Forms.ToolStripControlHost progressControlHost;
		private LoadingCircle loadingCircle;

		/// <summary>
		/// Full path of LandaTorFileAssociations.exe, built in the constructor only when the config
		/// enables that item; it stays null otherwise.
		/// </summary>
		string setFileAssociationsExe = null;

		/// <summary>
		/// Labels restored by ResetStartAndEndTime; they embed the text of SvSampleTime.Empty so an
		/// unset point reads as an empty time.
		/// </summary>
		private string initialStartPointText;
		private string initialEndPointText;
		HostEnvironment hostEnvironment;
		private LandaTorModel model;
		/// <summary>
		/// Backing fields for the MayExport, MayConvert and HasStream properties; they are meant to
		/// be written through the properties so UpdateEnabledState reruns after each change.
		/// </summary>
		private bool mayExport;
		private bool mayConvert;
		private bool hasStream;

		public LandaTorMenu(HostEnvironment hostEnvironment, LandaTorModel model)
		{
			this.hostEnvironment = hostEnvironment;
			this.model = model;

            // Subscriptions are made before the menu items exist; each handler touches menuStrip,
            // which is created further down.
            model.PlaybackSpeedChanged += model_PlaybackSpeedChanged;
            model.SelectedStreamsChanged += model_SelectedStreamsChanged;
            model.LoadStateChanged += model_LoadStateChanged;
            model.ExportStartTimeChanged += model_ExportStartTimeChanged;
            model.ExportEndTimeChanged += model_ExportEndTimeChanged;

            model.FootPedalConnectedChanged += model_FootPedalConnectedChanged;

			// The shortcut hints such as Ctrl+N are only part of the label text; no ShortcutKeys
			// are assigned to any item here.
			var emptyTimeText = SvSampleTime.Empty.ToString();
			initialStartPointText = "Set &start point (Ctrl+N) (" + emptyTimeText + ")";
			initialEndPointText = "Set &end point (Ctrl+M) (" + emptyTimeText + ")";

			// File menu.
			this.openMenuItem = new ToolStripMenuItem("&Open video (Ctrl+O)");
			this.openMenuItem.Click += openMenuItem_Click;
			this.openMenuItem.Image = ApplicationResources.OpenFileImage;

			this.openWizardMenuItem = new ToolStripMenuItem("Open video &wizard");
			this.openWizardMenuItem.Click += openWizardMenuItem_Click;
			this.openWizardMenuItem.Image = ApplicationResources.OpenWizardImage;

			this.summaryMenuItem = new ToolStripMenuItem("View &summary");
			this.summaryMenuItem.Click += summaryMenuItem_Click;

			this.gotoTimeMenuItem = new ToolStripMenuItem("&Go to time (Ctrl+G)");
			this.gotoTimeMenuItem.Click += gotoTimeMenuItem_Click;

			this.closeMenuItem = new ToolStripMenuItem("&Close video");
			this.closeMenuItem.Click += closeMenuItem_Click;

			this.saveMenuItem = new ToolStripMenuItem("&Save frame (Ctrl+S)");
			this.saveMenuItem.Click += saveMenuItem_Click;
			this.saveMenuItem.Image = ApplicationResources.SaveFrameImage;

			this.printMenuItem = new ToolStripMenuItem("&Print frame (Ctrl+P)");
			this.printMenuItem.Click += printMenuItem_Click;
			this.printMenuItem.Image = ApplicationResources.PrintFrameImage;

			this.exitMenuItem = new ToolStripMenuItem("E&xit");
			this.exitMenuItem.Click += exitMenuItem_Click;

			// Convert menu.
			this.setStartTimeMenuItem = new ToolStripMenuItem(this.initialStartPointText);
			this.setStartTimeMenuItem.Click += setStartTimeMenuItem_Click;

			this.setEndTimeMenuItem = new ToolStripMenuItem(this.initialEndPointText);
			this.setEndTimeMenuItem.Click += setEndTimeMenuItem_Click;

			this.gotoStartTimeMenuItem = new ToolStripMenuItem("Go to s&tart time (Ctrl + Shift + N)");
			this.gotoStartTimeMenuItem.Click += gotoStartTimeMenuItem_Click;

			this.gotoEndTimeMenuItem = new ToolStripMenuItem("Go to e&nd time (Ctrl + Shift + M)");
			this.gotoEndTimeMenuItem.Click += gotoEndTimeMenuItem_Click;

			this.saveVideoMenuItem = new ToolStripMenuItem("Save &video");
			this.saveVideoMenuItem.Click += saveVideoMenuItem_Click;
			this.saveVideoMenuItem.Image = ApplicationResources.SaveFrameImage;

			// Help menu.
			this.helpMenuItem = new ToolStripMenuItem("&User guide");
			this.helpMenuItem.Click += helpMenuItem_Click;

			this.quickStartMenuItem = new ToolStripMenuItem("&Quickstart guide");
			this.quickStartMenuItem.Click += quickStartMenuItem_Click;

			this.aboutMenuItem = new ToolStripMenuItem("&About");
			this.aboutMenuItem.Click += aboutMenuItem_Click;

			this.licensingMenuItem = new ToolStripMenuItem("&License");
			this.licensingMenuItem.Click += licensingMenuItem_Click;

            this.setFileAssociationsMenuItem = new ToolStripMenuItem("Set File Associations");
            this.setFileAssociationsMenuItem.Click += setFileAssociationsMenuItem_Click;

            this.sendLogFilesMenuItem = new ToolStripMenuItem("Send Log Files to Welteria");
            this.sendLogFilesMenuItem.Click += sendLogFilesMenuItem_Click;

            this.showLogFilesMenuItem = new ToolStripMenuItem("Show Log Files");
            this.showLogFilesMenuItem.Click += showLogFilesMenuItem_Click;

            this.clearLogFilesMenuItem = new ToolStripMenuItem("Clear Log Files");
            this.clearLogFilesMenuItem.Click += clearLogFilesMenuItem_Click;

            // Footpedal
            this.footPedalConfigureMenuItem = new ToolStripMenuItem("Configure footpedal");
            this.footPedalConfigureMenuItem.Click += footPedalConfigureMenuItem_Click;

            // Debug menu stays hidden until ShowDebugMenu is called; its three items raise their
            // events straight from their click handlers.
            this.debugMenu = new ToolStripMenuItem("&Debug");
            this.showFrameRate = new ToolStripMenuItem("Show &framerate");
            this.showFrameRate.Click += showFrameRate_Click;

            this.decoderListItem = new ToolStripMenuItem("Decoder &list");
            this.decoderListItem.Click += decoderListItem_Click;

            this.logLevelItem = new ToolStripMenuItem("Set log&ging level");
            this.logLevelItem.Click += logLevelItem_Click;

            this.debugMenu.DropDownItems.Add(this.showFrameRate);
            this.debugMenu.DropDownItems.Add(this.decoderListItem);
            this.debugMenu.DropDownItems.Add(this.logLevelItem);
            this.debugMenu.Visible = false;

			// Set up the menu.
			this.fileMenu = new ToolStripMenuItem("&File");
			this.fileMenu.DropDownItems.Add(this.openMenuItem);
			this.fileMenu.DropDownItems.Add(this.openWizardMenuItem);
			this.fileMenu.DropDownItems.Add(this.summaryMenuItem);
			this.fileMenu.DropDownItems.Add(this.gotoTimeMenuItem);
			this.fileMenu.DropDownItems.Add(this.closeMenuItem);
			this.fileMenu.DropDownItems.Add(this.saveMenuItem);
			this.fileMenu.DropDownItems.Add(this.printMenuItem);
			this.fileMenu.DropDownItems.Add(new ToolStripSeparator());

			this.fileMenu.DropDownItems.Add(this.exitMenuItem);

			// With zero export configurations the Convert menu holds one non-functional error item
			// instead of the five time and save items; those items are still created and
			// relabelled, just never shown.
			this.convertMenu = new ToolStripMenuItem("&Convert");
			if (ExportConfigurationCollection.ExportConfigurations.Length == 0)
			{
				var errorItem = new ToolStripMenuItem("Error: No valid export configurations were available");
				convertMenu.DropDownItems.Add(errorItem);
			}
			else
			{
				convertMenu.DropDownItems.Add(this.setStartTimeMenuItem);
				convertMenu.DropDownItems.Add(this.setEndTimeMenuItem);
				convertMenu.DropDownItems.Add(this.gotoStartTimeMenuItem);
				convertMenu.DropDownItems.Add(this.gotoEndTimeMenuItem);
				convertMenu.DropDownItems.Add(this.saveVideoMenuItem);
			}
			convertMenu.Visible = false; // Disable menu until license is checked
            // Any exception while reading the config or the product features is swallowed, which
            // leaves the Convert menu hidden.
            try
            {
                // Convert is shown only when export is allowed by config and at least one of the
                // two export features (clips or full video) is present.
                if (LandaTorConfig.Current.AllowExport)
                {
                    if (ProductIdentity.Current.HasFeature(ProductIdentity.ProductFeatures.ExportClips) ||
                        ProductIdentity.Current.HasFeature(ProductIdentity.ProductFeatures.ExportFullVideo))
                    {
                        convertMenu.Visible = true;
                    }
                }
            }
            catch(Exception)
            {

            }

			this.helpMenu = new ToolStripMenuItem("&Help");
			this.helpMenu.DropDownItems.Add(this.helpMenuItem);
			this.helpMenu.DropDownItems.Add(this.quickStartMenuItem);
			this.helpMenu.DropDownItems.Add(new ToolStripSeparator());
			this.helpMenu.DropDownItems.Add(this.aboutMenuItem);
			this.helpMenu.DropDownItems.Add(this.licensingMenuItem);

            // Log file items, with their own separator, are appended to Help only when the config
            // asks for them.
            if (LandaTorConfig.Current.ShowLogFileMenuItems)
            {
                this.helpMenu.DropDownItems.Add(new ToolStripSeparator());
                this.helpMenu.DropDownItems.Add(this.sendLogFilesMenuItem);
                this.helpMenu.DropDownItems.Add(this.showLogFilesMenuItem);
                this.helpMenu.DropDownItems.Add(this.clearLogFilesMenuItem);
            }
            // Starts visible; the check below and model_FootPedalConnectedChanged keep its
            // visibility equal to the model's connection state.
            this.footPedalMenu = new ToolStripMenuItem("Foot&pedal");
            this.footPedalMenu.DropDownItems.Add(this.footPedalConfigureMenuItem);
            // Hide menu until connected
            if (!model.FootPedalConnected)
            {
                this.footPedalMenu.Visible = false;
            }

			// The file-association item is added only when the config enables it and the helper
			// executable is found next to this assembly.
			if (LandaTorConfig.Current.EnableFileAssociationsMenuItem)
			{
				// Check exe exists.
                setFileAssociationsExe = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
                if (setFileAssociationsExe.StartsWith(@"file:\"))
                    setFileAssociationsExe = setFileAssociationsExe.Substring(6);
				setFileAssociationsExe += Path.DirectorySeparatorChar + "LandaTorFileAssociations.exe";
				if (File.Exists(setFileAssociationsExe))
				{
					this.helpMenu.DropDownItems.Add(new ToolStripSeparator());
					this.helpMenu.DropDownItems.Add(this.setFileAssociationsMenuItem);
				}
			}

            // A 16x16 spinner with 12 spokes between radii 4 and 8; its background is copied from
            // the Help menu so it blends with the strip.
            loadingCircle = new LoadingCircle();
            // 
            // loadingCircle
            // 
            this.loadingCircle.Color = System.Drawing.SystemColors.InactiveCaption;
            this.loadingCircle.InnerCircleRadius = 4;
            this.loadingCircle.Margin = new System.Windows.Forms.Padding(4);
            this.loadingCircle.Name = "loadingCircle";
            this.loadingCircle.NumberSpoke = 12;
            this.loadingCircle.OuterCircleRadius = 8;
            this.loadingCircle.RotationSpeed = 100;
            this.loadingCircle.Size = new System.Drawing.Size(16, 16);
            this.loadingCircle.SpokeThickness = 1;
            this.loadingCircle.Text = "loadingCircle";
            this.loadingCircle.BackColor = this.helpMenu.BackColor;
            // Hosted as a right-aligned strip item and initially hidden.
            progressControlHost = new ToolStripControlHost(this.loadingCircle);
            progressControlHost.Alignment = ToolStripItemAlignment.Right;
            progressControlHost.Visible = false;

			// Top-level order is File, Convert, Footpedal, Help, Debug, then the spinner at the
			// right edge.
			this.menuStrip = new System.Windows.Forms.MenuStrip();
			this.menuStrip.Items.Add(this.fileMenu);
			this.menuStrip.Items.Add(this.convertMenu);
            this.menuStrip.Items.Add(this.footPedalMenu);
			this.menuStrip.Items.Add(this.helpMenu);
            this.menuStrip.Items.Add(this.debugMenu);
            this.menuStrip.Items.Add(this.progressControlHost);
			this.menuStrip.Dock = DockStyle.Top;

			// These setters run UpdateEnabledState, so they must come after every item it touches
			// exists. With hasStream false and mayExport at its default false, Go to time, Close,
			// Save, Print and the whole Convert menu start disabled, even though MayConvert is
			// then set true.
			this.HasStream = false;

			ResetStartAndEndTime();
			this.MayConvert = true;
		}

        #region IDisposable Members

        /// <summary>
        /// Detaches all six model handlers so the model no longer calls into this menu; the menu
        /// strip and its items are not disposed here.
        /// </summary>
        public void Dispose()
        {
            model.PlaybackSpeedChanged -= model_PlaybackSpeedChanged;
            model.SelectedStreamsChanged -= model_SelectedStreamsChanged;
            model.LoadStateChanged -= model_LoadStateChanged;
            model.ExportStartTimeChanged -= model_ExportStartTimeChanged;
            model.ExportEndTimeChanged -= model_ExportEndTimeChanged;

            model.FootPedalConnectedChanged -= model_FootPedalConnectedChanged;
        }

        #endregion

		/// <summary>
		/// Model events may arrive on a non-UI thread; in that case the same handler is queued on
		/// the menu strip's UI thread with the same arguments and returns at once, and the queued
		/// call then takes the normal path.
		/// </summary>
		private void model_ExportEndTimeChanged(object sender, EventArgs<SvSampleTime> e)
		{
			if (this.menuStrip.InvokeRequired)
			{
				this.menuStrip.BeginInvoke(new EventHandler<EventArgs<SvSampleTime>>(model_ExportEndTimeChanged), new object[] { sender, e });
				return;
			}

			// Only the end item's label changes; the enabled state is not affected by export
			// times.
			SetEndTime(e.Value);
		}

		private void model_ExportStartTimeChanged(object sender, EventArgs<SvSampleTime> e)
		{
			if (this.menuStrip.InvokeRequired)
			{
				this.menuStrip.BeginInvoke(new EventHandler<EventArgs<SvSampleTime>>(model_ExportStartTimeChanged), new object[] { sender, e });
				return;
			}

			SetStartTime(e.Value);
		}

		/// <summary>
		/// Same UI-thread hop as above before changing state.
		/// </summary>
		private void model_LoadStateChanged(object sender, EventArgs<LoadState> e)
		{
			if (this.menuStrip.InvokeRequired)
			{
                this.menuStrip.BeginInvoke(new EventHandler<EventArgs<LoadState>>(model_LoadStateChanged), new object[] { sender, e });
				return;
			}

			// Loaded sets HasStream; NotLoaded and LoadInProgress clear it, so items needing a
			// stream are disabled while a load runs. Any other value leaves HasStream as it was,
			// but the flags are still recomputed.
			switch (e.Value)
			{
				case LoadState.Loaded:
					this.HasStream = true;
					break;
				case LoadState.NotLoaded:
				case LoadState.LoadInProgress:
					this.HasStream = false;
					break;
			}

			SetExportAndConvertStates();
		}

		/// <summary>
		/// Recomputes MayExport and MayConvert from the model; each setter reruns
		/// UpdateEnabledState, so one call refreshes the items twice.
		/// </summary>
		private void SetExportAndConvertStates()
		{
			// Both flags can be true only at a playback speed of exactly 0.0. Example: speed 1.0
			// gives both false; speed 0 with two selected video streams and a decoder that allows
			// export gives MayExport false and MayConvert true.
			if (model.PlaybackSpeed == 0.0)
			{
				if (model.SelectedVideoStreams.Length == 1)
					this.MayExport = true;
				else
					this.MayExport = false;

				if (model.DecoderInfo.AllowsExport)
					this.MayConvert = true;
				else
					this.MayConvert = false;
			}
			else
			{
				this.MayConvert = false;
				this.MayExport = false;
			}
		}

		/// <summary>
		/// The event's stream array is not used; SetExportAndConvertStates rereads
		/// model.SelectedVideoStreams after the UI-thread hop.
		/// </summary>
		private void model_SelectedStreamsChanged(object sender, EventArgs<IStream[]> e)
		{
			if (this.menuStrip.InvokeRequired)
			{
				this.menuStrip.BeginInvoke(new EventHandler<EventArgs<IStream[]>>(model_SelectedStreamsChanged), new object[] { sender, e });
				return;
			}

			SetExportAndConvertStates();
		}

		/// <summary>
		/// A speed change only matters through the zero-speed test in SetExportAndConvertStates.
		/// </summary>
		private void model_PlaybackSpeedChanged(object sender, EventArgs<double> e)
		{
			if (this.menuStrip.InvokeRequired)
			{
				this.menuStrip.BeginInvoke(new EventHandler<EventArgs<double>>(model_PlaybackSpeedChanged), new object[] { sender, e });
				return;
			}

			SetExportAndConvertStates();
		}

        /// <summary>
        /// After the UI-thread hop, the foot pedal menu's visibility is set straight from the event
        /// value.
        /// </summary>
        private void model_FootPedalConnectedChanged(object sender, EventArgs<bool> e)
		{
			if (this.menuStrip.InvokeRequired)
			{
				this.menuStrip.BeginInvoke(new EventHandler<EventArgs<bool>>(model_FootPedalConnectedChanged), new object[] { sender, e });
				return;
			}

			this.footPedalMenu.Visible = e.Value;
		}

		/// <summary>
		/// Private flag properties whose setters store the value and immediately refresh the
		/// enabled state.
		/// </summary>
		private bool MayExport
		{
			set
			{
				this.mayExport = value;
				UpdateEnabledState();
			}
			get
			{
				return this.mayExport;
			}
		}

		private bool MayConvert
		{
			set
			{
				this.mayConvert = value;
				UpdateEnabledState();
			}
			get
			{
				return this.mayConvert;
			}
		}

		/// <summary>
		/// True only while the model reports a loaded file; it gates every item that operates on
		/// the current video.
		/// </summary>
		private bool HasStream
		{
			set
			{
				this.hasStream = value;
				UpdateEnabledState();
			}
			get
			{
				return this.hasStream;
			}
		}

		/// <summary>
		/// The single place enabled states are set. Example: hasStream true, mayConvert true,
		/// mayExport false enables Convert, Go to time and Close, but disables Save frame and Print
		/// frame. Open, wizard, summary, exit, help and foot pedal items are never disabled here.
		/// </summary>
		private void UpdateEnabledState()
		{
			this.convertMenu.Enabled = this.hasStream && this.mayConvert;
			this.gotoTimeMenuItem.Enabled = this.hasStream;
			this.closeMenuItem.Enabled = this.hasStream;
			this.saveMenuItem.Enabled = this.hasStream && this.mayExport;
			this.printMenuItem.Enabled = this.hasStream && this.mayExport;
		}
		/// <summary>
		/// Exposes the strip built in the constructor, already docked to the top, for the host to
		/// place on a form.
		/// </summary>
		public MenuStrip MenuStrip
		{
			get { return this.menuStrip; }
		}

		#region menu events

		/// <summary>
		/// Each click handler only forwards to the matching protected On method, which raises the
		/// public event.
		/// </summary>
		private void helpMenuItem_Click(object sender, System.EventArgs e)
		{
			this.OnHelp();
		}

		private void quickStartMenuItem_Click(object sender, System.EventArgs e)
		{
			this.OnQuickStart();
		}

		private void aboutMenuItem_Click(object sender, System.EventArgs e)
		{
			this.OnAbout();
		}

		private void licensingMenuItem_Click(object sender, System.EventArgs e)
		{
			this.OnLicensing();
		}

		/// <summary>
		/// Reached only if the item was added, which requires the helper executable to have existed
		/// at construction.
		/// </summary>
		private void setFileAssociationsMenuItem_Click(object sender, System.EventArgs e)
		{
			this.OnSetFileAssociations();
		}

        private void sendLogFilesMenuItem_Click(object sender, System.EventArgs e)
        {
            this.OnSendLogFiles();
        }

        private void showLogFilesMenuItem_Click(object sender, System.EventArgs e)
        {
            this.OnShowLogFiles();
        }
        private void clearLogFilesMenuItem_Click(object sender, System.EventArgs e)
        {
            this.OnClearLogFiles();
        }

		private void saveVideoMenuItem_Click(object sender, System.EventArgs e)
		{
			this.OnSaveVideo();
		}

		private void setEndTimeMenuItem_Click(object sender, System.EventArgs e)
		{
			this.OnSetEndTimeClicked();
		}

		private void setStartTimeMenuItem_Click(object sender, System.EventArgs e)
		{
			this.OnSetStartTimeClicked();
		}

		private void gotoEndTimeMenuItem_Click(object sender, System.EventArgs e)
		{
			this.OnGotoEndTimeClicked();
		}

		private void gotoStartTimeMenuItem_Click(object sender, System.EventArgs e)
		{
			this.OnGotoStartTimeClicked();
		}

		private void exitMenuItem_Click(object sender, System.EventArgs e)
		{
			this.OnQuit();
		}

		private void saveMenuItem_Click(object sender, System.EventArgs e)
		{
			this.OnExportFrame();
		}

		private void printMenuItem_Click(object sender, System.EventArgs e)
		{
			this.OnPrintFrame();
		}

		private void closeMenuItem_Click(object sender, System.EventArgs e)
		{
			this.OnCloseFile();
		}

		private void openMenuItem_Click(object sender, System.EventArgs e)
		{
			this.OnLoadFile();
		}

		private void openWizardMenuItem_Click(object sender, System.EventArgs e)
		{
			this.OnWizardLoadFile();
		}

		private void summaryMenuItem_Click(object sender, System.EventArgs e)
		{
			this.OnSummary();
		}

        private void footPedalConfigureMenuItem_Click(object sender, System.EventArgs e)
        {
            this.OnConfigureFootpedal();
        }

		private void gotoTimeMenuItem_Click(object sender, System.EventArgs e)
		{
			this.OnGoToTime();
		}
		#endregion

		#region on

		/// <summary>
		/// Each On method raises its event only when at least one handler is attached, with this
		/// menu as sender; being protected virtual, a subclass can override it to change or
		/// suppress the event.
		/// </summary>
		protected virtual void OnConfigureFootpedal()
		{
			if (ConfigureFootpedal != null)
			{
				ConfigureFootpedal(this, System.EventArgs.Empty);
			}
		}

		protected virtual void OnSummary()
		{
			if (Summary != null)
			{
				Summary(this, System.EventArgs.Empty);
			}
		}

		protected virtual void OnGoToTime()
		{
			if (GoToTime != null)
			{
				GoToTime(this, System.EventArgs.Empty);
			}
		}

		protected virtual void OnQuit()
		{
			if (Quit != null)
			{
				Quit(this, System.EventArgs.Empty);
			}
		}

		protected virtual void OnLoadFile()
		{
			if (LoadFile != null)
			{
				LoadFile(this, System.EventArgs.Empty);
			}
		}

		protected virtual void OnWizardLoadFile()
		{
			if (WizardLoadFile != null)
			{
				WizardLoadFile(this, System.EventArgs.Empty);
			}
		}

		protected virtual void OnCloseFile()
		{
			if (CloseFile != null)
			{
				CloseFile(this, System.EventArgs.Empty);
			}
		}

		protected virtual void OnExportFrame()
		{
			if (ExportFrame != null)
			{
				ExportFrame(this, System.EventArgs.Empty);
			}
		}

		protected virtual void OnPrintFrame()
		{
			if (PrintFrame != null)
			{
				PrintFrame(this, System.EventArgs.Empty);
			}
		}

		protected virtual void OnAbout()
		{
			if (this.About != null)
			{
				this.About(this, System.EventArgs.Empty);
			}
		}

		protected virtual void OnLicensing()
		{
			if (this.Licensing != null)
			{
				this.Licensing(this, System.EventArgs.Empty);
			}
		}

		/// <summary>
		/// Passes the helper path found in the constructor as the event's value.
		/// </summary>
		protected virtual void OnSetFileAssociations()
		{
			if(this.SetFileAssociations !=null)
			{
				this.SetFileAssociations(this,new EventArgs<string>(setFileAssociationsExe));
			}
		}

		protected virtual void OnShowLogFiles()
		{
			if (this.ShowLogFiles != null)
			{
				this.ShowLogFiles(this, System.EventArgs.Empty);
			}
		}

        protected virtual void OnSendLogFiles()
        {
            if (this.SendLogFiles != null)
            {
                this.SendLogFiles(this, System.EventArgs.Empty);
            }
        }

        protected virtual void OnClearLogFiles()
        {
            if (this.ClearLogFiles != null)
            {
                this.ClearLogFiles(this, System.EventArgs.Empty);
            }
        }

		protected virtual void OnHelp()
		{
			if (this.Help != null)
			{
				this.Help(this, System.EventArgs.Empty);
			}
		}

		protected virtual void OnQuickStart()
		{
			if (this.QuickStart != null)
			{
				this.QuickStart(this, System.EventArgs.Empty);
			}
		}

		/// <summary>
		/// Raises TimeClick in the same way as the other On methods; none of the click handlers
		/// shown here call it.
		/// </summary>
		protected virtual void OnTimeClick()
		{
			if (TimeClick != null)
			{
				TimeClick(this, System.EventArgs.Empty);
			}
		}

		protected virtual void OnSetStartTimeClicked()
		{
			if (this.SetStartTimeClicked != null)
			{
				this.SetStartTimeClicked(this, System.EventArgs.Empty);
			}
		}

		protected virtual void OnSetEndTimeClicked()
		{
			if (this.SetEndTimeClicked != null)
			{
				this.SetEndTimeClicked(this, System.EventArgs.Empty);
			}
		}

		protected virtual void OnGotoStartTimeClicked()
		{
			if (this.GotoStartTimeClicked != null)
			{
				this.GotoStartTimeClicked(this, System.EventArgs.Empty);
			}
		}

		protected virtual void OnGotoEndTimeClicked()
		{
			if (this.GotoEndTimeClicked != null)
			{
				this.GotoEndTimeClicked(this, System.EventArgs.Empty);
			}
		}

		protected virtual void OnSaveVideo()
		{
			if (this.SaveVideo != null)
			{
				this.SaveVideo(this, System.EventArgs.Empty);
			}
		}
		#endregion

		#region timestamp methods

		/// <summary>
		/// Shows the chosen start point in the item's label using the normalized time basis; if
		/// formatting throws ArgumentOutOfRangeException, the label drops the time part and keeps
		/// the rest of the label.
		/// </summary>
		private void SetStartTime(SvSampleTime sampleTime)
		{
			try
			{
				this.setStartTimeMenuItem.Text = "Set &start point (Ctrl+N) (" + sampleTime.ToString(TimeBasis.NormalizedTimeBasis) + ")";
			}
			catch (ArgumentOutOfRangeException)
			{
				this.setStartTimeMenuItem.Text = "Set &start point (CTRL+N)";
			}
		}

		/// <summary>
		/// Same as SetStartTime for the end point, with its own fallback label.
		/// </summary>
		private void SetEndTime(SvSampleTime sampleTime)
		{
			try
			{
				this.setEndTimeMenuItem.Text = "Set &end point (Ctrl+M) (" + sampleTime.ToString(TimeBasis.NormalizedTimeBasis) + ")";
			}
			catch (ArgumentOutOfRangeException)
			{
				this.setEndTimeMenuItem.Text = "Set &end point (Ctrl+M)";
			}
		}

		/// <summary>
		/// Restores both labels to the texts built in the constructor, which show the empty time.
		/// </summary>
		private void ResetStartAndEndTime()
		{
			this.setStartTimeMenuItem.Text = this.initialStartPointText;
			this.setEndTimeMenuItem.Text = this.initialEndPointText;
		}

        /// <summary>
        /// The only way to make the Debug menu visible; nothing here hides it again.
        /// </summary>
        internal void ShowDebugMenu()
        {
            this.debugMenu.Visible = true; 
        }

        /// <summary>
        /// Debug items raise their events directly instead of through protected On methods, so
        /// subclasses cannot override them.
        /// </summary>
        private void logLevelItem_Click(object sender, System.EventArgs e)
        {
            if (LogLevel != null)
            {
                LogLevel(this, System.EventArgs.Empty);
            }
        }
        private void decoderListItem_Click(object sender, System.EventArgs e)
        {
            if (DecoderList != null)
            {
                DecoderList(this, System.EventArgs.Empty);
            }
        }
        private void showFrameRate_Click(object sender, System.EventArgs e)
        {
            if (ShowFramerate != null)
            {
                ShowFramerate(this, System.EventArgs.Empty);
            }
        }
		#endregion
	}
}
