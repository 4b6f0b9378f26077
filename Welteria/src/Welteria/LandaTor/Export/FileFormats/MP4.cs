using System.Reflection;

namespace Welteria.LandaTor.Export.FileFormats
{
    /// <summary>
    /// Provides supporting details for MP4 file format.
    /// </summary>
    [Obfuscation(Feature = "rename", Exclude = true)]
    public class MP4 : IExportFileFormat
    {
        #region IExportFileFormat Members

        /// <summary>
        /// Gets the name that distinguishes the file format.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            // Name that identifies this format in lower case.
            get { return "mp4"; }
        }

        /// <summary>
        /// Gets the permitted extension.
        /// </summary>
        /// <value>
        /// The permitted extension.
        /// </value>
        public string PermittedExtension
        {
            // Extension used for MP4 output files, given without the dot.
            get { return "mp4"; }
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
            get { return "ISO MP4 format"; }
        }


        #endregion
    }
}
