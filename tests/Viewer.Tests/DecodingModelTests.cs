using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using Welteria;
using Welteria.CCTVModel;
using Xunit;
using static Viewer.Tests.RecordingFixture;

namespace Viewer.Tests
{
    /// <summary>
    /// A recording made with ffmpeg: camera 1 at 5 frames/s, camera 2 at 10 frames/s and 8 kHz
    /// audio, 2 s long, recorded at 2026-01-02 03:04:05 UTC.
    /// </summary>
    public class RecordingFixture : IDisposable
    {
        /// <summary>
        /// Each fixture instance gets its own folder, which Dispose deletes.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "DecodingModelTests-" + Guid.NewGuid());
        public readonly string Path2Cameras;
        /// <summary>
        /// Start is kept in local-time ticks, because the playback times compared against it below
        /// are local times.
        /// </summary>
        public static readonly long Start = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc).ToLocalTime().Ticks;

        public RecordingFixture()
        {
            Directory.CreateDirectory(Folder);
            Path2Cameras = Path.Combine(Folder, "recording.mkv");
            // The -map options keep all three inputs as separate streams, and creation_time
            // matches Start.
            Run("ffmpeg", "-v error -f lavfi -i testsrc=size=64x48:rate=5 -f lavfi -i testsrc2=size=64x48:rate=10 " +
                "-f lavfi -i sine=frequency=440:sample_rate=8000 -t 2 -map 0 -map 1 -map 2 -c:v mpeg4 -c:a pcm_s16le " +
                "-metadata creation_time=2026-01-02T03:04:05Z \"" + Path2Cameras + "\"");
            StartDecoders();
        }

        /// <summary>
        /// The fixture recording's time this many milliseconds after its start.
        /// </summary>
        public static long Ms(long milliseconds)
        {
            // For example, Ms(500) is Start + 500 * 10,000 = Start + 5,000,000 ticks.
            return Start + milliseconds * TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Starts the decoder engine with its plug-ins, as the program does at start-up.
        /// </summary>
        public static void StartDecoders()
        {
            LandaTorDecodersInterface.Instance.InitLandaTorDecoders(new Welteria.CCTVModel.Structs.SvInitParams(
                "YOUR_APPLICATION_KEY", "Example Vision Ltd", "LandaTor", "filechk.dll", 13, 844, 482, 2932, 100, true,
                new Logger.LoggingCallback(Logger.WriteLineNative)));
        }

        public static byte[] Run(string tool, string arguments)
        {
            var psi = new ProcessStartInfo(tool, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(psi))
            {
                var output = new MemoryStream();
                // Output is copied before WaitForExit so a full pipe cannot stall the tool. It is
                // kept as raw bytes because some callers read binary pictures. Any non-zero exit
                // code fails the test.
                p.StandardOutput.BaseStream.CopyTo(output);
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
                return output.ToArray();
            }
        }

        /// <summary>
        /// What ffprobe says of the file with these arguments, as comma-separated values.
        /// </summary>
        public static string Probe(string file, string arguments)
        {
            return System.Text.Encoding.UTF8.GetString(Run("ffprobe", "-v error " + arguments + " -of csv=p=0 \"" + file + "\"")).Trim();
        }

        /// <summary>
        /// Copies the first title's video (VIDEO_TS/VTS_01_1.VOB) out of a DVD disc image into the file.
        /// </summary>
        public static string ExtractFirstTitle(string discImage, string file)
        {
            // isoinfo -x writes the extracted file to standard output. ";1" is the ISO9660 file
            // version suffix.
            File.WriteAllBytes(file, Run("isoinfo", "-i \"" + discImage + "\" -x \"/VIDEO_TS/VTS_01_1.VOB;1\""));
            return file;
        }

        /// <summary>
        /// Records a one-camera clip at the path: 64x48 at 5 frames/s, 1 s long.
        /// </summary>
        public static string MakeOneCameraClip(string path)
        {
            Run("ffmpeg", "-v error -y -f lavfi -i testsrc=size=64x48:rate=5 -t 1 -c:v mpeg4 \"" + path + "\"");
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }

    public class DecodingModelTests : IClassFixture<RecordingFixture>
    {
        readonly RecordingFixture recording;

        public DecodingModelTests(RecordingFixture recording)
        {
            this.recording = recording;
        }

        [Fact]
        public void AutoDetectedDecoderLoadsTracksAndStreamsAndNavigatesFrames()
        {
            var decoders = new DecoderCollection(null, null, null);
            // Exactly one decoder must detect the recording.
            DecoderInfo info = decoders.GetAutoDetectDecoders(recording.Path2Cameras).Single();
            var decoder = new Decoder(ActivityThread.Instance, decoders, info);
            Assert.Equal(QueryResult.WillAttempt, decoder.Query(recording.Path2Cameras, QueryMode.FastQuery).QueryResultValue);
            Assert.Equal(QueryResult.WillAttempt, decoder.Query(recording.Path2Cameras, QueryMode.SlowQuery).QueryResultValue);
            double progress = 0;
            decoder.LoadingProgress += (s, e) => progress = e.Value;
            decoder.Load(recording.Path2Cameras);
            try
            {
                // Load has reported full progress by the time it returns.
                Assert.Equal(1.0, progress);
                ITrack track = decoder.Tracks.Single();
                Assert.Equal(new[] { StreamType.Video, StreamType.Video, StreamType.Audio }, track.Streams.Select(s => s.StreamType).ToArray());
                IStream camera1 = track.Streams[0];
                // The audio stream is linked to camera 1.
                Assert.Equal(new[] { track.Streams[2] }, track.LinkedStreams(camera1));

                // At 0.5 s camera 1 (5 frames/s) shows its frame of 0.4 s.
                ISample sample = camera1.GoToTime(new SvSeekParams(new SvSampleTime(Ms(500))));
                Assert.Equal(Ms(400), sample.TimeStamp.PlaybackTime);
                Assert.Equal(SampleState.ValidData, sample.SampleState);
                Assert.Same(camera1, sample.Parent);
                // At 5 frames/s, frames are 200 ms apart, so the frame after 400 ms is at 600 ms.
                Assert.Equal(Ms(600), camera1.GetNextSample(SvGetSampleParams.Default).TimeStamp.PlaybackTime);
                Assert.Equal(Ms(400), camera1.GetPreviousSample(SvGetSampleParams.Default).TimeStamp.PlaybackTime);
                // Camera 2 runs at 10 frames/s, so 1050 ms falls in its frame of 1000 ms.
                Assert.Equal(Ms(1000), track.Streams[1].GoToTime(new SvSeekParams(new SvSampleTime(Ms(1050)))).TimeStamp.PlaybackTime);

                // The frame's pixels are ffmpeg's picture of that frame, rows top first.
                Bitmap frame = ((VideoSample)sample).RawImage;
                Assert.Equal(new Size(64, 48), frame.Size);
                Assert.Equal(IntPtr.Zero, ((VideoSample)sample).ImageHandle);
                byte[] expected = RecordingFixture.Run("ffmpeg", "-v error -ss 0.4 -i \"" + recording.Path2Cameras +
                    "\" -map 0:0 -frames:v 1 -f rawvideo -pix_fmt bgr24 -");
                foreach (var p in new[] { new Point(0, 0), new Point(40, 5), new Point(10, 40), new Point(63, 47) })
                {
                    // bgr24 rows are 64 * 3 bytes with blue first, hence the reversed order in
                    // FromArgb. For example, point (40, 5) starts at byte (5 * 64 + 40) * 3 =
                    // 1080.
                    int i = (p.Y * 64 + p.X) * 3;
                    Assert.Equal(Color.FromArgb(expected[i + 2], expected[i + 1], expected[i]), frame.GetPixel(p.X, p.Y));
                }

                // Before the first frame a seek and a step back both report the start of the stream,
                // and the next read gives the first frame.
                Assert.Throws<EndOfStreamBeforeStartException>(() => camera1.GoToTime(new SvSeekParams(new SvSampleTime(Ms(-1)))));
                Assert.Equal(Ms(0), camera1.GetNextSample().TimeStamp.PlaybackTime);
                Assert.Throws<EndOfStreamBeforeStartException>(() => camera1.GetPreviousSample(SvGetSampleParams.Default));
                camera1.GoToTime(new SvSeekParams(new SvSampleTime(Ms(5000))));
                Assert.Throws<EndOfStreamAfterEndException>(() => camera1.GetNextSample(SvGetSampleParams.Default));
                // The last frame of the 2 s clip at 5 frames/s is at 1800 ms.
                Assert.Equal(Ms(1800), camera1.GetPreviousSample(SvGetSampleParams.Default).TimeStamp.PlaybackTime);

                // Audio comes as 16-bit PCM blocks of half a second.
                var audio = (AudioSample)track.Streams[2].GetNextSample(SvGetSampleParams.Default);
                Assert.Equal(8000, audio.Description.SampleRate);
                Assert.Equal(SampleState.Raw, audio.SampleState);
                // Half a second at 8000 Hz is 4000 samples of 2 bytes each, which is 8000 bytes.
                Assert.Equal(4000 * 2, audio.UncompressedData.Length);
            }
            finally
            {
                decoder.Close();
                decoder.Release();
            }
        }

        [Fact]
        public void BlockListsLeaveDecodersOutOfUseAndOutOfExport()
        {
            string name = new DecoderCollection(null, null, null).Decoders.Single().Name;
            string list = Path.Combine(recording.Folder, "blocklist.txt");
            // One decoder name per line. The unrelated first name must not affect the listed
            // decoder.
            File.WriteAllText(list, "Some other decoder\n" + name + "\n");

            // A list given as the third argument keeps the decoder but bars it from export.
            Assert.False(new DecoderCollection(null, null, list).Decoders.Single().AllowsExport);
            // A list given as the second argument removes the decoder from use and from
            // auto-detection.
            var blocked = new DecoderCollection(null, list, null);
            Assert.Empty(blocked.Decoders);
            Assert.Empty(blocked.GetAutoDetectDecoders(recording.Path2Cameras));
            Assert.Same(DecoderInfo.Unknown, blocked.FindDecoder(name));
        }
    }
}
