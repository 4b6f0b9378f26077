/*
 * Pairs a track stream index with a playback time, a sample state and an ISample, and puts these
 * values into one total order for the navigation code. Static factories build marker values (not
 * known, before start, after end, failed, bad) with sentinel times, and a Sample is created when
 * none is given. CompareTo orders Failed first, then TooEarly, then other states by time, then
 * TooLate last, breaking ties by track stream index. The comparison operators and Equals all go
 * through CompareTo, so comparing a NotKnown value throws.
 */
using Welteria.CCTVModel;

namespace Welteria.LandaTor.PlaybackAlgorithm
{
    public struct SuperSample : System.IComparable<SuperSample>
    {
        public SampleState State { get { return this.state; } }
        public int TrackStreamIndex { get { return this.trackStreamIndex; } }
        public NavigationTime Time { get { return this.time; } }
        public ISample Sample
        {
            get
            {
                return this.sample;
            }
        }

        /// <summary>
        /// When sample is null, a Sample is built from stream, the time's ticks and the state; the
        /// static factories pass null for both, so the Sample they create gets a null stream.
        /// </summary>
        public SuperSample(int trackStreamIndex, IStream stream, NavigationTime time, SampleState state, ISample sample)
        {
            this.state = state;
            this.trackStreamIndex = trackStreamIndex;
            this.time = time;
            if (sample != null)
            {
                this.sample = sample;
            }
            else
            {
                this.sample = new Sample(stream, time.Ticks, state);
            }
        }

        /// <summary>
        /// The time comes from the sample's state: NotKnown, TooEarly, Bad and Failed map to
        /// MinValue, and TooLate maps to MaxValue. Every other state takes the playback time stamp.
        /// </summary>
        public SuperSample(int trackStreamIndex, ISample sample)
        {
            if (sample == null)
            {
                throw new System.ArgumentNullException("sample");
            }
            // sample was valid
            state = sample.SampleState;
            this.trackStreamIndex = trackStreamIndex;
            switch (sample.SampleState)
            {
                case SampleState.NotKnown:
                case SampleState.TooEarly:
                case SampleState.Bad:
                case SampleState.Failed:
                    this.time = NavigationTime.MinValue;
                    break;
                case SampleState.TooLate:
                    this.time = NavigationTime.MaxValue;
                    break;
                default:
                    this.time = new NavigationTime( sample.TimeStamp.PlaybackTime);
                    break;
            }
            this.sample = sample;
        }

        /// <summary>
        /// Because this is a property, each read builds a new value. Index -1 stands for no stream,
        /// and comparing against the value throws.
        /// </summary>
        public static SuperSample NotKnown
        {
            get
            {
                return new SuperSample(-1, null, NavigationTime.MinValue, SampleState.NotKnown, null);
            }
        }

        public static SuperSample BeforeStart(int trackStreamIndex)
        {
            return new SuperSample(trackStreamIndex, null, NavigationTime.MinValue, SampleState.TooEarly, null);
        }

        public static SuperSample AfterEnd(int trackStreamIndex)
        {
            return new SuperSample(trackStreamIndex, null, NavigationTime.MaxValue, SampleState.TooLate, null);
        }

        /// <summary>
        /// A time at or below MinValue means the stream's position is still unknown, so the state
        /// stays TooEarly. Any later time gives a Good sample at that time, which CompareTo then
        /// orders by time instead of ahead of all timed samples.
        /// </summary>
        public static SuperSample TooEarly(NavigationTime time, int trackStreamIndex)
        {
            SampleState state;
            if (time <= NavigationTime.MinValue)
            {
                // Not (yet) known when this stream will progress
                state = SampleState.TooEarly;
            } 
            else
            {
                // This stream is known to progress to the position given by time
                state = SampleState.Good;
            }
            return new SuperSample(trackStreamIndex, null, time, state, null);
        }

        /// <summary>
        /// A time at or above MaxValue keeps the TooLate state. Any earlier time becomes Late at
        /// that time, so it is ordered among timed samples rather than after them all.
        /// </summary>
        public static SuperSample TooLate(NavigationTime time, int trackStreamIndex)
        {
            SampleState state;
            if (time >= NavigationTime.MaxValue)
            {
                // Not (yet) known when this stream will progress
                state = SampleState.TooLate;
            }
            else
            {
                // This stream is known to progress after the position given by time
                state = SampleState.Late;
            }
            return new SuperSample(trackStreamIndex, null, time, state, null);
        }

        public static SuperSample Bad(int trackStreamIndex)
        {
            return new SuperSample(trackStreamIndex, null, NavigationTime.MinValue, SampleState.Bad, null);
        }

        public static SuperSample StreamFailed(int trackStreamIndex)
        {
            return new SuperSample(trackStreamIndex, null, NavigationTime.MinValue, SampleState.Failed, null);
        }

        /// <summary>
        /// Compares the SuperSample to another observed sample. Adheres to a strict ordering.
        /// </summary>
        /// <param name="other">Sample to compare to this sample.</param>
        /// <returns>0 if sample are identical, +1 of this sample is later, -1 if this sample is earlier.</returns>
        public int CompareTo(SuperSample other)
        {
            // NotKnown has no place in the order, so ==, !=, <, >, <=, >= and Equals all throw
            // when either side is NotKnown.
            if (state == SampleState.NotKnown || other.state == SampleState.NotKnown)
            {
                throw new System.Exception("Internal error");
            }

            // Two Failed values compare by track stream index, so Failed values for different
            // streams never compare equal.
            if (state == SampleState.Failed)
            {
                if (other.state == SampleState.Failed)
                {
                    return trackStreamIndex.CompareTo(other.trackStreamIndex);
                }
                return -1;
            }

            if (other.state == SampleState.Failed)
            {
                return 1;
            }

            if (state == SampleState.TooEarly)
            {
                if (other.state == SampleState.TooEarly)
                {
                    return trackStreamIndex.CompareTo(other.trackStreamIndex);
                }
                return -1;
            }

            if (other.state == SampleState.TooEarly)
            {
                return 1;
            }

            if (state == SampleState.TooLate)
            {
                if (other.state == SampleState.TooLate)
                {
                    return trackStreamIndex.CompareTo(other.trackStreamIndex);
                }
                return 1;
            }

            if (other.state == SampleState.TooLate)
            {
                return -1;
            }

            // Good, Late and Bad all reach this point, and Bad carries MinValue. Equal times break
            // the tie on index: two samples at the same time on streams 1 and 3 give -1 for stream
            // 1.
            int result = this.Time.CompareTo(other.Time);
            if (result == 0)
            {
                result = (this.trackStreamIndex.CompareTo(other.trackStreamIndex));
            }

            return result;
        }

        public static bool operator ==(SuperSample lhs, SuperSample rhs)
        {
            return lhs.CompareTo(rhs) == 0;
        }
        public static bool operator !=(SuperSample lhs, SuperSample rhs)
        {
            return lhs.CompareTo(rhs) != 0;
        }
        public static bool operator <(SuperSample lhs, SuperSample rhs)
        {
            return lhs.CompareTo(rhs) < 0;
        }
        public static bool operator >(SuperSample lhs, SuperSample rhs)
        {
            return lhs.CompareTo(rhs) > 0;
        }
        public static bool operator <=(SuperSample lhs, SuperSample rhs)
        {
            return lhs.CompareTo(rhs) <= 0;
        }
        public static bool operator >=(SuperSample lhs, SuperSample rhs)
        {
            return lhs.CompareTo(rhs) >= 0;
        }

        /// <summary>
        /// Equality here means ordering equality, and the ISample reference is not compared. For
        /// example, a Good and a Late value with the same time and index are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            // If they are not of the same type so they can't be equal
            if (obj is SuperSample == false)
                return false;

            // Cast obj to a SuperSample structure
            SuperSample ss = (SuperSample)obj;

            // Return true if the fields of the two observed samples match 
            return this == ss;
        }

        /// <summary>
        /// A negative tick count hashes to the negated index, so ticks -5 on stream 3 give -3. Any
        /// other tick count is reduced modulo int.MaxValue, so ticks 2147483648 hash to 1.
        /// </summary>
        public override int GetHashCode()
        {
            // It doesn't matter that we use spatial time not temporal time, since we'll only call GetHashCode on samples with the same track stream index
            long lHash = time.Ticks;
            if (lHash < 0) {
                return -this.trackStreamIndex;
            } else {
                return (int)(lHash % int.MaxValue);
            }
        }

        public override string ToString()
        {
            return string.Format("[{0} {1} {2}]", trackStreamIndex, time.ToString(), state.ToString());
        }

        /// <summary>
        /// The fields are assigned only in constructors, so a value never changes after it is
        /// created.
        /// </summary>
        private SampleState state;
        private int trackStreamIndex;
        private NavigationTime time;
        private ISample sample;
    }
}
