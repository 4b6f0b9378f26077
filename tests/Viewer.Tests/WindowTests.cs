/*
 * Tests drive the main window through its own controls, as a user would, and check the results.
 * Small helpers find controls in the window's control tree, pick tool strip items by tool tip, and
 * raise the protected click and mouse handlers. Each test loads the fixture's recording through
 * the harness, acts on a control, then checks the model, the camera views or the collected
 * messages. Where the effect lands later, WaitFor polls for it. Tests that open a dialog first
 * register a WhenDialogsShow callback, which fills in and closes the dialog once it appears.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Welteria.CCTVModel;
using Welteria.Controls;
using Welteria.LandaTor;
using Welteria.LandaTor.Config;
using Welteria.UI.Controls;
using Xunit;
using static Viewer.Tests.RecordingFixture;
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

        /// <summary>
        /// Takes the first control of type T in All's walk of the window; First throws if the
        /// window has none.
        /// </summary>
        T Find<T>() where T : Control
        {
            return All(window).OfType<T>().First();
        }

        ToolStripItem ToolButton(string toolTip)
        {
            // MenuStrip derives from ToolStrip, so it is excluded to reach the tool bar rather
            // than the menu.
            ToolStrip toolStrip = All(window).OfType<ToolStrip>().First(t => !(t is MenuStrip));
            // Items are matched by exact tool tip text, which also finds the ToolStripComboBox
            // cast at the camera-combo step.
            return toolStrip.Items.Cast<ToolStripItem>().First(i => i.ToolTipText == toolTip);
        }

        static void Click(Control control)
        {
            // Control has no public PerformClick, so the click is raised through the named OnClick
            // handler.
            Raise(control, "OnClick", EventArgs.Empty);
        }

        static void Mouse(Control control, string handler, int x)
        {
            // A single left-button press at the given x, halfway down the control, so only the
            // horizontal position matters.
            Raise(control, handler, new MouseEventArgs(MouseButtons.Left, 1, x, control.Height / 2, 0));
        }

        [Fact]
        public void CommandLineOpenShowsEachCamerasFirstFrameInTheWindowRunGets()
        {
            // The harness hosts the window inside a parent form, and the window must report that
            // form as its ParentForm.
            Assert.Same(parent, window.ParentForm);

            Load(recording.Path2Cameras, 2);

            Assert.Equal(LoadState.Loaded, Model.LoadState);
            // Every camera view shows its frame at the recording's start time, and the window's
            // clock is there too.
            Assert.All(Cameras, c => Assert.Equal(RecordingFixture.Start, c.GetSample().TimeStamp.PlaybackTime));
            Assert.Equal(RecordingFixture.Start, Model.CurrentClockTime.PlaybackTime);
        }

        [Fact]
        public void FileOpenAsksForTheFileAndOpeningAnotherReplacesTheFirst()
        {
            // A second recording with a single camera makes the replacement visible as the camera
            // count dropping from 2 to 1.
            string oneCamera = RecordingFixture.MakeOneCameraClip(Path.Combine(recording.Folder, "one-camera.mkv"));
            Load(recording.Path2Cameras, 2);

            // The callback is registered before the menu click so it can answer the file dialog.
            // The editable (DropDown) combo takes the path, then Open is pressed.
            WhenDialogsShow(dialog =>
            {
                All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = oneCamera;
                All(dialog).OfType<Button>().First(b => b.Text == "Open").PerformClick();
                return true;
            });
            MenuItem("&Open video").PerformClick();

            // Loading finishes after the click returns, so the test waits for both the load URL
            // and the view count.
            WaitFor(() => Model.LoadUrl == oneCamera && Cameras.Length == 1);
            Assert.Single(Model.KnownStreams);
            // The keys reach the view's shortcuts again though the camera view that had the focus is gone.
            WaitFor(() => window.LandaTorView.ContainsFocus);
        }

        [Fact]
        public void ViewSummaryTellsTheOpenRecordingsFileDecoderTimesAndStreams()
        {
            MenuItem("View &summary").PerformClick();
            // With nothing loaded, the summary is a single fixed message.
            Assert.Equal("No video is open.", messages.Single());

            Load(recording.Path2Cameras, 2);
            MenuItem("View &summary").PerformClick();

            // Empty entries are dropped so a blank line cannot shift the indexed lines that
            // follow.
            string[] lines = messages.Last().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("File: " + recording.Path2Cameras, lines[0]);
            Assert.Equal("Decoder: " + Model.DecoderInfo.Name, lines[1]);
            Assert.Equal("First time: " + new SvSampleTime(Ms(0)).ToString(TimeBasis.DaysAndClockTime), lines[2]);
            Assert.Equal("Last time: " + Model.TimeRange.LastTime.ToString(TimeBasis.DaysAndClockTime), lines[3]);
            // The stream lines follow the four header lines. Numbering counts within each kind:
            // cameras 1 and 2, then audio 1.
            Assert.Equal(new[] { "1: Camera 1 (camera, 64x48)", "2: Camera 2 (camera, 64x48)", "1: Audio 1 (audio)" }, lines.Skip(4));
        }

        [Fact]
        public void AFileThatFailsToLoadSaysSoAndLeavesTheWindowUsable()
        {
            string notVideo = Path.Combine(recording.Folder, "notes.txt");
            // A plain text file gives the loader something that exists but is not a recording.
            File.WriteAllText(notVideo, "not a recording");

            // LoadFile is called directly with the unknown decoder's name, bypassing the open
            // dialog.
            window.LoadFile(notVideo, DecoderInfo.Unknown.Name);

            Assert.Contains(messages, m => m.StartsWith(SyreNoResources.FailedToLoadText));
            Assert.Equal(LoadState.NotLoaded, Model.LoadState);
            Assert.Null(Model.Decoder);
            Assert.Empty(Model.KnownTracks);
            Assert.False(MenuItem("&Close video").Enabled);
            // A normal load straight after the failure shows the window still works.
            Load(recording.Path2Cameras, 2);
        }

        [Fact]
        public void CloseFromTheToolbarEmptiesTheView()
        {
            Load(recording.Path2Cameras, 2);

            // The shown sample is kept so that, after the close, the test can check that its image
            // was released.
            VideoSample shown = (VideoSample)Cameras[0].GetSample();

            ToolButton("Close file").PerformClick();

            WaitFor(() => Cameras.Length == 0);
            // The pictures that were on show are given back.
            Assert.Null(shown.RawImage);
            Assert.Equal(LoadState.NotLoaded, Model.LoadState);
            Assert.False(Find<VtrPlayButton>().Enabled);
            Assert.False(MenuItem("&Go to time").Enabled);
        }

        [Fact]
        public void PlayAdvancesThePictureAndTheTimeAndPauseStopsThem()
        {
            Load(recording.Path2Cameras, 2);
            // The time display is the only label inside the view's panels; Single throws if that
            // layout changes.
            Label timeDisplay = window.LandaTorView.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Label>()).Single();
            string shownAtStart = timeDisplay.Text;

            Click(Find<VtrPlayButton>());

            Assert.Equal(1.0, Model.PlaybackSpeed);
            // Camera 2 runs at 10 frames/s, so reaching 1.2 s means it has advanced several frames
            // under playback.
            WaitFor(() => Cameras[1].GetSample().TimeStamp.PlaybackTime >= Ms(1200) && timeDisplay.Text != shownAtStart);
            Click(Find<VtrPauseButton>());
            Assert.Equal(0.0, Model.PlaybackSpeed);
        }

        [Fact]
        public void TheSpeedSliderSnapsToItsStopsFromMinus8To8AndPausesAtZero()
        {
            Load(recording.Path2Cameras, 2);
            // The slider runs 0 to 1000, with 500 as zero speed. Between stops, speed is (value −
            // 500) × 0.016, so 0 gives −8 and 1000 gives 8.
            SpeedControl slider = Find<SpeedControl>();
            VtrPauseButton pause = Find<VtrPauseButton>();
            int changes = 0;
            Find<LandaTorControls>().SpeedChanged += (s, e) => changes++;

            // Near the 1x stop: snaps onto it and plays; between stops the speed follows the slider.
            UserMovesTo(slider, 570);
            Assert.Equal(1.0, Model.PlaybackSpeed);
            Assert.False(pause.Checked);
            // At 600, no stop is near, so the speed is (600 − 500) × 0.016 = 1.6.
            UserMovesTo(slider, 600);
            Assert.Equal(1.6, Model.PlaybackSpeed, 6);

            // Near the middle: exactly 0, paused.
            UserMovesTo(slider, 488);
            Assert.Equal(0.0, Model.PlaybackSpeed);
            Assert.Equal(500, slider.Value);
            Assert.True(pause.Checked);

            // The ends are -8x and 8x.
            UserMovesTo(slider, 0);
            Assert.Equal(-8.0, Model.PlaybackSpeed);
            UserMovesTo(slider, 1000);
            Assert.Equal(8.0, Model.PlaybackSpeed);
            // Five user moves raised SpeedChanged five times, one per move.
            Assert.Equal(5, changes);

            // Set by the program, the speed is exact and the slider follows.
            Model.PlaybackSpeed = 2;
            // A speed of 2 maps back to 500 + 2 / 0.016 = 625.
            WaitFor(() => slider.Value == 625);
            // Pausing leaves the window stopped after the 2x playback set above.
            Click(pause);
        }

        [Fact]
        public void StepButtonsMoveOneFrameForwardAndBack()
        {
            Load(recording.Path2Cameras, 2);

            // Each step moves one frame in time order: camera 2 (10 frames/s) at 0.1 s, then at
            // 0.2 s camera 1 and camera 2. A step back from there goes back to camera 2 at 0.1 s
            // beside camera 1 at 0.2 s.
            Click(Find<VtrStepForwardButton>());
            WaitFor(() => Model.CurrentClockTime.PlaybackTime == Ms(100) && Shown(1) == Ms(100) && Shown(0) == Ms(0));
            Click(Find<VtrStepForwardButton>());
            WaitFor(() => Shown(0) == Ms(200) && Shown(1) == Ms(100));
            Click(Find<VtrStepForwardButton>());
            WaitFor(() => Shown(1) == Ms(200));
            Click(Find<VtrStepBackwardButton>());
            WaitFor(() => Shown(1) == Ms(100) && Shown(0) == Ms(200) && Model.CurrentClockTime.PlaybackTime == Ms(200));
        }

        /// <summary>
        /// Index 0 is camera 1 and index 1 is camera 2; returns the playback time of the frame that
        /// view is showing.
        /// </summary>
        long Shown(int camera)
        {
            return Cameras[camera].GetSample().TimeStamp.PlaybackTime;
        }

        [Fact]
        public void ClickingTheTimelineGoesToThatTime()
        {
            Load(recording.Path2Cameras, 2);
            PositionControl timeline = Find<PositionControl>();
            // The middle of the width less 8 px at each side; for example, a width of 216 gives 8
            // + 100 = 108.
            int middle = 8 + (timeline.Width - 16) / 2;

            Mouse(timeline, "OnMouseDown", middle);
            Mouse(timeline, "OnMouseUp", middle);

            // The tolerance is 100 ms, expressed in ticks (10,000 per millisecond) to compare with
            // PlaybackTime.
            WaitFor(() => Math.Abs(Model.CurrentClockTime.PlaybackTime - Ms(950)) <= 100 * TimeSpan.TicksPerMillisecond);
        }

        [Fact]
        public void CtrlGAsksForATimeAndGoesToIt()
        {
            Load(recording.Path2Cameras, 2);

            GoTo(1000);

            // Camera 1 runs at 5 frames/s and has a frame exactly at 1 s, so the jump lands on it
            // precisely.
            Assert.Equal(Ms(1000), Cameras[0].GetSample().TimeStamp.PlaybackTime);
        }

        [Fact]
        public void CameraButtonsAndComboShowOneCameraOrAll()
        {
            Load(recording.Path2Cameras, 2);

            ToolButton("Show selected camera full screen").PerformClick();
            WaitFor(() => Cameras.Length == 1);
            Assert.Equal(DisplayMode.OneStream, Model.DisplayMode);

            ToolButton("Show all cameras").PerformClick();
            WaitFor(() => Cameras.Length == 2);
            // The view made anew shows the window's time, as those made at load do.
            Assert.All(Cameras, c => Assert.Equal(Model.CurrentClockTime, c.GetCurrentTime()));

            ToolStripComboBox cameras = (ToolStripComboBox)ToolButton("Selected camera");
            // The combo's entries begin with a two-digit stream number, so "02" picks camera 2.
            cameras.SelectedItem = cameras.Items.Cast<object>().First(i => i.ToString().StartsWith("02"));
            WaitFor(() => Cameras.Length == 1 && Cameras[0].Stream.Number == 2);
            // The clock is still at the start, so the newly made view shows camera 2's first
            // frame.
            Assert.Equal(Ms(0), Cameras[0].GetSample().TimeStamp.PlaybackTime);
        }

        [Fact]
        public void TheSelectCamerasDialogHidesAnUncheckedCamera()
        {
            Load(recording.Path2Cameras, 2);

            // The callback sets this after OK is pressed, so it can only be checked once the
            // dialog has closed.
            int tileWidth = 0;
            WhenDialogsShow(dialog =>
            {
                // The first tile's check box belongs to camera 1, so unticking it leaves camera 2
                // alone.
                All(dialog).OfType<FlowLayoutPanel>().SelectMany(p => All(p)).OfType<CheckBox>().First().Checked = false;
                All(dialog).OfType<Button>().First(b => b.Text == "OK").PerformClick();
                // The ticked camera's tile kept its picture after the views had changed.
                tileWidth = All(dialog).OfType<FlowLayoutPanel>().SelectMany(p => All(p)).OfType<PictureBox>().Last().Image.Width;
                return true;
            });
            ToolButton("Select which cameras to show").PerformClick();

            WaitFor(() => Cameras.Length == 1 && Cameras[0].Stream.Number == 2);
            // 64 is the width of the recording's 64x48 frames.
            Assert.Equal(64, tileWidth);

            // The hidden camera is still listed, unticked, and ticking it shows it again.
            bool[] ticks = null;
            WhenDialogsShow(dialog =>
            {
                CheckBox[] boxes = All(dialog).OfType<FlowLayoutPanel>().SelectMany(p => All(p)).OfType<CheckBox>().ToArray();
                ticks = boxes.Select(b => b.Checked).ToArray();
                boxes.First().Checked = true;
                All(dialog).OfType<Button>().First(b => b.Text == "OK").PerformClick();
                return true;
            });
            ToolButton("Select which cameras to show").PerformClick();

            // The ticks are read before the callback changes them: camera 1 off, camera 2 on.
            Assert.Equal(new[] { false, true }, ticks);
            WaitFor(() => Cameras.Length == 2);
        }

        [Fact]
        public void TheSelectCamerasDialogFollowsTheSelectionAndSelectAllTakesOneAudioChannel()
        {
            string twoAudio = Path.Combine(recording.Folder, "two-audio.mkv");
            // ffmpeg writes a 1 s file with two 5 frames/s video streams, mapped first, then two
            // sine-tone audio streams, so Select All faces two audio channels.
            Run("ffmpeg", "-v error -y -f lavfi -i testsrc=size=64x48:rate=5 -f lavfi -i testsrc2=size=64x48:rate=5 " +
                "-f lavfi -i sine=sample_rate=8000 -f lavfi -i sine=frequency=880:sample_rate=8000 -t 1 " +
                "-map 0 -map 1 -map 2 -map 3 -c:v mpeg4 -c:a pcm_s16le \"" + twoAudio + "\"");
            Load(twoAudio, 2);
            IStream[] streams = Model.KnownStreams;
            // Only the camera tiles have check boxes in the flow panels, so each snapshot taken
            // with this holds two entries.
            Func<Form, CheckBox[]> tiles = d => All(d).OfType<FlowLayoutPanel>().SelectMany(p => All(p)).OfType<CheckBox>().ToArray();

            bool[] afterNewCameras = null, afterTile = null;
            WhenDialogsShow(dialog =>
            {
                // After the user's own changes, a change of the selection made elsewhere still shows.
                All(dialog).OfType<CheckBox>().Single(b => b.Text == "Also show new cameras").Checked ^= true;
                // Camera 1 is deselected through the model while the dialog is open; its tile must
                // untick.
                Model.DeselectStream(streams[0]);
                afterNewCameras = tiles(dialog).Select(b => b.Checked).ToArray();
                tiles(dialog).Last().Checked = false;
                // Re-selecting camera 1 ticks its tile again, while the hand-made untick of the
                // last tile stays.
                Model.SelectStream(streams[0]);
                afterTile = tiles(dialog).Select(b => b.Checked).ToArray();
                All(dialog).OfType<Button>().First(b => b.Text == "Clear All").PerformClick();
                All(dialog).OfType<Button>().First(b => b.Text == "Select All").PerformClick();
                All(dialog).OfType<Button>().First(b => b.Text == "OK").PerformClick();
                return true;
            });
            // The dialog as the view makes it for a product that plays audio.
            using (CameraSelectionForm form = new CameraSelectionForm(window.LandaTorView, true))
                form.ShowDialog(window);

            Assert.Equal(new[] { false, true }, afterNewCameras);
            Assert.Equal(new[] { true, false }, afterTile);
            // Select All takes every camera and the first audio channel only.
            Assert.Equal(new[] { streams[0], streams[1], streams[2] }, Model.SelectedStreams);
        }

        [Fact]
        public void TheToolbarTakesTheBeforeStartClockBeforeAnyTimeIsShown()
        {
            // The playback clock starts at the before-start marker.
            Model.SetCurrentClockTime(this, SvSampleTime.MinValue);

            Load(recording.Path2Cameras, 2);
            // Loading moves the clock off the marker, and the label shows the recording's start in
            // clock form.
            Assert.Equal(new SvSampleTime(RecordingFixture.Start).ToString(TimeBasis.Clock), window.LandaTorView.Controls.OfType<Panel>()
                .SelectMany(p => p.Controls.OfType<Label>()).Single().Text);
        }

        [Fact]
        public void TheLoudspeakerSaysTheAudioNeedsAnUpgrade()
        {
            Load(recording.Path2Cameras, 2);
            ToolStripItem loudspeaker = ToolButton("Audio is present in this video. Click to find out more.");
            // The loudspeaker button appears because the recording has an audio stream.
            Assert.True(loudspeaker.Visible);

            loudspeaker.PerformClick();

            Assert.Contains(messages, m => m.Contains("upgrade to LandaTor+"));
        }

        [Fact]
        public void SaveAndPrintNeedOnePausedCamera()
        {
            // Without a file, going to a time is disabled.
            Assert.False(MenuItem("&Go to time").Enabled);
            Load(recording.Path2Cameras, 2);
            Assert.True(MenuItem("&Go to time").Enabled);
            // Saving a frame stays disabled while two cameras are shown.
            Assert.False(MenuItem("&Save frame").Enabled);

            ToolButton("Show selected camera full screen").PerformClick();
            WaitFor(() => MenuItem("&Save frame").Enabled && MenuItem("&Print frame").Enabled);
            Click(Find<VtrPlayButton>());
            // Playing disables saving again, because the camera is no longer paused.
            WaitFor(() => !MenuItem("&Save frame").Enabled);
            // Pausing stops the playback this test started.
            Click(Find<VtrPauseButton>());
        }

        [Fact]
        public void ExitClosesTheWindow()
        {
            Load(recording.Path2Cameras, 2);

            MenuItem("E&xit").PerformClick();

            // Exit closes the whole parent form, not just the view.
            WaitFor(() => parent.IsDisposed);
        }
    }
}
