using Welteria.CCTVModel;

namespace Welteria.LandaTor.Export.DVD
{
    /// <summary>
    /// Where a DVD export goes: burned to disc, written as an ISO9660 image, or left as a VIDEO_TS
    /// folder.
    /// </summary>
    public enum ExportTarget
    {
        Burn,
        ISO9660,
        VIDEO_TS,
    }

    /// <summary>
    /// Enumeration of time modes to handle variable frame rate audio/video.
    /// </summary>
    public enum TimeMode
    {
        /// <summary>
        /// Duplicate frames and skip gaps.
        /// </summary>
        DuplicateFramesAndSkipGaps,
        NoGaps = DuplicateFramesAndSkipGaps,
        /// <summary>
        /// Duplicate frames and keep gaps.
        /// </summary>
        DuplicateFramesAndKeepGaps,
        /// <summary>
        /// No duplicates or gaps.
        /// </summary>
        NoDuplicatesOrGaps,
    }

    /// <summary>
    /// Chooses between a full-screen picture and one laid out with export metadata.
    /// </summary>
    public enum VideoMode
    {
        Fullscreen,
        IncludeMetadata,
    }
}
