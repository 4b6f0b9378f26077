/*
 * Immutable pairing of a sample with the index of the track stream it came from, so the sample can
 * be passed around without losing which stream it belongs to.
 */
using Welteria.CCTVModel;

namespace Welteria.LandaTor.PlaybackAlgorithm
{
    public class SampleWithStreamIndex
    {
        readonly int trackStreamIndex;
        readonly ISample sample;

        public int TrackStreamIndex
        {
            get { return trackStreamIndex; }
        }

        public ISample Sample
        {
            get { return sample; }
        }

        public SampleWithStreamIndex(ISample sample, int trackStreamIndex)
        {
            this.sample = sample;
            this.trackStreamIndex = trackStreamIndex;
        }
    }
}
