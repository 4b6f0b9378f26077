/*
 * Shows an export configuration as a layout preview next to a bulleted text summary. Init rebuilds
 * both parts from the current configuration. It replaces the preview control in the placeholder
 * panel and rewrites the description from whichever timing, compression and file format settings
 * are present. The constructor runs Init once, and assigning a different configuration runs it
 * again, so the sample stored through Preview is reapplied to each new layout view.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Welteria.LandaTor.Export
{
    public partial class ExportConfigurationView : UserControl
    {
        private Welteria.CCTVModel.VideoSample previewSample;

        private Welteria.LandaTor.Export.UI.ExportLayoutPreview layoutView;

        private Welteria.LandaTor.Export.ExportConfiguration exportConfiguration;

        /// <summary>
        /// Initializes a new instance of the ExportConfigurationView control.
        /// </summary>
        public ExportConfigurationView(ExportConfiguration exportConfiguration)
        {
            // Cleared before Init runs, so the constructor's first layout view starts without a
            // preview.
            previewSample = null;

            this.InitializeComponent();

            this.exportConfiguration = exportConfiguration;

            this.Init();

            return;
        }

        /// <summary>
        /// Gets or sets the sample to preview the configuration in the layout
        /// selector.
        /// </summary>
        /// <value>The <see cref="Welteria.CCTVModel.VideoSample"/> used to
        /// preview the configuration in the layout selector.</value>
        /// <seealso cref="Welteria.CCTVModel.VideoSample"/>
        public Welteria.CCTVModel.VideoSample Preview
        {
            get
            {
                return this.previewSample;
            }

            set
            {
                // Only a changed sample is stored and shown; assigning the same sample again does
                // nothing. The value is stored only when a layout view exists, and Init creates
                // one during construction.
                if ((layoutView != null) && (value != previewSample))
                {
                    previewSample = value;

                    layoutView.Preview(previewSample, 0);
                }

                return;
            }
        }

        /// <summary>
        /// Initialises the parameters of the control.
        /// </summary>
        private void Init()
        {
            // Emptied first because the steps below append to Text. Without this, each Init after
            // a configuration change would add a second copy of the summary.
            richTextBoxDescription.Text = "";
            layoutView = new Welteria.LandaTor.Export.UI.ExportLayoutPreview(exportConfiguration.Layout);
            layoutView.Dock = DockStyle.Fill;
            // A new layout view is shown the sample already previewed, if any.
            if (previewSample != null)
                layoutView.Preview(previewSample, 0);

            // Clearing drops the layout view made by the previous Init, so the panel holds only
            // the one for the current configuration.
            panelPlaceholderLayout.Controls.Clear();
            panelPlaceholderLayout.Controls.Add(layoutView);

            // Each present setting adds one line, in this order: framerate, gap handling, video
            // compression, audio compression, file format. Absent settings are skipped, so a
            // configuration with only a file format yields a single line.
            if (exportConfiguration.TimingOptions != null)
            {
                richTextBoxDescription.Text =
                    richTextBoxDescription.Text +
                    ExportTimingOptions.Describe(exportConfiguration.TimingOptions.Framerate) +
                    Environment.NewLine;

                richTextBoxDescription.Text =
                    richTextBoxDescription.Text +
                    ExportTimingOptions.Describe(exportConfiguration.TimingOptions.GapHandling) +
                    Environment.NewLine;
            }

            if (exportConfiguration.VideoCompression != null)
            {
                richTextBoxDescription.Text =
                    richTextBoxDescription.Text +
                    exportConfiguration.VideoCompression.CompressionFormat.Description +
                    Environment.NewLine;
            }

            if (exportConfiguration.AudioCompression != null)
            {
                richTextBoxDescription.Text =
                    richTextBoxDescription.Text +
                    exportConfiguration.AudioCompression.CompressionFormat.Description +
                    Environment.NewLine;
            }

            if (exportConfiguration.FileFormat != null)
            {
                richTextBoxDescription.Text =
                    richTextBoxDescription.Text +
                    exportConfiguration.FileFormat.Description +
                    Environment.NewLine;
            }

            // Selecting all the text turns every line into a bullet at once; the selection is then
            // cleared so nothing stays highlighted.
            richTextBoxDescription.SelectAll();
            richTextBoxDescription.SelectionBullet = true;
            richTextBoxDescription.DeselectAll();
        }

        public ExportConfiguration ExportConfiguration
        {
            get
            {
                return exportConfiguration;
            }

            set
            {
                // Rebuilds only when a different configuration is assigned, as compared with !=.
                if (exportConfiguration != value)
                {
                    exportConfiguration = value;
                    Init();
                }
            }
        }
    }
}
