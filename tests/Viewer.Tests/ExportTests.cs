/*
 * Runs short exports of the fixture's recording through each export engine, and also drives some
 * export parts directly. The constructor opens a decoder on the recording, and Dispose closes and
 * releases it. Each test writes into its own GUID-named folder. Export builds a fresh controller
 * and runs an ExportTask over 0.4 .. 1.6 s. It asserts success and a late progress value, and the
 * caller then probes the file. Other tests call Multiplexer, VideoStreamExportAdapter,
 * ExportStreamWrapper and SubRegionHelper without a controller. Those check error propagation,
 * padded picture rows, stream ends and the layout's details strip.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Welteria;
using Welteria.CCTVModel;
using Welteria.LandaTor;
using Welteria.LandaTor.Export;
using Welteria.LandaTor.Export.FFMpegExporter;
using Welteria.LandaTor.Export.Layouts;
using Xunit;
using static Viewer.Tests.RecordingFixture;

namespace Viewer.Tests
{
    /// <summary>
    /// Exports 0.4 s .. 1.6 s of the fixture's recording (camera 1 at 5 frames/s, 64x48, and 8 kHz
    /// audio) through ExportTask with the export configurations that ship beside the program, one
    /// per engine, and reads the result with ffprobe.
    /// </summary>
    [Collection("ViewerCoreGlobals")]
    public class ExportTests : IClassFixture<RecordingFixture>, IDisposable
    {
        readonly RecordingFixture recording;
        readonly Decoder decoder;
        readonly ITrack track;
        readonly string output;

        public ExportTests(RecordingFixture recording)
        {
            this.recording = recording;
            // xUnit makes a new instance for each test, so each test gets its own folder inside
            // the shared fixture folder.
            output = Path.Combine(recording.Folder, "export-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(output);
            var decoders = new DecoderCollection(null, null, null);
            // Single throws unless auto-detection finds exactly one decoder for the recording.
            decoder = new Decoder(ActivityThread.Instance, decoders, decoders.GetAutoDetectDecoders(recording.Path2Cameras).Single());
            decoder.Load(recording.Path2Cameras);
            // The tests use Streams[0] as camera 1's video and Streams[2] as the audio.
            track = decoder.Tracks.Single();
        }

        public void Dispose()
        {
            decoder.Close();
            decoder.Release();
        }

        static SvSampleTime SampleTime(long milliseconds)
        {
            return new SvSampleTime(Ms(milliseconds));
        }

        static LandaTorController Controller()
        {
            // Each call builds a new model and controller, so exports share no controller state.
            return new LandaTorController(new LandaTorModel(new DecoderCollection(null, null, null)), new RecordingSampleHandler());
        }

        TaskResult Export(string configuration, ExportDestination destination, params IStream[] streams)
        {
            ExportConfiguration config = ExportConfigurationCollection.GetNamedConfiguration(configuration);
            // A null here means no shipped configuration has that name.
            Assert.NotNull(config);
            ExportTask task = Controller().ExportVideo(new ExportDefinition(SampleTime(400), SampleTime(1600), streams, config, destination));
            double progress = 0;
            // The handler keeps only the last progress value reported.
            task.ProgressChanged += p => { progress = p; return false; };
            TaskResult result = task.Begin();
            Assert.True(result.TaskStatus == TaskStatus.Success, result.ToString());
            // The last report must be between 0.5 and 1.0, so progress was reported near the end
            // of the export.
            Assert.InRange(progress, 0.5, 1.0);
            return result;
        }

        [Fact]
        public void FFMpegEngineWritesTheCameraAndItsAudioIntoOneAviFile()
        {
            // The destination's extension is replaced by the configuration's container.
            Export("AVI (Motion JPEG)", new ExportDestination(null, output, "camera 1.mov", ExportDestination.ExportDestinationType.File),
                track.Streams[0], track.Streams[2]);

            string file = Path.Combine(output, "camera 1.avi");
            Assert.Equal("mjpeg,video,64,48", Probe(file, "-select_streams v -show_entries stream=codec_type,codec_name,width,height"));
            // The 8 kHz recording comes out as 44.1 kHz MP2.
            Assert.Equal("mp2,audio,44100", Probe(file, "-select_streams a -show_entries stream=codec_type,codec_name,sample_rate"));
            // Camera 1's frames of 0.4 .. 1.6 s: 0.4, 0.6, ... 1.6.
            Assert.Equal("7", Probe(file, "-select_streams v -count_packets -show_entries stream=nb_read_packets").Split(',').Last());
        }

        [Fact]
        public void FFMpegEngineKeepsTheOnlyFrameAtAFixedRateAndTheAudioItsEncoderHoldsBack()
        {
            // 0.4 .. 0.5 s holds camera 1's frame of 0.4 s alone, and the audio blocks of 0 .. 1 s,
            // the end of which AAC holds back until it is drained.
            ExportConfiguration mp4 = ExportConfigurationCollection.GetNamedConfiguration("MP4 (MPEG-4)");
            // A copy of the MP4 configuration in which only the timing changes, to a fixed 25
            // frames/s that keeps gaps.
            ExportConfiguration fixedRate = new ExportConfiguration(mp4.Name, mp4.Engine, mp4.Layout,
                new ExportTimingOptions(ExportTimingOptions.ExportFramerate.Fixed25Fps, ExportTimingOptions.ExportGapHandling.MaintainGaps),
                mp4.FileFormat, mp4.VideoCompression, mp4.AudioCompression);
            TaskResult result = Controller().ExportVideo(new ExportDefinition(SampleTime(400), SampleTime(500), new[] { track.Streams[0], track.Streams[2] },
                fixedRate, new ExportDestination(null, output, "one frame", ExportDestination.ExportDestinationType.File))).Begin();
            Assert.True(result.TaskStatus == TaskStatus.Success, result.ToString());

            string file = Path.Combine(output, "one frame.mp4");
            // A single packet is expected, even though 0.1 s at 25 frames/s spans about 2.5 frame
            // slots.
            Assert.Equal("1", Probe(file, "-select_streams v -count_packets -show_entries stream=nb_read_packets").Split(',').Last());
            // The audio runs 1.0 .. 1.1 s, the held-back blocks included, although the range asked
            // for is 0.1 s.
            Assert.InRange(double.Parse(Probe(file, "-select_streams a -show_entries stream=duration"), System.Globalization.CultureInfo.InvariantCulture), 1.0, 1.1);
        }

        /// <summary>
        /// A packet source whose every step fails, as an encoder does that refuses its frames.
        /// </summary>
        class FailingPacketSource : GarneVan.IPacketSource
        {
            /// <summary>
            /// Every step throws, so the multiplexer meets the failure on its first read from this
            /// source.
            /// </summary>
            public void MoveNext() { throw new InvalidOperationException("Encoder failed to compress frame"); }
            public FFMpegNet.AVCodec.AVPacket Packet { get { return null; } }
            /// <summary>
            /// A millisecond time base, 1/1000.
            /// </summary>
            public FFMpegNet.AVUtil.AVRational TimeBase { get { return new FFMpegNet.AVUtil.AVRational(1, 1000); } }
        }

        [Fact]
        public void MultiplexerStopsWithTheErrorOfAStreamThatFails()
        {
            var multiplexer = new GarneVan.Multiplexer(new FFMpegNet.AVFormat.AVFormatContext());
            multiplexer.AddPacketSource(new FailingPacketSource());
            // The source's own exception type must come out of Run.
            Assert.Throws<InvalidOperationException>(() => multiplexer.Run());
        }

        [Fact]
        public void FFMpegEngineFramesKeepEachRowOfAPictureWhoseRowsArePadded()
        {
            // 50 pixels of 3 bytes make rows of 150 bytes, which the bitmap pads to 152.
            string narrow = Path.Combine(output, "narrow.mkv");
            // FFV1 is lossless, so the decoded pixels compared below are exactly those of the test
            // pattern.
            Run("ffmpeg", "-v error -f lavfi -i testsrc=size=50x40:rate=5 -t 1 -c:v ffv1 \"" + narrow + "\"");
            var decoders = new DecoderCollection(null, null, null);
            var narrowDecoder = new Decoder(ActivityThread.Instance, decoders, decoders.GetAutoDetectDecoders(narrow).Single());
            narrowDecoder.Load(narrow);
            IStream camera = narrowDecoder.Tracks.Single().Streams[0];
            VideoSample first = (VideoSample)camera.GetNextSample(SvGetSampleParams.Default);
            // The export range is the first frame's timestamp alone.
            var source = new VideoStreamExportAdapter((VideoStream)camera, 0, new ExportDefinition(first.TimeStamp, first.TimeStamp, new[] { camera },
                ExportConfigurationCollection.GetNamedConfiguration("MP4 (MPEG-4)"), new ExportDestination(null, output, "narrow.mp4", ExportDestination.ExportDestinationType.File)), false);

            source.MoveNext();

            byte[] lastRow = new byte[150];
            // Row 39 is the last of 40. It starts at 39 times the frame's line size, and 150 bytes
            // hold its 50 BGR pixels. If the 152-byte padding were ignored, this row would start
            // 78 bytes early.
            Marshal.Copy(source.Frame.GetData(0) + 39 * source.Frame.GetLineSize(0), lastRow, 0, 150);
            Assert.Equal(Enumerable.Range(0, 50).Select(x => first.RawImage.GetPixel(x, 39)).SelectMany(c => new[] { c.B, c.G, c.R }), lastRow);
            narrowDecoder.Close();
            narrowDecoder.Release();
        }

        [Fact]
        public void FileSetEngineEndsAStreamThatAnswersNullPastItsEnd()
        {
            // The export wrapper of a stream answers null past either end of it: the frames up to
            // the end of camera 1 (0.4 .. 1.8 s), and a step back from its first frame.
            var camera = new ExportStreamWrapper(track.Streams[0]);
            // The range runs to 3 s, past camera 1's end at 1.8 s, so the engine must stop when
            // the wrapper answers null.
            ExportTask task = Controller().ExportVideo(new ExportDefinition(SampleTime(400), SampleTime(3000), new IStream[] { camera },
                ExportConfigurationCollection.GetNamedConfiguration("Still images (BMP)"),
                new ExportDestination(null, output, "stills", ExportDestination.ExportDestinationType.Folder)));

            Assert.Equal(TaskStatus.Succeeded, task.Begin().TaskStatus);
            // Frames at 0.4, 0.6, ... 1.8 s make 8 bitmaps.
            Assert.Equal(8, Directory.GetFiles(Path.Combine(output, "stills"), "*.bmp").Length);
            camera.GoToTime(new SvSeekParams(SampleTime(0)));
            // The call runs on a task with a 10 s limit, so the test fails if the wrapper hangs
            // before its first frame instead of answering null.
            System.Threading.Tasks.Task<ISample> back = System.Threading.Tasks.Task.Run(() => camera.GetPreviousSample(SvGetSampleParams.Default));
            Assert.True(back.Wait(10000));
            Assert.Null(back.Result);
        }

        [Fact]
        public void AFixedSizeLayoutWritesTheCamerasDetailsInsideThePictureItFills()
        {
            // With no active region the frame fills the 64x48 picture, so the white strip of
            // details (29 rows) covers the bottom of it.
            VideoSample frame = (VideoSample)track.Streams[0].GoToTime(new SvSeekParams(SampleTime(400)));
            // The picture is laid out at 64x48 with an empty active region.
            VideoSample laidOut = SubRegionHelper.Transform(frame, frame.TimeStamp, new SizeF(64, 48), RectangleF.Empty);

            // Rows 19..47 are the 29 bottom rows. More than half of their 1856 pixels, at least
            // 929, must be white.
            Assert.True(Enumerable.Range(0, 64 * 29).Count(i => laidOut.Image.GetPixel(i % 64, 19 + i / 64).ToArgb() == Color.White.ToArgb()) > 64 * 29 / 2);
            laidOut.Release();
        }

        [Fact]
        public void FileSetEngineRefusesAFolderThatIsNotEmpty()
        {
            Directory.CreateDirectory(Path.Combine(output, "stills"));
            // Any existing file makes the folder count as not empty; this one is empty and has a
            // frame's name.
            File.WriteAllText(Path.Combine(output, "stills", "000000.bmp"), "");
            ExportTask task = Controller().ExportVideo(new ExportDefinition(SampleTime(400), SampleTime(1600), new[] { track.Streams[0] },
                ExportConfigurationCollection.GetNamedConfiguration("Still images (BMP)"),
                new ExportDestination(null, output, "stills", ExportDestination.ExportDestinationType.Folder)));

            TaskResult refused = task.Begin();

            Assert.Equal(TaskStatus.Error, refused.TaskStatus);
            Assert.Equal("Output folder is not empty.", refused.Message);
        }

        [Fact]
        public void EncoderServerEngineWritesTheFileThroughTheEncoderService()
        {
            Export("AVI (encoder service)", new ExportDestination(null, output, "served", ExportDestination.ExportDestinationType.File),
                track.Streams[0], track.Streams[2]);

            string file = Path.Combine(output, "served.avi");
            Assert.Equal("video,64,48", Probe(file, "-select_streams v -show_entries stream=codec_type,width,height"));
            // The encoder service writes six frames over the same range in which the MJPEG test
            // counts seven packets.
            Assert.Equal("6", Probe(file, "-select_streams v -count_frames -show_entries stream=nb_read_frames"));
            Assert.Equal("audio", Probe(file, "-select_streams a -show_entries stream=codec_type"));
        }

        [Fact]
        public void DvdEngineAuthorsADvdVideoDiscImage()
        {
            // The DVD picture carries the camera's details, drawn for the product in use.
            ProductIdentity.Current = ProductIdentity.Current ?? ProductIdentity.Default;
            // The first argument is the staging folder, where the disc is authored before disc.iso
            // is written to output.
            Export("DVD (PAL)", new ExportDestination(Path.Combine(output, "staging"), output, "disc.iso", ExportDestination.ExportDestinationType.File),
                track.Streams[0], track.Streams[2]);

            string title = ExtractFirstTitle(Path.Combine(output, "disc.iso"), Path.Combine(output, "title.vob"));
            Assert.StartsWith("mpeg2video,video,720,576", Probe(title, "-select_streams v -show_entries stream=codec_name,codec_type,width,height"));
            Assert.Equal("audio", Probe(title, "-select_streams a -show_entries stream=codec_type"));
            // The recording's audio blocks of 0 .. 2 s at 8 kHz mono, changed to the MP2 track's 44.1 kHz.
            string[] audio = Probe(title, "-select_streams a -show_entries stream=codec_name,sample_rate,duration").Split(',');
            // Channel count isn't checked here; only the codec and the 44.1 kHz rate are.
            Assert.Equal("mp2,44100", audio[0] + "," + audio[1]);
            // A duration of about 2 s means all of the recording's audio blocks reached the title,
            // not only the 1.2 s of video.
            Assert.InRange(double.Parse(audio[2], System.Globalization.CultureInfo.InvariantCulture), 1.9, 2.1);
        }
    }
}
