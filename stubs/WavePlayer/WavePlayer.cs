// Stand-in for Welteria.Audio.WavePlayer, the sound output (a sound card device). Nothing is heard:
// PCM buffers are taken into a pool and "played" at the format's byte rate while playing, so the
// stream clock and the pool's fill move as they would on a real output.
using System;
using System.Diagnostics;

namespace Welteria.Audio
{
    public enum BufferPoolState
    {
        /// <summary>The buffer was taken.</summary>
        Idle,
        /// <summary>The pool has no room; the buffer was not taken.</summary>
        Full,
    }

    public class WavePlayer
    {
        /// <summary>
        /// The pool holds this much audio before it is full.
        /// </summary>
        private const double PoolSeconds = 1.0;

        private readonly Stopwatch clock = new Stopwatch();
        private long bytesPerSecond;
        private long poolBytes;
        private long fedBytes;
        private long playedAtClockStart;
        private short volume;

        /// <summary>
        /// Opens the output (device -1: the default one) for PCM of that format. False for a format
        /// it cannot play.
        /// </summary>
        public bool Initialise(int device, int sampleRate, int bitsPerSample, int channels)
        {
            if (sampleRate <= 0 || channels <= 0 || bitsPerSample <= 0 || bitsPerSample % 8 != 0)
                return false;
            bytesPerSecond = (long)sampleRate * channels * (bitsPerSample / 8);
            poolBytes = (long)(bytesPerSecond * PoolSeconds);
            Reset();
            return true;
        }

        public void SetVolume(short volume)
        {
            this.volume = volume;
        }

        /// <summary>
        /// Queues length bytes of data from offset; Full (and nothing queued) when they do not fit
        /// in the pool's free room.
        /// </summary>
        public BufferPoolState FeedIntoBuffer(byte[] data, int length, int offset)
        {
            if (fedBytes - PlayedBytes() + length > poolBytes)
                return BufferPoolState.Full;
            fedBytes += length;
            return BufferPoolState.Idle;
        }

        /// <summary>
        /// The part of the pool holding audio not yet played, 0 to 1.
        /// </summary>
        public double GetBufferFill()
        {
            return poolBytes == 0 ? 0 : (double)(fedBytes - PlayedBytes()) / poolBytes;
        }

        /// <summary>
        /// How much audio has been played since the output was opened or reset, in ticks of 100 ns.
        /// </summary>
        public long GetStreamTime()
        {
            return bytesPerSecond == 0 ? 0 : PlayedBytes() * TimeSpan.TicksPerSecond / bytesPerSecond;
        }

        public void Play()
        {
            clock.Start();
        }

        /// <summary>
        /// Stops playing; the stream clock stays where it is.
        /// </summary>
        public void Stop()
        {
            playedAtClockStart = PlayedBytes();
            clock.Reset();
        }

        /// <summary>
        /// Drops the audio not yet played.
        /// </summary>
        public void Flush()
        {
            fedBytes = PlayedBytes();
        }

        /// <summary>
        /// Empties the pool and sets the stream clock back to 0.
        /// </summary>
        public void Reset()
        {
            clock.Reset();
            fedBytes = 0;
            playedAtClockStart = 0;
        }

        /// <summary>
        /// Played so far: what the clock has run through at the byte rate, but never more than was
        /// fed (a starved output waits).
        /// </summary>
        private long PlayedBytes()
        {
            long played = playedAtClockStart + (long)(clock.Elapsed.TotalSeconds * bytesPerSecond);
            if (played >= fedBytes)
            {
                // Starved: the clock waits here until more is fed.
                played = fedBytes;
                playedAtClockStart = fedBytes;
                if (clock.IsRunning)
                    clock.Restart();
            }
            return played;
        }
    }
}
