/*
 * Turns the checked radio button in each of two groups into a VideoMode or TimeMode value, which
 * callers read through properties. The constructor builds the controls and then checks one default
 * per group, so both getters return a value from the start. ImagePath is not stored but is rebuilt
 * from the LandaTor configuration on every read.
 */
using System;
using System.Windows.Forms;
using Welteria.Export;
using Welteria.LandaTor.Config;
using Welteria.LandaTor.Export.DVD.DVDAuthoring;
using System.IO;

namespace Welteria.LandaTor.Export.DVD {
	/// <summary>
	/// Settings panel for DVD export: picture layout and playback timing, each chosen with one
	/// group of radio buttons.
	/// </summary>
	internal class DVDExporterSettingsPanel : UserControl {
        /// <summary>
        /// Listeners receive only the ExportEventType, with no sender argument.
        /// </summary>
        public event ExportEventHandler ExportEvent;


        public DVDExporterSettingsPanel()
        {
            // The defaults must be set after InitializeComponent, because the radio buttons do not
            // exist before it runs.
            InitializeComponent();
            // The defaults match the modes the exporter passes to the authoring host.
            radioButtonTimeDuplicateJump.Checked = true;
            radioButtonVideoWithMetadata.Checked = true;

        }

        public string ImagePath
        {
            // For example, an ExportTempPath of "D:\Temp" yields "D:\Temp\LandaTor Disc Images" on
            // Windows.
            get
            {
                // Falls back to the system temp folder when no export temp path is configured.
                // Either way the folder name is "LandaTor Disc Images".
                if (LandaTorConfig.Current.ExportTempPath != null)
                    return LandaTorConfig.Current.ExportTempPath + Path.DirectorySeparatorChar + "LandaTor Disc Images";
                else
                    return string.Format("{0}{1}LandaTor Disc Images", Path.GetTempPath(), Path.DirectorySeparatorChar);
            }
        }

        public VideoMode VideoMode
        {
            // Fullscreen is tested first, so it would win if both buttons were ever checked.
            get {
                // Each getter throws if no button in its group is checked. The constructor's
                // defaults prevent that unless code clears them.
                if (radioButtonVideoFullscreen.Checked)
                    return VideoMode.Fullscreen;
                else if (radioButtonVideoWithMetadata.Checked)
                    return VideoMode.IncludeMetadata;
                else
                    throw new Exception("Internal error. One of a group of radio buttons was not selected");
            }
        }
        public TimeMode TimeMode
        {
            get
            {
                // The order of these checks sets the precedence if more than one button were
                // checked.
                if (radioButtonTimeDuplicateJump.Checked)
                    return TimeMode.DuplicateFramesAndSkipGaps;
                if (radioButtonTimeDuplicateNoJump.Checked)
                    return TimeMode.DuplicateFramesAndKeepGaps;
                if (radioButtonTimeNoDuplicates.Checked)
                    return TimeMode.NoDuplicatesOrGaps;
                throw new Exception("Internal error. One of a group of radio buttons was not selected");
            }
        }

        protected virtual void OnExportEvent(ExportEventType t)
        {
            // The null check skips the call when nobody has subscribed, which would otherwise
            // throw a NullReferenceException.
            if (this.ExportEvent != null)
                this.ExportEvent(t);
        }


        #region Component Designer generated code

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Each group box is the container that makes its radio buttons mutually exclusive, so
        /// checking one clears the others in the same box.
        /// </summary>
        private GroupBox groupBoxVideoOptions;
        private GroupBox groupBoxTimeOptions;
        private RadioButton radioButtonVideoFullscreen;
        private RadioButton radioButtonTimeNoDuplicates;
        private RadioButton radioButtonTimeDuplicateJump;
        private RadioButton radioButtonVideoWithMetadata;
        private RadioButton radioButtonTimeDuplicateNoJump;



		/// <summary>
		/// Only the designer container is disposed here; base.Dispose releases the child controls
		/// through the Controls collection.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// disposing is false when this is called from a finalizer, where managed objects must
			// not be touched.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
        {
            this.groupBoxVideoOptions = new System.Windows.Forms.GroupBox();
            this.radioButtonVideoWithMetadata = new System.Windows.Forms.RadioButton();
            this.radioButtonVideoFullscreen = new System.Windows.Forms.RadioButton();
            this.groupBoxTimeOptions = new System.Windows.Forms.GroupBox();
            this.radioButtonTimeDuplicateNoJump = new System.Windows.Forms.RadioButton();
            this.radioButtonTimeNoDuplicates = new System.Windows.Forms.RadioButton();
            this.radioButtonTimeDuplicateJump = new System.Windows.Forms.RadioButton();
            this.groupBoxVideoOptions.SuspendLayout();
            this.groupBoxTimeOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxVideoOptions
            // 
            this.groupBoxVideoOptions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxVideoOptions.Controls.Add(this.radioButtonVideoWithMetadata);
            this.groupBoxVideoOptions.Controls.Add(this.radioButtonVideoFullscreen);
            this.groupBoxVideoOptions.Location = new System.Drawing.Point(3, 5);
            this.groupBoxVideoOptions.Name = "groupBoxVideoOptions";
            this.groupBoxVideoOptions.Size = new System.Drawing.Size(412, 70);
            this.groupBoxVideoOptions.TabIndex = 1;
            this.groupBoxVideoOptions.TabStop = false;
            this.groupBoxVideoOptions.Text = "Video Options";
            // 
            // radioButtonVideoWithMetadata
            // 
            this.radioButtonVideoWithMetadata.AutoSize = true;
            this.radioButtonVideoWithMetadata.Location = new System.Drawing.Point(36, 19);
            this.radioButtonVideoWithMetadata.Name = "radioButtonVideoWithMetadata";
            this.radioButtonVideoWithMetadata.Size = new System.Drawing.Size(285, 17);
            this.radioButtonVideoWithMetadata.TabIndex = 4;
            this.radioButtonVideoWithMetadata.TabStop = true;
            this.radioButtonVideoWithMetadata.Text = "Leave space around image for time/camera information";
            this.radioButtonVideoWithMetadata.UseVisualStyleBackColor = true;
            // 
            // radioButtonVideoFullscreen
            // 
            this.radioButtonVideoFullscreen.AutoSize = true;
            this.radioButtonVideoFullscreen.Location = new System.Drawing.Point(36, 42);
            this.radioButtonVideoFullscreen.Name = "radioButtonVideoFullscreen";
            this.radioButtonVideoFullscreen.Size = new System.Drawing.Size(149, 17);
            this.radioButtonVideoFullscreen.TabIndex = 2;
            this.radioButtonVideoFullscreen.TabStop = true;
            this.radioButtonVideoFullscreen.Text = "Expand video to fill screen";
            this.radioButtonVideoFullscreen.UseVisualStyleBackColor = true;
            // 
            // groupBoxTimeOptions
            // 
            this.groupBoxTimeOptions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxTimeOptions.Controls.Add(this.radioButtonTimeDuplicateNoJump);
            this.groupBoxTimeOptions.Controls.Add(this.radioButtonTimeNoDuplicates);
            this.groupBoxTimeOptions.Controls.Add(this.radioButtonTimeDuplicateJump);
            this.groupBoxTimeOptions.Location = new System.Drawing.Point(3, 81);
            this.groupBoxTimeOptions.Name = "groupBoxTimeOptions";
            this.groupBoxTimeOptions.Size = new System.Drawing.Size(412, 100);
            this.groupBoxTimeOptions.TabIndex = 2;
            this.groupBoxTimeOptions.TabStop = false;
            this.groupBoxTimeOptions.Text = "Time Options";
            // 
            // radioButtonTimeDuplicateNoJump
            // 
            this.radioButtonTimeDuplicateNoJump.AutoSize = true;
            this.radioButtonTimeDuplicateNoJump.Location = new System.Drawing.Point(36, 42);
            this.radioButtonTimeDuplicateNoJump.Name = "radioButtonTimeDuplicateNoJump";
            this.radioButtonTimeDuplicateNoJump.Size = new System.Drawing.Size(260, 17);
            this.radioButtonTimeDuplicateNoJump.TabIndex = 6;
            this.radioButtonTimeDuplicateNoJump.TabStop = true;
            this.radioButtonTimeDuplicateNoJump.Text = "Playback at normal speed, leave large gaps intact";
            this.radioButtonTimeDuplicateNoJump.UseVisualStyleBackColor = true;
            // 
            // radioButtonTimeNoDuplicates
            // 
            this.radioButtonTimeNoDuplicates.AutoSize = true;
            this.radioButtonTimeNoDuplicates.Location = new System.Drawing.Point(36, 65);
            this.radioButtonTimeNoDuplicates.Name = "radioButtonTimeNoDuplicates";
            this.radioButtonTimeNoDuplicates.Size = new System.Drawing.Size(233, 17);
            this.radioButtonTimeNoDuplicates.TabIndex = 5;
            this.radioButtonTimeNoDuplicates.TabStop = true;
            this.radioButtonTimeNoDuplicates.Text = "Playback at 25 fps regardless of original rate";
            this.radioButtonTimeNoDuplicates.UseVisualStyleBackColor = true;
            // 
            // radioButtonTimeDuplicateJump
            // 
            this.radioButtonTimeDuplicateJump.AutoSize = true;
            this.radioButtonTimeDuplicateJump.Location = new System.Drawing.Point(36, 19);
            this.radioButtonTimeDuplicateJump.Name = "radioButtonTimeDuplicateJump";
            this.radioButtonTimeDuplicateJump.Size = new System.Drawing.Size(269, 17);
            this.radioButtonTimeDuplicateJump.TabIndex = 4;
            this.radioButtonTimeDuplicateJump.TabStop = true;
            this.radioButtonTimeDuplicateJump.Text = "Playback at normal speed, but jump over large gaps";
            this.radioButtonTimeDuplicateJump.UseVisualStyleBackColor = true;
            // 
            // DVDExporterSettingsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxTimeOptions);
            this.Controls.Add(this.groupBoxVideoOptions);
            this.Name = "DVDExporterSettingsPanel";
            this.Size = new System.Drawing.Size(418, 185);
            this.groupBoxVideoOptions.ResumeLayout(false);
            this.groupBoxVideoOptions.PerformLayout();
            this.groupBoxTimeOptions.ResumeLayout(false);
            this.groupBoxTimeOptions.PerformLayout();
            this.ResumeLayout(false);

        }
		#endregion
		#endregion
	}
}
