/*
 * Interleaves packets from several packet sources into one output format context in timestamp
 * order. Sources are added before Run. On each pass Run keeps one pending packet per source and
 * picks the one with the lowest Pts after converting to milliseconds. It writes that packet and
 * advances only its source, until every source has run dry. A progress event can end the run
 * early, and a message event reports a source's error before it is rethrown.
 */
using System.Reflection;

namespace GarneVan
{
	using FFMpegNet.AVCodec;
	using FFMpegNet.AVFormat;
	using FFMpegNet.AVUtil;
	using System;
	using System.Collections.Generic;

    [Obfuscation(Feature = "rename", Exclude = true)]
	public class Multiplexer
	{
        /// <summary>
        /// Carries a single value to handlers; Message uses it to pass its text.
        /// </summary>
        public class EventArgs<T> : System.EventArgs
        {
            public readonly T Value;

            public EventArgs(T value)
            {
                Value = value;
            }
        }

		/// <summary>
		/// A handler returns true to make Run stop before writing the next packet.
		/// </summary>
		public delegate bool TaskProgress<T>(T progress);

        FFMpegNet.AVFormat.AVFormatContext formatContext;
        List<IPacketSource> packetSources;
        int                 packetCount;


        public Multiplexer(FFMpegNet.AVFormat.AVFormatContext formatContext)
        {
            if(formatContext == null)
                throw new ArgumentNullException("formatContext");

            this.formatContext = formatContext;
            packetSources = new List<IPacketSource>();
        }

        public void AddPacketSource(IPacketSource packetSource)
        {
            packetSources.Add(packetSource);
        }

        public event TaskProgress<long> CurrentPTSChanged;
        /// <summary>
        /// With no handler this returns false, so Run continues. With several handlers, only the
        /// return value of the last one called counts.
        /// </summary>
        protected virtual bool OnCurrentPTSChanged(long pts) { return CurrentPTSChanged != null && CurrentPTSChanged(pts); }

        public event EventHandler<EventArgs<string>> Message;
        protected virtual void OnMessage(string msg) { if(Message != null) Message(this, new EventArgs<string>(msg)); }

        public void Run()
        {
            AVRational MAINTimebase = new AVRational(1, 1000);

            while(true)
            {
                AVPacket earliestPacket = null;
                IPacketSource earliestPacketSource = null;
                long earliestPacketDTSMS = 0;
                // The loop iterates over a copy, so spent sources can be removed from the list
                // inside it.
                foreach(IPacketSource ps in packetSources.ToArray())
                {
                    // A source with no pending packet is advanced here, which primes every source
                    // on the first pass.
                    if(ps.Packet == null)
                    {
                        try
                        {
                            // A source that throws is reported and the run stops with its error,
                            // so the caller does not take a file without that stream's data for a
                            // finished export.
                            ps.MoveNext();
                        }
                        catch(Exception e)
                        {
                            OnMessage("Problem during export " + e.Message);
                            throw;
                        }
                    }
                    // A source that still has no packet after advancing is finished, and it is
                    // dropped from the list for good.
                    if(ps.Packet == null)
                    {
                        packetSources.Remove(ps);
                        continue;
                    }
                    if(earliestPacket == null)
                    {
                        earliestPacket = ps.Packet;
                        earliestPacketSource = ps;
                        earliestPacketDTSMS = AVRational.RescaleQ(earliestPacket.Pts, earliestPacketSource.TimeBase, MAINTimebase);
                    }
                    else
                    {
                        long candidateDTSMS = AVRational.RescaleQ(ps.Packet.Pts, ps.TimeBase, MAINTimebase);
                        // The comparison is strict, so on equal times the source earlier in the
                        // list wins. Example: video Pts 40 in 1/1000 and audio Pts 1764 in 1/44100
                        // are both 40 ms, and the source added first keeps the slot.
                        if(earliestPacketDTSMS > candidateDTSMS)
                        {
                            earliestPacket = ps.Packet;
                            earliestPacketSource = ps;
                            earliestPacketDTSMS = candidateDTSMS;
                        }
                    }
                }
                // With no sources left, the run ends normally.
                if(earliestPacketSource == null)
                    return;

                // Handlers receive the chosen packet's Pts in milliseconds, before that packet is
                // written.
                if(OnCurrentPTSChanged(earliestPacketDTSMS))
                    return;
                
                Console.WriteLine("Muxer writing packet from stream {0} with Pts {1} (which is {2} in ms)",
                    earliestPacket.StreamIndex, earliestPacket.Pts, earliestPacketDTSMS);

                if(formatContext.InterleavedWriteFrame(earliestPacket) < 0)
                    throw new InvalidOperationException("Muxer failed to write packet");

                earliestPacket.FreeData();
                earliestPacket.Dispose();
                ++packetCount;
                // Only the source whose packet was written moves on; every other source keeps its
                // pending packet for the next comparison.
                earliestPacketSource.MoveNext();

                GC.Collect();
            }
        }
    }
}
