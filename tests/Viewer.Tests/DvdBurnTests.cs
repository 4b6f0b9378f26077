using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Welteria.CCTVModel;
using Welteria.Controls;
using Welteria.LandaTor;
using Welteria.LandaTor.Config;
using Welteria.LandaTor.Export;
using Xunit;
using static Viewer.Tests.Ui;

namespace Viewer.Tests
{
    /// <summary>
    /// Save video with the DVD burn configuration, driven through the window under Xvfb: the burner
    /// is chosen in DVDDeviceDialog and the authored disc image is burned to the burner stand-in's
    /// disc file (appSetting BurnerDiscFile).
    /// </summary>
    [Collection("ViewerCoreGlobals")]
    public class DvdBurnTests : IClassFixture<RecordingFixture>
    {
        readonly RecordingFixture recording;

        public DvdBurnTests(RecordingFixture recording)
        {
            this.recording = recording;
        }

        [Fact]
        public void SaveVideoWithTheBurnConfigurationBurnsTheDiscImageOnTheChosenBurner()
        {
            // The burner's disc is the file the test project's App.config names.
            string disc = ConfigurationManager.AppSettings["BurnerDiscFile"];
            File.Delete(disc);
            ProductIdentity identityBefore = ProductIdentity.Current;
            string stagingBefore = LandaTorConfig.Current.ExportTempPath;
            ProductIdentity.Current = ProductIdentity.Default;
            LandaTorConfig.Current.ExportTempPath = Path.Combine(recording.Folder, "staging");
            var parent = new Form();
            try
            {
                var window = new LandaTorForm(parent, ProductIdentity.Current, LandaTorView.UIFlags.None, new DecoderCollection(null, null, null));
                parent.Show();
                window.LoadFile(recording.Path2Cameras, DecoderInfo.Unknown.Name);
                DateTime until = DateTime.Now.AddSeconds(20);
                while (All(window).OfType<VideoSampleControl>().Count(c => c.GetSample() != null) < 2 && DateTime.Now < until)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                window.LandaTorView.Model.ExportStartTime = new SvSampleTime(RecordingFixture.Start + 400 * TimeSpan.TicksPerMillisecond);
                window.LandaTorView.Model.ExportEndTime = new SvSampleTime(RecordingFixture.Start + 1600 * TimeSpan.TicksPerMillisecond);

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
                        return Click(All(dialog).OfType<Button>().Single(b => b.Text == "OK"), b => b.Enabled);
                    },
                    dialog => Click(All(dialog).OfType<Button>().Single(b => b.Text == "OK"), b => b.Visible));
                All(window).OfType<MenuStrip>().First().Items.OfType<ToolStripMenuItem>()
                    .SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>()).First(i => i.Text.StartsWith("Save &video")).PerformClick();
                Assert.Empty(steps);
                Assert.Equal("Disc file " + disc, burner);
            }
            finally
            {
                parent.Close();
                Application.DoEvents();
                ProductIdentity.Current = identityBefore;
                LandaTorConfig.Current.ExportTempPath = stagingBefore;
            }

            string title = Path.Combine(recording.Folder, "burned.vob");
            File.WriteAllBytes(title, RecordingFixture.Run("isoinfo", "-i \"" + disc + "\" -x \"/VIDEO_TS/VTS_01_1.VOB;1\""));
            Assert.StartsWith("mpeg2video,video,720,576", System.Text.Encoding.UTF8.GetString(RecordingFixture.Run("ffprobe",
                "-v error -select_streams v -show_entries stream=codec_name,codec_type,width,height -of csv=p=0 \"" + title + "\"")));
        }

        static bool Click(Button button, Func<Button, bool> ready)
        {
            if (!ready(button))
                return false;
            button.PerformClick();
            return true;
        }
    }
}
