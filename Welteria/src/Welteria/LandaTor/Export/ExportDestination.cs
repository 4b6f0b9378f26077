/*
 * Immutable description of an export target: its destination kind, staging path and WelteriaPath,
 * plus an opaque device id for devices only. The static Unknown instance is built once with null
 * paths and the Unknown kind.
 */
using Welteria.Utils;

namespace Welteria.LandaTor.Export
{
  public class ExportDestination
  {
    static ExportDestination()
    {
      // Public property: Represents an unknown export destination.
      Unknown = new ExportDestination(null, null, null, ExportDestinationType.Unknown);
    }
    public ExportDestination(string stagingPath, string basePath, string keyFilename, ExportDestinationType destinationType)
    {
      // Base path and key filename are joined with a backslash, so "D:\Export" and "case.avi"
      // become "D:\Export\case.avi". For Unknown, both are null and the result is just "\".
      WelteriaPath = new WelteriaPath(basePath + @"\" + keyFilename);
      StagingPath = stagingPath;
      DestinationType = destinationType;
      DeviceID = null;
    }
    /// <summary>
    /// Always produces a Device destination, with the ISO filename used as the path.
    /// </summary>
    public ExportDestination(object deviceID, string stagingPath, string isoFilename)
    {
      DestinationType = ExportDestinationType.Device;
      DeviceID = deviceID;
      StagingPath = stagingPath;
      WelteriaPath = new WelteriaPath(isoFilename);
    }
    public enum ExportDestinationType
    {
      Unknown,
      File,
      Folder,
      Device,
      NetworkService
    }
    public static ExportDestination Unknown { get; private set; }
    public ExportDestinationType DestinationType { get; private set; }
    public object DeviceID { get; private set; }
    public WelteriaPath WelteriaPath { get; private set; }
    public string StagingPath { get; private set; }
  }
}
