/*
 * Builds an export that writes an optional audio source and an optional video source into one
 * output file, with the container chosen from the file name. The constructor does all the setup.
 * For each source present, it creates a stream, opens an encoder and wraps the source in a chain
 * of frame stages that ends in an Encoder. It then gives each source its stream index, opens the
 * file, writes the header and registers the encoders with a Multiplexer. Run drives the
 * multiplexer until the sources are spent and then finishes the file.
 */
namespace GarneVan
{
	using FFMpegNet.AVCodec;
	using FFMpegNet.AVFormat;
	using FFMpegNet.AVUtil;
	using System;

	public class ExportPipeline
	{
        AVFormatContext      formatContext;
        AVOutputFormat       outputFormat;
        AVCodec              videoCodec;
        AVStream             videoStream;
        AVCodec              audioCodec;
        AVStream             audioStream;

        Multiplexer          multiplexer;

        Encoder              audioEncoder;
        Reframer             audioReframer;
        Resampler            audioResampler;
        IFrameSource         audioSource;

        Retimer              videoRetimer;
        Encoder              videoEncoder;
        InterstitialGenerator
                             videoInterstitialGenerator;
        Rescaler             videoRescaler;
        IFrameSource         videoSource;

		public ExportPipeline(IFrameSource audioSource, IFrameSource videoSource, string outputFilename)
		{
            FFMpeg.RegisterAll();

            this.audioSource = audioSource;
            this.videoSource = videoSource;

            // The container is guessed from the output file name alone, since both other hints are
            // null.
            outputFormat = AVOutputFormat.GuessFormat(null, outputFilename, null);

            formatContext = new AVFormatContext();
            formatContext.SetOutputFormat(outputFormat);

            // Video is encoded as MJPEG at a fixed 640x480 in YUVJ420P. The 1/1000 time base makes
            // the codec's timestamps milliseconds, the same unit the Multiplexer compares in.
            if(videoSource != null)
            {
                AVCodecID codecId = AVCodecID.AV_CODEC_ID_MJPEG;
                videoCodec = AVCodec.FindEncoder(codecId);

                videoStream = new AVStream(formatContext, videoCodec);
                AVVideoCodecContext videoCodecContext = videoStream.CodecContext as AVVideoCodecContext;
                videoCodecContext.AVPixelFormat = AVPixelFormat.AV_PIX_FMT_YUVJ420P;
                videoCodecContext.TimeBase = new AVRational(1, 1000);
                videoCodecContext.Width = 640;
                videoCodecContext.Height = 480;
                videoCodecContext.MediaType = AVMediaType.AVMEDIA_TYPE_VIDEO;

                if(codecId == AVCodecID.AV_CODEC_ID_MJPEG)
                    videoCodecContext.BitRate = 999999999;

                // I don't know if this is actually needed, since it is the output rather than codec context that we should be querying. but it seems to work
                if((outputFormat.Flags & OutputFormatFlag.AVFMT_GLOBALHEADER) != 0)
                    videoCodecContext.Flags |= CodecFlag.GLOBAL_HEADER;
                videoCodecContext.Open(videoCodec);

                // Frames flow from the source through the Rescaler, InterstitialGenerator and
                // Retimer into the Encoder. Each stage pulls from the one it wraps, so the
                // Encoder's MoveNext drives the whole chain. The Rescaler is given the codec
                // context it converts frames for.
                videoRescaler = new Rescaler(videoSource, videoCodecContext);
                videoInterstitialGenerator = new InterstitialGenerator(videoRescaler);
                videoRetimer = new Retimer(videoInterstitialGenerator, 0);
                videoEncoder = new Encoder(videoRetimer, videoCodecContext);
            }

            // Audio is encoded as MP2 with signed 16-bit samples at 44100 Hz.
            if(audioSource != null)
            {
                AVCodecID codecId = AVCodecID.AV_CODEC_ID_MP2;
                audioCodec = AVCodec.FindEncoder(codecId);

                audioStream = new AVStream(formatContext, audioCodec);
                AVAudioCodecContext audioCodecContext = audioStream.CodecContext as AVAudioCodecContext;
                audioCodecContext.TimeBase = new AVRational(1, 1000);
                audioCodecContext.SampleFormat = AVSampleFormat.AV_SAMPLE_FMT_S16;
                audioCodecContext.SampleRate = 44100;
                // The codec keeps the source's channels, which the resampler does not change; the
                // source's current frame, made when it is opened, gives them and its rate.
                AVAudioFrame sourceFrame = audioSource.Frame as AVAudioFrame;
                // audioSource.Frame must already be an AVAudioFrame here; otherwise sourceFrame is
                // null and reading Channels throws.
                audioCodecContext.Channels = sourceFrame.Channels;
                audioCodecContext.MediaType = AVMediaType.AVMEDIA_TYPE_AUDIO;

                // I don't know if this is actually needed, since it is the output rather than codec context that we should be querying. but it seems to work
                if((outputFormat.Flags & OutputFormatFlag.AVFMT_GLOBALHEADER) != 0)
                    audioCodecContext.Flags |= CodecFlag.GLOBAL_HEADER;
                audioCodecContext.Open(audioCodec);

                // The source's rate is changed to the codec's 44100 unless they are equal.
                audioResampler = new Resampler(audioSource, audioCodecContext, sourceFrame.SampleRate);
                // The Reframer gets one codec frame's worth of bytes: FrameSize samples per
                // channel × bytes per sample × channels. For example, if FrameSize were 1152 with
                // S16 stereo, that is 1152×2×2 = 4608 bytes. FrameSize is read after Open, once
                // the opened codec has set it.
                audioReframer = new Reframer(audioResampler,
                    audioCodecContext.FrameSize * AVSampleFormatHelper.BytesPerSample(audioCodecContext.SampleFormat) * audioCodecContext.Channels);
                audioEncoder = new Encoder(audioReframer, audioCodecContext);
            }

            // Stream indexes exist only after the streams are created. They are set on the
            // sources, the wrapping stages forward StreamIndex to the source they wrap, and the
            // Encoder stamps that index into each packet.
            if(videoSource != null)
                videoSource.StreamIndex = videoStream.Index;
            if(audioSource != null)
                audioSource.StreamIndex = audioStream.Index;

            // The file is opened and the header written only after every stream is configured and
            // its codec opened, because the header is built from the streams.
            formatContext.OpenFile(outputFilename, FFMpegNet.AVIO.AVIO_FLAG.WRITE);
            formatContext.WriteHeader();

            multiplexer = new Multiplexer(formatContext);
            // The audio encoder is added first, so when packets from both streams have equal
            // times, the Multiplexer writes the audio packet first.
            if(audioEncoder != null)
                multiplexer.AddPacketSource(audioEncoder);
            if(videoEncoder != null)
                multiplexer.AddPacketSource(videoEncoder);
        }

        /// <summary>
        /// If Run returns normally, the trailer is written and the file closed. If a stage throws,
        /// the exception leaves Run before either step.
        /// </summary>
        public void Run()
        {
			multiplexer.Run();
            formatContext.WriteTrailer();
            formatContext.CloseFile();
        }
    }
}
