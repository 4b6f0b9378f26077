/*
 * Converts audio to the encoder's channel layout, sample format and rate through a swresample
 * context. The input layout, format and rate come from the constructor rather than from the
 * frames. Each MoveNext converts the current source frame into a new frame that this class holds a
 * reference on. It moves to the next source frame only once the conversions have accounted for all
 * of the current frame's samples.
 */
namespace GarneVan
{
    using FFMpegNet;
	using FFMpegNet.AVCodec;
	using FFMpegNet.AVUtil;
	using System;

	public class Resampler2 : IFrameSource
	{
        public Resampler2(IFrameSource frameSource, AVAudioCodecContext targetContext, int inputChannelLayout, AVSampleFormat inputSampleFormat, int inputSampleRate)
		{
            if(frameSource == null)
                throw new ArgumentNullException("frameSource");
            if(targetContext == null)
                throw new ArgumentNullException("targetContext");

            this.frameSource = frameSource;
            this.codecContext = targetContext;

            resampleContext = new FFMpegNet.SwResample.SwResampleContext(
                codecContext.ChannelLayout,
                codecContext.SampleFormat,
                codecContext.SampleRate,
                inputChannelLayout,
                inputSampleFormat,
                inputSampleRate);

            // A non-zero result from Init means the context cannot be used for Convert, so
            // construction fails.
            int error = resampleContext.Init();
            if(error != 0)
            {
                throw new Exception("Could not initialise SwResampleContext");
            }
		}

        public void MoveNext()
        {
            // A positive samplesToGo means the last conversion left samples over, so the same
            // input frame is used again.
            if(samplesToGo <= 0)
            {
                frameSource.MoveNext();
            }

            AVAudioFrame input = frameSource.Frame as AVAudioFrame;
            if(input == null)
            {
                // At the source's end, the last converted frame is released and Frame returns
                // null.
                if(samplesToGo <= 0 && resampledFrame != null)
                {
                    resampledFrame.Release();
                    resampledFrame = null;
                }

                return;
            }

            if(samplesToGo <= 0)
            {
                samplesToGo = input.NumberOfSamples;
                incomingPts = input.Pts;
            }

            double inputSeconds = (double)input.NumberOfSamples / input.SampleRate;

            if(resampledFrame != null)
                resampledFrame.Release();
            // The output is sized like the input's duration at the codec's rate: for example, 1024
            // samples at 48000 Hz become 940 at 44100 Hz. The channel count comes from the codec.
            resampledFrame = new AVAudioFrame(
                codecContext.SampleFormat,
                (int)(inputSeconds * codecContext.SampleRate),
                codecContext.Channels,
                codecContext.SampleRate);
            resampledFrame.AddRef();

            int samplesConverted = resampleContext.Convert(
                resampledFrame.Data,
                resampledFrame.NumberOfSamples,
                input.Data,
                input.NumberOfSamples);
            resampledFrame.Pts = incomingPts;

            samplesToGo -= samplesConverted;
            // Example: an input of 1152 samples with 1000 converted leaves 152. The next call
            // converts the same input frame again with Pts one higher, and a new frame is read
            // once samplesToGo drops to 0 or below.
            if(samplesToGo > 0) // i.e. samples converted is too small to fully account for all input samples
                ++incomingPts;
        }

        public AVFrame Frame
        {
            get 
            {
                if(resampleContext == null)
                    return frameSource.Frame;
                else
                    return resampledFrame;
            }
        }

        public int StreamIndex
        {
            get { return frameSource.StreamIndex; }
            set { frameSource.StreamIndex = value;}
        }

        public AVRational TimeBase
        {
            get { return frameSource.TimeBase; }
        }

        private IFrameSource frameSource;
        private AVAudioCodecContext codecContext;
        private FFMpegNet.SwResample.SwResampleContext resampleContext;

        int     samplesToGo;
        long    incomingPts;
        AVAudioFrame resampledFrame;
    }
}
