/*
 * Defines export settings that round-trip through data-contract and JSON serialization.
 * ExportTimingOptions holds a frame-rate choice and a gap-handling choice. Its static Describe
 * methods give user-facing text, and private string members store each enum by name and parse it
 * back on load. ExportConfiguration bundles a name, engine, layout, compression settings, timing
 * options and two file formats. Each format is stored as its class's short name and recreated on
 * load by reflection from the FileFormats namespace of the executing assembly.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Welteria.LandaTor.Export
{
    [DataContract]
    [Obfuscation(Feature = "rename", Exclude = true)]
    public class ExportTimingOptions
    {
        public  enum ExportFramerate { Native, Fixed25Fps, Fixed29Fps }
        public enum ExportGapHandling { MaintainGaps, ReplaceGaps }

        /// <summary>
        /// Throws ArgumentException for any value outside the three named members, such as an int
        /// cast to the enum; the gap-handling overload below does the same.
        /// </summary>
        public static string Describe (ExportFramerate framerate)
        {
            switch (framerate)
            {
                case ExportFramerate.Fixed25Fps:
                    return "Duplicate and re-time frames as needed to achieve fixed 25fps video playback.";
                case ExportFramerate.Fixed29Fps:
                    return "Duplicate and re-time frames as needed to achieve fixed 29.97fps video playback.";
                case ExportFramerate.Native:
                    return "Maintain native frame timing during playback.";
                default:
                    throw new ArgumentException();
            }
        }

        public static string Describe(ExportGapHandling gapHandling)
        {
            switch (gapHandling)
            {
                case ExportGapHandling.MaintainGaps:
                    return "Long sections of absent video are kept intact.";
                case ExportGapHandling.ReplaceGaps:
                    return "Long sections of absent video are replaced with a short blank frame.";
                default:
                    throw new ArgumentException();
            }
        }

        public ExportTimingOptions(ExportFramerate frameRate, ExportGapHandling gapHandling)
        {
            this.Framerate = frameRate;
            this.GapHandling = gapHandling;
        }

        /// <summary>
        /// Both this enum property and the private string below are data members, so the frame rate
        /// is written twice: once as the enum and once as its name.
        /// </summary>
        [DataMember]
        public ExportFramerate Framerate { get; private set; }

        [DataMember]
        private string framerate
        {
            get { return Framerate.ToString(); }
            // Enum.TryParse here is case-sensitive and also accepts a numeric string, so "1" loads
            // as Fixed25Fps. A null or unknown name throws ExportConfigurationException rather
            // than keeping a default.
            set
            {
                ExportFramerate parsed;
                if (Enum.TryParse(value, out parsed))
                {
                    Framerate = parsed;
                }
                else
                {
                    throw new ExportConfigurationException("Could not parse ExportFramerate member");
                }
            }
        }
       
        /// <summary>
        /// Not a data member itself; gap handling is persisted only through the string form below.
        /// </summary>
        public ExportGapHandling GapHandling { get; private set; }

        [DataMember]
        string gapHandling
        {
            get { return GapHandling.ToString(); }
            set
            {
                ExportGapHandling parsed;
                if (Enum.TryParse(value, out parsed))
                {
                    GapHandling = parsed;
                }
                else
                {
                    throw new ExportConfigurationException("Could not parse ExportGapHandling member");
                }
            }
        }        
    }

    [DataContract]
    [Obfuscation(Feature = "rename", Exclude = true)]
    public class ExportConfiguration
    {
        /// <summary>
        /// Optional member, so a saved configuration without timing options loads with this left
        /// null.
        /// </summary>
        [DataMember(IsRequired = false)]
        ExportTimingOptions timingOptions;

        /// <summary>
        /// The constructor does not set dataDumpFormat; it is filled only through DataDumpFormat or
        /// by loading dataDumpFormatType.
        /// </summary>
        IExportFileFormat dataDumpFormat;
        IExportFileFormat fileFormat;

        public ExportConfiguration(string name, ExportEngine engine, ExportLayout layout,
            ExportTimingOptions timingOptions, IExportFileFormat fileFormat,
            VideoCompression videoCompression, AudioCompression audioCompression)
        {
            this.Engine = engine;
            this.Name = name;
            this.Layout = layout;
            this.timingOptions = timingOptions;
            this.fileFormat = fileFormat;
            this.VideoCompression = videoCompression;
            this.AudioCompression = audioCompression;
        }

        [DataMember(IsRequired = true)]
        public string Name { get; private set; }

        [DataMember(IsRequired = true)]
        public ExportEngine Engine { get; private set; }

        [DataMember(IsRequired = false)]
        public ExportLayout Layout { get; set; }

        [DataMember(IsRequired = false)]
        string dataDumpFormatType
        {
            // Stores only the class's short name, so a format round-trips only if its class lives
            // in the FileFormats namespace of this assembly. A null format is stored as null.
            get
            {
                if (dataDumpFormat == null)
                {
                    return null;
                }

                return dataDumpFormat.GetType().Name;
            }
            // On load the short name is prefixed with the FileFormats namespace and instantiated
            // through its parameterless constructor. For example, "MOV" becomes
            // Welteria.LandaTor.Export.FileFormats.MOV and yields a new MOV. A null name, or a
            // format already set, leaves the field as it is, and a name with no matching class
            // makes Activator.CreateInstance throw.
            set
            {
                if (dataDumpFormat == null && value != null)
                {
                    string className = "Welteria.LandaTor.Export.FileFormats." + value;
                    dataDumpFormat = (IExportFileFormat)Activator.CreateInstance(
                        Assembly.GetExecutingAssembly().FullName,
                        // Use namespace qualification to get the specified class.
                        className).Unwrap();
                }
            }
        }

        [DataMember(IsRequired = false)]
        string fileFormatType
        {
            get
            {
                if (fileFormat == null)
                {
                    return null;
                }
                return fileFormat.GetType().Name;
            }
            set
            {
                // Same rules as dataDumpFormatType: a null name or an existing format leaves the
                // field unchanged.
                if (fileFormat == null && value != null)
                {
                    string className = "Welteria.LandaTor.Export.FileFormats." + value;
                    fileFormat = (IExportFileFormat)Activator.CreateInstance(
                        Assembly.GetExecutingAssembly().FullName,
                        className).Unwrap();
                }
            }
        }

        /// <summary>
        /// Required by both serializers: Newtonsoft rejects JSON lacking this property, and the
        /// data-contract serializers reject input missing it.
        /// </summary>
        [DataMember(IsRequired = true)]
        [JsonProperty(Required = Required.Always)]
        public VideoCompression VideoCompression { get; private set; }

        [DataMember(IsRequired = true)]
        public AudioCompression AudioCompression { get; private set; }

        public ExportTimingOptions TimingOptions
        {
            get { return timingOptions; }
            set { timingOptions = value; }
        }

        public IExportFileFormat FileFormat
        {
            get { return fileFormat; }
            set { fileFormat = value; }
        }

        public IExportFileFormat DataDumpFormat
        {
            get { return dataDumpFormat; }
            set { dataDumpFormat = value; }
        }            
    }
}
