/*
 * Holds the application's shared branding and message values as public static fields: logo
 * bitmaps, colours, support and legal texts, decoder warnings and an export brush. Any code can
 * read or replace these fields, and readers see whatever value is current when they access them.
 * SupportText is the only computed member, and it picks its text from the license state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EvmeMex;      //WelteriaCore.dll

namespace Welteria.LandaTor
{
    public class SyreNoResources
    {
        /// <summary>
        /// All three logos start as null and nothing here loads them, so callers must handle null
        /// until the logos are assigned.
        /// </summary>
        public static Bitmap WelteriaLogoBitmap = null;
        public static Bitmap CustomLogoBitmap = null;
        public static Bitmap UnlicensedLogoBitmap = null;

        public static Color BackgroundColour = Color.FromArgb (0, 103, 166);
        public static Color ForegroundColour = Color.FromArgb (255, 255, 255);

        public static Color UnlicensedBackgroundColor = Color.FromArgb (000, 103, 166);
        /// <summary>
        /// SupportText returns this when licensed; it starts empty.
        /// </summary>
        public static string LicensedSupportText = "";
        public static string UnlicensedText1 = "This copy of LandaTor is not licensed for the computer on which it is installed.";
        public static string UnlicensedText2 = "If you find it useful and want to continue using it please contact support@videoviewer.example";
        public static string SupportEmail = "support@videoviewer.example";
        public static string LegalText = "LandaTor is copyright © Welteria";

        /// <summary>
        /// The license state is checked on every read. The unlicensed branch returns its own
        /// literal instead of joining UnlicensedText1 and UnlicensedText2, so editing those fields
        /// leaves this text unchanged.
        /// </summary>
        public static string SupportText {
            get {
                if (!LicenseManager.IsLicensed)
                    return "This copy of LandaTor is not licenced for the computer on which it is installed. If you find it useful and want to continue using it please contact support@videoviewer.example";
                else
                    return LicensedSupportText;
            }
        }



        /// <summary>
        /// Environment.NewLine puts each sentence on its own line.
        /// </summary>
        internal static readonly string GenericWarning = "Warning: Could not decode file using manufacturer-specific decoder. " +
            Environment.NewLine + "Using generic image-format decoder instead." + Environment.NewLine + "Frame time stamps and camera names and numbers will not be decoded.";
        internal static readonly string ShortGenericWarning = "Camera information and frame times will not be decoded. " +
            Environment.NewLine + "See video summary window for more information.";

        public static string FailedToLoadText = "That video file could not be opened.";
        /// <summary>
        /// Brushes.Black is a shared system brush, so callers must not dispose it.
        /// </summary>
        public static Brush ExportBrush = Brushes.Black;
    }
}
