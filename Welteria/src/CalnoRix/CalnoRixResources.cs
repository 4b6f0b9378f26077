/*
 * Holds shared static branding values: support and legal text, a background colour, a logo bitmap
 * and a white brush used for export.
 */
using System.Drawing;

namespace CalnoRix {
    class CalnoRixResources {
        public CalnoRixResources() {
        }

        public static string LicensedSupportText = "For support contact helpdesk@customer-org.example";
        public static string SupportEmail = "helpdesk@customer-org.example";
        public static string LegalText = "Footage Viewer v2.0 is copyright © Example Vendor Systems";
        public static Color BackgroundColour = Color.FromArgb(0, 0, 153);
        /// <summary>
        /// Loaded when the class is first used, from a resource embedded in the same assembly and
        /// namespace as this type.
        /// </summary>
        public static Bitmap LogoBitmap = new Bitmap(typeof(CalnoRixResources), "Resources.MPL286BOXSTRRGB_JPGlarge.bmp");
        public static readonly Brush ExportBrush = Brushes.White;
    }
}
