/*
 * Fills gaps in a frame source so frames come out on a fixed step of round(1000 / targetFPS) Pts
 * units, repeating the previous frame with rewritten Pts until the step reaches the next source
 * frame. It looks one frame ahead: prevFrame is what Frame returns, currentFrame is the next
 * source frame, and each MoveNext either emits another copy of prevFrame or promotes currentFrame
 * onto the grid. At the end the last frame is repeated about as often as earlier frames were on
 * average. A targetFPS of zero or less passes frames through unchanged.
 */
using System;
using FFMpegNet.AVCodec;
using FFMpegNet.AVUtil;

namespace GarneVan
{
	public class Retimer : IFrameSource
	{
		IFrameSource frameSource;
        double targetFPS;

        AVFrame currentFrame;
        AVFrame prevFrame;
        /// <summary>
        /// Grid Pts of prevFrame; copies are placed at this value plus multiples of the step.
        /// </summary>
        long prevFramePts;

        /// <summary>
        /// Step multiplier for the next copy of prevFrame; 0 only before the first frame is
        /// emitted.
        /// </summary>
        int duplicatesSupplied;
        long ptsOffset;
        long totalFramesSupplied;
        long originalFramesSupplied;
        /// <summary>
        /// -1 until the end is reached, or 0 for a one-frame source.
        /// </summary>
        long finalDuplicatesRequired = -1;

		public Retimer(IFrameSource frameSource, double targetFPS)
		{
			if (frameSource == null)
			{
                throw new ArgumentNullException("frameSource");
			}
            this.frameSource = frameSource;
            this.targetFPS = targetFPS;
		}

        public void MoveNext()
        {
            if(this.targetFPS <= 0)
            {
                // Pass-through mode: the held reference moves from the last frame to the new one.
                if(prevFrame != null)
                {
                    prevFrame.Release();
                }
                frameSource.MoveNext();
                prevFrame = frameSource.Frame;
                if (prevFrame != null)
                {
                    prevFrame.AddRef();
                    this.prevFramePts = prevFrame.Pts;
                }
            }
            else
            {
                // The first call primes two frames, so the gap between them is known.
                if (this.prevFrame == null)
                {
                    if (this.currentFrame != null)
                    {
                        throw new InvalidOperationException();
                    }
                    frameSource.MoveNext();
                    this.prevFrame = frameSource.Frame;
                    if (this.prevFrame == null)
                    {
                        return;
                    }
                    this.prevFrame.AddRef();
                    this.prevFramePts = this.prevFrame.Pts;
                    frameSource.MoveNext();
                    this.currentFrame = frameSource.Frame;
                    if (this.currentFrame != null)
                    {
                        this.currentFrame.AddRef();
                    }
                    else
                    {
                        // A source of one frame hands that frame out once, with no duplicates.
                        this.finalDuplicatesRequired = 0;
                        return;
                    }
                }

                // Step in Pts units: targetFPS 25 gives round(1000/25) = 40, and 30 gives
                // round(33.3) = 33.
                int incrementalPts = (int)Math.Round(1f / (((float)this.targetFPS) / 1000f));

                if (this.currentFrame == null)
                {
                    // End has been reached.
                    if(this.prevFrame != null)
                    {
                        if (this.finalDuplicatesRequired == -1)
                        {
                            // Average extra copies per source interval, rounded; e.g. 5 frames
                            // emitted from 3 originals gives (5-3)/(3-1) = 1 more copy of the last
                            // frame.
                            double trueResult = ((double)(this.totalFramesSupplied - this.originalFramesSupplied)) / (this.originalFramesSupplied - 1);
                            this.finalDuplicatesRequired = (long)Math.Round(trueResult);
                            this.duplicatesSupplied = 1;
                        }
                        if (this.finalDuplicatesRequired <= 0)
                        {
                            prevFrame.Release();
                            this.prevFrame = null;
                        }
                        else
                        {
                            this.finalDuplicatesRequired -= 1;
                            // Each final copy moves one step further, e.g. 200 then 240 with a
                            // step of 40.
                            this.prevFrame.Pts = this.prevFramePts + (incrementalPts * this.duplicatesSupplied);
                            this.duplicatesSupplied += 1;
                            this.totalFramesSupplied += 1;
                        }
                    }
                    return;
                }
                this.prevFrame.Pts = this.prevFramePts + (incrementalPts * this.duplicatesSupplied);
                // While the grid point is before the next source frame, prevFrame is emitted
                // again; e.g. source Pts 0 and 100 with step 40 give 0, 40, 80.
                if (this.prevFrame.Pts < this.currentFrame.Pts)
                {
                    if (this.duplicatesSupplied == 0)
                    {
                        this.originalFramesSupplied += 1;
                    }
                    this.duplicatesSupplied += 1;
                    this.totalFramesSupplied += 1;
                }
                else 
                {
                    this.originalFramesSupplied += 1;
                    // How far the grid overshot the source frame: at grid 120 and source 100 the
                    // offset is 20 and the frame is emitted at 120.
                    this.ptsOffset = this.prevFrame.Pts - this.currentFrame.Pts;
					this.currentFrame.Pts = this.prevFrame.Pts;

					if (this.prevFrame != null)
					{
						prevFrame.Release();
						this.prevFrame = null;
					}
					this.prevFrame = this.currentFrame;
					// AddRef then Release hands the single reference from currentFrame to
					// prevFrame.
					this.prevFrame.AddRef();
					this.currentFrame.Release();

                    this.prevFramePts = this.prevFrame.Pts;
                    frameSource.MoveNext();
                    this.currentFrame = frameSource.Frame;
                    if (this.currentFrame != null)
                    {
                        this.currentFrame.AddRef();
                    }
					// The promoted frame is emitted now at its grid Pts, so its next copy is one
					// step later.
					this.duplicatesSupplied = 1;
					this.totalFramesSupplied += 1;

					// A frame moved later onto the grid is not counted in the total.
					if (this.ptsOffset > 0)
                    {
                        this.duplicatesSupplied = 1;
                        this.totalFramesSupplied--;
                    }
                }
            }
		}

        /// <summary>
        /// Returns the frame being emitted, with its Pts already rewritten by MoveNext, or null
        /// before the first frame and after the last.
        /// </summary>
        public AVFrame Frame
        {
            get
            {
			    if (this.targetFPS <= 0)
			    {
				    return this.frameSource.Frame;
			    }
                else
                {
                    return this.prevFrame;
                }
            }
        }

        public AVRational TimeBase
        {
            get
            {
                return this.frameSource.TimeBase;
            }
        }

        public int StreamIndex
        {
            get
            {
                return this.frameSource.StreamIndex;
            }
            set
            {
                this.frameSource.StreamIndex = value;
            }
        }
	}
}
