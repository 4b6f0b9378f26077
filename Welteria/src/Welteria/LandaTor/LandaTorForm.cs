using System;
using System.Drawing;
using System.Windows.Forms;
using Welteria.CCTVModel;

namespace Welteria.LandaTor
{
    /// <summary>
    /// The viewer's main window: a LandaTorView filling the parent form given, which is the form
    /// Application.Run drives (ParentForm). Closing that form disposes the view, which closes the
    /// loaded video.
    /// </summary>
    public class LandaTorForm : UserControl
    {
        public LandaTorForm(Form parent, ProductIdentity productIdentity, LandaTorView.UIFlags uiFlags, DecoderCollection decoders)
        {
            LandaTorView = new LandaTorView(productIdentity, uiFlags, decoders);
            LandaTorView.Dock = DockStyle.Fill;
            LandaTorView.AboutClicked += LandaTorView_AboutClicked;
            Controls.Add(LandaTorView);
            Dock = DockStyle.Fill;

            parent.Icon = ApplicationResources.CCTVIcon;
            parent.ClientSize = new Size(1024, 768);
            parent.StartPosition = FormStartPosition.CenterScreen;
            parent.Controls.Add(this);
        }

        public event EventHandler AboutClicked;

        public LandaTorView LandaTorView { get; private set; }

        /// <summary>
        /// The Cabinet reference the user entered, recorded with each load in the audit log.
        /// </summary>
        public string CRISReference
        {
            get { return LandaTorView.Model.CRISReference; }
            set { LandaTorView.Model.CRISReference = value; }
        }

        /// <summary>
        /// Opens the file with the named decoder (DecoderInfo.Unknown's name detects it).
        /// </summary>
        public void LoadFile(string path, string decoderName)
        {
            LandaTorView.LoadFile(path, decoderName);
        }

        private void LandaTorView_AboutClicked(object sender, EventArgs e)
        {
            if (AboutClicked != null)
                AboutClicked(this, e);
        }
    }
}
