using System.Reflection;

namespace Welteria.LandaTor.Export.FileFormats
{
    /// <summary>
    /// Provides supporting details for ISO file format.
    /// </summary>
    [Obfuscation(Feature = "rename", Exclude = true)]
    public class ISO : IExportFileFormat
    {
        #region IExportFileFormat Members

        /// <summary>
        /// Gets the name that distinguishes the file format.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            // Name that identifies the disc image format.
            get { return "ISO"; }
        }

        /// <summary>
        /// Gets the permitted extensions.
        /// </summary>
        /// <value>
        /// The permitted extensions.
        /// </value>
        public string PermittedExtension
        {
            // Extension used for disc image files, given without the dot.
            get { return "iso"; }
        }
        /// <summary>
        /// Provides a detailed description for the 
        /// export file format.
        /// </summary>
        /// <value>
        /// The detailed description.
        /// </value>
        public string Description
        {
            // Text shown to the user for this format.
            get { return "ISO9660 .iso file"; }
        }

        #endregion
    }
}
