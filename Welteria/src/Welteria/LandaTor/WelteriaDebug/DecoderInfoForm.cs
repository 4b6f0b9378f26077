/*
 * Fills a single text box, when the form loads, with one fixed-width line per decoder, sorted by
 * name. Each line holds the component id, the collection index, the name, the version, the file
 * extensions and the capabilities, followed by flags that are only printed when unusual.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;


namespace Welteria.LandaTor.WelteriaDebug
{
    internal partial class DecoderInfoForm : Form
    {
        private readonly Welteria.CCTVModel.DecoderCollection decoderCollection;


        public DecoderInfoForm(Welteria.CCTVModel.DecoderCollection decoderCollection)
        {
            this.decoderCollection = decoderCollection;
            InitializeComponent();
        }


        protected override void OnLoad(EventArgs e)
        {
            StringBuilder sb = new StringBuilder();

            // Sorting by name means the index column from GetIndex is not sequential down the
            // list.
            var items = this.decoderCollection.Decoders.OrderBy(d => d.Name);
            foreach (var item in items)
            {
                sb.Append(item.ComponentId + "    ");
                // The "000" format pads the index to three digits, e.g. 7 prints as "007".
                sb.Append(this.decoderCollection.GetIndex(item).ToString("000") + ": ");
                sb.Append(item.Name);
                // Pads names to a 45-character column; a name of 45 characters or more gives pad
                // zero or less, the loop does not run, and the rest of that line shifts right.
                int pad = 45 - item.Name.Length;
                for(int i = 0; i < pad; i++)
                {
                    sb.Append(" ");
                }
                sb.Append("v" + item.VersionMajor + "." + item.VersionMinor + "    ");
                int padSize = 0;
                foreach (var extension in item.FileExtensions)
                {
                    sb.Append(extension + " ");
                    // Each extension counts its length plus the trailing space, e.g. ".avi" and
                    // ".mp4" give padSize 10 and 10 spaces of padding to the 20-character column.
                    padSize += extension.Length + 1;
                }
                pad = 20 - padSize;
                for (int i = 0; i < pad; i++)
                {
                    sb.Append(" ");
                }
                sb.Append("Capabilities: " + item.Capabilities.ToString() + " ");
                // AllowsExport is listed only when false, while the other flags are listed only
                // when true.
                if (!item.AllowsExport)
                {
                    sb.Append("Allow Export: " + item.AllowsExport + "  ");
                }
                if (item.IsGeneric)
                {
                    sb.Append("Is Generic: " + item.IsGeneric + "  ");
                }
                if (item.ProhibitAutodetect)
                {
                    sb.Append("Prohibit Autodetect: " + item.ProhibitAutodetect + " ");
                }
                if (item.ProhibitWizard)
                {
                    sb.Append("Prohibit Wizard: " + item.ProhibitWizard + " ");
                }
                sb.AppendLine();
            }
            this.textBoxDecoderInfo.Text = sb.ToString();
            // The text is set before base.OnLoad, so Load event handlers already see the filled
            // box.
            base.OnLoad(e);
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
