namespace Welteria.LandaTor
{
    partial class SplashForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplashForm));
            this.pictureBoxLogo = new System.Windows.Forms.PictureBox();
            this.labelCopyright = new System.Windows.Forms.Label();
            this.labelLicense1 = new System.Windows.Forms.Label();
            this.labelLicense2 = new System.Windows.Forms.Label();
            this.labelLicense3 = new System.Windows.Forms.Label();
            this.labelLicense4 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxNodeCode = new System.Windows.Forms.TextBox();
            this.buttonOk = new System.Windows.Forms.Button();
            this.linkLabelLandaTorCom = new System.Windows.Forms.LinkLabel();
            this.linkLabelActivate = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxLogo
            // 
            this.pictureBoxLogo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBoxLogo.Location = new System.Drawing.Point(12, 12);
            this.pictureBoxLogo.Name = "pictureBoxLogo";
            this.pictureBoxLogo.Size = new System.Drawing.Size(636, 174);
            this.pictureBoxLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxLogo.TabIndex = 0;
            this.pictureBoxLogo.TabStop = false;
            // 
            // labelCopyright
            // 
            this.labelCopyright.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelCopyright.Location = new System.Drawing.Point(12, 189);
            this.labelCopyright.Name = "labelCopyright";
            this.labelCopyright.Size = new System.Drawing.Size(636, 23);
            this.labelCopyright.TabIndex = 1;
            this.labelCopyright.Text = "copyright";
            this.labelCopyright.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labelLicense1
            // 
            this.labelLicense1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelLicense1.Location = new System.Drawing.Point(12, 212);
            this.labelLicense1.Name = "labelLicense1";
            this.labelLicense1.Size = new System.Drawing.Size(636, 23);
            this.labelLicense1.TabIndex = 2;
            this.labelLicense1.Text = "license1";
            // 
            // labelLicense2
            // 
            this.labelLicense2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelLicense2.Location = new System.Drawing.Point(12, 235);
            this.labelLicense2.Name = "labelLicense2";
            this.labelLicense2.Size = new System.Drawing.Size(636, 23);
            this.labelLicense2.TabIndex = 3;
            this.labelLicense2.Text = "license2";
            // 
            // labelLicense3
            // 
            this.labelLicense3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelLicense3.Location = new System.Drawing.Point(12, 258);
            this.labelLicense3.Name = "labelLicense3";
            this.labelLicense3.Size = new System.Drawing.Size(636, 23);
            this.labelLicense3.TabIndex = 3;
            this.labelLicense3.Text = "license3";
            // 
            // labelLicense4
            // 
            this.labelLicense4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelLicense4.Location = new System.Drawing.Point(12, 281);
            this.labelLicense4.Name = "labelLicense4";
            this.labelLicense4.Size = new System.Drawing.Size(636, 23);
            this.labelLicense4.TabIndex = 3;
            this.labelLicense4.Text = "license4";
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 304);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Node Code:";
            // 
            // textBoxNodeCode
            // 
            this.textBoxNodeCode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxNodeCode.Location = new System.Drawing.Point(82, 301);
            this.textBoxNodeCode.Name = "textBoxNodeCode";
            this.textBoxNodeCode.ReadOnly = true;
            this.textBoxNodeCode.Size = new System.Drawing.Size(566, 20);
            this.textBoxNodeCode.TabIndex = 5;
            // 
            // buttonOk
            // 
            this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOk.Location = new System.Drawing.Point(586, 327);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(62, 23);
            this.buttonOk.TabIndex = 8;
            this.buttonOk.Text = "Ok";
            this.buttonOk.UseVisualStyleBackColor = true;
            // 
            // linkLabelLandaTorCom
            // 
            this.linkLabelLandaTorCom.AutoSize = true;
            this.linkLabelLandaTorCom.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkLabelLandaTorCom.LinkColor = System.Drawing.Color.White;
            this.linkLabelLandaTorCom.Location = new System.Drawing.Point(12, 330);
            this.linkLabelLandaTorCom.Name = "linkLabelLandaTorCom";
            this.linkLabelLandaTorCom.Size = new System.Drawing.Size(148, 20);
            this.linkLabelLandaTorCom.TabIndex = 9;
            this.linkLabelLandaTorCom.TabStop = true;
            this.linkLabelLandaTorCom.Text = "Buy a licence online";
            // 
            // linkLabelActivate
            // 
            this.linkLabelActivate.AutoSize = true;
            this.linkLabelActivate.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkLabelActivate.LinkColor = System.Drawing.Color.White;
            this.linkLabelActivate.Location = new System.Drawing.Point(259, 330);
            this.linkLabelActivate.Name = "linkLabelActivate";
            this.linkLabelActivate.Size = new System.Drawing.Size(132, 20);
            this.linkLabelActivate.TabIndex = 10;
            this.linkLabelActivate.TabStop = true;
            this.linkLabelActivate.Text = "Activate a licence";
            this.linkLabelActivate.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelActivate_LinkClicked);
            // 
            // SplashForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(660, 358);
            this.Controls.Add(this.linkLabelActivate);
            this.Controls.Add(this.linkLabelLandaTorCom);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.textBoxNodeCode);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.labelLicense4);
            this.Controls.Add(this.labelLicense3);
            this.Controls.Add(this.labelLicense2);
            this.Controls.Add(this.labelLicense1);
            this.Controls.Add(this.labelCopyright);
            this.Controls.Add(this.pictureBoxLogo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SplashForm";
            this.Text = "SplashForm";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public System.Windows.Forms.PictureBox pictureBoxLogo;
        private System.Windows.Forms.Label labelCopyright;
        private System.Windows.Forms.Label labelLicense1;
        public System.Windows.Forms.Label labelLicense2;
        private System.Windows.Forms.Label labelLicense3;
        private System.Windows.Forms.Label labelLicense4;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxNodeCode;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.LinkLabel linkLabelLandaTorCom;
        private System.Windows.Forms.LinkLabel linkLabelActivate;
    }
}
