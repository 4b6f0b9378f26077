/*
 * Describes uncompressed PCM audio export with short name "pcm_s16le". The stored Type value is
 * the class name "PCM", not Name, when ExportCompression.Type creates it.
 */
using Welteria.CCTVModel;
using System.Reflection;

namespace Welteria.LandaTor.Export.CompressionFormats
{
  [Obfuscation(Feature = "rename", Exclude = true)]
  public class PCM : IExportCompressionFormat
  {
    #region IExportCompression Members

    public string Name
    {
      get { return "pcm_s16le"; }
    }

    public StreamType StreamType
    {
      get { return StreamType.Audio; }
    }

    public string Description
    {
      get { return "Uncompressed PCM (WAV) format"; }
    }

    #endregion
  }
}
