using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using LandaTorDecoders;

namespace Welteria.CCTVModel
{
    /// <summary>
    /// The decoders in use: the engine's plug-ins less those the block list names. The export block
    /// list keeps decoders in use but takes export away from them (DecoderInfo.AllowsExport).
    /// Each list (a file path or URL) holds one decoder name or component id per line; a list that
    /// is not there blocks nothing.
    /// </summary>
    public class DecoderCollection
    {
        /// <param name="decoders">Every caller passes null: the decoders are the engine's plug-ins.</param>
        public DecoderCollection(DecoderInfo[] decoders, string blocklistUrl, string exportBlocklistUrl)
        {
            HashSet<string> blocked = ReadList(blocklistUrl);
            HashSet<string> exportBlocked = ReadList(exportBlocklistUrl);
            List<DecoderInfo> list = new List<DecoderInfo>();
            foreach (PluginDescription plugin in DecoderEngine.Plugins)
            {
                list.Add(new DecoderInfo(plugin, Names(plugin.Name, plugin.ComponentId).Any(exportBlocked.Contains)));
            }
            this.decoders = list.Where(d => !Names(d.Name, d.ComponentId).Any(blocked.Contains)).ToArray();
        }

        private static IEnumerable<string> Names(string name, Guid componentId)
        {
            return new string[] { name, componentId.ToString() };
        }

        private static HashSet<string> ReadList(string url)
        {
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (String.IsNullOrEmpty(url))
                return names;
            try
            {
                Uri uri;
                string text;
                if (Uri.TryCreate(url, UriKind.Absolute, out uri) && !uri.IsFile)
                {
                    using (WebClient client = new WebClient())
                        text = client.DownloadString(uri);
                }
                else
                {
                    // A bare file name (the configured default) lies beside the program.
                    text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, url));
                }
                foreach (string line in text.Split('\r', '\n'))
                {
                    if (line.Trim().Length > 0)
                        names.Add(line.Trim().Trim('{', '}'));
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine(LogLevel.Info, "DecoderCollection > no decoder list {0}: {1}", url, ex.Message);
            }
            return names;
        }

        public DecoderInfo[] Decoders
        {
            get { return decoders; }
        }

        /// <summary>
        /// The decoder of that name, or DecoderInfo.Unknown (auto-detect) when there is none.
        /// </summary>
        public DecoderInfo FindDecoder(string name)
        {
            return decoders.FirstOrDefault(d => d.Name == name) ?? DecoderInfo.Unknown;
        }

        /// <summary>
        /// The decoder's place in Decoders, or -1.
        /// </summary>
        public int GetIndex(DecoderInfo decoderInfo)
        {
            return Array.IndexOf(decoders, decoderInfo);
        }

        /// <summary>
        /// The decoders to try on a file: those that name its extension, then the generic ones;
        /// never those that prohibit auto-detect.
        /// </summary>
        public DecoderInfo[] GetAutoDetectDecoders(string path)
        {
            string extension = Path.GetExtension(path ?? "");
            IEnumerable<DecoderInfo> candidates = decoders.Where(d => !d.ProhibitAutodetect);
            return candidates.Where(d => !d.IsGeneric && d.FileExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
                .Concat(candidates.Where(d => d.IsGeneric)).ToArray();
        }

        private readonly DecoderInfo[] decoders;
    }
}
