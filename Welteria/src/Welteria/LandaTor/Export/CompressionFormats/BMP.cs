/*
 * Describes uncompressed bitmap video export under the short name "bmp". ExportCompression.Type
 * finds this class by its exact class name within this namespace and assembly, so keep the name.
 */
using Welteria.CCTVModel;
using System.Reflection;

namespace Welteria.LandaTor.Export.CompressionFormats
{
  /// <summary>
  /// Uncompressed bitmap
  /// </summary>
  [Obfuscation(Feature = "rename", Exclude = true)]
  public class BMP : IExportCompressionFormat
  {
    #region IExportCompression Members
    public string Name
    {
      get { return "bmp"; }
    }
    public StreamType StreamType
    {
      get { return StreamType.Video; }
    }
    public string Description
    {
      get { return "Uncompressed bitmap"; }
    }
    #endregion
  }
}
