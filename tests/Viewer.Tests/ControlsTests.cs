using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Welteria.CCTVModel;
using Welteria.Controls;
using Welteria.LandaTor;
using Welteria.LandaTor.CommandLineInterface;
using Xunit;
using static Viewer.Tests.Ui;

namespace Viewer.Tests
{
    [Collection("ViewerCoreGlobals")]
    public class CommandLineTests
    {
        /// <summary>
        /// The decoders as start-up builds them: the engine started with its plug-ins.
        /// </summary>
        private static DecoderCollection StartDecoders()
        {
            RecordingFixture.StartDecoders();
            return new DecoderCollection(null, null, null);
        }

        [Fact]
        public void FileAndDecoderNameSelectTheFileByFullPathAndThatDecoder()
        {
            DecoderCollection decoders = StartDecoders();
            DecoderInfo decoder = decoders.Decoders.First();
            var commandLine = new CommandLine(decoders);

            commandLine.Parse(new[] { "clip.mkv", decoder.Name });

            Assert.True(commandLine.hasLoadPath);
            Assert.Equal(Path.Combine(Environment.CurrentDirectory, "clip.mkv"), commandLine.loadPath);
            Assert.Same(decoder, commandLine.selectedDecoder);
        }

        [Fact]
        public void UnknownDecoderNameFallsBackToAutoDetect()
        {
            var commandLine = new CommandLine(StartDecoders());

            commandLine.Parse(new[] { "/tmp/clip.mkv", "No Such Decoder" });

            Assert.True(commandLine.hasLoadPath);
            Assert.Same(DecoderInfo.Unknown, commandLine.selectedDecoder);
        }
    }

    [Collection("ViewerCoreGlobals")]
    public class TransportControlsTests
    {
        [Fact]
        public void SpeedSliderSnapsToItsStopsFromMinus8To8AndPausesAtZero()
        {
            ProductIdentity before = ProductIdentity.Current;
            ProductIdentity.Current = ProductIdentity.Default;
            try
            {
                using (var controls = new LandaTorControls(HostEnvironment.Local))
                {
                    SpeedControl slider = controls.Controls.OfType<SpeedControl>().Single();
                    VtrPauseButton pause = controls.Controls.OfType<VtrPauseButton>().Single();
                    int changes = 0;
                    controls.SpeedChanged += (s, e) => changes++;

                    // Near the 1x stop: snaps onto it and plays.
                    UserMovesTo(slider, 570);
                    Assert.Equal(1.0, controls.Speed);
                    Assert.False(pause.Checked);

                    // Between stops the speed follows the slider.
                    UserMovesTo(slider, 600);
                    Assert.Equal(1.6, controls.Speed, 6);

                    // Near the middle: exactly 0, paused.
                    UserMovesTo(slider, 488);
                    Assert.Equal(0.0, controls.Speed);
                    Assert.Equal(500, slider.Value);
                    Assert.True(pause.Checked);

                    // The ends are -8x and 8x.
                    UserMovesTo(slider, 0);
                    Assert.Equal(-8.0, controls.Speed);
                    UserMovesTo(slider, 1000);
                    Assert.Equal(8.0, controls.Speed);
                    Assert.Equal(5, changes);

                    // Set by the program (Play), the speed is exact and the slider follows.
                    controls.Speed = 2;
                    Assert.Equal(2.0, controls.Speed);
                    Assert.Equal(625, slider.Value);
                }
            }
            finally
            {
                ProductIdentity.Current = before;
            }
        }
    }
}
