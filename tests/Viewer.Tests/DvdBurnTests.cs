/*
 * Checks the DVD burn and DVD authoring path in four ways: through the window, through DVDExporter
 * directly, through the cdrecord wrapper, and through the MPEG-2 encoder on its own. The
 * constructor points the global export staging path into the fixture's folder, and Dispose
 * restores it. The window test answers three modal dialogs in turn. It then takes the first title
 * out of the burned disc file and probes it with ffprobe. The "ViewerCoreGlobals" collection keeps
 * these tests from running in parallel with other classes that change the same globals.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Welteria.CCTVModel;
using Welteria.Controls;
using Welteria.LandaTor;
using Welteria.LandaTor.Config;
using Welteria.LandaTor.Export;
using Welteria.LandaTor.Export.DVD;
using Welteria.LandaTor.Export.DVD.DVDAuthoring;
using Xunit;
using static Viewer.Tests.RecordingFixture;
using static Viewer.Tests.Ui;

namespace Viewer.Tests
{
    /// <summary>
    /// Save video with the DVD burn configuration, driven through the window under Xvfb: the burner
    /// is chosen in DVDDeviceDialog and the authored disc image is burned to the burner stand-in's
    /// disc file (appSetting BurnerDiscFile); and the DVD exporter, its MPEG-2 encoder and the
    /// cdrecord wrapper driven directly.
    /// </summary>
    [Collection("ViewerCoreGlobals")]
    public class DvdBurnTests : WindowHarness, IClassFixture<RecordingFixture>
    {
        /// <summary>
        /// Field initializers run before the base and body constructors, so this keeps the staging
        /// path as it was before this test replaced it.
        /// </summary>
        readonly string stagingBefore = LandaTorConfig.Current.ExportTempPath;

        public DvdBurnTests(RecordingFixture recording)
            : base(recording)
        {
            // Staging for the authored disc goes under the fixture's folder, so intermediate files
            // stay beside the recording.
            LandaTorConfig.Current.ExportTempPath = Path.Combine(recording.Folder, "staging");
        }

        public override void Dispose()
        {
            base.Dispose();
            // The global is restored only after the harness is disposed, so the next test in the
            // collection starts with the earlier path.
            LandaTorConfig.Current.ExportTempPath = stagingBefore;
        }

        [Fact]
        public void SaveVideoWithTheBurnConfigurationBurnsTheDiscImageOnTheChosenBurner()
        {
            // The burner's disc is the file the test project's App.config names.
            string disc = ConfigurationManager.AppSettings["BurnerDiscFile"];
            // Deleting the disc first means the title extracted later can only come from this
            // run's burn.
            File.Delete(disc);
            Load(recording.Path2Cameras, 2);
            // The export range is set on the model before Save video, so the dialogs start with
            // 0.4 .. 1.6 s.
            Model.ExportStartTime = new SvSampleTime(Ms(400));
            Model.ExportEndTime = new SvSampleTime(Ms(1600));

            // The modal dialogs in turn: the configuration, the burner (OK once it is ready to
            // burn), and the progress to its end.
            string burner = null;
            // The three handlers answer the configuration, burner and progress dialogs in that
            // order; steps must be empty after the menu click.
            var steps = WhenDialogsShow(
                dialog =>
                {
                    ComboBox configurations = All(dialog).OfType<ComboBox>().Single();
                    configurations.SelectedItem = configurations.Items.Cast<ExportConfiguration>().Single(c => c.Name == "DVD burn (PAL)");
                    dialog.AcceptButton.PerformClick();
                    return true;
                },
                dialog =>
                {
                    burner = All(dialog).OfType<ComboBox>().Single().Text;
                    // The burner dialog's OK stays disabled until the device is ready, so
                    // ClickWhen answers false until then.
                    return ClickWhen(All(dialog).OfType<Button>().Single(b => b.Text == "OK"), b => b.Enabled);
                },
                dialog => ClickWhen(All(dialog).OfType<Button>().Single(b => b.Text == "OK"), b => b.Visible));
            MenuItem("Save &video").PerformClick();
            Assert.Empty(steps);
            Assert.Equal("Disc file " + disc, burner);
            Assert.Empty(messages);

            // A 720x576 MPEG-2 stream in the first title shows that the PAL configuration reached
            // the burned image.
            string title = ExtractFirstTitle(disc, Path.Combine(recording.Folder, "burned.vob"));
            Assert.StartsWith("mpeg2video,video,720,576", Probe(title, "-select_streams v -show_entries stream=codec_name,codec_type,width,height"));
        }

        [Fact]
        public void AnExporterBurnsTheDiscWhenBegunAgainAfterItsExportWasCancelled()
        {
            string disc = ConfigurationManager.AppSettings["BurnerDiscFile"];
            Load(recording.Path2Cameras, 2);
            // RecordingDevices is read just below, so Initialise must succeed first.
            Assert.True(DVDService.Initialise());
            var exporter = new DVDExporter();
            exporter.Init(new ExportDefinition(new SvSampleTime(Ms(400)), new SvSampleTime(Ms(1600)), Model.SelectedStreams,
                ExportConfigurationCollection.GetNamedConfiguration("DVD burn (PAL)"),
                new ExportDestination(DVDService.RecordingDevices[0], LandaTorConfig.Current.ExportTempPath, "LandaTor Disc.iso")));
            // The first export is cancelled at its first progress report.
            bool cancel = true;
            // The handler reads cancel at each report, so setting it false before the second Begin
            // lets that run go to the end.
            exporter.ExportProgress += (sender, e) => { if (cancel) exporter.Abort(); };
            exporter.Begin();
            Assert.False(exporter.Succeeded);

            cancel = false;
            // Once the disc is deleted, File.Exists can only pass if the second run burned it.
            File.Delete(disc);
            // The same exporter is begun again without a new Init.
            exporter.Begin();
            Assert.True(exporter.Succeeded, exporter.ErrorMessage);
            Assert.True(File.Exists(disc));
        }

        [Fact]
        public void AnExportWhoseDiscImageCannotBeWrittenFails()
        {
            Load(recording.Path2Cameras, 2);
            var exporter = new DVDExporter();
            exporter.Init(new ExportDefinition(new SvSampleTime(Ms(400)), new SvSampleTime(Ms(1600)), Model.SelectedStreams,
                ExportConfigurationCollection.GetNamedConfiguration("DVD (PAL)"),
                new ExportDestination(LandaTorConfig.Current.ExportTempPath, Path.Combine(recording.Folder, "no such folder"), "disc.iso",
                    ExportDestination.ExportDestinationType.File)));
            exporter.Begin();
            Assert.False(exporter.Succeeded);
            Assert.Equal("Creating the ISO9660 disk image failed", exporter.ErrorMessage);
        }

        [Fact]
        public void CdRecordStartsEachLaterOperationAfterTheToolFailedToStart()
        {
            // No cdrecord tool is installed here, so each start fails.
            string iso = Path.Combine(recording.Folder, "blank.iso");
            // The file is one 2048-byte ISO 9660 sector, just enough to stand as an image to
            // write.
            File.WriteAllBytes(iso, new byte[2048]);
            var cdrecord = new CDRecordProcess();
            // A failed start is answered with false here. The two EnumerateDevices calls below
            // then each throw Win32Exception, which shows that every later call still tries to
            // start the tool.
            Assert.False(cdrecord.BeginWrite(new CDRecordProcess.RecordingDevice("burner", 1, 0, 0), iso));
            Assert.ThrowsAny<Win32Exception>(() => cdrecord.EnumerateDevices());
            Assert.ThrowsAny<Win32Exception>(() => cdrecord.EnumerateDevices());
        }

        [Fact]
        public void DvdEncoderTakesAPictureWhoseRowsArePaddedUnsheared()
        {
            // 718 pixels of 3 bytes are 2154 bytes a row, padded to 2156 in the bitmap.
            string m2v = Path.Combine(recording.Folder, "halves.m2v");
            var encoder = new IppEncoder(IppEncoders.MPEG2Encoder);
            Assert.True(encoder.Init(718, 576, 3));
            byte[] picture, rest;
            using (var halves = new Bitmap(718, 576))
            {
                using (Graphics g = Graphics.FromImage(halves))
                {
                    g.Clear(Color.White);
                    // Columns 0..358 stay white and 359..717 turn black. If rows were read 2154
                    // bytes apart instead of 2156, each row would drift 2 bytes. By row 450 that
                    // is 900 bytes, or 300 pixels, and the boundary would slide.
                    g.FillRectangle(Brushes.Black, 359, 0, 359, 576);
                }
                Assert.True(encoder.Encode(halves, out picture));
            }
            // Encoding with no picture drains the output the encoder still holds.
            encoder.Encode(out rest);
            encoder.Close();
            File.WriteAllBytes(m2v, picture.Concat(rest).ToArray());

            // Gray output is one byte per pixel in rows 718 wide, so pixel (x, y) is at y * 718 +
            // x.
            byte[] gray = Run("ffmpeg", "-v error -i \"" + m2v + "\" -frames:v 1 -f rawvideo -pix_fmt gray -");
            // At row 450, x 100 must still be white and x 600 still black.
            Assert.InRange(gray[450 * 718 + 100], 200, 255);
            Assert.InRange(gray[450 * 718 + 600], 0, 50);
        }

        /// <summary>
        /// Clicks the button once it is ready; false while it is not.
        /// </summary>
        static bool ClickWhen(Button button, Func<Button, bool> ready)
        {
            if (!ready(button))
                return false;
            button.PerformClick();
            return true;
        }
    }
}
