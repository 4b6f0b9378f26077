using System.Reflection;

namespace Welteria.LandaTor.Export.FileFormats
{
    /// <summary>
    /// Provides supporting details for AVI file format.
    /// </summary>
    [Obfuscation(Feature = "rename", Exclude = true)]
    public class AVI : IExportFileFormat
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
            // Name used to identify the format. It is also the file extension without a dot.
            get { return "avi"; }
        }

        /// <summary>
        /// Gets the permitted extension.
        /// </summary>
        /// <value>
        /// The permitted extension.
        /// </value>
        public string PermittedExtension
        {
            // Extension given to exported files, without the leading dot.
            get { return "avi"; }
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
            get { return "AVI file"; }
        }

        #endregion
    }
}
