/*
 * Wraps a TrackNavigator, which the constructor builds from a stream collection and a search
 * range, behind the INavigator and IStreamSelection interfaces. Every member forwards to that
 * navigator and returns its result unchanged. Calls that only read or set navigator state go
 * between CheckMutex and ReleaseMutex. Calls that move the position or change the active streams
 * go between CheckOperationMutex and ReleaseOperationMutex. All four hooks have empty bodies, so
 * no call here waits on another.
 */
using System;
using Welteria.LandaTor.PlaybackAlgorithm;
using System.Threading;
using Welteria.CCTVModel;

namespace Welteria.LandaTor.PlaybackController
{
    /// <summary>
    /// Provides a wrapper for an instance of TrackNavigator.
    /// </summary>
    [Obsolete("Doesn't actually do locking, so entire wrapper is not needed")]
    public class LockingTrackNavigator : INavigator, IStreamSelection
    {
        /// <summary>
        /// Exception type that carries only a message, which it passes to the base Exception.
        /// </summary>
        public class DeadlockException : Exception
        {
            public DeadlockException(string msg)
                : base(msg)
            {
            }
        }

        /// <summary>
        /// The wrapped navigator, created once in the constructor and the target of every forwarded
        /// call.
        /// </summary>
        private TrackNavigator trackNavigator;
        private Mutex mutex;
        private Mutex operationMutex;

        /// <summary>
        /// The collection and range are passed unchanged to the TrackNavigator constructor.
        /// </summary>
        public LockingTrackNavigator(PlaybackAlgorithm.NavigableStreamCollection track,
            TimeSpan searchRange)
        {
            this.operationMutex = new Mutex();
            this.mutex = new Mutex();

            this.trackNavigator = new PlaybackAlgorithm.TrackNavigator(track, searchRange);
        }

        #region INavigator Interface
        #region Accessible Throughout Life of Object
        public int StreamCount
        {
            get
            {
                this.CheckMutex();
                int rval = this.trackNavigator.StreamCount;
                this.ReleaseMutex();
                return rval;
            }
        }


        public NavigableStreamCollection Track
        {
            get
            {
                this.CheckMutex();
                NavigableStreamCollection rval = this.trackNavigator.Track;
                this.ReleaseMutex();
                return rval;
            }
        }
        #endregion

        #region Accessible During Operations Only
        /// <summary>
        /// Moves the wrapped navigator to the given time and returns the samples it reports there;
        /// it is one of the position-changing calls that use the operation hooks.
        /// </summary>
        public SampleWithStreamIndex[] GoToTime(NavigationTime time)
        {
            this.CheckOperationMutex();
            SampleWithStreamIndex[] rval = this.trackNavigator.GoToTime(time);
            this.ReleaseOperationMutex();
            return rval;
        }

        public SampleWithStreamIndex[] StepBackward()
        {
            this.CheckOperationMutex();
            SampleWithStreamIndex[] rval = this.trackNavigator.StepBackward();
            this.ReleaseOperationMutex();
            return rval;
        }

        public SampleWithStreamIndex[] StepForward()
        {
            this.CheckOperationMutex();
            SampleWithStreamIndex[] rval = this.trackNavigator.StepForward();
            this.ReleaseOperationMutex();
            return rval;
        }

        /// <summary>
        /// The index goes to the wrapped navigator with no range check in this class.
        /// </summary>
        public IStream Stream(int trackStreamIndex)
        {
            this.CheckMutex();
            IStream rval = this.trackNavigator.Stream(trackStreamIndex);
            this.ReleaseMutex();
            return rval;
        }

        /// <summary>
        /// Returns the wrapped navigator's result for the next video sample up to the end time;
        /// NextAudioSample below does the same for audio.
        /// </summary>
        public SSIResult NextVideoSample(NavigationTime endTime)
        {
            this.CheckOperationMutex();
            SSIResult rval = this.trackNavigator.NextVideoSample(endTime);
            this.ReleaseOperationMutex();
            return rval;
        }

        public SSIResult NextAudioSample(NavigationTime endTime)
        {
            this.CheckOperationMutex();
            SSIResult rval = this.trackNavigator.NextAudioSample(endTime);
            this.ReleaseOperationMutex();
            return rval;
        }

        public SampleWithStreamIndex[] CurrentSamples
        {
            get
            {
                this.CheckMutex();
                SampleWithStreamIndex[] rval = this.trackNavigator.CurrentSamples;
                this.ReleaseMutex();
                return rval;
            }
        }

        public bool IsStreamActive(int trackStreamIndex)
        {
            this.CheckMutex();
            bool rval = this.trackNavigator.IsStreamActive(trackStreamIndex);
            this.ReleaseMutex();
            return rval;
        }

        /// <summary>
        /// Changes which streams are active, so it uses the operation hooks rather than the state
        /// hooks.
        /// </summary>
        public void SetActiveStreams(int[] streamIndices)
        {
            this.CheckOperationMutex();
            this.trackNavigator.SetActiveStreams(streamIndices);
            this.ReleaseOperationMutex();
        }

        public bool IsVideo(int trackStreamIndex)
        {
            this.CheckMutex();
            bool rval = this.trackNavigator.IsVideo(trackStreamIndex);
            this.ReleaseMutex();
            return rval;
        }

        public bool IsAudio(int trackStreamIndex)
        {
            this.CheckMutex();
            bool rval = this.trackNavigator.IsAudio(trackStreamIndex);
            this.ReleaseMutex();
            return rval;
        }
        #endregion

        #region Access Only On Same Thread As Used For Construction
        /// <summary>
        /// Captures the navigator state; RestoreState takes such a state back and returns the
        /// samples the wrapped navigator reports after restoring it.
        /// </summary>
        public NavigationState GetState()
        {
            this.CheckMutex();
            NavigationState rval = this.trackNavigator.GetState();
            this.ReleaseMutex();
            return rval;
        }

        public SampleWithStreamIndex[] RestoreState(NavigationState state)
        {
            this.CheckMutex();
            SampleWithStreamIndex[] rval = this.trackNavigator.RestoreState(state);
            this.ReleaseMutex();
            return rval;
        }
        #endregion
        #endregion


        #region IStreamSelection Interface

        public int ActiveStreamCount
        {
            get 
            {
                this.CheckMutex();
                int rval = this.trackNavigator.ActiveStreamCount;
                this.ReleaseMutex();
                return rval;
            }
        }

        /// <summary>
        /// The getter and the setter both forward to the wrapped navigator's property of the same
        /// name.
        /// </summary>
        public bool SetNewStreamsActive
        {
            get
            {
                this.CheckMutex();
                bool rval = this.trackNavigator.SetNewStreamsActive;
                this.ReleaseMutex();
                return rval;
            }
            set
            {
                this.CheckMutex();
                this.trackNavigator.SetNewStreamsActive = value;
                this.ReleaseMutex();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// State-access hook called before each read, paired with ReleaseMutex afterwards; both are
        /// empty, so the wrapped call runs directly.
        /// </summary>
        private void CheckMutex()
        {
        }

        private void ReleaseMutex()
        {
        }

        /// <summary>
        /// Hook pair around position-changing calls, which also have empty bodies.
        /// </summary>
        private void CheckOperationMutex()
        {
        }

        private void ReleaseOperationMutex()
        {
        }

        #endregion
    }
}
