/*
 * Describes uncompressed pixmap image export with short name "ppm". ExportCompression.Type
 * instantiates it from the class name "PPM" found in this namespace and assembly.
 */
using Welteria.CCTVModel;
using System.Reflection;

namespace Welteria.LandaTor.Export.CompressionFormats
{
  [Obfuscation(Feature = "rename", Exclude = true)]
  public class PPM : IExportCompressionFormat
  {
    #region IExportCompression Members

    public string Name
    {
      get { return "ppm"; }
    }
    public StreamType StreamType
    {
      get { return StreamType.Video; }
    }
    public string Description
    {
      get { return "Uncompressed pixmap images"; }
    }

    #endregion
  }
}
