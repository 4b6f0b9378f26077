using Welteria.CCTVModel;

namespace Welteria.LandaTor.Export
{
    /// <summary>
    /// Interface definition to handle different types of export compression engines.
    /// </summary>
    public interface IExportCompressionFormat
    {
        string Name { get; }

        string Description { get; }

        /// <summary>
        /// The stream type lets callers match a format to the streams it can encode.
        /// </summary>
        StreamType StreamType { get; }
    }
}
