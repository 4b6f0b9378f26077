using System;
using LandaTorDecoders;

namespace Welteria.CCTVModel
{
    [Flags]
    public enum DecoderCapabilities
    {
        None = 0,
        Video = 1,
        Audio = 2,
    }

    /// <summary>
    /// One decoder plug-in of the engine. There is one instance per plug-in in a DecoderCollection
    /// (and the single Unknown, meaning "auto-detect"), so instances compare by reference.
    /// </summary>
    public class DecoderInfo
    {
        public static readonly DecoderInfo Unknown = new DecoderInfo();

        private DecoderInfo()
        {
            Name = "Unknown";
            FileExtensions = new string[0];
        }

        internal DecoderInfo(PluginDescription plugin, bool exportBlocked)
        {
            Name = plugin.Name;
            ComponentId = plugin.ComponentId;
            VersionMajor = plugin.VersionMajor;
            VersionMinor = plugin.VersionMinor;
            FileExtensions = plugin.FileExtensions;
            SearchRules = plugin.SearchRules;
            IsGeneric = plugin.IsGeneric;
            Capabilities = DecoderCapabilities.Video | DecoderCapabilities.Audio;
            AllowsExport = plugin.AllowsExport && !exportBlocked;
        }

        public string Name { get; private set; }
        public Guid ComponentId { get; private set; }
        public int VersionMajor { get; private set; }
        public int VersionMinor { get; private set; }
        public string[] FileExtensions { get; private set; }
        public DecoderCapabilities Capabilities { get; private set; }
        /// <summary>False when the plug-in does not export, or the export block list names it.</summary>
        public bool AllowsExport { get; private set; }
        /// <summary>A decoder for any file of its kind rather than for one recorder's files.</summary>
        public bool IsGeneric { get; private set; }
        public bool ProhibitAutodetect { get; private set; }
        public bool ProhibitWizard { get; private set; }
        /// <summary>The open-video wizard's rules for finding this decoder's files.</summary>
        public string[] SearchRules { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
