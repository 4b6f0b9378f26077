using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Welteria.CCTVModel;
using Welteria.Controls;
using Welteria.LandaTor;
using Welteria.LandaTor.Config;
using Welteria.UI.Controls;
using Xunit;
using static Viewer.Tests.Ui;

namespace Viewer.Tests
{
    /// <summary>
    /// The main window's jobs, driven through its menu, tool strip and transport controls as a
    /// user would, on the fixture's recording (camera 1 at 5 frames/s, camera 2 at 10 frames/s,
    /// audio, 2 s). Runs under Xvfb.
    /// </summary>
    [Collection("ViewerCoreGlobals")]
    public class WindowTests : WindowHarness, IClassFixture<RecordingFixture>
    {
        public WindowTests(RecordingFixture recording)
            : base(recording)
        {
        }

        T Find<T>() where T : Control
        {
            return All(window).OfType<T>().First();
        }

        ToolStripMenuItem MenuItem(string caption)
        {
            MenuStrip menu = Find<MenuStrip>();
            return menu.Items.OfType<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>())
                .First(i => i.Text.StartsWith(caption));
        }

        ToolStripItem ToolButton(string toolTip)
        {
            ToolStrip toolStrip = All(window).OfType<ToolStrip>().First(t => !(t is MenuStrip));
            return toolStrip.Items.Cast<ToolStripItem>().First(i => i.ToolTipText == toolTip);
        }

        static void Click(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
        }

        static void Mouse(Control control, string handler, int x)
        {
            typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, control.Height / 2, 0) });
        }

        void LoadRecording()
        {
            window.LoadFile(recording.Path2Cameras, DecoderInfo.Unknown.Name);
            WaitFor(() => Cameras.Length == 2 && Cameras.All(c => c.GetSample() != null));
        }

        [Fact]
        public void CommandLineOpenShowsEachCamerasFirstFrameInTheWindowRunGets()
        {
            Assert.Same(parent, window.ParentForm);

            LoadRecording();

            Assert.Equal(LoadState.Loaded, Model.LoadState);
            Assert.All(Cameras, c => Assert.Equal(RecordingFixture.Start, c.GetSample().TimeStamp.PlaybackTime));
            Assert.Equal(RecordingFixture.Start, Model.CurrentClockTime.PlaybackTime);
        }

        [Fact]
        public void FileOpenAsksForTheFileAndOpeningAnotherReplacesTheFirst()
        {
            string oneCamera = Path.Combine(recording.Folder, "one-camera.mkv");
            RecordingFixture.Run("ffmpeg", "-v error -y -f lavfi -i testsrc=size=64x48:rate=5 -t 1 -c:v mpeg4 \"" + oneCamera + "\"");
            LoadRecording();

            WhenDialogsShow(dialog =>
            {
                All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = oneCamera;
                All(dialog).OfType<Button>().First(b => b.Text == "Open").PerformClick();
                return true;
            });
            MenuItem("&Open video").PerformClick();

            WaitFor(() => Model.LoadUrl == oneCamera && Cameras.Length == 1);
            Assert.Single(Model.KnownStreams);
        }

        [Fact]
        public void AFileThatFailsToLoadSaysSoAndLeavesTheWindowUsable()
        {
            string notVideo = Path.Combine(recording.Folder, "notes.txt");
            File.WriteAllText(notVideo, "not a recording");

            window.LoadFile(notVideo, DecoderInfo.Unknown.Name);

            Assert.Contains(messages, m => m.StartsWith(SyreNoResources.FailedToLoadText));
            Assert.Equal(LoadState.NotLoaded, Model.LoadState);
            Assert.False(MenuItem("&Close video").Enabled);
            LoadRecording();
        }

        [Fact]
        public void CloseFromTheToolbarEmptiesTheView()
        {
            LoadRecording();

            ToolButton("Close file").PerformClick();

            WaitFor(() => Cameras.Length == 0);
            Assert.Equal(LoadState.NotLoaded, Model.LoadState);
            Assert.False(Find<VtrPlayButton>().Enabled);
            Assert.False(MenuItem("&Go to time").Enabled);
        }

        [Fact]
        public void PlayAdvancesThePictureAndTheTimeAndPauseStopsThem()
        {
            LoadRecording();
            Label timeDisplay = window.LandaTorView.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Label>()).Single();
            string shownAtStart = timeDisplay.Text;

            Click(Find<VtrPlayButton>());

            Assert.Equal(1.0, Model.PlaybackSpeed);
            WaitFor(() => Cameras[1].GetSample().TimeStamp.PlaybackTime >= Ms(1200) && timeDisplay.Text != shownAtStart);
            Click(Find<VtrPauseButton>());
            Assert.Equal(0.0, Model.PlaybackSpeed);
        }

        [Fact]
        public void TheSpeedSliderSetsThePlaybackSpeed()
        {
            LoadRecording();
            SpeedControl slider = Find<SpeedControl>();

            slider.Value = 1000;
            typeof(TrackBar).GetMethod("OnScroll", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(slider, new object[] { EventArgs.Empty });

            Assert.Equal(8.0, Model.PlaybackSpeed);
            Click(Find<VtrPauseButton>());
        }

        [Fact]
        public void StepButtonsMoveOneFrameForwardAndBack()
        {
            LoadRecording();

            Click(Find<VtrStepForwardButton>());
            WaitFor(() => Model.CurrentClockTime.PlaybackTime == Ms(100));
            Click(Find<VtrStepBackwardButton>());
            WaitFor(() => Model.CurrentClockTime.PlaybackTime == Ms(0));
        }

        [Fact]
        public void ClickingTheTimelineGoesToThatTime()
        {
            LoadRecording();
            PositionControl timeline = Find<PositionControl>();
            int middle = 8 + (timeline.Width - 16) / 2;

            Mouse(timeline, "OnMouseDown", middle);
            Mouse(timeline, "OnMouseUp", middle);

            WaitFor(() => Math.Abs(Model.CurrentClockTime.PlaybackTime - Ms(950)) <= 100 * TimeSpan.TicksPerMillisecond);
        }

        [Fact]
        public void CtrlGAsksForATimeAndGoesToIt()
        {
            LoadRecording();

            WhenDialogsShow(dialog =>
            {
                All(dialog).OfType<DateTimePicker>().Single().Value = new DateTime(Ms(1000));
                dialog.AcceptButton.PerformClick();
                return true;
            });
            PressKeys(Keys.Control | Keys.G);

            WaitFor(() => Model.CurrentClockTime.PlaybackTime == Ms(1000));
            Assert.Equal(Ms(1000), Cameras[0].GetSample().TimeStamp.PlaybackTime);
        }

        [Fact]
        public void CameraButtonsAndComboShowOneCameraOrAll()
        {
            LoadRecording();

            ToolButton("Show selected camera full screen").PerformClick();
            WaitFor(() => Cameras.Length == 1);
            Assert.Equal(DisplayMode.OneStream, Model.DisplayMode);

            ToolButton("Show all cameras").PerformClick();
            WaitFor(() => Cameras.Length == 2);

            ToolStripComboBox cameras = (ToolStripComboBox)ToolButton("Selected camera");
            cameras.SelectedItem = cameras.Items.Cast<object>().First(i => i.ToString().StartsWith("02"));
            WaitFor(() => Cameras.Length == 1 && Cameras[0].Stream.Number == 2);
            Assert.Equal(Ms(0), Cameras[0].GetSample().TimeStamp.PlaybackTime);
        }

        [Fact]
        public void TheSelectCamerasDialogHidesAnUncheckedCamera()
        {
            LoadRecording();

            WhenDialogsShow(dialog =>
            {
                All(dialog).OfType<FlowLayoutPanel>().SelectMany(p => All(p)).OfType<CheckBox>().First().Checked = false;
                All(dialog).OfType<Button>().First(b => b.Text == "OK").PerformClick();
                return true;
            });
            ToolButton("Select which cameras to show").PerformClick();

            WaitFor(() => Cameras.Length == 1 && Cameras[0].Stream.Number == 2);
        }

        [Fact]
        public void TheLoudspeakerSaysTheAudioNeedsAnUpgrade()
        {
            LoadRecording();
            ToolStripItem loudspeaker = ToolButton("Audio is present in this video. Click to find out more.");
            Assert.True(loudspeaker.Visible);

            loudspeaker.PerformClick();

            Assert.Contains(messages, m => m.Contains("upgrade to LandaTor+"));
        }

        [Fact]
        public void SaveAndPrintNeedOnePausedCamera()
        {
            Assert.False(MenuItem("&Go to time").Enabled);
            LoadRecording();
            Assert.True(MenuItem("&Go to time").Enabled);
            Assert.False(MenuItem("&Save frame").Enabled);

            ToolButton("Show selected camera full screen").PerformClick();
            WaitFor(() => MenuItem("&Save frame").Enabled && MenuItem("&Print frame").Enabled);
            Click(Find<VtrPlayButton>());
            WaitFor(() => !MenuItem("&Save frame").Enabled);
            Click(Find<VtrPauseButton>());
        }

        [Fact]
        public void ExitClosesTheWindow()
        {
            LoadRecording();

            MenuItem("E&xit").PerformClick();

            WaitFor(() => parent.IsDisposed);
        }
    }
}
