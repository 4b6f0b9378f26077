/*
 * An internal stepping contract over samples. GoToTime starts from a target time, and every other
 * move starts from a given SuperSample. Each move reports success as a bool and returns the sample
 * it found through an out parameter, and every call is passed a StreamWorkingSet.
 */
using Welteria.CCTVModel;

namespace Welteria.LandaTor.PlaybackAlgorithm
{
    internal interface ISampleSequence
    {
        void Reset();
        bool GoToTime( NavigationTime targetTime, StreamWorkingSet workingSet, out SuperSample sample );
        bool NextSample( SuperSample startSample, NavigationTime endTime, StreamWorkingSet workingSet, out SuperSample sample );
        bool NextAudioSample( SuperSample startSample, NavigationTime endTime, StreamWorkingSet workingSet, out SuperSample sample );
        bool NextVideoSample( SuperSample startSample, NavigationTime endTime, StreamWorkingSet workingSet, out SuperSample sample );
        bool PreviousSample( SuperSample startSample, NavigationTime endTime, StreamWorkingSet workingSet, out SuperSample sample );
    }
}
