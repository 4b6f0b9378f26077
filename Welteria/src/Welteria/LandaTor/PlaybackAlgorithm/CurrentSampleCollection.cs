using System;
using System.Collections.Generic;
using System.Linq;
using Welteria.CCTVModel;

namespace Welteria.LandaTor.PlaybackAlgorithm
{
    /// <summary>
    /// Holds at most one sample per track stream, kept in ascending order by SuperSample.CompareTo.
    /// Only Add puts samples in, and it drops or refuses a second sample for the same stream.
    /// </summary>
    public class CurrentSampleCollection
    {
        private List<SuperSample> currentSamples;
        private TimeSpan searchRange;

        public CurrentSampleCollection(TimeSpan searchRange)
        {
            this.searchRange = searchRange;
            currentSamples = new List<SuperSample>();
        }

        public void Clear()
        {
            currentSamples.Clear();
        }

        public bool Contains(int trackStreamIndex)
        {
            for (int i = currentSamples.Count - 1; i >= 0; i--)
            {
                if (currentSamples[i].TrackStreamIndex == trackStreamIndex)
                    return true;
            }
            return false;
        }

        public void RemoveStream(int trackStreamIndex)
        {
            // Stops at the first match. This is enough because Add never leaves two samples for
            // one stream.
            for (int i = currentSamples.Count - 1; i >= 0; i--)
            {
                if (currentSamples[i].TrackStreamIndex == trackStreamIndex)
                {
                    currentSamples.RemoveAt(i);
                    return;
                }
            }
        }

        public void RemoveAt(int index)
        {
            currentSamples.RemoveAt(index);
        }

        public int Count
        {
            get { return currentSamples.Count; }
        }

        public SuperSample this[int index]
        {
            get { return currentSamples[index]; }
        }

        /// <summary>
        /// Add the given sample to the collection.
        /// Returns true if it was added, false if it was not added because it was already present.
        /// If an existing sample for that stream was present but it was earlier in time, the existing
        /// sample is removed and the new sample is added.
        /// </summary>
        /// <param name="sample"></param>
        /// <returns></returns>
        public bool Add(SuperSample sample)
        {
            int trackStreamIndex = sample.TrackStreamIndex;
            NavigationTime time = sample.Time;
            bool gotStream = false;
            // A new sample must be strictly later to replace the held one. An equal or earlier
            // sample is refused and the list is left unchanged.
            for (int i = 0; i < currentSamples.Count; i++)
            {
                SuperSample g = currentSamples[i];
                gotStream = g.TrackStreamIndex == trackStreamIndex;
                if (gotStream)
                {
                    // We already have a sample for this stream. See if it is later.
                    if (sample.CompareTo(g) > 0)
                    {
                        // We have an existing sample that is earlier than the new sample.
                        // Replace it with the new sample.
                        currentSamples.RemoveAt(i);
                        // Breaking here matters: RemoveAt has shifted the later entries down, and
                        // no other sample for this stream can remain.
                        break;
                    }
                    else
                    {
                        // We already have a sample from this stream that is the same time or later.
                        return false;
                    }
                }
            }

            // Inserts before the first strictly later sample, so equal times keep arrival order.
            // With times 10, 20, 30, a new 20 goes to index 2. An empty list, or a sample later
            // than all, is appended.
            for (int i = 0; i < currentSamples.Count; i++)
            {
                if (currentSamples[i].CompareTo(sample) > 0)
                {
                    currentSamples.Insert(i, sample);
                    return true;
                }
            }
            currentSamples.Add(sample);
            return true;
        }

        public SuperSample[] ToArray()
        {
            return currentSamples.ToArray();
        }
    }
}
