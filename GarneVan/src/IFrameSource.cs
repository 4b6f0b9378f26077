/*
 * Pull-style frame source: call MoveNext, then read Frame, TimeBase and StreamIndex.
 */
using FFMpegNet.AVCodec;
using FFMpegNet.AVUtil;

namespace GarneVan
{
    public interface IFrameSource
    {
        void MoveNext();

        AVFrame Frame { get; }

        AVRational TimeBase { get; }

        int StreamIndex { get; set; }
    }
}
