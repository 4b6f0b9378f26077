/*
 * Builds a fixed-size dialog in code: a read-only, scrolling box for the notice text, with a
 * one-line reference box and an OK button beneath it. Both properties read and write the text
 * boxes directly, so a value set before the dialog is shown is what the user sees and can edit.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Welteria.LandaTor
{
    /// <summary>
    /// Shown at start-up (and from About) in a Cabinet host: the SOP notice, and the CRIS reference
    /// the footage is viewed under, which the user enters or edits here.
    /// </summary>
    public class CRIS_SOPForm : Form
    {
        private TextBox textBoxSOP;
        private Label labelCRIS;
        private TextBox textBoxCRIS;
        private Button buttonOk;

        public CRIS_SOPForm()
        {
            textBoxSOP = new TextBox();
            textBoxSOP.Multiline = true;
            textBoxSOP.ReadOnly = true;
            textBoxSOP.ScrollBars = ScrollBars.Vertical;
            textBoxSOP.Location = new Point(12, 12);
            textBoxSOP.Size = new Size(460, 200);
            textBoxSOP.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // The notice box is read-only and out of the tab order, so focus starts in the
            // reference box (TabIndex 0).
            textBoxSOP.TabStop = false;

            labelCRIS = new Label();
            labelCRIS.Text = "CRIS Reference:";
            labelCRIS.AutoSize = true;
            labelCRIS.Location = new Point(12, 227);
            labelCRIS.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

            textBoxCRIS = new TextBox();
            textBoxCRIS.Location = new Point(110, 224);
            textBoxCRIS.Size = new Size(281, 20);
            textBoxCRIS.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            textBoxCRIS.TabIndex = 0;

            buttonOk = new Button();
            buttonOk.Text = "OK";
            // When the form is shown modally, clicking OK closes it with DialogResult.OK, and
            // AcceptButton makes Enter do the same. Closing it from the title bar gives Cancel
            // instead.
            buttonOk.DialogResult = DialogResult.OK;
            buttonOk.Location = new Point(397, 222);
            buttonOk.Size = new Size(75, 23);
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonOk.TabIndex = 1;

            this.Text = "LandaTor Notice";
            this.ClientSize = new Size(484, 257);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.AcceptButton = buttonOk;
            this.Controls.Add(textBoxSOP);
            this.Controls.Add(labelCRIS);
            this.Controls.Add(textBoxCRIS);
            this.Controls.Add(buttonOk);
        }

        public string CRISReference
        {
            // The text comes back exactly as typed, untrimmed, and is empty when nothing was
            // entered.
            get { return textBoxCRIS.Text; }
            set { textBoxCRIS.Text = value; }
        }

        public string SOPText
        {
            get { return textBoxSOP.Text; }
            set { textBoxSOP.Text = value; }
        }
    }
}
