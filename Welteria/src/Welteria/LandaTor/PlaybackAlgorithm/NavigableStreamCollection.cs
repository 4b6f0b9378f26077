/*
 * Abstract base for one track's navigable streams. Derived classes supply the sample stepping
 * (GoToTime, the Next* methods and PreviousSample), while this class keeps the track name and a
 * StreamList of the streams seen so far. Derived code registers streams through AddStream, which
 * adds each one to the list and raises NewStream only the first time that stream object appears.
 * The query members all forward to that list, so their indices are positions in it.
 */
using System;

namespace Welteria.LandaTor.PlaybackAlgorithm
{
    public abstract class NavigableStreamCollection : ISampleSequence, IStreamSelection
    {
        string trackName;
        /// <summary>
        /// Holds every stream registered for this track, with its active flag and type; it is
        /// created empty and emptied again by Reset.
        /// </summary>
        StreamList displayState;

        public abstract bool GoToTime(NavigationTime targetTime, StreamWorkingSet workingSet, out SuperSample sample);
        public abstract bool NextSample(SuperSample startSample, NavigationTime endTime, StreamWorkingSet workingSet, out SuperSample sample);
        public abstract bool NextAudioSample(SuperSample startSample, NavigationTime endTime, StreamWorkingSet workingSet, out SuperSample sample);
        public abstract bool NextVideoSample(SuperSample startSample, NavigationTime endTime, StreamWorkingSet workingSet, out SuperSample sample);
        public abstract bool PreviousSample(SuperSample startSample, NavigationTime endTime, StreamWorkingSet workingSet, out SuperSample sample);

        protected NavigableStreamCollection(string trackName)
        {
            this.trackName = trackName;
            displayState = new StreamList();
        }

        public string TrackName
        {
            get { return trackName; }
        }

        public int StreamCount
        {
            get { return displayState.StreamCount; }
        }

        public int ActiveStreamCount
        {
            get { return displayState.ActiveStreamCount; }
        }

        public Welteria.CCTVModel.IStream Stream(int trackStreamIndex)
        {
            return displayState.Stream(trackStreamIndex);
        }

        public bool IsStreamActive(int trackStreamIndex)
        {
            return displayState.IsStreamActive(trackStreamIndex);
        }

        public bool SetNewStreamsActive
        {
            get { return displayState.SetNewStreamsActive; }
            set { displayState.SetNewStreamsActive = value; }
        }

        public virtual void SetActiveStreams(int[] streamIndices)
        {
            displayState.SetActiveStreams(streamIndices);
        }

        public bool IsAudio(int trackStreamIndex)
        {
            return displayState.IsAudio(trackStreamIndex);
        }
        public bool IsVideo(int trackStreamIndex)
        {
            return displayState.IsVideo(trackStreamIndex);
        }
        public bool StreamIsGood(int trackStreamIndex)
        {
            return displayState.StreamIsGood(trackStreamIndex);
        }

        public event EventHandler<Welteria.EventArgs<int>> NewStream;

        /// <summary>
        /// The event args carry the stream's TrackStreamIndex, and nothing is raised when no
        /// handler is attached.
        /// </summary>
        protected void OnNewStream(SuperStream stream)
        {
            if (NewStream != null)
            {
                NewStream(this, new Welteria.EventArgs<int>(stream.TrackStreamIndex));
            }
        }

        protected void AddStream(SuperStream stream)
        {
            // StreamList.Add compares by reference, so registering the same object twice raises
            // the event once, but a distinct object is added and announced even if it describes
            // the same stream.
            if (displayState.Add(stream))
            {
                OnNewStream(stream);
            }
        }

        /// <summary>
        /// Empties the stream list but leaves SetNewStreamsActive unchanged, so streams added after
        /// a reset still take the current setting.
        /// </summary>
        public virtual void Reset()
        {
            displayState.Clear();
        }
    }
}
