namespace Welteria.LandaTor.Export
{
    /// <summary>
    /// Interface definition to handle different types of export file formats.
    /// </summary>
    public interface IExportFileFormat
    {
        string Name { get; }

        /// <summary>
        /// The extension an output file is expected to use for this format.
        /// </summary>
        string PermittedExtension { get; }

        string Description { get; }
    }
}
