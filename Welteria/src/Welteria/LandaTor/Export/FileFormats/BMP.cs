using System.Reflection;

namespace Welteria.LandaTor.Export.FileFormats
{
    /// <summary>
    /// Provides supporting details for Bitmap file format.
    /// </summary>
    [Obfuscation(Feature = "rename", Exclude = true)]
    public class BMP : IExportFileFormat
    {
        #region IExportFileFormat Members

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            // Name used to identify the bitmap format.
            get { return "bmp"; }
        }

        /// <summary>
        /// Gets the permitted extensions.
        /// </summary>
        /// <value>
        /// The permitted extensions.
        /// </value>
        public string PermittedExtension
        {
            // Extension for bitmap image files, given without the leading dot.
            get { return "bmp"; }
        }
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description
        {
            // Text shown to the user for this format.
            get { return "Bitmap file"; }
        }

        #endregion
    }
}
