namespace Welteria.CCTVModel
{
    public enum SeekType
    {
        /// <summary>Land on the sample on show at the requested time.</summary>
        STRICT,
    }

    /// <summary>
    /// How far a read may search for a sample: endTime (ticks) is the far end in the direction of
    /// the read.
    /// </summary>
    public struct SvSearchWindow
    {
        public long endTime;
    }

    public struct SvGetSampleParams
    {
        public SvSearchWindow searchWindow;

        /// <summary>No search window.</summary>
        public static SvGetSampleParams Default
        {
            get { return new SvGetSampleParams(); }
        }
    }

    public struct SvSeekParams
    {
        public SvSampleTime timeStamp;
        public SeekType seekType;
        public SvGetSampleParams getSampleParams;

        public SvSeekParams(SvSampleTime timeStamp)
            : this(timeStamp, SvGetSampleParams.Default)
        {
        }

        public SvSeekParams(SvSampleTime timeStamp, SvGetSampleParams getSampleParams)
        {
            this.timeStamp = timeStamp;
            this.seekType = SeekType.STRICT;
            this.getSampleParams = getSampleParams;
        }
    }
}
