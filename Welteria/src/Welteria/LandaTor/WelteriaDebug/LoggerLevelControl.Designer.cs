namespace Welteria.LandaTor.WelteriaDebug {
    partial class LoggerLevelControl {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.trackBarLogLevel = new System.Windows.Forms.TrackBar();
            this.label = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxTags = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarLogLevel)).BeginInit();
            this.SuspendLayout();
            // 
            // trackBarLogLevel
            // 
            this.trackBarLogLevel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.trackBarLogLevel.Location = new System.Drawing.Point(12, 12);
            this.trackBarLogLevel.Name = "trackBarLogLevel";
            this.trackBarLogLevel.Size = new System.Drawing.Size(224, 45);
            this.trackBarLogLevel.TabIndex = 0;
            this.trackBarLogLevel.Scroll += new System.EventHandler(this.trackBarLogLevel_Scroll);
            // 
            // label
            // 
            this.label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label.Location = new System.Drawing.Point(12, 60);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(224, 23);
            this.label.TabIndex = 1;
            this.label.Text = "lblLevel";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 95);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(34, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Tags:";
            // 
            // textBoxTags
            // 
            this.textBoxTags.Location = new System.Drawing.Point(49, 92);
            this.textBoxTags.Name = "textBoxTags";
            this.textBoxTags.Size = new System.Drawing.Size(187, 20);
            this.textBoxTags.TabIndex = 3;
            this.textBoxTags.TextChanged += new System.EventHandler(this.textBoxTags_TextChanged);
            // 
            // LoggerLevelControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(248, 131);
            this.Controls.Add(this.textBoxTags);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label);
            this.Controls.Add(this.trackBarLogLevel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "LoggerLevelControl";
            this.ShowInTaskbar = false;
            this.Text = "Logger Level";
            ((System.ComponentModel.ISupportInitialize)(this.trackBarLogLevel)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TrackBar trackBarLogLevel;
        private System.Windows.Forms.Label label;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxTags;
    }
}
