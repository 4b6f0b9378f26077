/*
 * Pull-style packet source: call MoveNext, then read Packet and TimeBase.
 */
using FFMpegNet.AVCodec;
using FFMpegNet.AVUtil;

namespace GarneVan
{
    public interface IPacketSource
    {
        void MoveNext();

        AVPacket Packet { get; }

        AVRational TimeBase { get; }
    }
}
