using System.Reflection;

namespace Welteria.LandaTor.Export.FileFormats
{
    /// <summary>
    /// Provides supporting details for CSV file format.
    /// </summary>
    [Obfuscation(Feature = "rename", Exclude = true)]
    public class CSV : IExportFileFormat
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
            // Name used to identify the format of the timing data sheet.
            get { return "csv"; }
        }

        /// <summary>
        /// Gets the permitted extensions.
        /// </summary>
        /// <value>
        /// The permitted extensions.
        /// </value>
        public string PermittedExtension
        {
            // The data sheet file name is built from this extension.
            get { return "csv"; }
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
            get { return "Comma delimited file"; }
        }

        #endregion

      
    }
}
