using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LandaTorDecoders;

namespace Welteria.CCTVModel
{
    /// <summary>
    /// What is known about a track as a whole.
    /// </summary>
    public struct SvTrackInfo
    {
    }

    /// <summary>
    /// The span from the first to the last sample time.
    /// </summary>
    public struct TimeRange
    {
        public TimeRange(SvSampleTime firstTime, SvSampleTime lastTime)
        {
            FirstTime = firstTime;
            LastTime = lastTime;
        }

        public SvSampleTime FirstTime { get; private set; }
        public SvSampleTime LastTime { get; private set; }
    }

    public interface ITrack
    {
        string Name { get; }
        IStream[] Streams { get; }
        IStream[] LinkedStreams(IStream stream);
        event EventHandler<EventArgs<SvTrackInfo>> InfoChanged;
    }

    /// <summary>
    /// A recording as one decoder opened it: one stream per camera and per audio channel.
    /// </summary>
    public class Track : ITrack
    {
        internal Track(MediaFile file)
        {
            // Sample times run on the recording's clock: its creation time where the file records
            // one, otherwise the time the file was last written.
            DateTime start = file.CreationTime.HasValue ? file.CreationTime.Value.ToLocalTime() : File.GetLastWriteTime(file.Path);
            StartTicks = start.Ticks;

            List<IStream> streams = new List<IStream>();
            int video = 0, audio = 0;
            foreach (MediaStream s in file.Streams)
            {
                if (s.IsVideo)
                    streams.Add(new VideoStream(this, s, ++video));
                else
                    streams.Add(new AudioStream(this, s, ++audio));
            }
            this.streams = streams.ToArray();
            Name = Path.GetFileName(file.Path);
            FormattedName = String.Format("{0} ({1} camera(s), {2} audio)", Name, video, audio);
        }

        /// <summary>The recording's file name.</summary>
        public string Name { get; private set; }

        /// <summary>The text the track list shows.</summary>
        public string FormattedName { get; private set; }

        internal long StartTicks { get; private set; }

        public IStream[] Streams
        {
            get { return streams; }
        }

        /// <summary>
        /// The streams recorded with the given one: for a camera the track's audio, for audio the
        /// track's cameras.
        /// </summary>
        public IStream[] LinkedStreams(IStream stream)
        {
            return streams.Where(s => s.StreamType != stream.StreamType).ToArray();
        }

        public event EventHandler<EventArgs<SvTrackInfo>> InfoChanged;

        private readonly IStream[] streams;
    }
}
