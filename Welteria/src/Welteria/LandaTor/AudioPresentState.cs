using Welteria.CCTVModel;
using Welteria.Core;

namespace Welteria.LandaTor
{
    /// <summary>
    /// AudioAvailable covers times with audio nearby even when no sample is output for the current
    /// time.
    /// </summary>
    public enum AudioPresentState
    {
        /// <summary>
        ///     There is no audio at the current time
        /// </summary>
        NoAudio = 0,
        /// <summary>
        ///     There is some audio at the current time, although
        ///     neighbouring samples may not have audio
        /// </summary>
        AudioDetected = 1,
        /// <summary>
        ///     There is some audio in the neighbourhood of the current
        ///     time (i.e. the current audio sample may not be present
        ///     because of an efficient rule determining when
        ///     a real audio sample should be output)
        /// </summary>
        AudioAvailable = 2
    }
}
