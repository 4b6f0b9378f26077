using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FFMpegNet.AVCodec;
using FFMpegNet.AVFormat;
using FFMpegNet.AVUtil;
using GarneVan;
using Welteria.CCTVModel;

namespace Welteria.LandaTor.Export.FFMpegExporter
{
    /// <summary>
    /// Writes one file (the destination of its definition, which FFMpegExporter has already
    /// resolved to a file) from at most one video and one audio stream, through the GarneVan
    /// stages: video is laid out, rescaled to the codec's picture, gaps filled as the timing
    /// options ask, retimed and encoded; audio is converted to the codec's sample format and rate,
    /// cut into the codec's frame size and encoded; the multiplexer writes both in time order. The
    /// codecs are the configuration's video and audio compression, the container comes from the
    /// file's extension.
    /// </summary>
    public class FFMpegFileExporter
    {
        private List<string> exportedFilenames = new List<string>();
        private bool cancelled;

        public FFMpegFileExporter(ExportDefinition exportDefinition)
        {
            this.ExportDefinition = exportDefinition;
        }

        protected ExportDefinition ExportDefinition { get; private set; }

        public string[] GetExportedFilenames()
        {
            return this.exportedFilenames.ToArray();
        }

        public TaskResult Begin()
        {
            this.exportedFilenames.Clear();
            this.cancelled = false;
            ExportConfiguration configuration = this.ExportDefinition.Configuration;
            string filename = this.ExportDefinition.Destination.WelteriaPath.FullPath;
            VideoStream videoStream = this.ExportDefinition.Streams.OfType<VideoStream>().FirstOrDefault();
            AudioStream audioStream = this.ExportDefinition.Streams.OfType<AudioStream>().FirstOrDefault();
            if (videoStream == null && audioStream == null)
            {
                return TaskResult.Failed("Nothing to export: no video or audio stream.");
            }

            AVOutputFormat outputFormat = AVOutputFormat.GuessFormat(null, filename, null);
            if (outputFormat == null)
            {
                return TaskResult.Failed("No container is known for " + filename);
            }
            string folder = Path.GetDirectoryName(filename);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            this.OnMessage("Exporting " + Path.GetFileName(filename));
            AVFormatContext formatContext = new AVFormatContext();
            formatContext.SetOutputFormat(outputFormat);
            bool globalHeader = (outputFormat.Flags & OutputFormatFlag.AVFMT_GLOBALHEADER) != 0;

            IPacketSource videoEncoder = null;
            if (videoStream != null)
            {
                AVCodec codec = FindEncoder(configuration.VideoCompression);
                if (codec == null)
                {
                    return TaskResult.Failed("No video encoder for this export configuration.");
                }
                // Pictures are padded to a multiple of 4 pixels, which every encoder accepts.
                VideoStreamExportAdapter source = new VideoStreamExportAdapter(videoStream, 0, this.ExportDefinition, true);
                AVStream stream = new AVStream(formatContext, codec);
                AVVideoCodecContext context = (AVVideoCodecContext)stream.CodecContext;
                context.MediaType = AVMediaType.AVMEDIA_TYPE_VIDEO;
                context.AVPixelFormat = configuration.VideoCompression.CompressionFormat.Name == "mjpeg"
                    ? AVPixelFormat.AV_PIX_FMT_YUVJ420P : AVPixelFormat.AV_PIX_FMT_YUV420P;
                context.TimeBase = source.TimeBase;
                context.Width = (source.Description.Width + 3) / 4 * 4;
                context.Height = (source.Description.Height + 3) / 4 * 4;
                if (configuration.VideoCompression.Quality.HasValue)
                {
                    // Quality is the fixed quantiser (1 best .. 31 worst), in lambda units.
                    context.Flags |= CodecFlag.QSCALE;
                    context.GlobalQuality = configuration.VideoCompression.Quality.Value * 118;
                }
                if (globalHeader)
                {
                    context.Flags |= CodecFlag.GLOBAL_HEADER;
                }
                context.Open(codec);
                source.StreamIndex = stream.Index;

                IFrameSource frames = new Rescaler(source, context);
                ExportTimingOptions timing = configuration.TimingOptions;
                if (timing != null && timing.GapHandling == ExportTimingOptions.ExportGapHandling.ReplaceGaps)
                {
                    frames = new InterstitialGenerator(frames);
                }
                double framesPerSecond = 0;
                if (timing != null && timing.Framerate == ExportTimingOptions.ExportFramerate.Fixed25Fps)
                {
                    framesPerSecond = 25;
                }
                else if (timing != null && timing.Framerate == ExportTimingOptions.ExportFramerate.Fixed29Fps)
                {
                    framesPerSecond = 29.97;
                }
                videoEncoder = new Encoder(new Retimer(frames, framesPerSecond), context);
            }

            IPacketSource audioEncoder = null;
            if (audioStream != null)
            {
                AudioCompression compression = configuration.AudioCompression;
                AVCodec codec = FindEncoder(compression);
                if (codec == null)
                {
                    return TaskResult.Failed("No audio encoder for this export configuration.");
                }
                AudioStreamExportAdapter source = new AudioStreamExportAdapter(audioStream, 0,
                    this.ExportDefinition.StartTime, this.ExportDefinition.EndTime);
                AVStream stream = new AVStream(formatContext, codec);
                AVAudioCodecContext context = (AVAudioCodecContext)stream.CodecContext;
                context.MediaType = AVMediaType.AVMEDIA_TYPE_AUDIO;
                context.SampleFormat = compression != null && compression.SampleFormat.HasValue
                    ? (AVSampleFormat)compression.SampleFormat.Value : AVSampleFormat.AV_SAMPLE_FMT_S16;
                context.SampleRate = compression != null && compression.SampleRate.HasValue
                    ? compression.SampleRate.Value : source.AudioSampleDescription.SampleRate;
                // The converter keeps the source's channels.
                context.Channels = source.AudioSampleDescription.Channels;
                if (compression != null && compression.BitRate.HasValue)
                {
                    context.BitRate = compression.BitRate.Value;
                }
                if (compression != null && compression.Strict.HasValue)
                {
                    context.StrictStdCompliance = compression.Strict.Value;
                }
                context.TimeBase = new AVRational(1, context.SampleRate);
                if (globalHeader)
                {
                    context.Flags |= CodecFlag.GLOBAL_HEADER;
                }
                context.Open(codec);
                source.StreamIndex = stream.Index;

                IFrameSource samples = new Resampler2(source, context, (int)context.ChannelLayout,
                    AVSampleFormat.AV_SAMPLE_FMT_S16, source.AudioSampleDescription.SampleRate);
                int frameBytes = context.FrameSize * AVSampleFormatHelper.BytesPerSample(context.SampleFormat) * context.Channels;
                audioEncoder = new Encoder(new Reframer(samples, frameBytes), context);
            }

            formatContext.OpenFile(filename, FFMpegNet.AVIO.AVIO_FLAG.WRITE);
            try
            {
                formatContext.WriteHeader();
                Multiplexer multiplexer = new Multiplexer(formatContext);
                if (audioEncoder != null)
                {
                    multiplexer.AddPacketSource(audioEncoder);
                }
                if (videoEncoder != null)
                {
                    multiplexer.AddPacketSource(videoEncoder);
                }
                double durationMs = Math.Max(1.0,
                    (this.ExportDefinition.EndTime.PlaybackTime - this.ExportDefinition.StartTime.PlaybackTime) / (double)TimeSpan.TicksPerMillisecond);
                multiplexer.CurrentPTSChanged += ms => this.cancelled = this.OnProgressChanged(Math.Min(1.0, ms / durationMs));
                multiplexer.Message += (sender, e) => this.OnMessage(e.Value);
                multiplexer.Run();
                formatContext.WriteTrailer();
            }
            finally
            {
                formatContext.CloseFile();
            }

            if (this.cancelled)
            {
                File.Delete(filename);
                return TaskResult.Cancelled;
            }
            this.exportedFilenames.Add(filename);
            return TaskResult.Succeeded();
        }

        private static AVCodec FindEncoder(ExportCompression compression)
        {
            if (compression == null || compression.CompressionFormat == null)
            {
                return null;
            }
            return AVCodec.FindEncoderByName(compression.CompressionFormat.Name);
        }

        public event TaskProgress ProgressChanged;

        protected virtual bool OnProgressChanged(double progress)
        {
            if (this.ProgressChanged != null)
            {
                return this.ProgressChanged(progress);
            }
            return false;
        }

        public event EventHandler<EventArgs<string>> Message;

        protected virtual void OnMessage(string message)
        {
            if (this.Message != null)
            {
                this.Message(this, new EventArgs<string>(message));
            }
        }
    }
}
