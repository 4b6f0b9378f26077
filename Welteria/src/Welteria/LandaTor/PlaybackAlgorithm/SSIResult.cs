namespace Welteria.LandaTor.PlaybackAlgorithm
{
    /// <summary>
    /// Result of a navigation step together with the sample it produced.
    /// </summary>
    public struct SSIResult
    {
        /// <summary>
        /// The Sample field is paired with Result, which reports whether the step succeeded.
        /// </summary>
        public bool Result;
        public SampleWithStreamIndex Sample;
    }
}
