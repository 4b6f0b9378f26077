/*
 * Keeps an ordered list of track stream indices, built empty or from the indices of a collection
 * of current samples, and read back by position. Add skips an index already present and Remove
 * ignores one that is absent.
 */
using System;
using System.Collections.Generic;

namespace Welteria.LandaTor.PlaybackAlgorithm
{
    /// <summary>
    /// A list of track stream indices
    /// </summary>
    public class StreamWorkingSet
    {
        public StreamWorkingSet()
        {
            trackStreamIndices = new List<int>();
        }

        /// <summary>
        /// Copies each sample's TrackStreamIndex in collection order, presizing the list to the
        /// sample count.
        /// </summary>
        public StreamWorkingSet(CurrentSampleCollection currentSamples)
        {
            trackStreamIndices = new List<int>(currentSamples.Count);
            for (int i = 0; i < currentSamples.Count; i++)
            {
                trackStreamIndices.Add(currentSamples[i].TrackStreamIndex);
            }
        }

        public int Count { get { return trackStreamIndices.Count; } }
        /// <summary>
        /// The argument is a position in the list, not a track stream index; an out-of-range
        /// position throws from List&lt;int&gt;.
        /// </summary>
        public int this[int index] { get { return this.trackStreamIndices[index]; } }
        public void Add(int trackStreamIndex)
        {
            // A new index is appended, so each index reads back at the position where it was first
            // added.
            if (!trackStreamIndices.Contains(trackStreamIndex)) 
            {
                trackStreamIndices.Add(trackStreamIndex);
            }
        }

        public void Remove(int trackStreamIndex)
        {
            if (trackStreamIndices.Contains(trackStreamIndex))
            {
                trackStreamIndices.Remove(trackStreamIndex);
            }
        }

        public void Clear()
        {
            trackStreamIndices.Clear();
        }

        List<int> trackStreamIndices;
    }

}
