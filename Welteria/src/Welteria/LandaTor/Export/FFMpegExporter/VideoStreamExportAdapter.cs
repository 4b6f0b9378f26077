/*
 * Feeds the samples of one video stream to an FFmpeg encoder as BGR24 frames, one frame per
 * MoveNext call. The constructor seeks to the export start time and passes the first available
 * sample through the export layout to learn the output description. It then releases that sample
 * and steps the stream back one sample before MoveNext reads forward. Each MoveNext reads the next
 * sample and stops once it is past the end time; otherwise it applies the layout, optionally pads
 * the image to a multiple of 4, and converts it into a frame. Each frame's Pts counts milliseconds
 * from the first available sample, and the frame holds a reference that is released before it is
 * replaced.
 */
using System;
using GarneVan;
using Welteria.CCTVModel;
using FFMpegNet;
using FFMpegNet.AVUtil;
using FFMpegNet.AVCodec;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Welteria.LandaTor.Export.FFMpegExporter
{
    class VideoStreamExportAdapter : GarneVan.IFrameSource
    {
        /// <summary>
        /// When set, MoveNext enlarges each transformed image so that its width and height are
        /// multiples of 4, with the picture centred in the larger bitmap.
        /// </summary>
        bool multipleOf4;
        /// <summary>
        /// Taken once in the constructor from the layout-transformed first sample. The padding done
        /// in MoveNext does not change it.
        /// </summary>
        VideoSampleDescription videoSampleDescription;

        Welteria.CCTVModel.VideoStream stream;
        /// <summary>
        /// Owned by this adapter: MoveNext disposes it before reading the next sample.
        /// </summary>
        Welteria.CCTVModel.VideoSample currentSample;
        int streamIndex;
        /// <summary>
        /// The frame exposed through Frame. It carries an AddRef and is released, never disposed,
        /// before it is replaced or when the range ends.
        /// </summary>
        AVVideoFrame currentFrame;

        ExportDefinition exportDefinition;
        IExportLayout layout;

        SvSampleTime startTime;
        SvSampleTime endTime;
        /// <summary>
        /// Zero point for every frame's Pts.
        /// </summary>
        SvSampleTime firstAvailableSampleTime;

        /// <summary>
        /// Gates frame creation in MoveNext. When false, Frame stays null after each move.
        /// </summary>
        bool doTransform = true;
        AVRational timeBase;

        /// <summary>
        /// Copies Length bytes from Source to Destination in unmanaged memory.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);

        /// <summary>
        /// Throws ArgumentNullException, naming the missing item, when the stream, the definition,
        /// its configuration or its layout is null.
        /// </summary>
        public VideoStreamExportAdapter(VideoStream stream, int streamIndex, ExportDefinition exportDefinition, bool multipleOf4)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            if (exportDefinition == null) throw new ArgumentNullException("exportDefinition");
            if (exportDefinition.Configuration == null) throw new ArgumentNullException("exportDefinition.Configuration");
            if (exportDefinition.Configuration.Layout == null) throw new ArgumentNullException("exportDefinition.Configuration.Layout");
            this.stream = stream;
            this.streamIndex = streamIndex;
            this.exportDefinition = exportDefinition;
            this.startTime = exportDefinition.StartTime;
            this.endTime = exportDefinition.EndTime;
            this.layout = exportDefinition.Configuration.Layout;
            this.multipleOf4 = multipleOf4;

            VideoSample firstSample = null;
            try
            {
                // If the stream ends before the start time, the next sample is taken instead.
                firstSample = stream.GoToTime(new SvSeekParams(this.startTime)) as VideoSample;
            }
            catch (Welteria.CCTVModel.EndOfStreamBeforeStartException)
            {
                firstSample = stream.GetNextSample(SvGetSampleParams.Default) as VideoSample;
            }

            // An invalid seek result is skipped by reading one sample further. Only one retry is
            // made.
            if (firstSample.SampleState == SampleState.Invalid)
                firstSample = stream.GetNextSample(SvGetSampleParams.Default) as VideoSample;
            // Recorded before the transform, so Pts is measured on the untransformed playback
            // time.
            firstAvailableSampleTime = firstSample.TimeStamp;

            // The transform is done only to learn the output size and format; the transformed
            // sample is released straight after.
            firstSample = layout.Transform(firstSample, exportDefinition.HourCorrection);
            this.videoSampleDescription = firstSample.Description;
            firstSample.Release();

            try
            {
                // Steps the stream back one sample before MoveNext reads forward. Reaching the
                // stream's start here is ignored.
                stream.GetPreviousSample(SvGetSampleParams.Default);
            }
            catch (Welteria.CCTVModel.EndOfStreamBeforeStartException)
            {
                // Doesn't matter
            }

            // Matches the millisecond Pts values set in MakeFrameFromSample.
            this.timeBase = new AVRational(1, 1000);
        }

        /// <summary>
        /// Builds a frame the size of RawImage, not the size of the layout description, and copies
        /// the pixels row by row while the bitmap is locked for reading.
        /// </summary>
        private AVVideoFrame MakeFrameFromSample(VideoSample sample)
        {
            AVVideoFrame frame = new AVVideoFrame(AVPixelFormat.AV_PIX_FMT_BGR24, sample.RawImage.Width, sample.RawImage.Height);

            BitmapData data = sample.RawImage.LockBits(new Rectangle(0, 0, sample.RawImage.Width, sample.RawImage.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, sample.RawImage.PixelFormat);

            // Assumes 3 bytes per pixel, copied row by row as the bitmap's rows are padded to its
            // stride.
            int rowSize = sample.RawImage.Width * 3;
            for (int row = 0; row < sample.RawImage.Height; row++)
                CopyMemory(frame.GetData(0) + row * frame.GetLineSize(0), data.Scan0 + row * data.Stride, (uint)rowSize);

            sample.RawImage.UnlockBits(data);
            // PlaybackTime is in 100 ns ticks. A sample 2.5 s after the first has a difference of
            // 25,000,000 ticks, and 25,000,000 / 10,000 gives a Pts of 2500.
            frame.Pts = (long)((sample.TimeStamp.PlaybackTime - firstAvailableSampleTime.PlaybackTime) / (double)TimeSpan.TicksPerMillisecond);
            
            return frame;
        }

        public VideoSampleDescription Description
        {
            get
            {
                return this.videoSampleDescription;
            }
        }

        /// <summary>
        /// The loop repeats only when the stream is not ready. Every other path breaks after one
        /// attempt, leaving either a new frame or a null Frame.
        /// </summary>
        public void MoveNext()
        {
            while (true)
            {
                try
                {
                    if (currentSample != null)
                        currentSample.Dispose();

                    currentSample = stream.GetNextSample(SvGetSampleParams.Default) as VideoSample;

                    // Samples exactly at the end time are still exported. Only a later sample ends
                    // the range, and Frame is null from then on.
                    if (currentSample.TimeStamp.PlaybackTime > endTime.PlaybackTime)
                    {
                        // Release final frame so it gets removed from the AVframe buffer
                        if (currentFrame != null)
                        {
                            currentFrame.Release();
                            currentFrame = null;
                        }
                        break;
                    }

                    // The untransformed sample is disposed and the transformed one becomes the
                    // current sample.
                    VideoSample transformedSample = layout.Transform(currentSample, exportDefinition.HourCorrection);
                    currentSample.Dispose();
                    currentSample = transformedSample;

                    if (multipleOf4)
                    {
                        // Ensure image is multiple of 4
                        Math.DivRem(transformedSample.Image.Width, 4, out int xPadding);
                        // Worked example: a width of 642 leaves a remainder of 2, so xPadding
                        // becomes 2, the width becomes 644 and the image is drawn 1 pixel in from
                        // the left.
                        Math.DivRem(transformedSample.Image.Height, 4, out int yPadding);
                        if (xPadding != 0) xPadding = 4 - xPadding;
                        if (yPadding != 0) yPadding = 4 - yPadding;
                        if (xPadding != 0 || yPadding != 0)
                        {
                            int width = transformedSample.Image.Width + xPadding;
                            int height = transformedSample.Image.Height + yPadding;
                            // Only the outer width and height change. The planes, the inner width
                            // and height, and the format are copied from the transformed
                            // description.
                            var desc = new VideoSampleDescription(width, height, transformedSample.Description.Planes, transformedSample.Description.Width, transformedSample.Description.Height, transformedSample.Description.Format);
                            var bmp = new Bitmap(width, height, transformedSample.Image.PixelFormat);
                            var graphics = Graphics.FromImage(bmp);
                            graphics.DrawImageUnscaled(transformedSample.Image, xPadding / 2, yPadding / 2);
                            graphics.Dispose();
                            // The padded bitmap replaces the transformed sample, which is
                            // disposed.
                            var newSample = new VideoSample(null, transformedSample.Parent, desc, transformedSample.TimeStamp, bmp);
                            transformedSample.Dispose();
                            currentSample = newSample;
                        }
                    }

                    if (currentFrame != null)
                    {
                        currentFrame.Release();  // Don't call dispose
                        currentFrame = null;
                    }

                    if (doTransform)
                    {
                        currentFrame = MakeFrameFromSample(currentSample);
                        // The reference keeps the frame alive while callers read it through Frame.
                        // The next MoveNext balances it with Release.
                        currentFrame.AddRef();
                    }
                    break;
                }
                catch (Welteria.CCTVModel.OperationNotDoneException)
                {
                    // Not-ready reads are retried with no limit.
                    continue;
                }
                catch (CCTVModel.CCTVModelException exception)
                {
                    // Other model errors end the stream: the error is logged, and the sample and
                    // frame are cleared.
                    Logger.WriteLine(LogLevel.Error, exception.Message);
                    currentSample = null;
                    if (currentFrame != null)
                    {
                        currentFrame.Release();  // Don't call dispose
                        currentFrame = null;
                    }
                    break;
                }
            }            
        }

        public AVFrame Frame
        {
            // Null before the first MoveNext and after the range or the stream has ended.
            get { return this.currentFrame; }
        }

        public AVRational TimeBase
        {
            get { return this.timeBase; }
        }

        public int StreamIndex
        {
            get { return this.streamIndex; }
            set { this.streamIndex = value; }
        }
    }
}
