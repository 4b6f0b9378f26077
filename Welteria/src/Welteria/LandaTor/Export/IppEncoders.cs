/*
 * Enumerates the IPP export components: an MPEG-2 encoder and muxer, and an H.264 encoder.
 */
using Welteria.VideoProcessing;
using Welteria.Video.IPP;
using System.Drawing.Imaging;
using Welteria.CCTVModel;
using System.Security.Cryptography;

namespace Welteria.LandaTor.Export
{
    public enum IppEncoders
    {
        MPEG2Encoder,
        MPEG2Muxer,
        H264Encoder,
    }

}
