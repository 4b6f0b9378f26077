/*
 * Navigates a track of several streams, each addressed by an integer index. Seeking, stepping and
 * fetching the next audio or video sample up to an end time all return samples tagged with their
 * stream index. GetState and RestoreState save a position and return to it later.
 */
using Welteria.CCTVModel;
using System.IO;
using Welteria.BaseServerSvc;
using Welteria.Core;
using System.Media;

namespace Welteria.LandaTor.PlaybackAlgorithm
{
    public interface INavigator
    {
        int StreamCount { get; }
        NavigableStreamCollection Track { get; }
        SampleWithStreamIndex[] GoToTime(NavigationTime time);
        SampleWithStreamIndex[] StepBackward();
        SampleWithStreamIndex[] StepForward();
        IStream Stream(int trackStreamIndex);
        /// <summary>
        /// SSIResult pairs a success flag with the sample the step produced.
        /// </summary>
        SSIResult NextVideoSample(NavigationTime endTime);
        SSIResult NextAudioSample(NavigationTime endTime);
        SampleWithStreamIndex[] CurrentSamples { get; }
        bool IsStreamActive(int trackStreamIndex);
        void SetActiveStreams(int[] streamIndices);
        bool IsAudio(int trackStreamIndex);
        bool IsVideo(int trackStreamIndex);
        NavigationState GetState();
        SampleWithStreamIndex[] RestoreState(NavigationState state);
    }
}
