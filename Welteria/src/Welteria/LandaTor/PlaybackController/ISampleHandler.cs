/*
 * Receives playback samples, through a plain call or a variant returning a bool, and returns a
 * sample control for a given stream.
 */
using Welteria.VideoProcessing;
using Welteria.CCTVModel;
using Welteria.RecordingFileStructure.Support;
using Welteria.RecordingFileStructure;
using Welteria.Video.IPP;
using Welteria.VideoProcessing.AudioProcessing;

namespace Welteria.LandaTor.PlaybackController
{
    public interface ISampleHandler
    {
        void SampleAvailable(ISample sample);

        bool TrySampleAvailable(ISample sample);

        ISampleControl GetControl(IStream stream);
    }
}
