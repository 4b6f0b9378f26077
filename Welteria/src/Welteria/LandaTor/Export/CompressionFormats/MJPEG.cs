/*
 * Describes motion JPEG video export with short name "mjpeg". Stored configurations refer to it by
 * the class name "MJPEG", which ExportCompression.Type resolves by reflection in this assembly.
 */
using Welteria.CCTVModel;
using System.Reflection;

namespace Welteria.LandaTor.Export.CompressionFormats
{
  /// <summary>
  /// MJPEG (motion JPEG)
  /// </summary>
  [Obfuscation(Feature = "rename", Exclude = true)]
  public class MJPEG : IExportCompressionFormat
  {
    #region IExportCompression Members
    public string Name
    {
      get { return "mjpeg"; }
    }
    public StreamType StreamType
    {
      get { return StreamType.Video; }
    }
    public string Description
    {
      get { return "High quality JPEG compression"; }
    }
    #endregion
  }
}
