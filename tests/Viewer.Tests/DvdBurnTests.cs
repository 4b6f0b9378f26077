using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Welteria.CCTVModel;
using Welteria.Controls;
using Welteria.LandaTor;
using Welteria.LandaTor.Config;
using Welteria.LandaTor.Export;
using Xunit;
using static Viewer.Tests.RecordingFixture;
using static Viewer.Tests.Ui;

namespace Viewer.Tests
{
    /// <summary>
    /// Save video with the DVD burn configuration, driven through the window under Xvfb: the burner
    /// is chosen in DVDDeviceDialog and the authored disc image is burned to the burner stand-in's
    /// disc file (appSetting BurnerDiscFile).
    /// </summary>
    [Collection("ViewerCoreGlobals")]
    public class DvdBurnTests : WindowHarness, IClassFixture<RecordingFixture>
    {
        readonly string stagingBefore = LandaTorConfig.Current.ExportTempPath;

        public DvdBurnTests(RecordingFixture recording)
            : base(recording)
        {
            LandaTorConfig.Current.ExportTempPath = Path.Combine(recording.Folder, "staging");
        }

        public override void Dispose()
        {
            base.Dispose();
            LandaTorConfig.Current.ExportTempPath = stagingBefore;
        }

        [Fact]
        public void SaveVideoWithTheBurnConfigurationBurnsTheDiscImageOnTheChosenBurner()
        {
            // The burner's disc is the file the test project's App.config names.
            string disc = ConfigurationManager.AppSettings["BurnerDiscFile"];
            File.Delete(disc);
            Load(recording.Path2Cameras, 2);
            Model.ExportStartTime = new SvSampleTime(Ms(400));
            Model.ExportEndTime = new SvSampleTime(Ms(1600));

            // The modal dialogs in turn: the configuration, the burner (OK once it is ready to
            // burn), and the progress to its end.
            string burner = null;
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
                    return ClickWhen(All(dialog).OfType<Button>().Single(b => b.Text == "OK"), b => b.Enabled);
                },
                dialog => ClickWhen(All(dialog).OfType<Button>().Single(b => b.Text == "OK"), b => b.Visible));
            MenuItem("Save &video").PerformClick();
            Assert.Empty(steps);
            Assert.Equal("Disc file " + disc, burner);
            Assert.Empty(messages);

            string title = ExtractFirstTitle(disc, Path.Combine(recording.Folder, "burned.vob"));
            Assert.StartsWith("mpeg2video,video,720,576", Probe(title, "-select_streams v -show_entries stream=codec_name,codec_type,width,height"));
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
