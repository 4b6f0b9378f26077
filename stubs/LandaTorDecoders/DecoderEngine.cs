// Stand-in for the native decoder engine LandaTorDecoders.dll and its plug-ins, which sit behind
// Welteria.CCTVModel.LandaTorDecodersInterface. The engine is proprietary and decodes CCTV
// formats; this stand-in serves one plug-in for ordinary video files and hands every request on to
// Debian's ffprobe (streams, frame timestamps) and ffmpeg (one RGB frame or one block of PCM audio
// at a time, decoded when asked for).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace LandaTorDecoders
{
    /// <summary>
    /// What the engine tells about one of its plug-ins.
    /// </summary>
    internal sealed class PluginDescription
    {
        internal Guid ComponentId;
        internal string Name;
        internal int VersionMajor;
        internal int VersionMinor;
        internal string[] FileExtensions;
        internal string[] SearchRules;
        internal bool IsGeneric;
        internal bool AllowsExport;
    }

    internal static class DecoderEngine
    {
        static PluginDescription[] plugins;
        static Logger.LoggingCallback log;

        /// <summary>
        /// Starts the engine. Without plug-ins (safe mode) it serves an empty list.
        /// </summary>
        internal static void Initialise(bool loadPlugins, Logger.LoggingCallback logCallback)
        {
            log = logCallback;
            List<PluginDescription> list = new List<PluginDescription>();
            if (loadPlugins)
            {
                string[] extensions = { ".avi", ".mp4", ".mkv", ".mov", ".mpg", ".ts", ".wmv", ".asf" };
                list.Add(new PluginDescription
                {
                    ComponentId = new Guid("6d1f4c2a-3b8e-4f0a-9c71-2e5d8a0b4f13"),
                    Name = "Generic video file (FFmpeg)",
                    VersionMajor = 1,
                    VersionMinor = 0,
                    FileExtensions = extensions,
                    SearchRules = extensions.Select(e => "<name:c>" + e).ToArray(),
                    IsGeneric = true,
                    AllowsExport = true,
                });
            }
            plugins = list.ToArray();
            Log(4, "LandaTorDecoders (ffmpeg stand-in) started with " + plugins.Length + " plug-in(s)");
        }

        internal static void Shutdown()
        {
            plugins = null;
        }

        internal static PluginDescription[] Plugins
        {
            get { return plugins ?? new PluginDescription[0]; }
        }

        internal static void Log(int level, string message)
        {
            Logger.LoggingCallback callback = log;
            if (callback != null)
                callback(level, message);
        }

        /// <summary>
        /// Runs ffprobe or ffmpeg and returns its standard output, or null when it fails.
        /// </summary>
        internal static byte[] Run(string tool, string arguments)
        {
            ProcessStartInfo psi = new ProcessStartInfo(tool, arguments);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.CreateNoWindow = true;
            using (Process p = Process.Start(psi))
            {
                System.Threading.Tasks.Task<string> error = p.StandardError.ReadToEndAsync();
                MemoryStream output = new MemoryStream();
                p.StandardOutput.BaseStream.CopyTo(output);
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    Log(9, tool + " " + arguments + " failed: " + error.Result.Trim());
                    return null;
                }
                return output.ToArray();
            }
        }

        internal static string Quote(string path)
        {
            return "\"" + path.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        internal static string Seconds(double seconds)
        {
            return seconds.ToString("0.######", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// An opened file: its streams as ffprobe lists them.
    /// </summary>
    internal sealed class MediaFile
    {
        internal string Path;
        internal string FormatName;
        internal double StartTime;
        internal double Duration;
        /// <summary>The creation_time tag, if the file has one.</summary>
        internal DateTime? CreationTime;
        internal MediaStream[] Streams;

        /// <summary>
        /// Null when ffprobe cannot read the file or it holds no video or audio stream.
        /// </summary>
        internal static MediaFile Probe(string path)
        {
            if (!File.Exists(path))
                return null;
            byte[] output = DecoderEngine.Run("ffprobe", "-v error -show_entries " +
                "stream=index,codec_type,width,height,sample_rate,channels:format=format_name,start_time,duration:format_tags=creation_time " +
                "-of compact " + DecoderEngine.Quote(path));
            if (output == null)
                return null;

            MediaFile file = new MediaFile();
            file.Path = path;
            List<MediaStream> streams = new List<MediaStream>();
            foreach (string line in System.Text.Encoding.UTF8.GetString(output).Split('\n'))
            {
                Dictionary<string, string> fields = new Dictionary<string, string>();
                foreach (string part in line.Trim().Split('|').Skip(1))
                {
                    int eq = part.IndexOf('=');
                    if (eq > 0)
                        fields[part.Substring(0, eq)] = part.Substring(eq + 1);
                }
                if (line.StartsWith("stream|"))
                {
                    string type = Field(fields, "codec_type");
                    if (type != "video" && type != "audio")
                        continue;
                    MediaStream s = new MediaStream();
                    s.File = file;
                    s.Index = (int)Number(fields, "index");
                    s.IsVideo = type == "video";
                    s.Width = (int)Number(fields, "width");
                    s.Height = (int)Number(fields, "height");
                    s.SampleRate = (int)Number(fields, "sample_rate");
                    s.Channels = (int)Number(fields, "channels");
                    if (s.IsVideo ? (s.Width > 0 && s.Height > 0) : (s.SampleRate > 0 && s.Channels > 0))
                        streams.Add(s);
                }
                else if (line.StartsWith("format|"))
                {
                    file.FormatName = Field(fields, "format_name");
                    file.StartTime = Number(fields, "start_time");
                    file.Duration = Number(fields, "duration");
                    DateTime created;
                    if (DateTime.TryParse(Field(fields, "tag:creation_time"), CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out created))
                        file.CreationTime = created;
                }
            }
            if (streams.Count == 0)
                return null;
            file.Streams = streams.ToArray();
            return file;
        }

        static string Field(Dictionary<string, string> fields, string name)
        {
            string value;
            return fields.TryGetValue(name, out value) ? value : null;
        }

        static double Number(Dictionary<string, string> fields, string name)
        {
            double value;
            return double.TryParse(Field(fields, name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }
    }

    /// <summary>
    /// One video or audio stream of an opened file. Video samples are the frames at the times of
    /// the stream's packets; audio samples are blocks of AudioBlockSeconds.
    /// </summary>
    internal sealed class MediaStream
    {
        internal const double AudioBlockSeconds = 0.5;

        internal MediaFile File;
        internal int Index;
        internal bool IsVideo;
        internal int Width;
        internal int Height;
        internal int SampleRate;
        internal int Channels;
        double[] times;

        /// <summary>
        /// The presentation time of each sample in seconds, in order.
        /// </summary>
        internal double[] Times
        {
            get
            {
                if (times == null)
                    times = IsVideo ? ReadFrameTimes() : BlockTimes();
                return times;
            }
        }

        double[] ReadFrameTimes()
        {
            byte[] output = DecoderEngine.Run("ffprobe", "-v error -select_streams " + Index +
                " -show_entries packet=pts_time -of csv=p=0 " + DecoderEngine.Quote(File.Path));
            if (output == null)
                return new double[0];
            SortedSet<double> list = new SortedSet<double>();
            foreach (string line in System.Text.Encoding.ASCII.GetString(output).Split('\n'))
            {
                double t;
                if (double.TryParse(line.Trim().TrimEnd(','), NumberStyles.Float, CultureInfo.InvariantCulture, out t))
                    list.Add(t);
            }
            return list.ToArray();
        }

        double[] BlockTimes()
        {
            int count = Math.Max(1, (int)Math.Ceiling(File.Duration / AudioBlockSeconds - 1e-6));
            double[] list = new double[count];
            for (int i = 0; i < count; i++)
                list[i] = File.StartTime + i * AudioBlockSeconds;
            return list;
        }

        /// <summary>
        /// Frame number index of Times as 24-bit BGR rows, top row first; null on failure. An
        /// ffmpeg process per stream hands frames on one after another from where it was started,
        /// so stepping forward reads on; any other frame starts it again from that frame.
        /// </summary>
        internal byte[] DecodeVideoFrame(int index)
        {
            lock (this)
            {
                if (index == lastIndex && lastFrame != null)
                    return lastFrame;
                if (decoder == null || index != nextIndex)
                {
                    StopDecoder();
                    // ffmpeg drops the frames before the seek point, so aim a little before the frame.
                    double seek = Math.Max(0, Times[index] - File.StartTime - 0.0005);
                    ProcessStartInfo psi = new ProcessStartInfo("ffmpeg", "-v error -ss " + DecoderEngine.Seconds(seek) +
                        " -i " + DecoderEngine.Quote(File.Path) + " -map 0:" + Index +
                        " -fps_mode passthrough -f rawvideo -pix_fmt bgr24 -");
                    psi.UseShellExecute = false;
                    psi.RedirectStandardOutput = true;
                    psi.RedirectStandardError = false;
                    psi.CreateNoWindow = true;
                    decoder = Process.Start(psi);
                    nextIndex = index;
                }
                byte[] frame = new byte[Width * Height * 3];
                int read = 0, n;
                System.IO.Stream output = decoder.StandardOutput.BaseStream;
                while (read < frame.Length && (n = output.Read(frame, read, frame.Length - read)) > 0)
                    read += n;
                if (read < frame.Length)
                {
                    DecoderEngine.Log(9, "ffmpeg gave no frame " + index + " of stream " + Index + " in " + File.Path);
                    StopDecoder();
                    return null;
                }
                nextIndex = index + 1;
                lastIndex = index;
                lastFrame = frame;
                return frame;
            }
        }

        /// <summary>
        /// Ends the decoding process, if one runs.
        /// </summary>
        internal void StopDecoder()
        {
            lock (this)
            {
                if (decoder != null)
                {
                    try
                    {
                        if (!decoder.HasExited)
                            decoder.Kill();
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    decoder.Dispose();
                    decoder = null;
                }
                lastFrame = null;
                lastIndex = -1;
            }
        }

        Process decoder;
        int nextIndex;
        int lastIndex = -1;
        byte[] lastFrame;

        /// <summary>
        /// Signed 16-bit interleaved PCM from the given time for the given length; null on failure.
        /// </summary>
        internal byte[] DecodeAudio(double time, double seconds)
        {
            double seek = Math.Max(0, time - File.StartTime);
            return DecoderEngine.Run("ffmpeg", "-v error -ss " + DecoderEngine.Seconds(seek) +
                " -i " + DecoderEngine.Quote(File.Path) + " -map 0:" + Index +
                " -t " + DecoderEngine.Seconds(seconds) + " -f s16le -acodec pcm_s16le -");
        }
    }
}
