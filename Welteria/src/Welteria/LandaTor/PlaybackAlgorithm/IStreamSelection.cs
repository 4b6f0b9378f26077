/*
 * Describes a set of streams addressed by integer index, exposing the total and active counts,
 * lookup and activity checks by index, and a way to replace the active set.
 */
using Welteria.CCTVModel;

namespace Welteria.LandaTor.PlaybackAlgorithm
{
    internal interface IStreamSelection
    {
        int StreamCount
        {
            get;
        }
        int ActiveStreamCount
        {
            get;
        }
        IStream Stream(int index);
        bool IsStreamActive(int index);
        /// <summary>
        /// Whether streams that appear later start active.
        /// </summary>
        bool SetNewStreamsActive { get; set; }
        void SetActiveStreams(int[] streamIndices);
    }
}
