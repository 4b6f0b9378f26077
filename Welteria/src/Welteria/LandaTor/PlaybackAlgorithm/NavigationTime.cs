/*
 * Wraps a tick count as an ordered, comparable time value for playback navigation. A DateTime
 * converts through its Ticks, and all comparison and equality work on the raw long. TimeSpan
 * addition and subtraction shift that long directly. Sentinels at the long extremes stand for an
 * unbounded start and end, and ToString names them instead of formatting them as dates.
 */
using System;

namespace Welteria.LandaTor.PlaybackAlgorithm
{
    public struct NavigationTime : IComparable<NavigationTime>, IEquatable<NavigationTime>
    {
        long time;

        /// <summary>
        /// long.MinValue lies below DateTime.MinValue.Ticks, which is zero, so a DateTime can never
        /// produce this sentinel.
        /// </summary>
        public static NavigationTime MinValue = new NavigationTime(long.MinValue);
        public static NavigationTime MaxValue = new NavigationTime(long.MaxValue);

        public NavigationTime(long time)
        {
            this.time = time;
        }

        public NavigationTime(DateTime dateTime)
        {
            time = dateTime.Ticks;
        }

        public long Ticks
        {
            get { return time; }
        }

        public int CompareTo(NavigationTime other)
        {
            return time.CompareTo(other.time);
        }

        public static bool operator <(NavigationTime lhs, NavigationTime rhs)
        {
            return lhs.time < rhs.time;
        }
        public static bool operator >(NavigationTime lhs, NavigationTime rhs)
        {
            return lhs.time > rhs.time;
        }
        public static bool operator >=(NavigationTime lhs, NavigationTime rhs)
        {
            return lhs.time >= rhs.time;
        }
        public static bool operator <=(NavigationTime lhs, NavigationTime rhs)
        {
            return lhs.time <= rhs.time;
        }
        public static bool operator ==(NavigationTime lhs, NavigationTime rhs)
        {
            return lhs.time == rhs.time;
        }
        public static bool operator !=(NavigationTime lhs, NavigationTime rhs)
        {
            return lhs.time != rhs.time;
        }

        public override int GetHashCode()
        {
            return time.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return this.time == ((NavigationTime)obj).time;
        }

        public bool Equals(NavigationTime other)
        {
            return this.time == other.time;
        }

        /// <summary>
        /// Adds the span's ticks with no clamping, so shifting a sentinel by any span gives a value
        /// that no longer equals MinValue or MaxValue; for example, MinValue plus one tick prints
        /// as NavigationTime.BadValue.
        /// </summary>
        public static NavigationTime operator +(NavigationTime lhs, TimeSpan rhs)
        {
            return new NavigationTime(lhs.time + rhs.Ticks);
        }

        public static NavigationTime operator -(NavigationTime lhs, TimeSpan rhs)
        {
            return new NavigationTime(lhs.time - rhs.Ticks);
        }

        public override string ToString()
        {
            // Negative tick counts cannot be formatted as a DateTime. Only the exact long.MinValue
            // sentinel gets its own label, and any other negative value, such as -5, is reported
            // as BadValue.
            if (time < DateTime.MinValue.Ticks)
            {
                if (time == NavigationTime.MinValue.time)
                {
                    return "NavigationTime.MinValue";
                }
                else
                {
                    return "NavigationTime.BadValue";
                }
            }
            else if (time > DateTime.MaxValue.Ticks)
            {
                // Above DateTime.MaxValue.Ticks, only the long.MaxValue sentinel is named, and any
                // other value in that range is BadValue.
                if (time == NavigationTime.MaxValue.time)
                {
                    return "NavigationTime.MaxValue";
                }
                else
                {
                    return "NavigationTime.BadValue";
                }
            }
            // "HH" is the 24-hour clock, so 13:05 prints as 13:05.
            return (new DateTime(time)).ToString("dd/MM/yyyy HH:mm:ss.fff");
        }
    }
}
