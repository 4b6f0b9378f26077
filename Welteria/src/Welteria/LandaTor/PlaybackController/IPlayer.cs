using System;
using GarneVan;
using Welteria.Video;
using Welteria.VideoProcessing;
using Welteria.CCTVModel;
using Welteria.RecordingFileStructure.Support;
using Welteria.RecordingFileStructure;
using Welteria.Video.IPP;

namespace Welteria.LandaTor.PlaybackController
{
    public interface IPlayer
    {
        /// <summary>
        /// Every sender parameter on this interface identifies the caller, so that listeners can
        /// tell changes they made themselves from changes made by others.
        /// </summary>
        void SetTrackNavigator(PlaybackAlgorithm.INavigator
        navigator);

        void SetSampleHandler(ISampleHandler sampleHandler);

        void SetSpeed(double speed, object sender);

        double CurrentSpeed { get; }

        void Shutdown(object sender);

        /// <summary>
        /// Each navigation call returns the samples now current, which may be one per track.
        /// </summary>
        ISample[] GoToTime(long time, object sender);

        ISample[] NextSample(object sender);

        ISample[] PreviousSample(object sender);

        // Used to refresh when time taken by a track is updated. Returns new Time and Samples whose tracks have changed.
        ISample[] RefreshSamples(object sender); 

        SvSampleTime CurrentTime { get; }

        /// <summary>
        /// Raised whenever the playback position moves; PlaybackHalted is raised when playback
        /// stops on its own.
        /// </summary>
        event EventHandler<EventArgs<SvSampleTime>> CurrentTimeChanged;

        event EventHandler<EventArgs<SvSampleTime>> PlaybackHalted;
    }
}
