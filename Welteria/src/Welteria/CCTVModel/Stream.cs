/*
 * Wraps each decoder stream of a recording as a stream with a read position over its sample times,
 * and hands out samples whose content is decoded only when asked for. Stream converts the engine's
 * per-sample seconds into absolute ticks once, then moves one position field under a lock for
 * next, previous and seek reads. Each read ends in the abstract MakeSample. VideoStream answers it
 * with a sample that decodes a frame into a Bitmap, and AudioStream with one that decodes an audio
 * block at the sample's engine time.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using LandaTorDecoders;

namespace Welteria.CCTVModel
{
    /// <summary>
    /// Several names share one value, so Video, VideoStream and VIDEO compare equal and cannot
    /// appear as separate case labels in one switch.
    /// </summary>
    public enum StreamType
    {
        Video = 0,
        VideoStream = Video,
        VIDEO = Video,
        Audio = 1,
        AudioStream = Audio,
        AUDIO = Audio,
    }

    public interface IStream
    {
        ITrack Parent { get; }
        string Name { get; }
        event EventHandler<EventArgs<string>> NameChanged;
        int Number { get; }
        void Abort();
        StreamType StreamType { get; }
        ISample GetNextSample(SvGetSampleParams getSampleParams = default(SvGetSampleParams));
        ISample GetPreviousSample(SvGetSampleParams getSampleParams);
        ISample GoToTime(SvSeekParams seekParams);
    }

    public interface IVideoStream : IStream
    {
        /// <summary>Raised when the stream starts work that may take a while (decoding a frame).</summary>
        event EventHandler OperationStarted;
        /// <summary>Raised when that work is over.</summary>
        event EventHandler OperationEnded;
    }

    /// <summary>
    /// One camera or audio channel of a track. A stream has a read position: GetNextSample and
    /// GetPreviousSample move it one sample on or back, GoToTime puts it on the sample on show at
    /// the time asked for. Reading past either end leaves the position just outside that end.
    /// </summary>
    public abstract class Stream : IStream
    {
        /// <summary>
        /// The name is fixed here, and subclasses pass "Camera n" or "Audio n", where Track counts
        /// n from 1 within each kind.
        /// </summary>
        internal Stream(Track parent, MediaStream engineStream, int number, string name)
        {
            this.parent = parent;
            this.engineStream = engineStream;
            this.number = number;
            this.name = name;
        }

        public ITrack Parent
        {
            get { return parent; }
        }

        public string Name
        {
            get { return name; }
        }

        public event EventHandler<EventArgs<string>> NameChanged;

        public int Number
        {
            get { return number; }
        }

        public abstract StreamType StreamType { get; }

        /// <summary>
        /// The engine answers each read at once, so there is never a read in progress to stop.
        /// </summary>
        public void Abort()
        {
        }

        public ISample GetNextSample(SvGetSampleParams getSampleParams)
        {
            // Locking the stream makes each read's check and move of position one step, so two
            // callers cannot skip or repeat a sample.
            lock (this)
            {
                long[] times = Times;
                // This is also true for a stream with no samples: from -1 the test is 0 >= 0, so
                // the first read already throws.
                if (position + 1 >= times.Length)
                {
                    // Parking position at Length lets a later GetPreviousSample return the last
                    // sample.
                    position = times.Length;
                    throw new EndOfStreamAfterEndException("No sample after the end of " + name);
                }
                ++position;
                return MakeSample(position);
            }
        }

        public ISample GetPreviousSample(SvGetSampleParams getSampleParams)
        {
            lock (this)
            {
                if (position - 1 < 0)
                {
                    position = -1;
                    throw new EndOfStreamBeforeStartException("No sample before the start of " + name);
                }
                // From Length, just past the end, this gives the last sample at Length - 1;
                // otherwise it is one step back.
                position = Math.Min(position, Times.Length) - 1;
                return MakeSample(position);
            }
        }

        public ISample GoToTime(SvSeekParams seekParams)
        {
            lock (this)
            {
                long[] times = Times;
                // BinarySearch needs times in ascending order. A miss returns the complement of
                // the first index with a greater time, and one less is the sample on show. With
                // times 100, 200 and 300, a seek to 250 gives ~2 and so index 1 (time 200), and a
                // seek to 400 gives index 2, the last sample.
                int index = Array.BinarySearch(times, seekParams.timeStamp.PlaybackTime);
                if (index < 0)
                    index = ~index - 1;
                // This is a time before the first sample: a seek to 50 gives ~0, so the index is
                // -1.
                if (index < 0)
                {
                    position = -1;
                    throw new EndOfStreamBeforeStartException(name + " starts after " + seekParams.timeStamp);
                }
                position = index;
                return MakeSample(position);
            }
        }

        /// <summary>
        /// The time of each sample in ticks: the track's start plus the sample's offset in the file.
        /// </summary>
        private long[] Times
        {
            get
            {
                // The array is built on first use and then cached. For example, an engine time of
                // 2.5 s in a file starting at 0.5 s gives StartTicks + 20,000,000.
                if (times == null)
                {
                    double[] seconds = engineStream.Times;
                    times = new long[seconds.Length];
                    for (int i = 0; i < seconds.Length; i++)
                        times[i] = parent.StartTicks + (long)Math.Round((seconds[i] - engineStream.File.StartTime) * TimeSpan.TicksPerSecond);
                }
                return times;
            }
        }

        /// <summary>
        /// The times of the first and last samples, or Empty for a stream without samples.
        /// </summary>
        internal SvSampleTime FirstTime
        {
            get { return Times.Length > 0 ? new SvSampleTime(Times[0]) : SvSampleTime.Empty; }
        }

        internal SvSampleTime LastTime
        {
            get { return Times.Length > 0 ? new SvSampleTime(Times[Times.Length - 1]) : SvSampleTime.Empty; }
        }

        protected abstract ISample MakeSample(int index, SvSampleTime time);

        /// <summary>
        /// Stamps the sample with its cached tick time, and index must lie within Times.
        /// </summary>
        private ISample MakeSample(int index)
        {
            return MakeSample(index, new SvSampleTime(Times[index]));
        }

        internal MediaStream EngineStream
        {
            get { return engineStream; }
        }

        private readonly Track parent;
        private readonly MediaStream engineStream;
        private readonly int number;
        private readonly string name;
        private long[] times;
        /// <summary>
        /// -1 means before the first sample, so the first GetNextSample returns index 0.
        /// </summary>
        private int position = -1;
    }

    public class VideoStream : Stream, IVideoStream
    {
        internal VideoStream(Track parent, MediaStream engineStream, int number)
            : base(parent, engineStream, number, "Camera " + number)
        {
            description = new VideoSampleDescription(engineStream.Width, engineStream.Height, 1,
                engineStream.Width, engineStream.Height, VideoFormat.Rgb24);
        }

        public override StreamType StreamType
        {
            get { return StreamType.Video; }
        }

        public event EventHandler OperationStarted;
        public event EventHandler OperationEnded;

        public VideoSampleDescription Description
        {
            get { return description; }
        }

        protected override ISample MakeSample(int index, SvSampleTime time)
        {
            // The lambda defers decoding until the sample's content is asked for, and it captures
            // index rather than the stream's moving position.
            return new VideoSample(() => Decode(index), this, description, time, null);
        }

        /// <summary>
        /// Asks the engine for the frame and copies its BGR rows into a Bitmap.
        /// </summary>
        private Bitmap Decode(int index)
        {
            // The handler is copied to a local so the null check and the call use the same
            // delegate.
            EventHandler handler = OperationStarted;
            if (handler != null)
                handler(this, EventArgs.Empty);
            // OperationEnded is raised in finally, so it follows OperationStarted even when the
            // frame is null or decoding throws.
            try
            {
                byte[] frame = EngineStream.DecodeVideoFrame(index);
                if (frame == null)
                    return null;
                int width = description.Width, height = description.Height;
                Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                try
                {
                    // The frame is packed at width * 3 bytes a row, while bitmap rows are Stride
                    // bytes apart and padded to a multiple of 4, so rows are copied one by one. A
                    // width of 10 gives 30-byte rows copied into a stride of 32. Format24bppRgb
                    // keeps bytes in B, G, R order, so BGR rows need no swapping.
                    for (int y = 0; y < height; y++)
                        Marshal.Copy(frame, y * width * 3, data.Scan0 + y * data.Stride, width * 3);
                }
                finally
                {
                    // Unlocking in finally releases the bitmap bits even if a copy fails.
                    bitmap.UnlockBits(data);
                }
                return bitmap;
            }
            finally
            {
                handler = OperationEnded;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        private readonly VideoSampleDescription description;
    }

    public class AudioStream : Stream
    {
        internal AudioStream(Track parent, MediaStream engineStream, int number)
            : base(parent, engineStream, number, "Audio " + number)
        {
            // Samples are described as 16 bits at the engine's sample rate and channel count.
            description = new AudioSampleDescription(engineStream.SampleRate, 16, engineStream.Channels);
        }

        public override StreamType StreamType
        {
            get { return StreamType.Audio; }
        }

        protected override ISample MakeSample(int index, SvSampleTime time)
        {
            // DecodeAudio takes the raw engine time in seconds, not the tick time, so that value
            // is read now and captured for the deferred decode.
            double seconds = EngineStream.Times[index];
            return new AudioSample(() => EngineStream.DecodeAudio(seconds, MediaStream.AudioBlockSeconds), this, description, time);
        }

        private readonly AudioSampleDescription description;
    }
}
