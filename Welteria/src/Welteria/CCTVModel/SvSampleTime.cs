using System;

namespace Welteria.CCTVModel
{
    /// <summary>
    /// Which of a sample time's clocks a calendar part or text is taken from. Playback time runs
    /// on the recording's own clock; display time is the recorder's wall clock as shown to the
    /// user (with its time-zone and daylight offsets applied); Clock is display time of day only.
    /// </summary>
    public enum TimeBasis
    {
        Playback = 0,
        Elapsed = Playback,
        Display = 1,
        Local = Display,
        WallClockTime = Display,
        NormalizedTimeBasis = Display,
        DaysAndClockTime = Display,
        Clock = 2,
    }

    /// <summary>
    /// The time-zone and daylight-saving offsets (100 ns ticks) a recorder stamped its display
    /// times with.
    /// </summary>
    public struct TimezoneContext
    {
        internal long daylightOffset;
        internal bool hasDaylightOffset;
        internal long timezoneOffset;
        internal bool hasTimezoneOffset;

        public long DaylightSavingsTimeOffset
        {
            get { return daylightOffset; }
        }

        public long TimezoneOffset
        {
            get { return timezoneOffset; }
        }
    }

    /// <summary>
    /// The time of a sample in 100 ns ticks of DateTime. Empty (all zero) marks "no time";
    /// MinValue lies before every sample.
    /// </summary>
    public struct SvSampleTime
    {
        long playbackTime;
        long displayTime;
        TimezoneContext timezoneContext;

        public static readonly SvSampleTime Empty = new SvSampleTime();
        public static readonly SvSampleTime MinValue = new SvSampleTime(long.MinValue);

        public SvSampleTime(long playbackTime)
            : this(playbackTime, playbackTime, new TimezoneContext())
        {
        }

        public SvSampleTime(long playbackTime, long displayTime, TimezoneContext timezoneContext)
        {
            this.playbackTime = playbackTime;
            this.displayTime = displayTime;
            this.timezoneContext = timezoneContext;
        }

        public SvSampleTime(long playbackTime, long displayTime, long daylightOffset, bool hasDaylightOffset,
            long timezoneOffset, bool hasTimeZoneOffset)
        {
            this.playbackTime = playbackTime;
            this.displayTime = displayTime;
            this.timezoneContext = new TimezoneContext();
            this.timezoneContext.daylightOffset = daylightOffset;
            this.timezoneContext.hasDaylightOffset = hasDaylightOffset;
            this.timezoneContext.timezoneOffset = timezoneOffset;
            this.timezoneContext.hasTimezoneOffset = hasTimeZoneOffset;
        }

        public long PlaybackTime
        {
            get { return playbackTime; }
        }

        public long DisplayTime
        {
            get { return displayTime; }
        }

        /// <summary>
        /// Display time with the offsets that the recorder gave applied.
        /// </summary>
        public long AdjustedDisplayTime
        {
            get
            {
                return displayTime + (HasTimeZoneOffset ? TimezoneOffset : 0) + (HasDaylightOffset ? DaylightOffset : 0);
            }
        }

        public TimezoneContext TimezoneContext
        {
            get { return timezoneContext; }
        }

        public long DaylightOffset
        {
            get { return timezoneContext.daylightOffset; }
        }

        public bool HasDaylightOffset
        {
            get { return timezoneContext.hasDaylightOffset; }
        }

        public long TimezoneOffset
        {
            get { return timezoneContext.timezoneOffset; }
        }

        public bool HasTimeZoneOffset
        {
            get { return timezoneContext.hasTimezoneOffset; }
        }

        private long Ticks(TimeBasis timeBasis)
        {
            return timeBasis == TimeBasis.Playback ? playbackTime : AdjustedDisplayTime;
        }

        private DateTime ToDateTime(TimeBasis timeBasis)
        {
            return new DateTime(Ticks(timeBasis));
        }

        public int Year(TimeBasis timeBasis) { return ToDateTime(timeBasis).Year; }
        public int Month(TimeBasis timeBasis) { return ToDateTime(timeBasis).Month; }
        public int Day(TimeBasis timeBasis) { return ToDateTime(timeBasis).Day; }
        public int Hour(TimeBasis timeBasis) { return ToDateTime(timeBasis).Hour; }
        public int Minute(TimeBasis timeBasis) { return ToDateTime(timeBasis).Minute; }
        public int Second(TimeBasis timeBasis) { return ToDateTime(timeBasis).Second; }
        public int Millisecond(TimeBasis timeBasis) { return ToDateTime(timeBasis).Millisecond; }

        /// <summary>
        /// Empty and times outside the calendar (such as MinValue) show as dashes.
        /// </summary>
        public string ToString(TimeBasis timeBasis)
        {
            long ticks = Ticks(timeBasis);
            if (this == Empty || ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks)
                return "--:--:--";
            return new DateTime(ticks).ToString(timeBasis == TimeBasis.Clock ? "HH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss.fff",
                System.Globalization.CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return ToString(TimeBasis.Display);
        }

        public static bool operator ==(SvSampleTime lhs, SvSampleTime rhs)
        {
            return lhs.playbackTime == rhs.playbackTime && lhs.displayTime == rhs.displayTime
                && lhs.timezoneContext.Equals(rhs.timezoneContext);
        }

        public static bool operator !=(SvSampleTime lhs, SvSampleTime rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            return obj is SvSampleTime && this == (SvSampleTime)obj;
        }

        public override int GetHashCode()
        {
            return playbackTime.GetHashCode();
        }
    }
}
