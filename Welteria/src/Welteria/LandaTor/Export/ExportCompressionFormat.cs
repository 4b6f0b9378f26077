/*
 * Data-contract types that store an export's compression settings. Only the format's class name,
 * Type, is serialized. Setting Type recreates the matching IExportCompressionFormat object by
 * reflection. The subclasses add an optional video quality setting or optional audio parameters,
 * each of which is null when unset.
 */
using System;
using System.Runtime.Serialization;
using System.Reflection;

namespace Welteria.LandaTor.Export
{
  [DataContract]
  [Obfuscation(Feature = "rename", Exclude = true)]
  public class ExportCompression
  {
    /// <summary>
    /// Not a data member, so after deserialization it is rebuilt only through the setter of Type.
    /// </summary>
    public IExportCompressionFormat CompressionFormat
    {
      get; set;
    }

    private string compressionFormatType;
    [DataMember(IsRequired = true)]
    public string Type
    {
      get { return compressionFormatType; }
      set
      {
        compressionFormatType = value;
        string exportCompressionAssemblyTypeName = "Welteria.LandaTor.Export.CompressionFormats." + compressionFormatType;
        var assembly = Assembly.GetExecutingAssembly();
        // For example, Type "H264" creates CompressionFormats.H264 from this assembly. The value
        // is the class name, not the format's Name "h264", and a name with no matching class makes
        // CreateInstance throw.
        CompressionFormat = (IExportCompressionFormat)Activator.CreateInstance(assembly.FullName, exportCompressionAssemblyTypeName).Unwrap();
      }
    }
  }

  [DataContract]
  [Obfuscation(Feature = "rename", Exclude = true)]
  public class VideoCompression : ExportCompression
  {
    [DataMember]
    public int? Quality { get; set; }
  }

  [DataContract]
  [Obfuscation(Feature="rename", Exclude=true)]
  public class AudioCompression : ExportCompression
  {
    [DataMember]
    public int? Channels { get; set; }
    [DataMember]
    public int? SampleRate { get; set; }
    [DataMember]
    public int? BitRate { get; set; }
    [DataMember]
    public int? Strict { get; set; }
    [DataMember]
    public int? SampleFormat { get; set; }
  }
}
