using System;
using System.Drawing;

namespace Welteria.CCTVModel
{
    /// <summary>
    /// The state of a sample. Callers spell several states more than one way; each spelling is an
    /// alias of the same value.
    /// </summary>
    public enum SampleState
    {
        Unknown = 0,
        NotKnown = Unknown,
        Uninitialised = Unknown,
        /// <summary>A sample with its data.</summary>
        Good = 1,
        Valid = Good,
        ValidData = Good,
        Raw = Good,
        /// <summary>The stream is known to progress only after the sample's time.</summary>
        Late = 2,
        /// <summary>Before the start of the stream.</summary>
        TooEarly = 3,
        EndOfStreamBeforeStart = TooEarly,
        NoFile = TooEarly,
        NullValue = TooEarly,
        /// <summary>After the end of the stream.</summary>
        TooLate = 4,
        EndOfStreamAfterEnd = TooLate,
        EndOfStream = TooLate,
        EndOfFile = TooLate,
        /// <summary>A sample without usable data.</summary>
        Bad = 5,
        Invalid = Bad,
        DataMissing = Bad,
        /// <summary>The stream has failed.</summary>
        Failed = 6,
        StreamFailed = Failed,
        Error = Failed,
        EndOfSearchWindow = 7,
        StartOfSearchWindow = 8,
        NoFrame = 9,
        Live = 10,
    }

    public enum VideoFormat
    {
        Rgb24,
        Jpeg,
    }

    public interface ISample
    {
        IStream Parent { get; }
        SvSampleTime TimeStamp { get; }
        SampleState SampleState { get; }
        void Release();
    }

    /// <summary>
    /// A sample that carries only a time and a state (such as the end of a stream).
    /// </summary>
    public class Sample : ISample
    {
        public Sample(IStream parent, long time, SampleState sampleState)
            : this(parent, new SvSampleTime(time), sampleState)
        {
        }

        protected Sample(IStream parent, SvSampleTime timeStamp, SampleState sampleState)
        {
            this.parent = parent;
            this.timeStamp = timeStamp;
            this.sampleState = sampleState;
        }

        public IStream Parent
        {
            get { return parent; }
        }

        public SvSampleTime TimeStamp
        {
            get { return timeStamp; }
        }

        public SampleState SampleState
        {
            get { return sampleState; }
        }

        /// <summary>
        /// Stands for the end of a stream: after its last sample.
        /// </summary>
        public static ISample AfterEnd
        {
            get { return new Sample(null, long.MaxValue, SampleState.EndOfStreamAfterEnd); }
        }

        /// <summary>
        /// Stands for the start of a stream: before its first sample.
        /// </summary>
        public static ISample BeforeStart
        {
            get { return new Sample(null, long.MinValue, SampleState.EndOfStreamBeforeStart); }
        }

        /// <summary>
        /// Frees what the sample holds. The sample must not be used afterwards.
        /// </summary>
        public virtual void Release()
        {
        }

        private readonly IStream parent;
        private readonly SvSampleTime timeStamp;
        private readonly SampleState sampleState;
    }

    public class VideoSampleDescription
    {
        public VideoSampleDescription(int width, int height, int planes, int aspectRatioW, int aspectRatioH, VideoFormat format)
        {
            Width = width;
            Height = height;
            Planes = planes;
            AspectRatioW = aspectRatioW;
            AspectRatioH = aspectRatioH;
            Format = format;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Planes { get; private set; }
        public int AspectRatioW { get; private set; }
        public int AspectRatioH { get; private set; }
        public VideoFormat Format { get; private set; }

        /// <summary>
        /// The picture's size with the pixel aspect corrected: its height, and the width that the
        /// aspect ratio gives for that height.
        /// </summary>
        public Size DisplaySize
        {
            get
            {
                if (AspectRatioW <= 0 || AspectRatioH <= 0)
                    return new Size(Width, Height);
                return new Size((int)Math.Round((double)Height * AspectRatioW / AspectRatioH), Height);
            }
        }
    }

    /// <summary>
    /// A video frame. The frame is handed as RawImage (a Bitmap); ImageHandle, a pointer to
    /// unmanaged RGB rows, is always zero here.
    /// </summary>
    public class VideoSample : Sample, IDisposable
    {
        /// <param name="decode">Makes the frame when it is first asked for; null when rawImage is given.</param>
        public VideoSample(Func<Bitmap> decode, IStream parent, VideoSampleDescription description, SvSampleTime timeStamp, Bitmap rawImage)
            : base(parent, timeStamp, SampleState.Valid)
        {
            this.decode = decode;
            this.Description = description;
            this.rawImage = rawImage;
        }

        public VideoSampleDescription Description { get; private set; }

        public IntPtr ImageHandle
        {
            get { return IntPtr.Zero; }
        }

        public Bitmap RawImage
        {
            get
            {
                lock (this)
                {
                    if (rawImage == null && decode != null && !released)
                    {
                        rawImage = decode();
                        decode = null;
                    }
                    return rawImage;
                }
            }
        }

        /// <summary>
        /// The frame at its display size (see VideoSampleDescription.DisplaySize).
        /// </summary>
        public Bitmap Image
        {
            get
            {
                Bitmap raw = RawImage;
                lock (this)
                {
                    if (raw == null || Description.DisplaySize == raw.Size)
                        return raw;
                    if (image == null)
                        image = new Bitmap(raw, Description.DisplaySize);
                    return image;
                }
            }
        }

        public void Dispose()
        {
            Release();
        }

        public override void Release()
        {
            lock (this)
            {
                released = true;
                decode = null;
                if (image != null)
                    image.Dispose();
                if (rawImage != null)
                    rawImage.Dispose();
                image = null;
                rawImage = null;
            }
        }

        private Func<Bitmap> decode;
        private Bitmap rawImage;
        private Bitmap image;
        private bool released;
    }

    public class AudioSampleDescription
    {
        public AudioSampleDescription(int sampleRate, int bitsPerSample, int channels)
        {
            SampleRate = sampleRate;
            BitsPerSample = bitsPerSample;
            Channels = channels;
        }

        public int SampleRate { get; private set; }
        public int BitsPerSample { get; private set; }
        public int Channels { get; private set; }

        public override string ToString()
        {
            return SampleRate + " Hz, " + BitsPerSample + " bit, " + Channels + " channel(s)";
        }
    }

    /// <summary>
    /// A block of PCM audio (signed, little-endian, interleaved).
    /// </summary>
    public class AudioSample : Sample
    {
        internal AudioSample(Func<byte[]> decode, IStream parent, AudioSampleDescription description, SvSampleTime timeStamp)
            : base(parent, timeStamp, SampleState.Raw)
        {
            this.decode = decode;
            this.Description = description;
        }

        public AudioSampleDescription Description { get; private set; }

        public byte[] UncompressedData
        {
            get
            {
                lock (this)
                {
                    if (data == null && decode != null)
                    {
                        data = decode();
                        decode = null;
                    }
                    return data;
                }
            }
        }

        public override void Release()
        {
            lock (this)
            {
                decode = null;
                data = null;
            }
        }

        private Func<byte[]> decode;
        private byte[] data;
    }
}
