namespace Welteria.LandaTor.WelteriaDebug
{
    partial class DecoderInfoForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBoxDecoderInfo = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // textBoxDecoderInfo
            // 
            this.textBoxDecoderInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxDecoderInfo.Font = new System.Drawing.Font("Consolas", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxDecoderInfo.Location = new System.Drawing.Point(0, 0);
            this.textBoxDecoderInfo.Multiline = true;
            this.textBoxDecoderInfo.Name = "textBoxDecoderInfo";
            this.textBoxDecoderInfo.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxDecoderInfo.Size = new System.Drawing.Size(661, 524);
            this.textBoxDecoderInfo.TabIndex = 0;
            // 
            // DecoderInfoForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(661, 524);
            this.Controls.Add(this.textBoxDecoderInfo);
            this.Name = "DecoderInfoForm";
            this.Text = "DecoderInfoForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox textBoxDecoderInfo;
    }
}
