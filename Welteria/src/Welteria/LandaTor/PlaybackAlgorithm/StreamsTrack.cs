using System;
using System.IO;
using System.Collections.Generic;

using Welteria.CCTVModel;

namespace Welteria.LandaTor.PlaybackAlgorithm
{
    /// <summary>
    /// An implementation of NavigableStreamCollection to provide a sequence of samples from one or more IStreams
    /// </summary>
    /// <remarks>
    /// StreamsTrack is a collection of IStream that provides a single subset of active streams that can be traversed together.
    /// By providing multiple StreamsTrack collections, we can provide a player with concurrent screens that can process samples
    /// independently from each other.
    /// </remarks>
    public class StreamsTrack : NavigableStreamCollection
    {
        /// <summary>
        /// Every list here is built before Reset runs, because Reset clears reportedStreams and the
        /// base Reset may rely on state set by this class.
        /// </summary>
        public StreamsTrack(string trackName)
            : base(trackName)
        {
            reportedStreams = new List<SuperStream>();
            this.alignUsingGoToTime = new List<bool>();
            Reset();
        }

        /// <summary>
        /// Adding the same IStream twice returns the index it already has, so a caller cannot
        /// create duplicate entries. New streams take the next free index, so index i in
        /// reportedStreams and alignUsingGoToTime always refers to the stream with TrackStreamIndex
        /// i.
        /// </summary>
        public int AddStream(IStream newStream)
        {
            int streamCount = reportedStreams.Count;
            // See if we already have this particular stream object
            for (int i=0; i<streamCount; i++)
            {
                if (reportedStreams[i].WrapsIStream(newStream))
                {
                    return reportedStreams[i].TrackStreamIndex;
                }
            }

            // The new stream's index equals its position in reportedStreams. Align and
            // SetActiveStreams depend on this when they index alignUsingGoToTime by
            // TrackStreamIndex.
            SuperStream superStream = new SuperStream(streamCount, newStream);
            reportedStreams.Add(superStream);
            // A new stream has never been positioned, so the first time it is aligned this must be
            // done by time, not by stepping.
            alignUsingGoToTime.Add(true);
            base.AddStream(superStream);   // This doesn't alter the TrackStreamIndex of the stream added

            // If this is the first stream added, make sure that the alignment position is set as BeforeStart()
            if (StreamCount == 1)
            {
                // The first stream starts the track before its start, so the first alignment lines
                // streams up at their earliest position.
                this.alignmentSample = SuperSample.BeforeStart(0);
            }

            // Return the TrackStreamIndex of the stream added
            return superStream.TrackStreamIndex;
        }

        public override void SetActiveStreams(int[] streamIndices)
        {
            base.SetActiveStreams(streamIndices);
            // A stream that becomes inactive drifts away from the others. When it becomes active
            // again it is repositioned by time instead of being stepped from an old position.
            for (int i = 0; i < reportedStreams.Count; i++)
            {
                if (!IsStreamActive(i))
                {
                    this.alignUsingGoToTime[i] = true;
                }
            }
        }

        public override void Reset()
        {
            base.Reset();
            // Both lists are emptied together, so the next stream added gets index 0 with its own
            // flag.
            reportedStreams.Clear();
            this.alignUsingGoToTime.Clear();
            this.alignmentSample = SuperSample.NotKnown;
            // Elementary streams affect the type of sample that is reported
            // By default, we report it all (more efficient to query/report fewer streams if required).
            this.workingSetContainsVideo = true;
            this.workingSetContainsAudio = true;
        }

        /// <summary>
        /// Each active stream is positioned at targetTime, and the latest of the samples that come
        /// back is reported. Example: if the streams land at 10.0 s and 10.2 s, the result is the
        /// sample at 10.2 s. If no stream succeeds, the result is the first failed stream, or
        /// NotKnown when every stream is inactive.
        /// </summary>
        public override bool GoToTime(NavigationTime targetTime, StreamWorkingSet workingSet, out SuperSample sample)
        {
            // The working set only guards the empty case. All active streams are positioned,
            // whether or not they are in the set.
            if (workingSet.Count == 0)
            {
                sample = SuperSample.NotKnown;
                return false;
            }

            SuperStream lastGoodStream = null;
            SuperStream firstBadStream = null;
            sample = new SuperSample();

            for (int i = 0; i < reportedStreams.Count; i++)
            {
                if (IsStreamActive(i))
                {
                    SuperStream stream = reportedStreams[i];
                    SuperSample newSample;

                    if (stream.GoToTime(targetTime, out newSample))
                    {
                        // Stream positioned OK
                        this.alignUsingGoToTime[i] = false;
                        // Only the first good sample is compared against the placeholder sample,
                        // because this guard skips the comparison for it. Comparing any NotKnown
                        // sample throws an exception.
                        if (lastGoodStream == null || sample.CompareTo(newSample) < 0)
                        {
                            sample = newSample;
                            lastGoodStream = stream;
                        }
                    } 
                    else
                    {
                        // Don't expect to hit this code buts handle it in case something has gone wrong
                        this.alignUsingGoToTime[i] = true;
                        firstBadStream = stream;
                    }
                }
                else
                {
                    // An inactive stream is not moved here, so it must be realigned by time later.
                    this.alignUsingGoToTime[i] = true;
                }
            }

            if (lastGoodStream == null)
            {
                if (firstBadStream != null)
                {
                    sample = SuperSample.StreamFailed(firstBadStream.TrackStreamIndex);
                }
                else
                {
                    sample = SuperSample.NotKnown;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Return the next sample of the required type(s) after a given sample.
        /// </summary>
        public override bool NextSample(SuperSample startSample, NavigationTime endTime, StreamWorkingSet workingSet, out SuperSample sample)
        {
            return NextSampleHelper(StreamTypeSelection.Both, startSample, endTime, workingSet, out sample);
        }

        private enum StreamTypeSelection
        {
            Both = 0,
            Audio = 1,
            Video = 2
        }

        private bool IsRightType(int index, StreamTypeSelection streamTypeSelection)
        {
            switch (streamTypeSelection)
	        {
                case StreamTypeSelection.Both:
                    return true;
                case StreamTypeSelection.Audio:
                    return IsAudio(index);
                case StreamTypeSelection.Video:
                    return IsVideo(index);
                default:
                    throw new System.ArgumentException("Invalid enum value. Enum has been extended but helper method has not been updated.");
	        }
        }

        /// <summary>
        /// Streams are aligned to startSample before choosing one. Among the streams of the
        /// selected type, the earliest good next sample before endTime is chosen, and only that
        /// stream is advanced.
        /// </summary>
        private bool NextSampleHelper(StreamTypeSelection streamTypeSelection, SuperSample startSample, NavigationTime endTime, StreamWorkingSet workingSet, out SuperSample sample)
        {
            // Both selects audio and video together. The other two values select only one of them.
            bool isAudio = streamTypeSelection == StreamTypeSelection.Audio || streamTypeSelection == StreamTypeSelection.Both;
            bool isVideo = streamTypeSelection == StreamTypeSelection.Video || streamTypeSelection == StreamTypeSelection.Both;

            if (!AlignStreams(startSample, workingSet, isVideo, isAudio))
            {
                sample = SuperSample.NotKnown;
                return false;
            }

            // Look for a stream after the time of the firstStream that hasn't been returned by the observer 
            // (or who hasn't stopped reporting).
            NavigationTime localEndTime = endTime;
            SuperStream firstGoodStream = null;
            SuperSample firstGoodSample = SuperSample.NotKnown;
            SuperStream firstBadStream = null;
            // tooLate starts at startSample. Only a good stream whose current sample is at or
            // after this value can be reported as TooLate.
            SuperSample tooLate = startSample;
            SuperStream failedStream = null;
            for (int i = 0; i < workingSet.Count; i++)
            {
                SuperStream workingStream = this.reportedStreams[workingSet[i]];
                
                if ((!IsStreamActive(workingStream.TrackStreamIndex)) ||
                    (!IsRightType(workingStream.TrackStreamIndex, streamTypeSelection)))
                {
                    continue;
                }

                // A failed stream is remembered and the loop continues. Any later stream that
                // yields a sample takes priority over reporting the failure.
                if (!workingStream.Good)
                {
                    if (failedStream == null)
                    {
                        // We don't want to return a failed stream here (yet), as the working set may have later started samples that are valid.
                        failedStream = workingStream;
                    }
                    continue;
                }

                SuperSample workingSample;
                if (workingStream.GetNext(localEndTime, out workingSample))
                {
                    if (firstGoodStream == null || workingSample < firstGoodSample)
                    {
                        // This stream is our earliest good stream yet
                        firstGoodStream = workingStream;
                        firstGoodSample = workingSample;
                        // The search window shrinks to the best time found so far. Later streams
                        // must then beat this time, so the chosen sample is the earliest across
                        // all streams.
                        localEndTime = workingSample.Time;
                        continue;
                    }
                }

                // The test on firstGoodStream being null means TooLate is tracked only until some
                // stream produces a sample.
                if (workingStream.Good && firstGoodStream == null && workingStream.Current >= tooLate)
                {
                    tooLate = workingStream.Current;
                    firstBadStream = workingStream;
                }
                else if (failedStream == null)
                {
                    failedStream = workingStream;
                }
            }

            if (firstGoodStream != null)
            {
                bool moved = firstGoodStream.MoveForward(localEndTime);
                // If the chosen stream cannot actually move, the result reports that stream as
                // failed even though it looked ahead successfully.
                sample = (moved ? firstGoodStream.Current : SuperSample.StreamFailed(firstGoodStream.TrackStreamIndex));
                return moved;
            }
            else if (firstBadStream != null)
            {
                sample = SuperSample.TooLate(tooLate.Time, tooLate.TrackStreamIndex);
            }
            else if (failedStream != null)
            {
                sample = SuperSample.StreamFailed(failedStream.TrackStreamIndex);   
            }
            else
            {
                sample = SuperSample.NotKnown;
            }
            return false;
        }

        public override bool NextAudioSample(SuperSample startSample, NavigationTime endTime, StreamWorkingSet workingSet, out SuperSample sample)
        {
            return NextSampleHelper(StreamTypeSelection.Audio, startSample, endTime, workingSet, out sample);
        }
        public override bool NextVideoSample(SuperSample startSample, NavigationTime endTime, StreamWorkingSet workingSet, out SuperSample sample)
        {
            return NextSampleHelper(StreamTypeSelection.Video, startSample, endTime, workingSet, out sample);
        }

        /// <summary>
        /// Only video streams are aligned here, even though audio streams in the working set are
        /// also looked at. Among the active good streams, the latest current sample at or before
        /// startSample is taken as the step-back candidate.
        /// </summary>
        public override bool PreviousSample(SuperSample startSample, NavigationTime endTime, StreamWorkingSet workingSet, out SuperSample sample)
        {
            if (!AlignStreams(startSample, workingSet, true, false))
            {
                sample = SuperSample.NotKnown;
                return false;
            }

            SuperStream lastGoodSampleStream = null;
            SuperSample lastGoodSample = SuperSample.NotKnown;
            SuperStream firstBadStream = null;

            // totalStreams counts only the active streams in the working set. It reaches zero when
            // every entry is inactive.
            int afterEndStreamCount = 0, totalStreams = workingSet.Count;

            for (int i = 0; i < workingSet.Count; i++)
            {
                SuperStream workingStream = this.reportedStreams[workingSet[i]];

                if (!IsStreamActive(workingStream.TrackStreamIndex))
                {
                    totalStreams--;
                    continue;
                }

                // Don't look for new samples, are positions align them (that's a different problem)
                if (workingStream.Good)
                {
                    SuperSample workingSample;
                    workingSample = workingStream.Current;
                    if (workingSample.State == SampleState.TooLate)
                    {
                        // Count the number of streams that are positioned after the last sample
                        afterEndStreamCount++;
                    } 
                    else if (workingSample <= startSample)
                    {
                        if (lastGoodSampleStream == null || workingSample > lastGoodSample)
                        {
                            lastGoodSampleStream = workingStream;
                            lastGoodSample = workingSample;
                        }
                    }
                } 
                else if (firstBadStream == null) 
                {
                    firstBadStream = workingStream;
                }
            }

            if (totalStreams <= 0)
            {
                sample = SuperSample.NotKnown;
                return false;
            }

            if (afterEndStreamCount > 0)   // afterEndStreamCount > 0 implies that totalStreams > 0
            {
                // All streams past the end are treated as a special case only when every active
                // working-set stream is in that state. A mix of streams that have ended and
                // streams that have not gives NotKnown.
                if (afterEndStreamCount != totalStreams)
                {
                    sample = SuperSample.NotKnown;
                    return false;
                }

                // Move back to the earliest sample in each of the active streams
                lastGoodSampleStream = null;
                lastGoodSample = SuperSample.NotKnown;

                for (int i = 0; i < workingSet.Count; i++)
                {
                    SuperStream workingStream = this.reportedStreams[workingSet[i]];

                    if (!IsStreamActive(workingStream.TrackStreamIndex) || !workingStream.Good)
                    {
                        continue;
                    }

                    // Every stream that has ended steps back one sample. The latest of those
                    // samples becomes the result, which resumes playback from the end.
                    if (!workingStream.MoveBack(NavigationTime.MinValue))
                    {
                        sample = SuperSample.StreamFailed(workingStream.TrackStreamIndex);
                        return false;
                    }
                    SuperSample workingSample = workingStream.Current;
                    if (lastGoodSampleStream == null || workingSample > lastGoodSample)
                    {
                        lastGoodSampleStream = workingStream;
                        lastGoodSample = workingSample;
                    }
                }
                sample = lastGoodSample;
                return true;
            }

            if (lastGoodSampleStream == null)
            {
                if (firstBadStream == null)
                {
                    sample = SuperSample.NotKnown;
                }
                else
                {
                    sample = SuperSample.StreamFailed(firstBadStream.TrackStreamIndex);
                }
                return false;
            }

            // A candidate that is strictly before startSample is already one step back, so no
            // stream needs to move.
            if (lastGoodSample < startSample)
            {
                sample = lastGoodSample;
                return true;
            }

            // If the move fails but the stream is still good, the current sample is used anyway
            // instead of reporting a failure.
            if (!lastGoodSampleStream.MoveBack(NavigationTime.MinValue))
            {
                if (!lastGoodSampleStream.Good)
                {
                    sample = SuperSample.StreamFailed(lastGoodSampleStream.TrackStreamIndex);
                    return false;
                }
            }

            // If there are other good streams before this one (but that couldn't have had sample, then find the best sample we could get)
            SuperSample stepSample = lastGoodSampleStream.Current;

            for (int i = 0; i < workingSet.Count; i++)
            {
                SuperStream workingStream = this.reportedStreams[workingSet[i]];

                if (!workingStream.Good || workingStream == lastGoodSampleStream)
                {
                    continue;
                }
                SuperSample workingSample = workingStream.Current;
                // The step result is the latest current sample across the good streams, so
                // playback does not land behind another stream's position.
                if (workingSample.CompareTo(stepSample) > 0)
                {
                    stepSample = workingSample;
                }
            }

            // A step that lands before endTime is reported as TooEarly at that time. Whether it
            // reports a known time or an unknown one depends on what TooEarly decides.
            bool found = (stepSample.Time >= endTime);
            if (found)
            {
                sample = stepSample;
            }
            else
            {
                sample = SuperSample.TooEarly(stepSample.Time, stepSample.TrackStreamIndex);
            }
            return found;
        }

        /// <summary>
        /// These fields are written before aligning, because Align reads its target and its type
        /// filter from them and not from parameters. The first stream that fails stops the loop,
        /// which leaves the remaining streams unaligned.
        /// </summary>
        private bool AlignStreams(SuperSample sample, StreamWorkingSet workingSet, bool alignVideo, bool alignAudio)
        {
            if (workingSet.Count <= 0)
            {
                return false;
            }

            this.alignmentSample = sample;
            this.workingSetContainsVideo = alignVideo;
            this.workingSetContainsAudio = alignAudio;
            this.workingSet = workingSet;

            for (int i = 0; i < workingSet.Count; i++)
            {
                if (!Align(reportedStreams[workingSet[i]]))
                {
                    return false;
                }
            }
            return true;
        }

        private bool Align(SuperStream stream)
        {
            // Failed, inactive or unselected streams count as aligned, so they do not block
            // navigation.
            if (!stream.Good)
            {
                return true;
            }

            int streamTrackStreamIndex = stream.TrackStreamIndex;

            if (!IsStreamActive(streamTrackStreamIndex))
            {
                return true;
            }

            if (IsAudio(streamTrackStreamIndex) && (!this.workingSetContainsAudio))
            {
                return true;
            }

            if (IsVideo(streamTrackStreamIndex) && (!this.workingSetContainsVideo))
            {
                return true;
            }

            if (this.alignUsingGoToTime[streamTrackStreamIndex])
            {
                if (!AlignByGoTo(stream))
                {
                    return false;
                }
                // The flag is cleared only after a successful repositioning by time. After that,
                // stepping is used until the stream is added, made inactive or fails GoToTime
                // again.
                this.alignUsingGoToTime[streamTrackStreamIndex] = false;
            }
            else
            {
                if (!AlignBySteps(stream))
                {
                    return false;
                }
            }

            return true;
        }

        private bool AlignBySteps(SuperStream stream)
        {
            // A target before the start is reached by stepping back until the stream reports
            // TooEarly. A target after the end is reached the same way, stepping forward. Running
            // out of samples counts as being as close as possible, not as a failure.
            if (this.alignmentSample.State == SampleState.TooEarly)
            {
                while (stream.Current.State != SampleState.TooEarly)
                {
                    SuperSample tempSample;
                    if (!stream.GetPrevious(NavigationTime.MinValue, out tempSample))
                    {
                        // don't find as already "as close as possible"
                        break;
                    }

                    if (!stream.MoveBack(NavigationTime.MinValue))
                    {
                        return false;
                    }
                }
            }
            else if (this.alignmentSample.State == SampleState.TooLate)
            {
                while (stream.Current.State != SampleState.TooLate)
                {
                    SuperSample tempSample;
                    if (!stream.GetNext(NavigationTime.MaxValue, out tempSample))
                    {
                        // don't find as already "as close as possible"
                        break;
                    }
                    if (!stream.MoveForward(NavigationTime.MaxValue))
                    {
                        return false;
                    }

                }
            }
            else
            {
                // For a sample inside the stream, the first loop steps back to at or before the
                // target. The second loop then steps forward but never passes the target. The
                // result is the last sample that is not after the target.
                while (stream.Good &&
                    (stream.Current.State != SampleState.TooEarly &&
                     stream.Current > this.alignmentSample))
                {
                    SuperSample tempSample;
                    if (!stream.GetPrevious(NavigationTime.MinValue, out tempSample))
                    {
                        // don't find as already "as close as possible"
                        break;
                    }

                    if (!stream.MoveBack(NavigationTime.MinValue))
                    {
                        // A failed move that leaves the stream not good ends the loop quietly, and
                        // Align has already tolerated bad streams. A failed move while the stream
                        // is still good is reported as an error.
                        if (!stream.Good)
                        {
                            break;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                while (stream.Good &&
                        (stream.Current.State != SampleState.TooLate &&
                        stream.Current < this.alignmentSample))
                {
                    SuperSample tempSample;
                    if (!stream.GetNext(NavigationTime.MaxValue, out tempSample))
                    {
                        break;
                    }
                    // The look-ahead stops before overshooting, so a stream with no sample exactly
                    // at the target stays just before it.
                    if (tempSample > this.alignmentSample)
                    {
                        break;
                    }

                    if (!stream.MoveForward(NavigationTime.MaxValue))
                    {
                        if (!stream.Good)
                        {
                            break;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            
            return true;
        }
        private bool AlignByGoTo(SuperStream stream)
        {
            SuperSample tempSample;

            if (this.alignmentSample.State == SampleState.TooEarly &&
                stream.Current.State == SampleState.TooEarly)
            {
                // Already aligned
            }
            else
            {
                // The result of GoToTime is ignored. The target's state then decides whether the
                // stream is pushed further to before its start or after its end.
                stream.GoToTime(this.alignmentSample.Time, out tempSample);

                if (this.alignmentSample.State == SampleState.TooEarly)
                {
                    while (stream.Current.State != SampleState.TooEarly)
                    {
                        if (!stream.GetPrevious(NavigationTime.MinValue, out tempSample))
                        {
                            // don't find as already "as close as possible"
                            break;
                        }

                        if (!stream.MoveBack(NavigationTime.MinValue))
                        {
                            return false;
                        }
                    }
                }
                else if (this.alignmentSample.State == SampleState.TooLate)
                {
                    while (stream.Current.State != SampleState.TooLate)
                    {
                        if (!stream.GetNext(NavigationTime.MaxValue, out tempSample))
                        {
                            // don't find as already "as close as possible"
                            break;
                        }
                        if (!stream.MoveForward(NavigationTime.MaxValue))
                        {
                            return false;
                        }

                    }
                }
            }
            return true;
        }

        /// <summary>
        /// List of reported streams that this StreamsTrack has seen.
        /// </summary>
        private List<SuperStream> reportedStreams;
        /// <summary>
        /// For use by Align. Determines for each stream if the stream needs
        /// to be aligned using a GoTo time (spatial) not a GetPrevious/GetNext (temporal).
        /// An entry is set to true when its stream is added or made inactive, or when GoToTime fails for it,
        /// and is cleared once the stream has been positioned.
        /// </summary>
        private List<bool> alignUsingGoToTime;
        /// <summary>
        /// For use by Align. This field stores the sample that must be positioned
        /// </summary>
        private SuperSample alignmentSample;
        /// <summary>
        /// For use by Align. This field is set true when audio streams in the working set are to be aligned.
        /// </summary>
        private bool workingSetContainsAudio;
        /// <summary>
        /// For use by Align. This field is set true when video streams in the working set are to be aligned.
        /// </summary>
        private bool workingSetContainsVideo;
        /// <summary>
        /// For use by Align. This field stores the working set list.
        /// </summary>
        private StreamWorkingSet workingSet;
    }
}
