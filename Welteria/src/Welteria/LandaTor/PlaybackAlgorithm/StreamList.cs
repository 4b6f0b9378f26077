/*
 * Keeps the ordered list of one track's streams, each with an active flag and its stream type, and
 * answers per-stream queries by position in that list. Add appends a stream, skips an object that
 * is already present, and sets the new entry's active flag from SetNewStreamsActive.
 * SetActiveStreams later rewrites every flag at once, and Clear empties the list.
 */
using System.Collections.Generic;
using Welteria.CCTVModel;

namespace Welteria.LandaTor.PlaybackAlgorithm
{
    /// <summary>
    /// A list of the streams.
    /// </summary>
    class StreamList : IStreamSelection
    {
        class StreamListEntry
        {
            SuperStream stream;
            bool active;
            /// <summary>
            /// Copied from the stream when the entry is created, so IsVideo and IsAudio reflect the
            /// type at add time; a type that is neither gives false for both.
            /// </summary>
            StreamType streamType;

            public SuperStream Stream
            {
                get { return stream; }
            }

            public bool Active
            {
                get { return active; }
                set { active = value; }
            }

            public bool IsVideo
            {
                get { return streamType == StreamType.Video; }
            }

            public bool IsAudio
            {
                get { return streamType == StreamType.Audio; }
            }

            public StreamListEntry(SuperStream stream, bool active, StreamType streamType)
            {
                this.stream = stream;
                this.active = active;
                this.streamType = streamType;
            }
        }

        List<StreamListEntry> streams;
        bool setNewStreamsActive;

        public StreamList()
        {
            streams = new List<StreamListEntry>();
            // New streams start active unless a caller turns this off before adding them.
            setNewStreamsActive = true;
        }

        public int StreamCount
        {
            get { return streams.Count; }
        }

        public int ActiveStreamCount
        {
            get
            {
                int count = 0;
                for (int i = 0; i < streams.Count; i++)
                {
                    if (streams[i].Active) count++;
                }
                return count;
            }
        }

        public IStream Stream(int index)
        {
            return streams[index].Stream.AsIStream;
        }

        public SuperStream SuperStream(int index)
        {
            return streams[index].Stream;
        }

        /// <summary>
        /// The index is the position in the list, counted in order of addition since the last
        /// Clear; an out-of-range index throws ArgumentOutOfRangeException from the list.
        /// </summary>
        public bool IsStreamActive(int trackStreamIndex)
        {
            return streams[trackStreamIndex].Active;
        }

        public bool IsAudio(int trackStreamIndex)
        {
            return streams[trackStreamIndex].IsAudio;
        }
        public bool IsVideo(int trackStreamIndex)
        {
            return streams[trackStreamIndex].IsVideo;
        }
        public bool StreamIsGood(int trackStreamIndex)
        {
            return streams[trackStreamIndex].Stream.Good;
        }

        public bool SetNewStreamsActive
        {
            get { return setNewStreamsActive; }
            set { setNewStreamsActive = value; }
        }

        /// <summary>
        /// Makes exactly the listed positions active and every other stream inactive. With four
        /// streams and {2, 0, 7}, streams 0 and 2 become active, streams 1 and 3 become inactive,
        /// and 7 is ignored. An empty array deactivates all streams, and duplicate indices change
        /// nothing.
        /// </summary>
        public void SetActiveStreams(int[] streamIndices)
        {
            for (int i = 0; i < streams.Count; i++)
            {
                bool found = false;
                // The inner scan stops at the first match, so the cost is at most the number of
                // streams times the number of indices.
                for (int j = 0; (!found) && (j < streamIndices.Length); j++)
                {
                    found = (streamIndices[j] == i);
                    if (found)
                    {
                        streams[i].Active = true;
                    }
                }
                if (!found)
                {
                    streams[i].Active = false;
                }
            }
        }

        public void Clear()
        {
            streams.Clear();
        }

        /// <summary>
        /// Add the stream.
        /// Returns true of it has been added, false if it is already in the list.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public bool Add(SuperStream stream)
        {
            for (int i = 0; i < streams.Count; i++)
            {
                if (object.ReferenceEquals(streams[i].Stream, stream))
                    return false; // Already present
            }
            streams.Add(new StreamListEntry(stream, setNewStreamsActive, stream.StreamType));
            return true;
        }
    }
}
