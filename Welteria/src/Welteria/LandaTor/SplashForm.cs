using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using EvmeMex;

namespace Welteria.LandaTor
{
    internal partial class SplashForm : Form
    {
        public SplashForm(string title, string copyright, Bitmap logo)
        {
            InitializeComponent();

            this.Text = title;
            labelCopyright.Text = copyright;
            pictureBoxLogo.Image = logo;

            // Each handler sets DialogResult before Close, so a ShowDialog caller can tell the two
            // exits apart.
            linkLabelLandaTorCom.Click += (sender, e) => { this.DialogResult = DialogResult.Yes; this.Close(); };
            buttonOk.Click += (sender, e) => { this.DialogResult = DialogResult.OK; this.Close(); };

            // The node code comes from the licence manager and is shown read-only.
            textBoxNodeCode.Text = GetNodeCode();
        }

        #region properties
        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            // Recolours only the text-bearing child controls; base.ForeColor is never set, so the
            // getter keeps returning the form's earlier colour.
            set
            {
                labelCopyright.ForeColor = value;
                labelLicense1.ForeColor = value;
                labelLicense2.ForeColor = value;
                labelLicense3.ForeColor = value;
                labelLicense4.ForeColor = value;
                label1.ForeColor = value;
                textBoxNodeCode.ForeColor = value;
            }
        }

        public string LicenseHolder
        {
            set
            {
                // The prefix is always added, so an empty value still shows the label text.
                labelLicense1.Text = "Licensed To: " + value;
            }
        }

        public string LicenseExpires
        {
            set
            {
                labelLicense2.Text = "License Expires: " + value;
            }
        }

        public string LicenseText3
        {
            set
            {
                labelLicense3.Text = value;
            }
        }

        public string LicenseText4
        {
            set
            {
                labelLicense4.Text = value;
            }
        }
        #endregion

        #region events
        public event EventHandler ShowActivation;
        #endregion

        #region private methods
        private string GetNodeCode()
        {
            return EvmeMex.LicenseManager.GetNodeCode();
        }

        private void linkLabelActivate_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // With no subscribers the click does nothing.
            if (ShowActivation != null)
            {
                ShowActivation(this, EventArgs.Empty);
            }
        }
        #endregion

    }
}
