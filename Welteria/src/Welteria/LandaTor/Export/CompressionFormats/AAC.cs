/*
 * Describes the AAC audio export format. Name supplies the short name "aac" and StreamType marks
 * it as audio. ExportCompression.Type creates this class by its exact class name, so renaming it
 * breaks stored settings.
 */
using System.Reflection;
using Welteria.CCTVModel;

namespace Welteria.LandaTor.Export.CompressionFormats
{
  /// <summary>
  /// Advanced Audio Compression
  /// </summary>
  [Obfuscation(Feature = "rename", Exclude = true)]
  public class AAC : IExportCompressionFormat
  {
    #region IExportCompression Members
    public string Name
    {
      get { return "aac"; }
    }
    public StreamType StreamType
    {
      get { return StreamType.Audio; }
    }
    public string Description
    {
      get { return "Advanced Audio Compression (AAC)"; }
    }
    #endregion
  }
}
