/*
 * Converts audio from its source to the encoder's sample rate and sample format when the source
 * rate differs from the codec's, and otherwise passes frames through. MoveNext only advances the
 * source, and the conversion runs in the Frame getter. Each read of Frame therefore resamples the
 * current source frame again into a newly allocated frame.
 */
namespace GarneVan
{
    using FFMpegNet.AVCodec;
    using FFMpegNet.AVUtil;
    using System;

    public class Resampler : IFrameSource
	{
        public Resampler(IFrameSource frameSource, AVAudioCodecContext targetContext, int sourceSampleRate)
		{
            if(frameSource == null)
                throw new ArgumentNullException("frameSource");
            if(targetContext == null)
                throw new ArgumentNullException("targetContext");

            this.frameSource = frameSource;
            this.codecContext = targetContext;

            // The resample context is built only when the rates differ. Its first argument is the
            // output rate (the codec's) and its second the input rate (the source's).
            if(codecContext.SampleRate != sourceSampleRate)
                this.resampleContext = new ResampleContext(
                    codecContext.SampleRate, // Audio sampling frequency
                    sourceSampleRate,   // Audio sampling frequency
                    1,          // Bandwidth
                    10,         // Length
                    1,          // Frequency
                    1.0);       // Cutoff
            else
                this.resampleContext = null;
		}

        public void MoveNext()
        {
            frameSource.MoveNext();
        }

        public AVFrame Frame
        {
            get 
            {
                if(resampleContext == null)
                    return frameSource.Frame;
                AVAudioFrame input = frameSource.Frame as AVAudioFrame;
                if(input == null)
                    return null;

                // Example: 1024 samples at 48000 Hz last 0.02133 s. At 44100 Hz that is 940.8
                // samples, truncated to 940.
                double inputSeconds = (double)input.NumberOfSamples / input.SampleRate;
                AVAudioFrame
                    resampledFrame = new AVAudioFrame(
                        codecContext.SampleFormat,
                        (int)(inputSeconds * codecContext.SampleRate),
                        input.Channels,
                        codecContext.SampleRate);

                resampleContext.Resample(input, resampledFrame);
                // Pts is copied unchanged, which stays consistent because TimeBase still reports
                // the source's time base.
                resampledFrame.Pts = input.Pts;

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
        private ResampleContext resampleContext;
    }
}
