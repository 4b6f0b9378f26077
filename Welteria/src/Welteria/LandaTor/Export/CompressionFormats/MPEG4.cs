/*
 * Describes MPEG-4 part 2 video export with short name "mpeg4". It is created by reflection when
 * ExportCompression.Type is set to the class name "MPEG4".
 */
using Welteria.CCTVModel;
using System.Reflection;

namespace Welteria.LandaTor.Export.CompressionFormats
{
  [Obfuscation(Feature = "rename", Exclude = true)]
  public class MPEG4 : IExportCompressionFormat
  {
    #region IExportCompression Members
    public string Name
    {
      get { return "mpeg4"; }
    }
    public StreamType StreamType
    {
      get { return StreamType.Video; }
    }
    public string Description
    {
      get { return "MPEG-4 (part 2)"; }
    }
    #endregion
  }
}
