/*
 * Describes an audio export format whose short name is "mp2". ExportCompression.Type builds it
 * from the class name "MP2", so the class name and namespace must stay fixed.
 */
using Welteria.CCTVModel;
using System.Reflection;

namespace Welteria.LandaTor.Export.CompressionFormats
{
  [Obfuscation(Feature = "rename", Exclude = true)]
  public class MP2 : IExportCompressionFormat
  {
    #region IExportCompression Members

    public string Name
    {
      get { return "mp2"; }
    }
    
    public StreamType StreamType
    {
      get { return StreamType.Audio; }
    }

    public string Description
    {
      get { return "MPEG2 Layer 3 (MP3) audio compression"; }
    }
    #endregion
  }
}
