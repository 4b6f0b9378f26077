namespace Welteria.LandaTor.Export
{
    partial class ExportConfigurationView
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Panel panelPlaceholderLayout;

        private System.Windows.Forms.RichTextBox richTextBoxDescription;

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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelPlaceholderLayout = new System.Windows.Forms.Panel();
            this.richTextBoxDescription = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // panelPlaceholderLayout
            // 
            this.panelPlaceholderLayout.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.panelPlaceholderLayout.Location = new System.Drawing.Point(0, 3);
            this.panelPlaceholderLayout.Name = "panelPlaceholderLayout";
            this.panelPlaceholderLayout.Size = new System.Drawing.Size(295, 195);
            this.panelPlaceholderLayout.TabIndex = 8;
            // 
            // richTextBoxDescription
            // 
            this.richTextBoxDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.richTextBoxDescription.BackColor = System.Drawing.SystemColors.Window;
            this.richTextBoxDescription.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBoxDescription.Cursor = System.Windows.Forms.Cursors.Default;
            this.richTextBoxDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.richTextBoxDescription.Location = new System.Drawing.Point(301, 3);
            this.richTextBoxDescription.Name = "richTextBoxDecription";
            this.richTextBoxDescription.ReadOnly = true;
            this.richTextBoxDescription.Size = new System.Drawing.Size(422, 155);
            this.richTextBoxDescription.TabIndex = 15;
            this.richTextBoxDescription.TabStop = false;
            this.richTextBoxDescription.Text = "";
            // 
            // ExportConfigurationView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.panelPlaceholderLayout);
            this.Controls.Add(this.richTextBoxDescription);
            this.Name = "ExportConfigurationView";
            this.Size = new System.Drawing.Size(726, 201);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
