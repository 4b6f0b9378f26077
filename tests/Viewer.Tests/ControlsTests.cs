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
            // The engine must be started before a DecoderCollection can list any decoders.
            RecordingFixture.StartDecoders();
            return new DecoderCollection(null, null, null);
        }

        [Fact]
        public void FileAndDecoderNameSelectTheFileByFullPathAndThatDecoder()
        {
            DecoderCollection decoders = StartDecoders();
            DecoderInfo decoder = decoders.Decoders.First();
            var commandLine = new CommandLine(decoders);

            // A relative file name is turned into a full path under the current directory.
            commandLine.Parse(new[] { "clip.mkv", decoder.Name });

            Assert.True(commandLine.hasLoadPath);
            Assert.Equal(Path.Combine(Environment.CurrentDirectory, "clip.mkv"), commandLine.loadPath);
            Assert.Same(decoder, commandLine.selectedDecoder);
        }

        [Fact]
        public void UnknownDecoderNameFallsBackToAutoDetect()
        {
            var commandLine = new CommandLine(StartDecoders());

            // An unknown decoder name still keeps the load path.
            commandLine.Parse(new[] { "/tmp/clip.mkv", "No Such Decoder" });

            Assert.True(commandLine.hasLoadPath);
            Assert.Same(DecoderInfo.Unknown, commandLine.selectedDecoder);
        }
    }
}
