using System.Runtime.Serialization;

namespace Welteria.LandaTor.Export
{
    /// <summary>
    /// ExportEngine establish a handful of different engine types that the Export code segment
    /// can support. This also acts as a codec name to engine translation.
    /// </summary>
    [DataContractAttribute()]
    [System.Reflection.Obfuscation(Feature = "rename", Exclude = true)]
    public enum ExportEngine
    {
        /// <summary>
        /// A null no action required on export, we don't get to export again.
        /// </summary>
        Unknown,
        /// <summary>
        /// The DVD Export Engine.
        /// </summary>
        DVD,
        /// <summary>
        /// FFMPEG export engine, using the export from RWD calls into siraffmpeg.  This supports MJPEG, 264
        /// and 265 export onwards.
        /// </summary>
        FFMPEG,
        /// <summary>
        /// File set export engine, which is a block copy of the asset (possibly from within a fileset) to a
        /// cd or dvd.
        /// </summary>
        FILESET,
        /// <summary>
        /// Encoder server export engine, using the export web services.  This supports audio synchronised mjpeg, 264
        /// and 265 export onwards.
        /// </summary>
        ENCODERSERVER
    }
}
