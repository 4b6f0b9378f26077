/*
 * Describes H.264 video export with short name "h264". ExportCompression.Type instantiates it by
 * reflection from the class name "H264", so the class must stay in this namespace.
 */
using Welteria.CCTVModel;
using System.Reflection;

namespace Welteria.LandaTor.Export.CompressionFormats
{
  /// <summary>
  /// H.264 (MPEG4 Part 10 AVCHD)
  /// </summary>
  [Obfuscation(Feature="rename", Exclude=true)]
  public class H264 : IExportCompressionFormat
  {
    #region IExportCompression Members
    public string Name
    {
      get { return "h264"; }
    }
    public StreamType StreamType
    {
      get { return StreamType.Video; }
    }
    public string Description
    {
      get { return "MPEG4 Part 10 AVCHD (H.264)"; }
    }
    #endregion
  }
}
