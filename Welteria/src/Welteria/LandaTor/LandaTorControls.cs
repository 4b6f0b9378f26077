/*
 * A WinForms playback bar made of play and pause buttons, optional frame-step buttons, a speed
 * slider and a timeline. It turns button clicks and slider moves into speed changes and raises
 * PositionChanged, SpeedChanged, StepForward and StepBackward for the host to act on. The bounds
 * stored by SetStartAndEndTime are shared by Time and SetCurrentTime, which convert between the
 * timeline's fraction and playback ticks, so the bounds should be set before either is used. Under
 * the IPC host environment the step buttons are never created, and every use of them checks for
 * that first. Which controls are enabled depends on the last EnableControls value, the video
 * stream flag and the Express feature.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Welteria;
using Welteria.CCTVModel;
using Welteria.Controls;

namespace Welteria.LandaTor
{
	public class LandaTorControls : UserControl
	{
		/// <summary>
		/// Set in the constructor before InitializeComponent runs, because InitializeComponent
		/// reads it to choose the layout and to decide whether the step buttons exist.
		/// </summary>
		private HostEnvironment hostEnvironment;
		private SpeedControl speedControlPlayspeed;
		private UI.Controls.PositionControl timelineControl;
		private bool hasAudioStream = false;
		private bool hasVideoStream=false;
		/// <summary>
		/// Under IPC this field and vtrStepBackwardButton stay null, so any new code that touches
		/// them needs the same host check.
		/// </summary>
		private VtrStepForwardButton vtrStepForwardButton;
		private VtrPauseButton vtrPauseButton;
		private VtrPlayButton vtrPlayButton;
		private VtrStepBackwardButton vtrStepBackwardButton;
		/// <summary>
		/// Holds the last value passed to EnableControls so that SetStreamTypeFlags can apply it
		/// again with the new stream flags.
		/// </summary>
		private bool currentEnabledState=false;
		/// <summary>
		/// Bounds used by Time and SetCurrentTime for the linear mapping between timeline fraction
		/// and playback ticks.
		/// </summary>
		private SvSampleTime startTime, endTime;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private ToolTip toolTip = new ToolTip();

		public LandaTorControls(HostEnvironment hostEnvironment)
		{			 
			this.hostEnvironment = hostEnvironment;
			InitializeComponent();

			// Replaces the 0..10 speed range set by the designer code, which allows negative
			// speeds. The sticky regions sit at 0 and at ±1, ±2, ±4 and ±8.
			this.speedControlPlayspeed.MinimumSpeed = -8;
			this.speedControlPlayspeed.MaximumSpeed = 8;
			this.speedControlPlayspeed.AddStickyRegion(-8);
			this.speedControlPlayspeed.AddStickyRegion(-4);
			this.speedControlPlayspeed.AddStickyRegion(-2);
			this.speedControlPlayspeed.AddStickyRegion(-1);
			this.speedControlPlayspeed.AddStickyRegion(0);
			this.speedControlPlayspeed.AddStickyRegion(1);
			this.speedControlPlayspeed.AddStickyRegion(2);
			this.speedControlPlayspeed.AddStickyRegion(4);
			this.speedControlPlayspeed.AddStickyRegion(8);
			
			// Tooltips
			toolTip.SetToolTip(this.vtrPauseButton, "Pause video playback");
			toolTip.SetToolTip(this.vtrPlayButton, "Play video");
			// The step buttons only exist outside IPC, so their tooltips are only set there.
			if (this.hostEnvironment != HostEnvironment.IPC)
			{
				if( ProductIdentity.Current.HasFeature(ProductIdentity.ProductFeatures.LandaTorExpress) )
				{
					toolTip.SetToolTip(this.vtrStepBackwardButton, "Disabled in LandaTor Express");
					toolTip.SetToolTip(this.vtrStepForwardButton, "Disabled in LandaTor Express");
				}
				else
				{
					toolTip.SetToolTip(this.vtrStepBackwardButton, "Step backwards one frame");
					toolTip.SetToolTip(this.vtrStepForwardButton, "Step forwards one frame");
				}
			}
			toolTip.SetToolTip(this.speedControlPlayspeed, "Playback speed");

			vtrPlayButton.Latches = false;
			vtrPlayButton.Click += new EventHandler(vtrPlayButton_Click);
			vtrPauseButton.Latches = false;
			vtrPauseButton.Click += new EventHandler(vtrPauseButton_Click);
			// The click handlers are wired only where the buttons were created, which avoids a
			// null reference under IPC.
			if (this.hostEnvironment != HostEnvironment.IPC)
			{
				vtrStepBackwardButton.Latches = false;
				vtrStepBackwardButton.Click += new EventHandler(vtrStepBackwardButton_Click);
				vtrStepForwardButton.Latches = false;
				vtrStepForwardButton.Click += new EventHandler(vtrStepForwardButton_Click);
			}
			timelineControl.Click += new EventHandler(timelineControl_Click);
			this.timelineControl.PositionChanged += new System.EventHandler(this.timelineControl_PositionChanged);
			// The control starts paused with every control disabled until the host calls
			// EnableControls(true).
			SetButtonsAsPaused();
			EnableControls(false);
		}

		/// <summary>
		/// This can be called before or after EnableControls, because it reapplies the stored
		/// enabled state with the new flags.
		/// </summary>
		public void SetStreamTypeFlags(bool hasVideoStream, bool hasAudioStream)
		{
			this.hasAudioStream = hasAudioStream;
			this.hasVideoStream = hasVideoStream;
			EnableControls(currentEnabledState);
		}
		/// <summary>
		/// The Express feature or a missing video stream keeps the speed slider and the step
		/// buttons disabled whatever the state is. The timeline, play and pause always follow the
		/// state.
		/// </summary>
		public void EnableControls(bool state)
		{
			currentEnabledState = state;
			if (ProductIdentity.Current.HasFeature(ProductIdentity.ProductFeatures.LandaTorExpress))
			{
				this.speedControlPlayspeed.Enabled = false;
			}
			else if( !hasVideoStream )
			{
				this.speedControlPlayspeed.Enabled = false;
			}
			else
			{
				this.speedControlPlayspeed.Enabled = state;
			}
			this.timelineControl.Enabled = state;
			this.vtrPlayButton.Enabled = state;
			this.vtrPauseButton.Enabled = state;
			if (this.hostEnvironment != HostEnvironment.IPC)
			{
				if (ProductIdentity.Current.HasFeature(ProductIdentity.ProductFeatures.LandaTorExpress))
				{
					this.vtrStepForwardButton.Enabled = false;
					this.vtrStepBackwardButton.Enabled = false;
				}
				else if (!hasVideoStream)
				{
					this.vtrStepForwardButton.Enabled = false;
					this.vtrStepBackwardButton.Enabled = false;
				}
				else
				{
					this.vtrStepForwardButton.Enabled = state;
					this.vtrStepBackwardButton.Enabled = state;
				}
			}
		}

		/// <summary>
		/// This does not update currentEnabledState, so the next EnableControls or
		/// SetStreamTypeFlags call overrides it.
		/// </summary>
		public void EnablePositionControl(bool state)
		{
			timelineControl.Enabled = state;
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.speedControlPlayspeed = new SpeedControl();
			if (this.hostEnvironment != HostEnvironment.IPC)
			{
				this.vtrStepForwardButton = new VtrStepForwardButton();
				this.vtrStepBackwardButton = new VtrStepBackwardButton();
			}
			this.vtrPauseButton = new VtrPauseButton();
			this.vtrPlayButton = new VtrPlayButton();
			this.timelineControl = new Welteria.UI.Controls.PositionControl();
			((System.ComponentModel.ISupportInitialize)(this.speedControlPlayspeed)).BeginInit();
			this.SuspendLayout();
			// 
			// speedControlPlayspeed
			// 
			if (this.hostEnvironment == HostEnvironment.IPC)
			{
				this.speedControlPlayspeed.Location = new System.Drawing.Point(92, 7);
				this.speedControlPlayspeed.Size = new System.Drawing.Size(235, 60);
			}
			else
			{
				this.speedControlPlayspeed.Location = new System.Drawing.Point(188, 7);
				this.speedControlPlayspeed.Size = new System.Drawing.Size(235, 60);
			}
			this.speedControlPlayspeed.Maximum = 1000;
			this.speedControlPlayspeed.MaximumSpeed = 10;
			this.speedControlPlayspeed.Minimum = 0;
			this.speedControlPlayspeed.MinimumSpeed = 0;
			this.speedControlPlayspeed.Name = "speedControlPlayspeed";
			this.speedControlPlayspeed.Speed = 0;
			this.speedControlPlayspeed.TabIndex = 10;
			this.speedControlPlayspeed.TickFrequency = 100;
			this.speedControlPlayspeed.TickStyle = System.Windows.Forms.TickStyle.None;
			this.speedControlPlayspeed.Value = 500;
			this.speedControlPlayspeed.Scroll += new System.EventHandler(this.speedControlPlayspeed_Scroll);
			// 
			// vtrStepForwardButton
			//
			if (this.hostEnvironment != HostEnvironment.IPC)
			{
				this.vtrStepForwardButton.Appearance = System.Windows.Forms.Appearance.Button;
				this.vtrStepForwardButton.AutoCheck = false;
				this.vtrStepForwardButton.Latches = false;
				this.vtrStepForwardButton.Location = new System.Drawing.Point(92, 9);
				this.vtrStepForwardButton.Name = "vtrStepForwardButton";
				this.vtrStepForwardButton.Size = new System.Drawing.Size(42, 42);
				this.vtrStepForwardButton.TabIndex = 16;
				this.vtrStepForwardButton.TabStop = true;
				this.vtrStepForwardButton.UseVisualStyleBackColor = true;
				// 
				// vtrStepBackwardButton
				// 
				this.vtrStepBackwardButton.Appearance = System.Windows.Forms.Appearance.Button;
				this.vtrStepBackwardButton.AutoCheck = false;
				this.vtrStepBackwardButton.Latches = false;
				this.vtrStepBackwardButton.Location = new System.Drawing.Point(1, 9);
				this.vtrStepBackwardButton.Name = "vtrStepBackwardButton";
				this.vtrStepBackwardButton.Size = new System.Drawing.Size(42, 42);
				this.vtrStepBackwardButton.TabIndex = 15;
				this.vtrStepBackwardButton.TabStop = true;
				this.vtrStepBackwardButton.UseVisualStyleBackColor = true;
			}
			// 
			// vtrPauseButton
			// 
			this.vtrPauseButton.Appearance = System.Windows.Forms.Appearance.Button;
			this.vtrPauseButton.AutoCheck = false;
			this.vtrPauseButton.Latches = false;
			if (this.hostEnvironment != HostEnvironment.IPC)
			{
				this.vtrPauseButton.Location = new System.Drawing.Point(46, 9);
			}
			else
			{
				this.vtrPauseButton.Location = new System.Drawing.Point(1, 9);
			}
			this.vtrPauseButton.Name = "vtrPauseButton";
			this.vtrPauseButton.Size = new System.Drawing.Size(42, 42);
			this.vtrPauseButton.TabIndex = 14;
			this.vtrPauseButton.TabStop = true;
			this.vtrPauseButton.UseVisualStyleBackColor = true;
			// 
			// vtrPlayButton
			// 
			this.vtrPlayButton.Appearance = System.Windows.Forms.Appearance.Button;
			this.vtrPlayButton.AutoCheck = false;
			this.vtrPlayButton.Latches = false;
			if (this.hostEnvironment != HostEnvironment.IPC)
			{
				this.vtrPlayButton.Location = new System.Drawing.Point(140, 9);
			}
			else
			{
				this.vtrPlayButton.Location = new System.Drawing.Point(46, 9);
			}
			this.vtrPlayButton.Name = "vtrPlayButton";
			this.vtrPlayButton.Size = new System.Drawing.Size(42, 42);
			this.vtrPlayButton.TabIndex = 13;
			this.vtrPlayButton.TabStop = true;
			this.vtrPlayButton.UseVisualStyleBackColor = true;
			// 
			// timelineControl
			// 
			this.timelineControl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			if (this.hostEnvironment != HostEnvironment.IPC)
			{
				this.timelineControl.Location = new System.Drawing.Point(429, 3);
				this.timelineControl.Size = new System.Drawing.Size(360, 73);
			}
			else
			{
				this.timelineControl.Location = new System.Drawing.Point(speedControlPlayspeed.Right, 3);
				this.timelineControl.Size = new System.Drawing.Size(360, 73);
			}
			this.timelineControl.Name = "timelineControl";
			this.timelineControl.TabIndex = 8;
			// 
			// LandaTorControls
			// 
			if (this.hostEnvironment != HostEnvironment.IPC)
			{
				this.Controls.Add(this.vtrStepForwardButton);
				this.Controls.Add(this.vtrStepBackwardButton);
			}
			this.Controls.Add(this.vtrPauseButton);
			this.Controls.Add(this.vtrPlayButton);
			this.Controls.Add(this.speedControlPlayspeed);
			this.Controls.Add(this.timelineControl);
			this.Name = "LandaTorControls";
			this.Size = new System.Drawing.Size(792, 79);
			((System.ComponentModel.ISupportInitialize)(this.speedControlPlayspeed)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

		#region Properties

		/// <summary>
		/// The raw timeline fraction, before Time maps it onto the start..end tick range.
		/// </summary>
		public double Position
		{
			get
			{
				return timelineControl.Position;
			}
		}

		/// <summary>
		///  This property provides the current playback time, in the ticks of SvSampleTime.PlaybackTime,
		/// according to the position of the indicator on the timeline.
		/// </summary>
		public long Time
		{
			get
			{
				long delta = endTime.PlaybackTime - startTime.PlaybackTime;
				long time;

				// Maps the 0..1 timeline fraction linearly onto the recording span. Example: start
				// 10000, end 70000, position 0.25 gives 0.25 * 60000 + 10000 = 25000.
				// When start equals end the result is always the start time.
				time = (long)((timelineControl.Position * delta) + startTime.PlaybackTime);
				Logger.WriteLine(LogLevel.TraceProgress, "LandaTorControls.Time Start:{0}   End:{1}    Selected:{2}", 
					new object[]{startTime.ToString(), endTime.ToString(), time.ToString()});
				return time;
			}
		}

		public void SetPosition(double value)
		{
			timelineControl.SetPosition(value);
		}

		public void SetCurrentTime(SvSampleTime time)
		{
			// Computed as a double so the division below yields a fraction instead of truncating
			// to 0 or 1. If start equals end this is zero, and the position is then 0.
			double delta = endTime.PlaybackTime - startTime.PlaybackTime;

			// The long.MinValue and long.MaxValue tick values act as markers that clamp to the
			// start and end bounds.
			if (time.PlaybackTime == long.MinValue)
				time = startTime;
			else if (time.PlaybackTime == long.MaxValue)
				time = endTime;
			// Inverse of Time: 25000 in a 10000..70000 range gives (25000 - 10000) / 60000 =
			// 0.25.
			SetPosition(delta != 0 ? (time.PlaybackTime - startTime.PlaybackTime) / delta : 0);

			// The timeline receives the clamped time, not the original argument.
			timelineControl.AnnounceTimestamp(time);
		}

		/// <summary>
		/// Keeps the local copy and the timeline's copy of the bounds in step.
		/// </summary>
		public void SetStartAndEndTime(SvSampleTime startTime, SvSampleTime endTime)
		{
			this.startTime = startTime;
			this.endTime = endTime;
			this.timelineControl.SetStartAndEndTime(startTime, endTime);
		}

		public double Speed
		{
			get
			{
				return speedControlPlayspeed.Speed;
			}
			set
			{
				// Nothing happens when the value is unchanged, so setting the same speed again
				// neither refreshes the buttons nor raises SpeedChanged.
				if (speedControlPlayspeed.Speed != value)
				{
					speedControlPlayspeed.Speed = value;
					if (value == 0)
					{
						SetButtonsAsPaused();
					}
					else
					{
						SetButtonsAsPlaying();
					}
					OnSpeedChanged();
				}
			}
		}

		public TimeRange SelectionRegion
		{
			get
			{
				return this.timelineControl.SelectionRegion;
			}
		}

		public bool ShowSelectionRegion
		{
			get
			{
				return this.timelineControl.ShowSelectionRegion;
			}
			set
			{
				this.timelineControl.ShowSelectionRegion = value;
			}
		}

		#endregion

		#region private Methods

		/// <summary>
		/// Play and pause are shown as mutually exclusive; these two helpers are the only places
		/// that set their Checked states.
		/// </summary>
		private void SetButtonsAsPlaying()
		{
			vtrPauseButton.Checked = false;
			vtrPlayButton.Checked = true;
		}

		private void SetButtonsAsPaused()
		{
			vtrPauseButton.Checked = true;
			vtrPlayButton.Checked = false;
		}

		#endregion

		#region Events

		public event EventHandler PositionChanged;

		public event EventHandler SpeedChanged;

		public event EventHandler StepForward;

		public event EventHandler StepBackward;

		protected virtual void OnPositionChanged()
		{
			if (PositionChanged != null)
				PositionChanged(this, EventArgs.Empty);
		}

		protected virtual void OnSpeedChanged()
		{
			if (SpeedChanged != null)
				SpeedChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Passes the clicked button through as the sender rather than this control.
		/// </summary>
		protected virtual void OnStepForward(object sender)
		{
			if (StepForward != null)
				StepForward(sender, EventArgs.Empty);
		}

		protected virtual void OnStepBackward(object sender)
		{
			if (StepBackward != null)
				StepBackward(sender, EventArgs.Empty);
		}

		private void timelineControl_PositionChanged(object sender, System.EventArgs e)
		{
			OnPositionChanged();
		}

		private void timelineControl_Click(object sender, EventArgs e)
		{
			// The paused look is set explicitly because, when the speed is already 0, the Speed
			// setter returns without doing anything.
			SetButtonsAsPaused();
			Speed = 0;
		}

		/// <summary>
		/// Value 500 is the midpoint of the 0..1000 range and the starting value set with Speed 0.
		/// Unlike the Speed setter, this handler raises SpeedChanged on every scroll, even when the
		/// speed has not changed.
		/// </summary>
		private void speedControlPlayspeed_Scroll(object sender, EventArgs e)
		{
			// If the speed is 0 then pause otherwise play.
			if (speedControlPlayspeed.Value == 500)
			{
				SetButtonsAsPaused();
			}
			else
			{
				SetButtonsAsPlaying();
			}
			OnSpeedChanged();
		}

		private void vtrStepForwardButton_Click(object sender, EventArgs e)
		{
			SetButtonsAsPaused();           // Pause replay.
			// Forcing the speed to 0 raises SpeedChanged, if playback was running, before the step
			// event goes out.
			Speed = 0;
			OnStepForward(sender);
		}

		private void vtrStepBackwardButton_Click(object sender, EventArgs e)
		{
			SetButtonsAsPaused();           // Pause replay.
			Speed = 0;
			OnStepBackward(sender);
		}

		private void vtrPauseButton_Click(object sender, EventArgs e)
		{
			SetButtonsAsPaused();
			Speed = 0;
		}

		/// <summary>
		/// Play always sets speed 1, dropping any other slider speed. If the speed is already 1, no
		/// SpeedChanged is raised.
		/// </summary>
		private void vtrPlayButton_Click(object sender, EventArgs e)
		{
			SetButtonsAsPlaying();
			Speed = 1;
		}

		#endregion

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer container is only disposed on an explicit Dispose call, not during
			// finalization.
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}
	}
}
