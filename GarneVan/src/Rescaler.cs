/*
 * Converts each frame from a wrapped frame source to the width, height and pixel format of an
 * output video codec context. MoveNext pulls the next source frame and, when its format or size
 * differs from the target, reuses or rebuilds a bicubic SwScaler that writes into a newly
 * allocated frame carrying the source Pts. Frame returns that converted frame while a scaler
 * exists and the source's own frame otherwise. TimeBase and StreamIndex pass straight through, and
 * held frames are counted with AddRef and Release.
 */
using System;
using FFMpegNet.SwScale;
using FFMpegNet.AVCodec;

namespace GarneVan
{
	public class Rescaler : IFrameSource
	{
		IFrameSource frameSource;
		SwScaler scaler;
		AVVideoFrame scaledFrame;
		/// <summary>
		/// Only its Width, Height and AVPixelFormat are read, as the conversion target.
		/// </summary>
		AVVideoCodecContext outputContext;

		public Rescaler(IFrameSource frameSource, AVVideoCodecContext outputContext)
		{
			if (frameSource == null)
			{
				throw new ArgumentNullException("frameSource");
			}
			this.frameSource = frameSource;
			this.scaledFrame = null;
			this.outputContext = outputContext;
		}


		public void MoveNext()
		{
			this.frameSource.MoveNext();
			// The as cast makes a non-video frame behave like a null one: the held output frame is
			// released, so while a scaler exists Frame then returns null.
			AVVideoFrame sourceFrame = this.frameSource.Frame as AVVideoFrame;
			if (sourceFrame == null)
			{
                if(this.scaledFrame != null)
                {
                    this.scaledFrame.Release();
                    this.scaledFrame = null;
                }
				return;
			}

			// Keeps the source frame alive through scaling; the reference is released after the
			// copy, or handed to scaledFrame when no scaler is used.
			sourceFrame.AddRef();

			bool scalerInvalid = false;
			if (this.outputContext.AVPixelFormat != sourceFrame.AVPixelFormat)
			{
				scalerInvalid = true;
			}
			if (this.outputContext.Width != sourceFrame.Width)
			{
				scalerInvalid = true;
			}
			if (this.outputContext.Height != sourceFrame.Height)
			{
				scalerInvalid = true;
			}

			if (scalerInvalid)
			{
                // An existing scaler is kept only when all six of its source and destination
                // parameters still match; for example, a 1280x720 source switching to 1920x1080
                // fails the SourceWidth check, so the scaler is disposed and rebuilt below.
                if (this.scaler != null)
                {
                    if (this.scaler.DestinationFormat != this.outputContext.AVPixelFormat)
                    {
                        this.scaler.Dispose();
                        this.scaler = null;
                    }
                    else if (this.scaler.DestinationWidth != this.outputContext.Width)
                    {
                        this.scaler.Dispose();
                        this.scaler = null;
                    }
                    else if (this.scaler.DestinationHeight != this.outputContext.Height)
                    {
                        this.scaler.Dispose();
                        this.scaler = null;
                    }
                    else if (this.scaler.SourceFormat != sourceFrame.AVPixelFormat)
                    {
                        this.scaler.Dispose();
                        this.scaler = null;
                    }
                    else if (this.scaler.SourceWidth != sourceFrame.Width)
                    {
                        this.scaler.Dispose();
                        this.scaler = null;
                    }
                    else if (this.scaler.SourceHeight != sourceFrame.Height)
                    {
                        this.scaler.Dispose();
                        this.scaler = null;
                    }
                }

                if (this.scaler == null)
                {
                    this.scaler = new SwScaler(
                        sourceFrame.Width,
                        sourceFrame.Height,
                        sourceFrame.AVPixelFormat,
                        this.outputContext.Width,
                        this.outputContext.Height,
                        this.outputContext.AVPixelFormat,
                        SWS_Flag.SWS_BICUBIC);
                }
			}

            if (this.scaler != null)
			{
                if(this.scaledFrame != null)
                {
                    this.scaledFrame.Release();
                }
                
                this.scaledFrame = new AVVideoFrame(this.scaler.DestinationFormat, this.scaler.DestinationWidth, this.scaler.DestinationHeight);
				this.scaledFrame.AddRef();
                // Rows 0 through the full source height, so the whole picture is scaled in one
                // slice.
                this.scaler.Scale(sourceFrame, 0, sourceFrame.Height, this.scaledFrame);
                // Copies the timestamp so timing survives the conversion.
                this.scaledFrame.Pts = sourceFrame.Pts;
                sourceFrame.Release();
			}
			else
			{
                // The frame is kept as it is, using the reference added above, and released on a
                // later call.
                if(this.scaledFrame != null)
                {
                    this.scaledFrame.Release();
                }
                this.scaledFrame = sourceFrame;
			}
		}

		public AVFrame Frame
		{
			get
			{
				if (this.scaler == null)
				{
					return this.frameSource.Frame;
				}
				else
				{
					return this.scaledFrame;
				}
			}
		}

        public int StreamIndex
        {
            get
            {
                return frameSource.StreamIndex;
            }
            set
            {
                frameSource.StreamIndex = value;
            }
        }

		public FFMpegNet.AVUtil.AVRational TimeBase
		{
			get
			{
				return frameSource.TimeBase;
			}
		}
	}
}
