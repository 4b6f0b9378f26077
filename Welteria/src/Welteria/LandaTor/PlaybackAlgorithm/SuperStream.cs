/*
 * Wraps one IStream in a navigation window of three samples: the current sample plus at most one
 * cached next sample and one cached previous sample. Neighbours are read from the stream only when
 * needed. Public calls first check the cache and the recorded search limits. Only then do they
 * call the Stream* helpers, which turn stream exceptions into SuperSample states and retry reads
 * that report Bad. Reading a neighbour moves the stream's own cursor, so streamPositionOffset
 * tracks where that cursor sits relative to the current sample and is realigned before a read in
 * the other direction. A stream failure latches a failed state that GetNext, GetPrevious,
 * MoveForward and MoveBack check first.
 */
namespace Welteria.LandaTor.PlaybackAlgorithm {
    using System;
    using System.Windows.Forms;
    using Welteria;
    using Welteria.CCTVModel;

    /// <summary>
    /// Equality and ordering use only trackStreamIndex, so instances sort and match by track
    /// position whatever stream they wrap.
    /// </summary>
    public class SuperStream : IEquatable<SuperStream>, IComparable<SuperStream> {
        /// <summary>
        /// Built once per instance and assigned whenever no next or previous sample is cached; they
        /// carry the extreme times MaxValue and MinValue with Unknown state.
        /// </summary>
        private readonly SuperSample unknownNextSample;
        private readonly SuperSample unknownPreviousSample;
        /// <summary>
        /// Handed back as the sample by every navigation call once streamFailed is set.
        /// </summary>
        private readonly SuperSample failedStreamSample;

        private IStream stream;
        private bool streamFailed = false;
        private int trackStreamIndex;
        /// <summary>
        /// Position of the underlying stream cursor relative to currentSample: 0 when on it, 1
        /// after reading the next sample, -1 after reading the previous one. Reading in one
        /// direction while it points the other way first steps the cursor back with a discarded
        /// read.
        /// </summary>
        private int streamPositionOffset;
        private SuperSample currentSample;
        private bool nextIsAvailable;
        /// <summary>
        /// When nextIsAvailable is set, this is the cached sample's time; otherwise it is how far
        /// forward a search has already come up empty, so a request whose endTime is at or before
        /// it is answered TooLate without a stream call.
        /// </summary>
        private NavigationTime nextTimeLimit = NavigationTime.MinValue;
        private SuperSample nextSample;  // MaxValue after end
        private bool previousIsAvailable;
        /// <summary>
        /// Mirror of nextTimeLimit for backward searches: a request whose endTime is at or after it
        /// is answered TooEarly without a read.
        /// </summary>
        private NavigationTime previousTimeLimit = NavigationTime.MaxValue;
        private SuperSample previousSample;  // MinValue before start

        /*
         *  Public methods
         */

        public IStream AsIStream {
            get {
                return stream;
            }
        }

        public bool Good {
            get {
                return !streamFailed;
            }
        }

        /// <summary>
        /// Nothing in this class clears streamFailed once set. The current sample becomes the
        /// failure sentinel, both caches are emptied and the limits go to the extremes.
        /// </summary>
        private void SetStreamFailed () {
            streamFailed = true;
            currentSample = failedStreamSample;
            previousTimeLimit = NavigationTime.MaxValue;
            nextTimeLimit = NavigationTime.MinValue;
            streamPositionOffset = 0;
            nextIsAvailable = previousIsAvailable = false;
            nextSample = unknownNextSample;
            previousSample = unknownPreviousSample;
        }

        public int TrackStreamIndex {
            get {
                return trackStreamIndex;
            }
        }

        public StreamType StreamType {
            get {
                return stream.StreamType;
            }
        }

        /// <summary>
        /// Starts before the stream's start with both caches empty and the cursor taken to be on
        /// the current sample, so the first GetNext or MoveForward reads from the stream.
        /// </summary>
        public SuperStream(int trackStreamIndex, IStream stream) {
            this.stream = stream;
            this.trackStreamIndex = trackStreamIndex;
            unknownNextSample = new SuperSample(trackStreamIndex, stream, NavigationTime.MaxValue, SampleState.Unknown, null);
            unknownPreviousSample = new SuperSample(trackStreamIndex, stream, NavigationTime.MinValue, SampleState.Unknown, null);
            failedStreamSample = SuperSample.StreamFailed(trackStreamIndex);
            streamPositionOffset = 0;
            currentSample = SuperSample.BeforeStart(trackStreamIndex);
            previousSample = unknownPreviousSample;
            previousIsAvailable = false;
            previousTimeLimit = NavigationTime.MinValue;
            nextSample = unknownNextSample;
            nextIsAvailable = false;
            nextTimeLimit = NavigationTime.MinValue;
        }

        public SuperSample Current {
            get {
                return currentSample;
            }
        }

        /// <summary>
        /// Uses the cache if present and never reads past an AfterEnd current sample. A false read
        /// without StreamFailed state (the timeout case) leaves the cache empty but records endTime
        /// as nextTimeLimit. A successful read leaves the cursor one ahead, hence offset 1.
        /// </summary>
        private bool UpdateNext (NavigationTime endTime) {
            if (nextIsAvailable)
                return true;
            if (currentSample.State == SampleState.EndOfStreamAfterEnd)
                return false;
            nextIsAvailable = StreamNext(endTime, out nextSample);
            if (nextIsAvailable == false) {
               if (nextSample.State == SampleState.StreamFailed)
                   SetStreamFailed();
               else {
                   nextSample = unknownNextSample;
                   nextTimeLimit = endTime;
               }
               return false;
            }
            streamPositionOffset = 1;
            nextTimeLimit = nextSample.Time;
            return true;
        }

        /// <summary>
        /// Mirror of UpdateNext, but a found sample earlier than endTime is still cached while the
        /// method returns false; only a BeforeStart marker or a sample at or after endTime counts
        /// as success. For example, with endTime 80 and a sample found at 70, the sample is cached,
        /// false is returned, and GetPrevious reports TooEarly(70).
        /// </summary>
        private bool UpdatePrevious (NavigationTime endTime) {
            if (previousIsAvailable)
                return true;
            if (currentSample.State == SampleState.EndOfStreamBeforeStart)
                return false;
            previousIsAvailable = StreamPrevious(endTime, out previousSample);
            if (previousIsAvailable == false) {
                if (previousSample.State == SampleState.StreamFailed)
                    SetStreamFailed();
                else {
                    previousSample = unknownPreviousSample;
                    previousTimeLimit = endTime;
                }
                return false;
            }
            streamPositionOffset = -1;
            previousTimeLimit = previousSample.Time;
            return previousSample.State == SampleState.EndOfStreamBeforeStart ||
                   previousSample.Time >= endTime;
        }

        /// <summary>
        /// Peeks at the sample after the current one without moving, and returns true only if it
        /// lies at or before endTime. Otherwise it returns false with a TooLate sample. At the end
        /// of the stream it returns true with an AfterEnd sample.
        /// </summary>
        public bool GetNext (NavigationTime endTime, out SuperSample sample) {
            if (streamFailed) {
                sample = failedStreamSample;
                return false;
            }
            // With the current sample at 100 and endTime 50, the search becomes unbounded
            // (MaxValue) instead of being rejected.
            if (endTime < currentSample.Time)
                endTime = NavigationTime.MaxValue;
            if (nextIsAvailable) {
                if (nextSample.Time > endTime) {
                    sample = SuperSample.TooLate(nextSample.Time, trackStreamIndex);
                    return false;
                }
                sample = nextSample;
                return true;
            }
            // Answered from the recorded limit: with nextTimeLimit 150 from an earlier timeout,
            // GetNext(120) returns TooLate(150) without a read.
            if (endTime <= nextTimeLimit) {
                sample = SuperSample.TooLate(nextTimeLimit, trackStreamIndex);
                return false;
            }
            SuperSample adjustSample;
            // After a backward read the cursor sits on the previous sample; one forward read puts
            // it back on currentSample. That read's result is ignored unless it signals a stream
            // failure.
            if (streamPositionOffset == -1) {
                 if (StreamNext(currentSample.Time, out adjustSample) == false &&
                     adjustSample.State == SampleState.StreamFailed) {
                     SetStreamFailed();
                     sample = failedStreamSample;
                     return false;
                 }
                 streamPositionOffset = 0;
            }
            bool ok = UpdateNext(endTime);
            // UpdateNext may have latched failure, after which nextSample holds only the unknown
            // sentinel.
            if (streamFailed) {
                sample = failedStreamSample;
                return false;
            }
            // A failed read that is not a stream failure (a timeout) is reported as TooLate at
            // nextTimeLimit, how far the search got; a real sample past endTime is reported as
            // TooLate at its own time, and the AfterEnd marker as AfterEnd.
            if (ok == false || nextSample.Time > endTime) {
                if (ok == false || nextSample.Time < NavigationTime.MaxValue) {
                    sample = SuperSample.TooLate(ok ? nextSample.Time : nextTimeLimit, trackStreamIndex);
                    return false;
                }
                sample = SuperSample.AfterEnd(trackStreamIndex);
                return true;
            }
            sample = nextSample;
            return ok;
        }

        /// <summary>
        /// Mirror of GetNext toward earlier samples, with TooEarly in place of TooLate; an endTime
        /// later than the current sample means no limit. There is no separate BeforeStart branch:
        /// the marker is returned like any sample when its time is not before endTime.
        /// </summary>
        public bool GetPrevious (NavigationTime endTime, out SuperSample sample) {
            if (streamFailed) {
                sample = failedStreamSample;
                return false;
            }
            if (endTime > currentSample.Time)
                endTime = NavigationTime.MinValue;
            if (previousIsAvailable) {
                if (previousSample.Time < endTime) {
                    sample = SuperSample.TooEarly(previousSample.Time, trackStreamIndex);
                    return false;
                }
                sample = previousSample;
                return true;
            }
            if (endTime >= previousTimeLimit) {
                sample = SuperSample.TooEarly(previousTimeLimit, trackStreamIndex);
                return false;
            }
            SuperSample adjustSample;
            // Realigns a cursor left one ahead by a forward read, as in GetNext.
            if (streamPositionOffset == 1) {
                if (StreamPrevious(currentSample.Time, out adjustSample) == false &&
                    adjustSample.State == SampleState.StreamFailed) {
                    SetStreamFailed();
                    sample = failedStreamSample;
                    return false;
                }
                streamPositionOffset = 0;
            }
            bool ok = UpdatePrevious(endTime);
            if (streamFailed) {
                sample = failedStreamSample;
                return false;
            }
            // A failed read reports previousTimeLimit, how far the search got; a sample that
            // UpdatePrevious cached but that is earlier than endTime reports its own time.
            if (ok == false || previousSample.Time < endTime) {
                sample = SuperSample.TooEarly(previousIsAvailable ? previousSample.Time : previousTimeLimit, trackStreamIndex);
                return false;
            }
            sample = previousSample;
            return ok;
        }

        /// <summary>
        /// Makes the found sample current and drops both caches. Both limits start at the new time,
        /// so GetNext with endTime equal to it answers TooLate, while any later endTime reads. A
        /// failed seek latches failure; a successful one leaves an earlier failure in place.
        /// </summary>
        public bool GoToTime (NavigationTime targetTime, out SuperSample sample) {
            if (StreamGoToTime(targetTime, out sample) == false) {
                SetStreamFailed();
                sample = failedStreamSample;
                return false;
            }
            currentSample = sample;
            nextIsAvailable = previousIsAvailable = false;
            nextSample = unknownNextSample;
            previousSample = unknownPreviousSample;
            nextTimeLimit = previousTimeLimit = currentSample.Time;
            streamPositionOffset = 0;
            return true;
        }

        /// <summary>
        /// Advances one sample if the next lies at or before endTime or is the AfterEnd marker,
        /// reading it when not cached; otherwise it returns false without moving. On success the
        /// old current becomes the cached previous sample, and the offset drops by one to stay
        /// relative to the new current sample.
        /// </summary>
        public bool MoveForward (NavigationTime endTime) {
            if (streamFailed)
                return false;
            if (endTime < currentSample.Time)
                endTime = NavigationTime.MaxValue;
            // The AfterEnd marker is exempt, so the window can always move onto it.
            if (nextIsAvailable && nextSample.State != SampleState.EndOfStreamAfterEnd && endTime < nextSample.Time)
                return false;
            if (streamPositionOffset == -1) {
                SuperSample adjustSample;
                if (StreamNext(currentSample.Time, out adjustSample) == false &&
                    adjustSample.State == SampleState.StreamFailed) {
                    SetStreamFailed();
                    return false;
                }
                streamPositionOffset = 0;
            }
            if (nextIsAvailable == false) {
                // The earlier search already passed endTime without a sample, so there is nothing
                // to move to.
                if (nextTimeLimit > endTime)
                    return false;
                if (UpdateNext(endTime) == false)
                    return false;
            }
            previousSample = currentSample;
            previousIsAvailable = true;
            previousTimeLimit = previousSample.Time;
            currentSample = nextSample;
            nextSample = unknownNextSample;
            nextIsAvailable = false;
            nextTimeLimit = currentSample.Time;
            --streamPositionOffset;
            return true;
        }

        /// <summary>
        /// Mirror of MoveForward: it moves to the previous sample if that lies at or after endTime
        /// or is the BeforeStart marker. The old current becomes the cached next sample, and the
        /// offset rises by one.
        /// </summary>
        public bool MoveBack (NavigationTime endTime) {
            if (streamFailed)
                return false;
            if (endTime > currentSample.Time)
                endTime = NavigationTime.MinValue;
            if (previousIsAvailable && previousSample.State != SampleState.EndOfStreamBeforeStart && endTime > previousSample.Time)
                return false;
            if (streamPositionOffset == 1) {
                SuperSample adjustSample;
                if (StreamPrevious(currentSample.Time, out adjustSample) == false &&
                    adjustSample.State == SampleState.StreamFailed) {
                    SetStreamFailed();
                    return false;
                }
                streamPositionOffset = 0;
            }
            if (previousIsAvailable == false) {
                if (previousTimeLimit < endTime)
                    return false;
                if (UpdatePrevious(endTime) == false)
                    return false;
            }
            nextSample = currentSample;
            nextIsAvailable = true;
            nextTimeLimit = nextSample.Time;
            currentSample = previousSample;
            previousSample = unknownPreviousSample;
            previousIsAvailable = false;
            previousTimeLimit = currentSample.Time;
            ++streamPositionOffset;
            return true;
        }

        /// <summary>
        /// other must be non-null; two instances wrapping different streams with the same index
        /// compare equal.
        /// </summary>
        public bool Equals (SuperStream other) {
            return trackStreamIndex == other.trackStreamIndex;
        }

        /// <summary>
        /// == on an interface type compares references.
        /// </summary>
        public bool WrapsIStream (IStream other) {
            return stream == other;
        }

        public int CompareTo (SuperStream other) {
            return trackStreamIndex.CompareTo(other.trackStreamIndex);
        }

        /*
         *  Stream direct access methods
         */

        private bool StreamGoToTime (NavigationTime targetTime, out SuperSample sample) {
            // A seek answered with Bad falls back to a backward read with MinValue as window end,
            // the same unbounded value GetPrevious uses, and that read decides success.
            bool ok = StreamGoToTimeCore(targetTime, out sample);
            if (sample.State == SampleState.Bad)
                ok = StreamPrevious(NavigationTime.MinValue, out sample);
            return ok;
        }

        /// <summary>
        /// The seek is STRICT, at targetTime's ticks. A seek before the start succeeds with a
        /// BeforeStart sample. Among caught errors, only CCTVModelExceptions other than the two
        /// listed first make it return false.
        /// </summary>
        private bool StreamGoToTimeCore (NavigationTime targetTime, out SuperSample sample) {
            SvSeekParams seekParams;
            seekParams.timeStamp = new SvSampleTime(targetTime.Ticks);
            seekParams.seekType = SeekType.STRICT;
            seekParams.getSampleParams = SvGetSampleParams.Default;
            bool ok = true;
            try {
                sample = new SuperSample(trackStreamIndex, stream.GoToTime(seekParams));
            } catch (EndOfStreamBeforeStartException) {
                sample = SuperSample.BeforeStart(trackStreamIndex);
            } catch (Welteria.CCTVModel.OperationNotDoneException) {
                sample = SuperSample.Bad(trackStreamIndex);
            } catch (CCTVModelException) {
                sample = SuperSample.StreamFailed(trackStreamIndex);
                ok = false;
            }
            return ok;
        }

        /// <summary>
        /// Retries while the read yields Bad (OperationNotDone), with no attempt limit; an Unknown
        /// state is turned into StreamFailed.
        /// </summary>
        private bool StreamNext (NavigationTime endTime, out SuperSample sample) {
            bool ok;
            do {
                ok = StreamNextCore(endTime, out sample);
                if (sample.State == SampleState.Unknown)
                    sample = SuperSample.StreamFailed(trackStreamIndex);
            } while (sample.State == SampleState.Bad);
            return ok;
        }

        /// <summary>
        /// Reaching the end is a success carrying the AfterEnd marker; a timeout returns false with
        /// an EndOfSearchWindow sample at endTime, which callers tell apart from StreamFailed.
        /// </summary>
        private bool StreamNextCore (NavigationTime endTime, out SuperSample sample) {
            SvGetSampleParams getSampleParams = SvGetSampleParams.Default;
            getSampleParams.searchWindow.endTime = endTime.Ticks;
            bool ok = true;
            try {
                sample = new SuperSample(trackStreamIndex, stream.GetNextSample(getSampleParams));
            } catch (EndOfStreamAfterEndException) {
                sample = SuperSample.AfterEnd(trackStreamIndex);
            } catch (OperationTimedoutException) {
                sample = new SuperSample(trackStreamIndex, null, endTime, SampleState.EndOfSearchWindow, null);
                ok = false;
            } catch (Welteria.CCTVModel.OperationNotDoneException) {
                sample = SuperSample.Bad(trackStreamIndex);
            } catch (CCTVModelException) {
                sample = SuperSample.StreamFailed(trackStreamIndex);
                ok = false;
            }
            return ok;
        }

        private bool StreamPrevious (NavigationTime endTime, out SuperSample sample) {
            bool ok;
            do {
                ok = StreamPreviousCore(endTime, out sample);
                if (sample.State == SampleState.Unknown)
                    sample = SuperSample.StreamFailed(trackStreamIndex);
            } while (sample.State == SampleState.Bad);
            return ok;
        }

        /// <summary>
        /// Same mapping as StreamNextCore toward earlier samples, with BeforeStart and
        /// StartOfSearchWindow in place of AfterEnd and EndOfSearchWindow.
        /// </summary>
        private bool StreamPreviousCore (NavigationTime endTime, out SuperSample sample) {
            SvGetSampleParams getSampleParams = SvGetSampleParams.Default;
            getSampleParams.searchWindow.endTime = endTime.Ticks;
            bool ok = true;
            try {
                sample = new SuperSample(trackStreamIndex, stream.GetPreviousSample(getSampleParams));
            } catch (EndOfStreamBeforeStartException) {
                sample = SuperSample.BeforeStart(trackStreamIndex);
            } catch (OperationTimedoutException) {
                sample = new SuperSample(trackStreamIndex, null, endTime, SampleState.StartOfSearchWindow, null);
                ok = false;
            } catch (Welteria.CCTVModel.OperationNotDoneException) {
                sample = SuperSample.Bad(trackStreamIndex);
            } catch (CCTVModelException) {
                sample = SuperSample.StreamFailed(trackStreamIndex);
                ok = false;
            }
            return ok;
        }

        /// <summary>
        /// Diagnostic: it logs and dumps state when the cursor offset equals the given value.
        /// </summary>
        private void CheckStreamPositionNotEqual (int position) {
            if (streamPositionOffset == position) {
                Logger.WriteLine(LogLevel.CRITICAL, "!!!! SuperStream internal error !!!!");
                ErrorDump();
            }
        }

        /// <summary>
        /// Uses SuperSample.CompareTo, so any nonzero result counts as a mismatch with
        /// currentSample.
        /// </summary>
        private void CheckCurrentSample (SuperSample s) {
            if (s.CompareTo(currentSample) != 0) {
                Logger.WriteLine(LogLevel.CRITICAL, "!!!! Inconsistent decoder !!!!");
                ErrorDump();
            }
        }

        private void UnexpectedNotKnownSample (SuperSample sample) {
            Logger.WriteLine(LogLevel.CRITICAL, "!!!! SuperStream internal error !!!!");
            Logger.WriteLine(LogLevel.CRITICAL, "SuperSample: {0}", sample);
            ErrorDump();
        }

        private void BadEndTime () {
            Logger.WriteLine(LogLevel.CRITICAL, "!!!! Bad endTime parameter !!!!");
            ErrorDump();
        }

        /// <summary>
        /// For each side it logs the cached sample when one is available and otherwise that side's
        /// search limit.
        /// </summary>
        private void ErrorDump () {
            Logger.WriteLine(LogLevel.CRITICAL, "streamFailed {0}", streamFailed);
            Logger.WriteLine(LogLevel.CRITICAL, "streamPositionOffset {0}", streamPositionOffset);
            Logger.WriteLine(LogLevel.CRITICAL, "previousIsAvailable {0}", previousIsAvailable);
            if (previousIsAvailable)
                Logger.WriteLine(LogLevel.CRITICAL, "previousSample {0}", previousSample);
            else
                Logger.WriteLine(LogLevel.CRITICAL, "previousTimeLimit {0}", previousTimeLimit);
            Logger.WriteLine(LogLevel.CRITICAL, "currentSample {0}", currentSample);
            if (nextIsAvailable)
                Logger.WriteLine(LogLevel.CRITICAL, "nextSample {0}", nextSample);
            else
                Logger.WriteLine(LogLevel.CRITICAL, "nextsTimeLimit {0}", nextTimeLimit);
        }
    }
}
