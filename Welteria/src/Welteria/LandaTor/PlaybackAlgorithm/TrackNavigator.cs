using System;
using System.Collections.Generic;
using Welteria.CCTVModel;

namespace Welteria.LandaTor.PlaybackAlgorithm
{
    /// <summary>
    /// Navigates one track's streams as a single sequence of samples. The video samples on show,
    /// one per stream, are held in a CurrentSampleCollection; a seek gathers them by positioning
    /// the streams searchRange before the target and stepping forward to it, so a stream with no
    /// sample within searchRange of the target has none on show.
    /// </summary>
    public class TrackNavigator : INavigator, IStreamSelection
    {
        private NavigableStreamCollection track;
        private TimeSpan searchRange;
        private CurrentSampleCollection currentSamples;
        // The track position that video navigation starts from, and the one audio reads start from.
        private SuperSample position;
        private SuperSample audioPosition;
        private NavigationTime currentTime;

        public TrackNavigator(NavigableStreamCollection track, TimeSpan searchRange)
        {
            this.track = track;
            this.searchRange = searchRange;
            this.currentSamples = new CurrentSampleCollection(searchRange);
            this.position = SuperSample.BeforeStart(0);
            this.audioPosition = this.position;
            this.currentTime = NavigationTime.MinValue;
        }

        public int StreamCount
        {
            get { return track.StreamCount; }
        }

        public int ActiveStreamCount
        {
            get { return track.ActiveStreamCount; }
        }

        public NavigableStreamCollection Track
        {
            get { return track; }
        }

        public NavigationTime CurrentTime
        {
            get { return currentTime; }
        }

        public bool SetNewStreamsActive
        {
            get { return track.SetNewStreamsActive; }
            set { track.SetNewStreamsActive = value; }
        }

        public IStream Stream(int trackStreamIndex)
        {
            return track.Stream(trackStreamIndex);
        }

        public bool IsStreamActive(int trackStreamIndex)
        {
            return track.IsStreamActive(trackStreamIndex);
        }

        public bool IsAudio(int trackStreamIndex)
        {
            return track.IsAudio(trackStreamIndex);
        }

        public bool IsVideo(int trackStreamIndex)
        {
            return track.IsVideo(trackStreamIndex);
        }

        /// <summary>
        /// Samples of streams made inactive leave the samples on show.
        /// </summary>
        public void SetActiveStreams(int[] streamIndices)
        {
            track.SetActiveStreams(streamIndices);
            for (int i = 0; i < track.StreamCount; i++)
            {
                if (!track.IsStreamActive(i))
                {
                    currentSamples.RemoveStream(i);
                }
            }
        }

        public SampleWithStreamIndex[] CurrentSamples
        {
            get { return ToSamples(currentSamples.ToArray()); }
        }

        /// <summary>
        /// Returns the video samples on show at time, one per stream.
        /// </summary>
        public SampleWithStreamIndex[] GoToTime(NavigationTime time)
        {
            FillTo(SuperSample.TooLate(time, int.MaxValue), time);
            currentTime = time;
            return CurrentSamples;
        }

        /// <summary>
        /// Moves to the next video sample and returns it. When nothing is on show yet (at the start
        /// or after a seek that found nothing), the other video streams' first samples within
        /// searchRange are brought in as well, so every camera shows its first frame.
        /// </summary>
        public SampleWithStreamIndex[] StepForward()
        {
            bool fill = currentSamples.Count == 0;
            SuperSample sample;
            if (!track.NextVideoSample(position, NavigationTime.MaxValue, AllStreams(), out sample))
            {
                return new SampleWithStreamIndex[0];
            }
            position = audioPosition = sample;
            if (sample.State != SampleState.Good)
            {
                return ToSamples(new SuperSample[] { sample });
            }
            currentSamples.Add(sample);
            currentTime = sample.Time;
            List<int> moved = new List<int>();
            moved.Add(sample.TrackStreamIndex);
            while (fill && !AllVideoStreamsShown())
            {
                SuperSample next;
                if (!track.NextVideoSample(position, sample.Time + searchRange, AllStreams(), out next) ||
                    next.State != SampleState.Good)
                {
                    break;
                }
                position = audioPosition = next;
                currentSamples.Add(next);
                currentTime = next.Time;
                if (!moved.Contains(next.TrackStreamIndex))
                {
                    moved.Add(next.TrackStreamIndex);
                }
            }
            List<SuperSample> result = new List<SuperSample>();
            foreach (SuperSample s in currentSamples.ToArray())
            {
                if (moved.Contains(s.TrackStreamIndex))
                {
                    result.Add(s);
                }
            }
            return ToSamples(result.ToArray());
        }

        /// <summary>
        /// Moves back one video sample and returns the samples on show there. Before the start it
        /// returns the start marker (a sample whose state is TooEarly), or nothing if no stream can
        /// move.
        /// </summary>
        public SampleWithStreamIndex[] StepBackward()
        {
            SuperSample sample;
            if (!track.PreviousSample(position, NavigationTime.MinValue, VideoStreams(), out sample))
            {
                return new SampleWithStreamIndex[0];
            }
            if (sample.State != SampleState.Good)
            {
                position = audioPosition = sample;
                currentSamples.Clear();
                return ToSamples(new SuperSample[] { sample });
            }
            FillTo(sample, sample.Time);
            currentTime = sample.Time;
            return CurrentSamples;
        }

        /// <summary>
        /// Past the end of every stream the result is the end marker (a sample whose state is
        /// TooLate) with Result true, also when the track could not move.
        /// </summary>
        public SSIResult NextVideoSample(NavigationTime endTime)
        {
            SuperSample sample;
            SSIResult result;
            result.Result = track.NextVideoSample(position, endTime, AllStreams(), out sample) ||
                sample.State == SampleState.TooLate;
            result.Sample = new SampleWithStreamIndex(sample.Sample, sample.TrackStreamIndex);
            if (result.Result)
            {
                position = sample;
                if (sample.State == SampleState.Good)
                {
                    currentSamples.Add(sample);
                    currentTime = sample.Time;
                }
            }
            return result;
        }

        /// <summary>
        /// Audio is read on from its own position, which every video move resets, so reading audio
        /// ahead does not move the video streams.
        /// </summary>
        public SSIResult NextAudioSample(NavigationTime endTime)
        {
            SuperSample sample;
            SSIResult result;
            result.Result = track.NextAudioSample(audioPosition, endTime, AllStreams(), out sample);
            result.Sample = new SampleWithStreamIndex(sample.Sample, sample.TrackStreamIndex);
            if (result.Result)
            {
                audioPosition = sample;
            }
            return result;
        }

        public NavigationState GetState()
        {
            return new NavigationState(this);
        }

        public SampleWithStreamIndex[] RestoreState(NavigationState state)
        {
            if (state.navigatorHashCode != GetHashCode())
            {
                throw new ArgumentException("The state was taken from another navigator", "state");
            }
            List<int> active = new List<int>();
            for (int i = 0; i < state.StreamCount; i++)
            {
                if (state.IsStreamActive(i))
                {
                    active.Add(i);
                }
            }
            SetActiveStreams(active.ToArray());
            SetNewStreamsActive = state.setNewStreamsActive;
            return GoToTime(state.currentTime);
        }

        /// <summary>
        /// Positions the streams searchRange before time and steps forward through the video
        /// samples up to last, keeping the latest sample of each stream.
        /// </summary>
        private void FillTo(SuperSample last, NavigationTime time)
        {
            currentSamples.Clear();
            NavigationTime start = time > NavigationTime.MinValue + searchRange ? time - searchRange : NavigationTime.MinValue;
            SuperSample sample;
            if (!track.GoToTime(start, AllStreams(), out sample))
            {
                position = audioPosition = SuperSample.BeforeStart(0);
                return;
            }
            position = sample;
            if (sample.State == SampleState.Good && track.IsVideo(sample.TrackStreamIndex))
            {
                currentSamples.Add(sample);
            }
            SuperSample next;
            while (track.NextVideoSample(position, time, AllStreams(), out next) &&
                next.State == SampleState.Good && next <= last)
            {
                position = next;
                currentSamples.Add(next);
            }
            audioPosition = position;
        }

        private bool AllVideoStreamsShown()
        {
            for (int i = 0; i < track.StreamCount; i++)
            {
                if (track.IsStreamActive(i) && track.IsVideo(i) && !currentSamples.Contains(i))
                {
                    return false;
                }
            }
            return true;
        }

        private StreamWorkingSet AllStreams()
        {
            StreamWorkingSet workingSet = new StreamWorkingSet();
            for (int i = 0; i < track.StreamCount; i++)
            {
                workingSet.Add(i);
            }
            return workingSet;
        }

        private StreamWorkingSet VideoStreams()
        {
            StreamWorkingSet workingSet = new StreamWorkingSet();
            for (int i = 0; i < track.StreamCount; i++)
            {
                if (track.IsVideo(i))
                {
                    workingSet.Add(i);
                }
            }
            return workingSet;
        }

        private static SampleWithStreamIndex[] ToSamples(SuperSample[] samples)
        {
            SampleWithStreamIndex[] result = new SampleWithStreamIndex[samples.Length];
            for (int i = 0; i < samples.Length; i++)
            {
                result[i] = new SampleWithStreamIndex(samples[i].Sample, samples[i].TrackStreamIndex);
            }
            return result;
        }
    }
}
