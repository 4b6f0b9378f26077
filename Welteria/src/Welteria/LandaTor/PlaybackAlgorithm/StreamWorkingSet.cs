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
            // The set keeps the order streams were added in, with no duplicates. Callers walk it
            // by position.
            stream = new List<int>();
        }

        public StreamWorkingSet(CurrentSampleCollection currentSamples)
        {
            // This constructor does not check for duplicates, unlike Add.
            stream = new List<int>(currentSamples.Count);
            for (int i = 0; i < currentSamples.Count; i++)
            {
                stream.Add(currentSamples[i].TrackStreamIndex);
            }
        }

        public int Count { get { return stream.Count; } }
        public int this[int index] { get { return this.stream[index]; } }
        public void Add(int trackStreamIndex)
        {
            if (!stream.Contains(trackStreamIndex)) 
            {
                stream.Add(trackStreamIndex);
            }
        }

        public void Remove(int trackStreamIndex)
        {
            if (stream.Contains(trackStreamIndex))
            {
                stream.Remove(trackStreamIndex);
            }
        }

        public void Clear()
        {
            stream.Clear();
        }

        List<int> stream;
    }

}
