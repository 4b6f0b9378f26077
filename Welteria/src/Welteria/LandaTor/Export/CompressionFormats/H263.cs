/*
 * Describes an H.263 video export format with the short name "h263p". The stored Type string must
 * be "H263", the class name, not the value of Name.
 */
using Welteria.CCTVModel;
using System.Reflection;

namespace Welteria.LandaTor.Export.CompressionFormats
{
  /// <summary>
  /// H.263 compressed
  /// </summary>
  [Obfuscation(Feature = "rename", Exclude = true)]
  public class H263 : IExportCompressionFormat
  {
    #region IExportCompression Members
    public string Name
    {
      get { return "h263p"; }
    }
    public StreamType StreamType
    {
      get { return StreamType.Video; }
    }
    public string Description
    {
      get { return "MPEG4 Part 2 (H.263+)"; }
    }
    #endregion
  }
}
