using System.Reflection;

namespace Welteria.LandaTor.Export.FileFormats
{
    /// <summary>
    /// Provides supporting details for BURN file format.
    /// </summary>
    [Obfuscation(Feature = "rename", Exclude = true)]
    public class BURN : IExportFileFormat
    {
        #region IExportFileFormat Members

        /// <summary>
        /// Gets the Name that distinguishes the file format.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            // Distinguishes this format from the others. It is upper case, unlike the file-based
            // formats.
            get { return "BURN"; }
        }

        /// <summary>
        /// Gets the permitted extension.
        /// </summary>
        /// <value>
        /// The permitted extension.
        /// </value>
        public string PermittedExtension
        {
            // Null because burning to a DVD writes no file, so no extension applies.
            get { return null; }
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
            // Text shown to the user when picking this export target.
            get { return "Burn direct to blank DVD"; }
        }

        #endregion



    }
}
