// Stand-in for FFMpegNet, the managed wrapper of FFmpeg's C API that GarneVan and the viewer's
// FFMPEG exporter use (not served; FFmpeg.AutoGen does not match Debian's FFmpeg). Only the members
// they call, over Debian's libavcodec, libavformat, libswscale and libswresample through the small
// native shim FFMpegNetShim.c (libFFMpegNetShim.so, built with this project).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FFMpegNet.AVCodec;
using FFMpegNet.AVUtil;

namespace FFMpegNet
{
    internal static class Native
    {
        const string Lib = "FFMpegNetShim";

        [DllImport(Lib)] public static extern long fn_rescale_q(long a, int bn, int bd, int cn, int cd);
        [DllImport(Lib)] public static extern IntPtr fn_find_encoder(int id);
        [DllImport(Lib)] public static extern IntPtr fn_find_encoder_by_name(string name);
        [DllImport(Lib)] public static extern int fn_codec_type(IntPtr codec);
        [DllImport(Lib)] public static extern IntPtr fn_ctx_alloc(IntPtr codec);
        [DllImport(Lib)] public static extern long fn_ctx_get(IntPtr ctx, int field);
        [DllImport(Lib)] public static extern void fn_ctx_set(IntPtr ctx, int field, long value);
        [DllImport(Lib)] public static extern int fn_ctx_open(IntPtr ctx, IntPtr codec);
        [DllImport(Lib)] public static extern int fn_encode(IntPtr ctx, IntPtr packet, IntPtr frame);
        [DllImport(Lib)] public static extern IntPtr fn_video_frame(int format, int width, int height);
        [DllImport(Lib)] public static extern IntPtr fn_audio_frame(int format, int samples, int channels, int rate);
        [DllImport(Lib)] public static extern void fn_frame_free(IntPtr frame);
        [DllImport(Lib)] public static extern long fn_frame_get(IntPtr frame, int field);
        [DllImport(Lib)] public static extern void fn_frame_set_pts(IntPtr frame, long pts);
        [DllImport(Lib)] public static extern IntPtr fn_frame_data(IntPtr frame, int plane);
        [DllImport(Lib)] public static extern int fn_frame_linesize(IntPtr frame, int plane);
        [DllImport(Lib)] public static extern IntPtr fn_frame_planes(IntPtr frame);
        [DllImport(Lib)] public static extern IntPtr fn_packet_alloc();
        [DllImport(Lib)] public static extern void fn_packet_unref(IntPtr packet);
        [DllImport(Lib)] public static extern void fn_packet_free(IntPtr packet);
        [DllImport(Lib)] public static extern long fn_packet_pts(IntPtr packet);
        [DllImport(Lib)] public static extern void fn_packet_set_pts(IntPtr packet, long pts);
        [DllImport(Lib)] public static extern int fn_packet_stream(IntPtr packet);
        [DllImport(Lib)] public static extern void fn_packet_set_stream(IntPtr packet, int index);
        [DllImport(Lib)] public static extern IntPtr fn_guess_format(string name, string filename, string mime);
        [DllImport(Lib)] public static extern int fn_format_flags(IntPtr format);
        [DllImport(Lib)] public static extern IntPtr fn_muxer_iterate(ref IntPtr opaque);
        [DllImport(Lib)] public static extern IntPtr fn_format_alloc();
        [DllImport(Lib)] public static extern void fn_format_set_output(IntPtr context, IntPtr format);
        [DllImport(Lib)] public static extern int fn_format_open(IntPtr context, string filename, int flags);
        [DllImport(Lib)] public static extern IntPtr fn_new_stream(IntPtr context);
        [DllImport(Lib)] public static extern int fn_stream_index(IntPtr stream);
        [DllImport(Lib)] public static extern int fn_stream_from_codec(IntPtr stream, IntPtr ctx);
        [DllImport(Lib)] public static extern int fn_write_header(IntPtr context);
        [DllImport(Lib)] public static extern int fn_write_packet(IntPtr context, IntPtr packet, int tbnum, int tbden);
        [DllImport(Lib)] public static extern int fn_write_trailer(IntPtr context);
        [DllImport(Lib)] public static extern int fn_format_close(IntPtr context);
        [DllImport(Lib)] public static extern IntPtr fn_sws_get(int sw, int sh, int sf, int dw, int dh, int df, int flags);
        [DllImport(Lib)] public static extern int fn_sws_scale(IntPtr sws, IntPtr src, int y, int h, IntPtr dst);
        [DllImport(Lib)] public static extern void fn_sws_free(IntPtr sws);
        [DllImport(Lib)] public static extern IntPtr fn_swr_alloc(long outLayout, int outFmt, int outRate, long inLayout, int inFmt, int inRate);
        [DllImport(Lib)] public static extern int fn_swr_init(IntPtr swr);
        [DllImport(Lib)] public static extern int fn_swr_convert(IntPtr swr, IntPtr output, int outCount, IntPtr input, int inCount);
        [DllImport(Lib)] public static extern void fn_swr_free(IntPtr swr);
        [DllImport(Lib)] public static extern long fn_default_layout(int channels);
    }
}

namespace FFMpegNet.AVUtil
{
    public struct AVRational
    {
        internal readonly int Num;
        internal readonly int Den;

        public AVRational(int num, int den)
        {
            Num = num;
            Den = den;
        }

        /// <summary>a * b / c, rounded to nearest (av_rescale_q).</summary>
        public static long RescaleQ(long a, AVRational b, AVRational c)
        {
            return Native.fn_rescale_q(a, b.Num, b.Den, c.Num, c.Den);
        }
    }

    public enum AVPixelFormat
    {
        AV_PIX_FMT_YUV420P = 0,
        AV_PIX_FMT_BGR24 = 3,
        AV_PIX_FMT_YUVJ420P = 12,
    }

    public enum AVSampleFormat
    {
        AV_SAMPLE_FMT_U8 = 0,
        AV_SAMPLE_FMT_S16 = 1,
        AV_SAMPLE_FMT_S32 = 2,
        AV_SAMPLE_FMT_FLT = 3,
        AV_SAMPLE_FMT_DBL = 4,
        AV_SAMPLE_FMT_U8P = 5,
        AV_SAMPLE_FMT_S16P = 6,
        AV_SAMPLE_FMT_S32P = 7,
        AV_SAMPLE_FMT_FLTP = 8,
        AV_SAMPLE_FMT_DBLP = 9,
    }

    public enum AVMediaType
    {
        AVMEDIA_TYPE_VIDEO = 0,
        AVMEDIA_TYPE_AUDIO = 1,
    }

    public static class AVSampleFormatHelper
    {
        public static int BytesPerSample(AVSampleFormat format)
        {
            switch (format)
            {
                case AVSampleFormat.AV_SAMPLE_FMT_U8:
                case AVSampleFormat.AV_SAMPLE_FMT_U8P:
                    return 1;
                case AVSampleFormat.AV_SAMPLE_FMT_S16:
                case AVSampleFormat.AV_SAMPLE_FMT_S16P:
                    return 2;
                case AVSampleFormat.AV_SAMPLE_FMT_DBL:
                case AVSampleFormat.AV_SAMPLE_FMT_DBLP:
                    return 8;
                default:
                    return 4;
            }
        }

        public static bool IsPlanar(AVSampleFormat format)
        {
            return format >= AVSampleFormat.AV_SAMPLE_FMT_U8P;
        }
    }
}

namespace FFMpegNet.AVCodec
{
    public enum AVCodecID
    {
        AV_CODEC_ID_MPEG4 = 12,
        AV_CODEC_ID_MJPEG = 7,
        AV_CODEC_ID_H264 = 27,
        AV_CODEC_ID_PCM_S16LE = 65536,
        AV_CODEC_ID_MP2 = 86016,
        AV_CODEC_ID_AAC = 86018,
    }

    [Flags]
    public enum CodecFlag
    {
        QSCALE = 1 << 1,
        GLOBAL_HEADER = 1 << 22,
    }

    public class AVCodec
    {
        internal readonly IntPtr Handle;

        private AVCodec(IntPtr handle)
        {
            Handle = handle;
        }

        internal AVMediaType MediaType
        {
            get { return (AVMediaType)Native.fn_codec_type(Handle); }
        }

        /// <summary>Null when this FFmpeg has no encoder for the codec.</summary>
        public static AVCodec FindEncoder(AVCodecID id)
        {
            IntPtr codec = Native.fn_find_encoder((int)id);
            return codec == IntPtr.Zero ? null : new AVCodec(codec);
        }

        /// <summary>By encoder name ("mjpeg") or codec name ("h264"); null when there is none.</summary>
        public static AVCodec FindEncoderByName(string name)
        {
            IntPtr codec = Native.fn_find_encoder_by_name(name);
            return codec == IntPtr.Zero ? null : new AVCodec(codec);
        }
    }

    /// <summary>An encoder's settings; AVStream makes the video or audio kind for its codec.</summary>
    public abstract class AVCodecContext
    {
        internal readonly IntPtr Handle;

        internal AVCodecContext(AVCodec codec)
        {
            Handle = Native.fn_ctx_alloc(codec.Handle);
        }

        internal long Get(int field) { return Native.fn_ctx_get(Handle, field); }
        internal void Set(int field, long value) { Native.fn_ctx_set(Handle, field, value); }

        public AVRational TimeBase
        {
            get { return new AVRational((int)Get(10), (int)Get(11)); }
            set { Set(10, value.Num); Set(11, value.Den); }
        }

        public long BitRate
        {
            get { return Get(7); }
            set { Set(7, value); }
        }

        public CodecFlag Flags
        {
            get { return (CodecFlag)Get(8); }
            set { Set(8, (long)value); }
        }

        public int GlobalQuality
        {
            get { return (int)Get(14); }
            set { Set(14, value); }
        }

        public int StrictStdCompliance
        {
            get { return (int)Get(15); }
            set { Set(15, value); }
        }

        public AVMediaType MediaType
        {
            get { return (AVMediaType)Get(12); }
            set { Set(12, (long)value); }
        }

        public AVCodecID CodecID
        {
            get { return (AVCodecID)Get(13); }
        }

        public void Open(AVCodec codec)
        {
            int ret = Native.fn_ctx_open(Handle, codec.Handle);
            if (ret < 0)
                throw new InvalidOperationException("Could not open the encoder (error " + ret + ")");
        }

        /// <summary>
        /// Encodes one frame into packet; 0 leaves the packet empty when the encoder holds the
        /// frame back, a negative value is FFmpeg's error. A null frame takes out one packet the
        /// encoder still holds, and gives FFmpeg's end of file when there is none.
        /// </summary>
        public int Encode(AVPacket packet, AVFrame frame)
        {
            return Native.fn_encode(Handle, packet.Handle, frame == null ? IntPtr.Zero : frame.Handle);
        }
    }

    public class AVVideoCodecContext : AVCodecContext
    {
        internal AVVideoCodecContext(AVCodec codec) : base(codec) { }

        public AVPixelFormat AVPixelFormat
        {
            get { return (AVPixelFormat)Get(2); }
            set { Set(2, (long)value); }
        }

        public int Width
        {
            get { return (int)Get(0); }
            set { Set(0, value); }
        }

        public int Height
        {
            get { return (int)Get(1); }
            set { Set(1, value); }
        }
    }

    public class AVAudioCodecContext : AVCodecContext
    {
        internal AVAudioCodecContext(AVCodec codec) : base(codec) { }

        public AVSampleFormat SampleFormat
        {
            get { return (AVSampleFormat)Get(3); }
            set { Set(3, (long)value); }
        }

        public int SampleRate
        {
            get { return (int)Get(4); }
            set { Set(4, value); }
        }

        /// <summary>Setting the count gives the default layout for that many channels.</summary>
        public int Channels
        {
            get { return (int)Get(5); }
            set { Set(5, value); }
        }

        /// <summary>The channel mask (AV_CH_*).</summary>
        public long ChannelLayout
        {
            get { return Get(6); }
        }

        /// <summary>Samples per channel in each frame the encoder takes; 0 when any size will do.</summary>
        public int FrameSize
        {
            get { return (int)Get(9); }
        }
    }

    public class AVPacket : IDisposable
    {
        internal IntPtr Handle;

        public AVPacket()
        {
            Handle = Native.fn_packet_alloc();
        }

        public long Pts
        {
            get { return Handle == IntPtr.Zero ? 0 : Native.fn_packet_pts(Handle); }
            set { Native.fn_packet_set_pts(Live, value); }
        }

        public int StreamIndex
        {
            get { return Native.fn_packet_stream(Live); }
            set { Native.fn_packet_set_stream(Live, value); }
        }

        /// <summary>Drops the packet's data; harmless on a disposed packet.</summary>
        public void FreeData()
        {
            if (Handle != IntPtr.Zero)
                Native.fn_packet_unref(Handle);
        }

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
                Native.fn_packet_free(Handle);
            Handle = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }

        ~AVPacket()
        {
            if (Handle != IntPtr.Zero)
                Native.fn_packet_free(Handle);
        }

        private IntPtr Live
        {
            get
            {
                if (Handle == IntPtr.Zero)
                    throw new ObjectDisposedException("AVPacket");
                return Handle;
            }
        }
    }

    /// <summary>
    /// A picture or a block of audio samples in native memory, counted by AddRef/Release: the
    /// memory is freed when the count falls back to zero.
    /// </summary>
    public abstract class AVFrame
    {
        public const int AV_NUM_DATA_POINTERS = 8;

        private IntPtr handle;
        private int references;

        internal AVFrame(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
                throw new OutOfMemoryException("Could not allocate the frame");
            this.handle = handle;
        }

        internal IntPtr Handle
        {
            get
            {
                if (handle == IntPtr.Zero)
                    throw new ObjectDisposedException("AVFrame", "The frame was released");
                return handle;
            }
        }

        internal long Get(int field) { return Native.fn_frame_get(Handle, field); }

        public long Pts
        {
            get { return Get(0); }
            set { Native.fn_frame_set_pts(Handle, value); }
        }

        /// <summary>Bytes of picture or sample data, all planes together, without padding.</summary>
        public int Size
        {
            get { return (int)Get(7); }
        }

        public IntPtr GetData(int plane)
        {
            return Native.fn_frame_data(Handle, plane);
        }

        public int GetLineSize(int plane)
        {
            return Native.fn_frame_linesize(Handle, plane);
        }

        /// <summary>The frame's array of plane pointers (uint8_t**).</summary>
        public IntPtr Data
        {
            get { return Native.fn_frame_planes(Handle); }
        }

        public void AddRef()
        {
            lock (this)
                references++;
        }

        public void Release()
        {
            lock (this)
            {
                if (--references <= 0 && handle != IntPtr.Zero)
                {
                    Native.fn_frame_free(handle);
                    handle = IntPtr.Zero;
                    GC.SuppressFinalize(this);
                }
            }
        }

        ~AVFrame()
        {
            if (handle != IntPtr.Zero)
                Native.fn_frame_free(handle);
        }
    }

    public class AVVideoFrame : AVFrame
    {
        public AVVideoFrame(AVPixelFormat format, int width, int height)
            : base(Native.fn_video_frame((int)format, width, height))
        {
        }

        public int Width { get { return (int)Get(1); } }

        public int Height { get { return (int)Get(2); } }

        public AVPixelFormat AVPixelFormat { get { return (AVPixelFormat)Get(3); } }
    }

    public class AVAudioFrame : AVFrame
    {
        public AVAudioFrame(AVSampleFormat format, int numberOfSamples, int channels, int sampleRate)
            : base(Native.fn_audio_frame((int)format, numberOfSamples, channels, sampleRate))
        {
        }

        public AVSampleFormat SampleFormat { get { return (AVSampleFormat)Get(3); } }

        public int NumberOfSamples { get { return (int)Get(4); } }

        public int SampleRate { get { return (int)Get(5); } }

        public int Channels { get { return (int)Get(6); } }
    }

    /// <summary>
    /// Changes the sample rate of audio frames (FFmpeg's old audio_resample, done here with
    /// SwResample). The filter arguments are accepted and left to SwResample's defaults.
    /// </summary>
    public class ResampleContext : IDisposable
    {
        private readonly int outputRate, inputRate;
        private IntPtr swr;

        public ResampleContext(int outputRate, int inputRate, int filterLength, int log2PhaseCount, int linear, double cutoff)
        {
            this.outputRate = outputRate;
            this.inputRate = inputRate;
        }

        /// <summary>Fills output from input; returns the samples per channel written.</summary>
        public int Resample(AVAudioFrame input, AVAudioFrame output)
        {
            if (swr == IntPtr.Zero)
            {
                swr = Native.fn_swr_alloc(Native.fn_default_layout(output.Channels), (int)output.SampleFormat, outputRate,
                    Native.fn_default_layout(input.Channels), (int)input.SampleFormat, inputRate);
                if (swr == IntPtr.Zero || Native.fn_swr_init(swr) < 0)
                    throw new InvalidOperationException("Could not set up the resampler");
            }
            return Native.fn_swr_convert(swr, output.Data, output.NumberOfSamples, input.Data, input.NumberOfSamples);
        }

        public void Dispose()
        {
            if (swr != IntPtr.Zero)
                Native.fn_swr_free(swr);
            swr = IntPtr.Zero;
        }
    }
}

namespace FFMpegNet.AVIO
{
    [Flags]
    public enum AVIO_FLAG
    {
        READ = 1,
        WRITE = 2,
    }
}

namespace FFMpegNet.AVFormat
{
    public static class FFMpeg
    {
        /// <summary>Nothing to do: FFmpeg 4 and later register their formats and codecs themselves.</summary>
        public static void RegisterAll()
        {
        }

        public static AVOutputFormat[] OutputFormats
        {
            get
            {
                var formats = new List<AVOutputFormat>();
                IntPtr opaque = IntPtr.Zero;
                for (IntPtr f = Native.fn_muxer_iterate(ref opaque); f != IntPtr.Zero; f = Native.fn_muxer_iterate(ref opaque))
                    formats.Add(new AVOutputFormat(f));
                return formats.ToArray();
            }
        }
    }

    [Flags]
    public enum OutputFormatFlag
    {
        AVFMT_GLOBALHEADER = 0x40,
    }

    public class AVOutputFormat
    {
        internal readonly IntPtr Handle;

        internal AVOutputFormat(IntPtr handle)
        {
            Handle = handle;
        }

        /// <summary>The container for a short name, file name or MIME type; null when none fits.</summary>
        public static AVOutputFormat GuessFormat(string shortName, string filename, string mimeType)
        {
            IntPtr f = Native.fn_guess_format(shortName, filename, mimeType);
            return f == IntPtr.Zero ? null : new AVOutputFormat(f);
        }

        public OutputFormatFlag Flags
        {
            get { return (OutputFormatFlag)Native.fn_format_flags(Handle); }
        }
    }

    public class AVStream
    {
        internal readonly IntPtr Handle;

        /// <summary>Adds a stream to the file, with a new encoder context for codec.</summary>
        public AVStream(AVFormatContext formatContext, FFMpegNet.AVCodec.AVCodec codec)
        {
            Handle = Native.fn_new_stream(formatContext.Handle);
            if (codec.MediaType == AVMediaType.AVMEDIA_TYPE_AUDIO)
                CodecContext = new AVAudioCodecContext(codec);
            else
                CodecContext = new AVVideoCodecContext(codec);
            formatContext.Streams.Add(this);
        }

        public AVCodecContext CodecContext { get; private set; }

        public int Index
        {
            get { return Native.fn_stream_index(Handle); }
        }
    }

    /// <summary>An output file: streams, header, packets in their encoder's time base, trailer.</summary>
    public class AVFormatContext
    {
        internal readonly IntPtr Handle;
        internal readonly List<AVStream> Streams = new List<AVStream>();

        public AVFormatContext()
        {
            Handle = Native.fn_format_alloc();
        }

        public void SetOutputFormat(AVOutputFormat format)
        {
            Native.fn_format_set_output(Handle, format.Handle);
        }

        public void OpenFile(string filename, FFMpegNet.AVIO.AVIO_FLAG flags)
        {
            if (Native.fn_format_open(Handle, filename, (int)flags) < 0)
                throw new System.IO.IOException("Could not open " + filename);
        }

        public void WriteHeader()
        {
            foreach (AVStream stream in Streams)
                Native.fn_stream_from_codec(stream.Handle, stream.CodecContext.Handle);
            int ret = Native.fn_write_header(Handle);
            if (ret < 0)
                throw new InvalidOperationException("Could not write the file header (error " + ret + ")");
        }

        public int InterleavedWriteFrame(AVPacket packet)
        {
            AVStream stream = Streams.Find(s => s.Index == packet.StreamIndex);
            AVRational timeBase = stream.CodecContext.TimeBase;
            return Native.fn_write_packet(Handle, packet.Handle, timeBase.Num, timeBase.Den);
        }

        public int WriteTrailer()
        {
            return Native.fn_write_trailer(Handle);
        }

        public int CloseFile()
        {
            return Native.fn_format_close(Handle);
        }
    }
}

namespace FFMpegNet.SwScale
{
    [Flags]
    public enum SWS_Flag
    {
        SWS_FAST_BILINEAR = 1,
        SWS_BILINEAR = 2,
        SWS_BICUBIC = 4,
    }

    /// <summary>Converts pictures between sizes and pixel formats (sws_scale).</summary>
    public class SwScaler : IDisposable
    {
        private IntPtr handle;

        public SwScaler(int sourceWidth, int sourceHeight, AVPixelFormat sourceFormat,
            int destinationWidth, int destinationHeight, AVPixelFormat destinationFormat, SWS_Flag flags)
        {
            SourceWidth = sourceWidth;
            SourceHeight = sourceHeight;
            SourceFormat = sourceFormat;
            DestinationWidth = destinationWidth;
            DestinationHeight = destinationHeight;
            DestinationFormat = destinationFormat;
            handle = Native.fn_sws_get(sourceWidth, sourceHeight, (int)sourceFormat,
                destinationWidth, destinationHeight, (int)destinationFormat, (int)flags);
            if (handle == IntPtr.Zero)
                throw new InvalidOperationException("Could not set up the scaler");
        }

        public int SourceWidth { get; private set; }
        public int SourceHeight { get; private set; }
        public AVPixelFormat SourceFormat { get; private set; }
        public int DestinationWidth { get; private set; }
        public int DestinationHeight { get; private set; }
        public AVPixelFormat DestinationFormat { get; private set; }

        /// <summary>Scales rows sliceY to sliceY+sliceHeight of source into destination.</summary>
        public int Scale(AVFrame source, int sliceY, int sliceHeight, AVFrame destination)
        {
            return Native.fn_sws_scale(handle, source.Handle, sliceY, sliceHeight, destination.Handle);
        }

        public void Dispose()
        {
            if (handle != IntPtr.Zero)
                Native.fn_sws_free(handle);
            handle = IntPtr.Zero;
        }
    }
}

namespace FFMpegNet.SwResample
{
    /// <summary>Converts audio between channel layouts, sample formats and rates (swr_convert).</summary>
    public class SwResampleContext : IDisposable
    {
        private IntPtr handle;

        public SwResampleContext(long outputChannelLayout, AVSampleFormat outputSampleFormat, int outputSampleRate,
            long inputChannelLayout, AVSampleFormat inputSampleFormat, int inputSampleRate)
        {
            handle = Native.fn_swr_alloc(outputChannelLayout, (int)outputSampleFormat, outputSampleRate,
                inputChannelLayout, (int)inputSampleFormat, inputSampleRate);
        }

        /// <summary>0 when ready, else FFmpeg's error.</summary>
        public int Init()
        {
            return handle == IntPtr.Zero ? -1 : Native.fn_swr_init(handle);
        }

        /// <summary>
        /// Converts inputCount samples per channel from the input planes into at most outputCount
        /// in the output planes. All the input is taken (what does not fit is kept for the next
        /// call), so the return is the number of input samples used, or FFmpeg's error.
        /// </summary>
        public int Convert(IntPtr output, int outputCount, IntPtr input, int inputCount)
        {
            int ret = Native.fn_swr_convert(handle, output, outputCount, input, inputCount);
            return ret < 0 ? ret : inputCount;
        }

        public void Dispose()
        {
            if (handle != IntPtr.Zero)
                Native.fn_swr_free(handle);
            handle = IntPtr.Zero;
        }
    }
}
