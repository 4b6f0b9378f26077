/*
 * Begin runs the whole export on the calling thread. It first reads the opening samples to fix the
 * picture size and the audio format, then sends every video frame before any audio, each stamped
 * relative to the first sample's time. A progress handler can cancel, which closes the service and
 * deletes the partial file. Any other early return still closes the service through the finally
 * block, and only a finished file is added to the list GetExportedFilenames returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Welteria.CCTVModel;

namespace Welteria.LandaTor.Export
{
    /// <summary>
    /// Writes one file (the destination of its definition, already resolved to a file by
    /// EncoderServerExporter) through the encoder service: MelvoLor starts the service on the
    /// destination folder, Create names the file, the video stream's frames between the start and
    /// end times go as 24-bit BGR pictures (laid out by the configuration's layout) with their time
    /// from the start in 100 ns ticks, the audio stream's PCM blocks follow, and Close finishes the
    /// file and stops the service.
    /// </summary>
    internal class EncoderServerFileExporter
    {
        /// <summary>
        /// Passed as the format argument with every frame sent to EncodeVideoMMF, alongside the
        /// byte layout that Bytes produces.
        /// </summary>
        private const int FormatBgr24 = 2;

        /// <summary>
        /// This list is cleared at the start of each Begin, so it holds at most the one file
        /// written by the last successful run.
        /// </summary>
        private List<string> exportedFilenames = new List<string>();

        public EncoderServerFileExporter(ExportDefinition exportDefinition)
        {
            ExportDefinition = exportDefinition;
        }

        protected ExportDefinition ExportDefinition { get; private set; }

        public string[] GetExportedFilenames()
        {
            return exportedFilenames.ToArray();
        }

        public TaskResult Begin()
        {
            exportedFilenames.Clear();
            VideoStream videoStream = ExportDefinition.Streams.OfType<VideoStream>().FirstOrDefault();
            AudioStream audioStream = ExportDefinition.Streams.OfType<AudioStream>().FirstOrDefault();
            if (videoStream == null && audioStream == null)
            {
                return TaskResult.Failed("The encoder service needs a video or an audio stream.");
            }

            string folder = ExportDefinition.Destination.WelteriaPath.BasePath;
            string filename = ExportDefinition.Destination.WelteriaPath.Key;
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(folder);

            // A sound-only file has no picture: no frames and a picture size of 0x0.
            VideoSample sample = null;
            int width = 0, height = 0, frameWidth, frameHeight;
            byte[] frame = null;
            if (videoStream != null)
            {
                sample = FirstSample(videoStream) as VideoSample;
                if (sample == null)
                {
                    return TaskResult.Failed("Could not obtain starting sample from stream");
                }
                // The first frame is converted now so its width and height can be given to Create;
                // every later frame must match them.
                frame = Picture(sample, out width, out height);
            }
            long start = ExportDefinition.StartTime.PlaybackTime;
            long end = ExportDefinition.EndTime.PlaybackTime;

            AudioSampleDescription audioDescription = null;
            ISample firstAudio = null;
            if (audioStream != null)
            {
                firstAudio = FirstSample(audioStream);
                // If an audio stream's first sample is not an AudioSample, that stream contributes
                // no audio, and the export goes on as video only unless there is no video either.
                if (firstAudio is AudioSample)
                {
                    audioDescription = ((AudioSample)firstAudio).Description;
                }
            }
            if (sample == null && audioDescription == null)
            {
                return TaskResult.Failed("Could not obtain starting sample from stream");
            }

            OnMessage("Starting the encoder service...");
            MelvoLor.MelvoLor client = MelvoLor.MelvoLor.CreateServer(folder);
            bool closed = false;
            try
            {
                // A file without audio is created with a sample rate and channel count of 0.
                if (!client.Create(filename, width, height,
                    audioDescription != null ? audioDescription.SampleRate : 0,
                    audioDescription != null ? audioDescription.Channels : 0))
                {
                    return TaskResult.Failed("The encoder service refused to create " + filename);
                }

                OnMessage("Exporting " + filename);
                // The time origin is the first video frame when there is video, otherwise the
                // first audio block, and audio uses the same origin. For example, video starting
                // at 10,000,000 ticks with audio at 10,200,000 sends the audio at 200,000 (20 ms).
                long firstTime = (sample ?? firstAudio).TimeStamp.PlaybackTime;
                while (sample != null)
                {
                    if (!client.EncodeVideoMMF(sample.TimeStamp.PlaybackTime - firstTime, frame, width, height, FormatBgr24))
                    {
                        return TaskResult.Failed("The encoder service refused a video frame.");
                    }
                    // Progress is the fraction of the start-to-end span reached. For example,
                    // start 0, end 600,000,000 and a frame at 150,000,000 give 0.25. Max(1, ...)
                    // keeps the division defined when end equals start.
                    if (OnProgressChanged((sample.TimeStamp.PlaybackTime - start) / (double)Math.Max(1, end - start)))
                    {
                        client.Close();
                        closed = true;
                        File.Delete(Path.Combine(folder, filename));
                        return TaskResult.Cancelled;
                    }
                    // The frame's bytes were already copied out by Picture, so the sample can be
                    // released before the next one is read.
                    sample.Release();
                    sample = NextSample(videoStream) as VideoSample;
                    // The end time is exclusive: the first frame at or after it stops the loop
                    // without being encoded, as does the end of the stream.
                    if (sample == null || sample.TimeStamp.PlaybackTime >= end)
                    {
                        break;
                    }
                    frame = Picture(sample, out frameWidth, out frameHeight);
                    if (frameWidth != width || frameHeight != height)
                    {
                        return TaskResult.Failed("The picture size changed during the export.");
                    }
                }

                // Audio goes after all the video. The loop stops at the end time, at the end of
                // the stream (NextSample gives null, which fails the type test) or at any sample
                // that is not audio.
                for (ISample block = firstAudio; block is AudioSample && block.TimeStamp.PlaybackTime < end; block = NextSample(audioStream))
                {
                    AudioSample audio = (AudioSample)block;
                    if (!client.EncodeAudio(audio.TimeStamp.PlaybackTime - firstTime, audio.Description.SampleRate,
                        audio.Description.Channels, audio.UncompressedData))
                    {
                        return TaskResult.Failed("The encoder service refused an audio block.");
                    }
                }

                client.Close();
                closed = true;
            }
            finally
            {
                // The flag keeps the service from being closed a second time after the success or
                // cancel paths have already closed it.
                if (!closed)
                {
                    client.Close();
                }
            }

            exportedFilenames.Add(Path.Combine(folder, filename));
            return TaskResult.Succeeded();
        }

        /// <summary>
        /// The sample on show at the start time, or the stream's first when the start lies before
        /// it; an invalid sample is passed over once.
        /// </summary>
        private ISample FirstSample(IStream stream)
        {
            ISample first;
            try
            {
                first = stream.GoToTime(new SvSeekParams(ExportDefinition.StartTime, SvGetSampleParams.Default));
            }
            catch (EndOfStreamBeforeStartException)
            {
                // This runs when the start time lies before the stream, so the next sample is the
                // stream's first one.
                first = stream.GetNextSample(SvGetSampleParams.Default);
            }
            // Only one invalid sample is skipped; if the next one is also invalid, it is returned
            // as it is.
            if (first != null && first.SampleState == SampleState.Invalid)
            {
                first = stream.GetNextSample(SvGetSampleParams.Default);
            }
            return first;
        }

        private static ISample NextSample(IStream stream)
        {
            try
            {
                return stream.GetNextSample(SvGetSampleParams.Default);
            }
            catch (EndOfStreamAfterEndException)
            {
                // Reaching the end of the stream gives null, which ends both the video and the
                // audio loops.
                return null;
            }
        }

        /// <summary>
        /// The sample laid out for export, as rows of 24-bit BGR without padding.
        /// </summary>
        private byte[] Picture(VideoSample sample, out int width, out int height)
        {
            VideoSample transformed = sample;
            if (ExportDefinition.Configuration.Layout != null)
            {
                // The layout may return a new sample. That copy is released below once its bytes
                // are taken, while the caller's sample is left for the caller to release.
                transformed = ExportDefinition.Configuration.Layout.Transform(sample, ExportDefinition.HourCorrection);
            }
            Bitmap image = transformed.Image;
            width = image.Width;
            height = image.Height;
            byte[] bytes = Bytes(image);
            if (transformed != sample)
            {
                transformed.Release();
            }
            return bytes;
        }

        private static byte[] Bytes(Bitmap image)
        {
            // The output rows have no padding, but the locked rows are Stride bytes apart, so each
            // row is copied separately. For example, width 101 gives 303 bytes per row with a
            // stride of 304.
            int rowBytes = image.Width * 3;
            byte[] bytes = new byte[rowBytes * image.Height];
            // Asking for Format24bppRgb converts other pixel formats as they are locked, and GDI+
            // stores these pixels in the byte order blue, green, red.
            BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            for (int y = 0; y < image.Height; y++)
            {
                Marshal.Copy(data.Scan0 + y * data.Stride, bytes, y * rowBytes, rowBytes);
            }
            image.UnlockBits(data);
            return bytes;
        }

        public event TaskProgress ProgressChanged;

        /// <summary>
        /// A true result asks the export to stop; with no handler attached, the export never stops
        /// early.
        /// </summary>
        protected virtual bool OnProgressChanged(double progress)
        {
            if (ProgressChanged != null)
            {
                return ProgressChanged(progress);
            }
            return false;
        }

        public event EventHandler<EventArgs<string>> Message;

        protected virtual void OnMessage(string message)
        {
            if (Message != null)
            {
                Message(this, new EventArgs<string>(message));
            }
        }
    }
}
