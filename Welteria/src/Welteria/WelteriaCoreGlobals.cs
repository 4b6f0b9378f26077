namespace Welteria
{
    /// <summary>
    /// Program-wide state shared with error reports and the display.
    /// </summary>
    public static class WelteriaCoreGlobals
    {
        /// <summary>
        /// The recording being loaded, or "" when none.
        /// </summary>
        public static string URL = "";

        /// <summary>
        /// Set when the product runs unlicensed and frames carry the watermark.
        /// </summary>
        public static bool ShowWatermarks = false;

        /// <summary>
        /// Set when a time-limited licence is in use.
        /// </summary>
        public static bool ShowTrialWatermark = false;
    }
}
