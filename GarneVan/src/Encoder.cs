namespace GarneVan
{
	using FFMpegNet;
	using FFMpegNet.AVCodec;
	using FFMpegNet.AVUtil;
	using System;

	/// <summary>
	/// Pulls one frame from its source per MoveNext and encodes it; Packet is null once the source
	/// has run dry and the encoder holds no more packets.
	/// </summary>
	public class Encoder : IPacketSource
	{
      FFMpegNet.AVCodec.AVCodecContext codecContext;
      IFrameSource        frameSource;
      AVPacket            outputPacket;
      int                 frameCount;

		public Encoder(IFrameSource frameSource, FFMpegNet.AVCodec.AVCodecContext codecContext)
		{
            if(frameSource == null)
                throw new ArgumentNullException("frameSource");

            this.frameSource = frameSource;
            this.codecContext = codecContext;
            outputPacket = null;
            frameCount = 0;
		}

        public void MoveNext()
        {
            if(outputPacket != null)
                outputPacket.FreeData();

            outputPacket = new AVPacket();

            // The previous packet is freed before this pull, so a caller must finish with Packet
            // before calling MoveNext again.
            frameSource.MoveNext();

            if(frameSource.Frame == null)
            {
                // Once the source runs dry the encoder hands out the frames it still holds, one
                // packet per call, until it has none left.
                if(codecContext.Encode(outputPacket, null) < 0)
                    outputPacket = null;
                else
                    outputPacket.StreamIndex = frameSource.StreamIndex;
                return;
            }

            ++frameCount;

            // The frame's Pts is rescaled into the codec time base only for the Encode call and
            // put back afterwards, so upstream stages keep seeing their own time base.
            long oldPts = frameSource.Frame.Pts;
            frameSource.Frame.Pts = AVRational.RescaleQ(frameSource.Frame.Pts, frameSource.TimeBase, codecContext.TimeBase);
            frameSource.Frame.AddRef();
            int ret = codecContext.Encode(outputPacket, frameSource.Frame);
            frameSource.Frame.Pts = oldPts;
            if(ret < 0)
            {
                frameSource.Frame.Release();
                throw new InvalidOperationException("Encoder failed to compress frame");
            }
            // Stream index comes from the frame source so the muxer routes the packet to the
            // matching stream.
            outputPacket.StreamIndex = frameSource.StreamIndex;
            frameSource.Frame.Release();
        }

        public AVPacket Packet
        {
            get { return outputPacket; }
        }

        public override string ToString()
        {
            return string.Format("Encoder {0}", this.codecContext.CodecID.ToString());
        }

        public AVRational TimeBase
        {
            get { return codecContext.TimeBase; }
        }
    }
}
