/*
 * Passes video frames through with one frame of lookahead and closes long gaps between their
 * timestamps. It holds the current and next frame from its source, with a reference taken on each,
 * and compares their original timestamps. When the gap is over 7000 units of the source time base,
 * it queues an extra frame and moves this and every later frame earlier by the excess, which
 * accumulates in ptsCorrection. Pts values are rewritten in place on the frames the source hands
 * out.
 */
namespace GarneVan
{
	using FFMpegNet;
	using FFMpegNet.AVCodec;
	using FFMpegNet.AVUtil;
	using System;

	public class InterstitialGenerator : IFrameSource
	{
		public InterstitialGenerator(IFrameSource frameSource)
		{
            if(frameSource == null)
                throw new ArgumentNullException("frameSource");
            this.frameSource = frameSource;
		}

        public void MoveNext()
        {
            if(interstitialFrame != null)
            {
                presentationFrame = interstitialFrame;
                interstitialFrame = null;
                return;
            }

            // This branch runs on the first call, or after the source has ended, and reads two
            // frames to fill current and next. A null current with a non-null next breaks the rule
            // that next is only ever held alongside current.
            if(currentFrame == null)
            {
                if(nextFrame != null)
                    throw new InvalidOperationException();

                frameSource.MoveNext();
                currentFrame = frameSource.Frame as AVVideoFrame;

                if(currentFrame == null)
                {
                    presentationFrame = null;
                    return;
                }

                currentFrame.AddRef();
                trueCurrentPts = currentFrame.Pts;

                frameSource.MoveNext();
                nextFrame = frameSource.Frame as AVVideoFrame;

                if(nextFrame == null)
                {
                    presentationFrame = currentFrame;
                    return;
                }

                nextFrame.AddRef();
                trueNextPts = nextFrame.Pts;
            }
            else
            {
                // Shifting: the reference held on current is dropped and next becomes current with
                // its own reference. The reference it held as next is dropped once a new next has
                // been read.
                currentFrame.Release();
                currentFrame = nextFrame;

                if(currentFrame == null)
                {
                    presentationFrame = null;
                    return;
                }

                currentFrame.AddRef();
                trueCurrentPts = trueNextPts;

                frameSource.MoveNext();
                if(nextFrame != null)
                    nextFrame.Release();

                nextFrame = frameSource.Frame as AVVideoFrame;
                if(nextFrame == null)
                {
                    // At the source's end no gap check runs: current is shown, and the next call
                    // finds next null and reports the end.
                    trueNextPts = trueCurrentPts + 1000;
                    presentationFrame = currentFrame;
                    return;
                }
                else
                {
                    trueNextPts = nextFrame.Pts;
                    nextFrame.AddRef();
                }
            }

            // delta uses the original timestamps, so earlier corrections do not hide later gaps.
            // The correction is subtracted from next only once, when it is first read.
            long delta = trueNextPts - trueCurrentPts;
            nextFrame.Pts -= ptsCorrection;

            // Example: current Pts 1000, next true Pts 20000, correction 0. delta is 19000, so
            // next becomes 6000 and the correction becomes 12000. The extra frame gets 6000 and
            // next gets 8000. A later frame at 21000 then gets 9000, keeping its gap of 1000.
            if(delta > 7000)
            {
                nextFrame.Pts = currentFrame.Pts + 5000;
                ptsCorrection += delta - 7000;

                if(interstitialFrame == null)
                {
                    // The extra frame is newly allocated with the current frame's pixel format and
                    // size. The following MoveNext returns it before shifting to next.
                    interstitialFrame = new AVVideoFrame(currentFrame.AVPixelFormat, currentFrame.Width, currentFrame.Height);
                }

                interstitialFrame.Pts = nextFrame.Pts;
                nextFrame.Pts += 2000;

                presentationFrame = currentFrame;
            }
            else
            {
                presentationFrame = currentFrame;
            }
        }

        public AVFrame Frame
        {
            get { return presentationFrame; }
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


        private IFrameSource        frameSource;
		private AVVideoFrame        currentFrame;
		private AVVideoFrame        nextFrame;
		private AVVideoFrame        presentationFrame;
        private AVVideoFrame        interstitialFrame;
        private long                trueCurrentPts;
        private long                trueNextPts;
        private long                ptsCorrection;
	}
}
