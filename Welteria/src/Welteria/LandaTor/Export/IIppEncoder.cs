namespace Welteria.LandaTor.Export
{
    /// <summary>
    /// A native encoder instance (see IppEncoder); DVDExporter creates one up front so that a
    /// missing encoder library shows when the exporter is made.
    /// </summary>
    interface IIppEncoder
    {
    }
}
