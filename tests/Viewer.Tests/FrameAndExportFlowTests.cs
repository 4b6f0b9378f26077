using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Welteria.CCTVModel;
using Welteria.Controls;
using Welteria.LandaTor;
using Welteria.LandaTor.Config;
using Welteria.LandaTor.Export.UI;
using Xunit;
using static Viewer.Tests.RecordingFixture;
using static Viewer.Tests.Ui;

namespace Viewer.Tests
{
    /// <summary>
    /// Save frame, print frame, the Convert menu and Save video, driven through the window's menu,
    /// keys and dialogs as a user would. Runs under Xvfb.
    /// </summary>
    [Collection("ViewerCoreGlobals")]
    public class FrameAndExportFlowTests : WindowHarness, IClassFixture<RecordingFixture>
    {
        readonly string output;

        public FrameAndExportFlowTests(RecordingFixture recording)
            : base(recording)
        {
            output = Path.Combine(recording.Folder, "flow-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(output);
        }

        /// <summary>
        /// Types the path into a file dialog and presses its Save button.
        /// </summary>
        static Func<Form, bool> SaveAs(string path)
        {
            return dialog =>
            {
                All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                All(dialog).OfType<Button>().First(b => b.Text == "Save").PerformClick();
                return true;
            };
        }

        /// <summary>
        /// Picks the export configuration of that name in Save video's dialog and presses OK.
        /// </summary>
        static Func<Form, bool> Choose(string configuration, Action<SaveVideoDialog> seen = null)
        {
            return dialog =>
            {
                ComboBox configurations = All(dialog).OfType<ComboBox>().Single();
                configurations.SelectedItem = configurations.Items.Cast<Welteria.LandaTor.Export.ExportConfiguration>()
                    .Single(c => c.Name == configuration);
                if (seen != null)
                    seen((SaveVideoDialog)dialog);
                dialog.AcceptButton.PerformClick();
                return true;
            };
        }

        /// <summary>
        /// Waits until the export's progress dialog shows OK, and presses it.
        /// </summary>
        static Func<Form, bool> OkWhenFinished(Action finished)
        {
            return dialog =>
            {
                Button ok = All(dialog).OfType<Button>().Single(b => b.Text == "OK");
                if (!ok.Visible)
                    return false;
                finished();
                ok.PerformClick();
                return true;
            };
        }

        /// <summary>
        /// Drags with the left button along the middle of the export timeline's bar.
        /// </summary>
        static void Drag(Control timeline, int fromX, int toX)
        {
            Raise(timeline, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, fromX, 30, 0));
            foreach (int x in new[] { fromX, toX })
                Raise(timeline, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 1, x, 30, 0));
            Raise(timeline, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, toX, 30, 0));
        }

        /// <summary>
        /// One red 320x240 camera, 1 s.
        /// </summary>
        string RedRecording()
        {
            string red = Path.Combine(recording.Folder, "red.mkv");
            if (!File.Exists(red))
                RecordingFixture.Run("ffmpeg", "-v error -y -f lavfi -i color=c=red:size=320x240:rate=5 -t 1 -c:v mpeg4 -q:v 2 \"" + red + "\"");
            return red;
        }

        static bool IsRed(Color c) { return c.R > 200 && c.G < 60 && c.B < 60; }

        static bool IsWhite(Color c) { return c.R > 230 && c.G > 230 && c.B > 230; }

        static bool IsDark(Color c) { return c.R < 100 && c.G < 100 && c.B < 100; }

        [Fact]
        public void CtrlSSavesTheShownFrameAsBitmapOrJpegWithItsDetailsBelow()
        {
            // The page is the frame's size: the picture is scaled into its top part and centred,
            // the details are written below it on white.
            Load(RedRecording(), 1);
            Assert.True(MenuItem("&Save frame").Enabled);

            foreach (string name in new[] { "frame.bmp", "frame.jpg" })
            {
                string path = Path.Combine(output, name);
                WhenDialogsShow(SaveAs(path));
                PressKeys(Keys.Control | Keys.S);

                Assert.True(File.Exists(path), name);
                using (Bitmap saved = new Bitmap(path))
                {
                    Assert.Equal(name.EndsWith(".jpg") ? ImageFormat.Jpeg.Guid : ImageFormat.Bmp.Guid, saved.RawFormat.Guid);
                    Assert.Equal(new Size(320, 240), saved.Size);
                    Assert.True(IsRed(saved.GetPixel(160, 4)));
                    Assert.True(IsWhite(saved.GetPixel(4, 4)));
                    Assert.Contains(Enumerable.Range(120 * 320, 120 * 320).Select(i => saved.GetPixel(i % 320, i / 320)), IsDark);
                }
            }
            Assert.Empty(messages);
        }

        [Fact]
        public void CtrlPPrintsTheShownFrameOnTheDefaultPrinter()
        {
            // The default printer is a CUPS queue whose device is a file (.ci/run sets it up);
            // Ghostscript turns the A4 page into a picture at 20 dots per inch.
            string device = Encoding.ASCII.GetString(RecordingFixture.Run("lpstat", "-v"));
            string job = device.Substring(device.IndexOf("///") + 2).Trim();
            File.Delete(job);
            Load(RedRecording(), 1);

            PressKeys(Keys.Control | Keys.P);

            Assert.Empty(messages);
            for (int wait = 0; wait < 300 && Encoding.ASCII.GetString(RecordingFixture.Run("lpstat", "-o")).Trim() != ""; wait++)
                Thread.Sleep(100);
            Assert.StartsWith("%!PS", File.ReadAllText(job));
            string page = Path.Combine(output, "page.png");
            RecordingFixture.Run("gs", "-q -sDEVICE=png16m -r20 -o \"" + page + "\" \"" + job + "\"");
            using (Bitmap printed = new Bitmap(page))
            {
                // A4 at 20 dots per inch, 1 inch margins: the page as Save frame draws it, 4:3, fills
                // the width between them from the top margin: the picture in its top part, the
                // details below it on white.
                Assert.Equal(new Size(165, 234), printed.Size);
                Assert.True(IsRed(printed.GetPixel(82, 30)));
                Assert.True(IsWhite(printed.GetPixel(10, 30)));
                Assert.Contains(Enumerable.Range(0, 125 * 40).Select(i => printed.GetPixel(20 + i % 125, 70 + i / 125)), IsDark);
            }
        }

        [Fact]
        public void TheInfoIconOfACameraShowsItsFramesTimeInformation()
        {
            Load(recording.Path2Cameras, 2);
            VideoSampleControl camera = Cameras[1];
            RectangleF icon = (RectangleF)Field(camera, "infoIconRect");
            Assert.False(icon.IsEmpty);

            string title = null;
            string[] rows = null;
            WhenDialogsShow(dialog =>
            {
                title = dialog.Text;
                rows = All(dialog).OfType<ListView>().Single().Items.Cast<ListViewItem>()
                    .Select(i => i.SubItems[0].Text + "=" + i.SubItems[1].Text).ToArray();
                dialog.AcceptButton.PerformClick();
                return true;
            });
            Raise(camera, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, (int)(icon.X + icon.Width / 2), (int)(icon.Y + icon.Height / 2), 0));

            Assert.StartsWith("Time Information - ", title);
            Assert.Contains("Playback time=" + camera.GetSample().TimeStamp.ToString(TimeBasis.Playback), rows);
            Assert.Equal(5, rows.Length);
        }

        [Fact]
        public void SetStartAndEndThenSaveVideoExportsThatPartAndCancelStopsAnExport()
        {
            Load(recording.Path2Cameras, 2);
            GoTo(400);
            PressKeys(Keys.Control | Keys.N);
            GoTo(1600);
            PressKeys(Keys.Control | Keys.M);
            Assert.Contains(new SvSampleTime(Ms(1600)).ToString(TimeBasis.NormalizedTimeBasis), MenuItem("Set &end point").Text);
            PressKeys(Keys.Control | Keys.Shift | Keys.N);
            WaitFor(() => Model.CurrentClockTime.PlaybackTime == Ms(400));

            // Save video: the still images configuration, a folder, and the progress to the end.
            string stills = Path.Combine(output, "stills");
            bool finished = false;
            long startShown = 0;
            WhenDialogsShow(Choose("Still images (BMP)", dialog => startShown = dialog.StartTime.PlaybackTime), SaveAs(stills),
                OkWhenFinished(() => finished = true));
            MenuItem("Save &video").PerformClick();

            Assert.Equal(Ms(400), startShown);
            Assert.True(finished);
            // Camera 1 (5 frames/s) from 0.4 s up to, not including, 1.6 s; camera 2 at 10 frames/s.
            // Each camera's frames go in "Stream N" in a folder of its name, with a timing sheet.
            string camera1 = Path.Combine(stills, "Stream 1", "Camera 1");
            Assert.Equal(new[] { "000000.bmp", "000001.bmp", "000002.bmp", "000003.bmp", "000004.bmp", "000005.bmp" },
                Directory.GetFiles(camera1, "*.bmp").Select(Path.GetFileName).OrderBy(n => n).ToArray());
            Assert.Equal("64,48", Probe(Path.Combine(camera1, "000000.bmp"), "-show_entries stream=width,height"));
            string[] sheet = File.ReadAllLines(Path.Combine(camera1, "Stream 1.csv"));
            Assert.Equal(7, sheet.Length);
            Assert.StartsWith(Ms(400) + ",", sheet[1]);
            Assert.Equal(12, Directory.GetFiles(Path.Combine(stills, "Stream 2"), "*.bmp", SearchOption.AllDirectories).Length);
            Assert.Equal(Ms(400), Model.CurrentClockTime.PlaybackTime);

            // A second export, of the whole recording to MP4, cancelled with the progress dialog's
            // Cancel button as soon as it starts: the dialog closes by itself, without waiting for
            // OK, and the part files are removed.
            Model.ExportStartTime = SvSampleTime.Empty;
            Model.ExportEndTime = SvSampleTime.Empty;
            string cancelled = Path.Combine(output, "cancelled");
            bool cancelClicked = false, okShown = false;
            WhenDialogsShow(Choose("MP4 (MPEG-4)"), SaveAs(cancelled),
                dialog =>
                {
                    Button ok = All(dialog).OfType<Button>().Single(b => b.Text == "OK");
                    if (ok.Visible)
                    {
                        okShown = true;
                        ok.PerformClick();
                        return true;
                    }
                    Button cancel = All(dialog).OfType<Button>().Single(b => b.Text == "Cancel");
                    Assert.True(cancel.Visible);
                    Assert.True(dialog.ClientRectangle.Contains(dialog.RectangleToClient(cancel.RectangleToScreen(cancel.ClientRectangle))));
                    cancel.PerformClick();
                    cancelClicked = true;
                    return true;
                });
            MenuItem("Save &video").PerformClick();

            Assert.True(cancelClicked);
            Assert.False(okShown);
            Assert.Empty(Directory.Exists(cancelled) ? Directory.GetFiles(cancelled, "*.mp4", SearchOption.AllDirectories) : new string[0]);
        }

        [Fact]
        public void SaveVideoShowsTheCamerasFramesAndEachLinkedSoundAndPreviewsTheFirstFrameInEveryConfiguration()
        {
            // One red camera with two sound tracks, 1 s.
            string twoSounds = Path.Combine(recording.Folder, "red-two-sounds.mkv");
            RecordingFixture.Run("ffmpeg", "-v error -y -f lavfi -i color=c=red:size=320x240:rate=5 -f lavfi -i sine=sample_rate=8000 " +
                "-f lavfi -i sine=frequency=880:sample_rate=8000 -t 1 -map 0 -map 1 -map 2 -c:v mpeg4 -q:v 2 -c:a pcm_s16le \"" + twoSounds + "\"");
            Load(twoSounds, 1);

            // The start marker is dragged to 0.2 s, and once that frame shows, the end marker to
            // 0.4 s; once that frame shows, what the dialog shows is read, and checked once it is
            // closed.
            Bitmap shown = null, preview = null;
            long first = 0, startTime = 0, previewTime = 0;
            int step = 0;
            WhenDialogsShow(dialog =>
            {
                var timeline = All(dialog).OfType<Welteria.LandaTor.Export.ExportTimeline>().Single();
                var camera = ((Welteria.LandaTor.Export.VideoRangeView[])Field(dialog, "rangeViews")).Single();
                var configuration = All(dialog).OfType<Welteria.LandaTor.Export.ExportConfigurationView>().Single();
                // The thumbnails are there and the timeline has been drawn.
                if (Field(camera, "startSample") == null || Field(camera, "endSample") == null || ((Rectangle)Field(timeline, "timelineRect")).IsEmpty)
                    return false;
                startTime = ((VideoSample)Field(camera, "startSample")).TimeStamp.PlaybackTime;
                long end = ((VideoSample)Field(camera, "endSample")).TimeStamp.PlaybackTime;
                if (step == 0)
                {
                    first = startTime;
                    Drag(timeline, 12, 200);
                    step = 1;
                }
                else if (step == 1 && startTime == first + 200 * TimeSpan.TicksPerMillisecond)
                {
                    Drag(timeline, timeline.Width - 12, 450);
                    step = 2;
                }
                if (step < 2 || end != first + 400 * TimeSpan.TicksPerMillisecond)
                    return false;
                previewTime = configuration.Preview.TimeStamp.PlaybackTime;
                shown = new Bitmap(camera.Width, 122 + 2 * 20);
                using (Graphics g = Graphics.FromImage(shown))
                    Raise(camera, "OnPaint", new PaintEventArgs(g, new Rectangle(Point.Empty, shown.Size)));
                ComboBox configurations = All(dialog).OfType<ComboBox>().Single();
                configurations.SelectedIndex = configurations.SelectedIndex == 0 ? 1 : 0;
                ExportLayoutPreview layout = All(configuration).OfType<ExportLayoutPreview>().Single();
                preview = new Bitmap(layout.Width, layout.Height);
                layout.DrawToBitmap(preview, new Rectangle(Point.Empty, preview.Size));
                dialog.CancelButton.PerformClick();
                return true;
            });
            MenuItem("Save &video").PerformClick();

            // The first and last frame beside each other, and under them a bar for each sound.
            Assert.True(IsRed(shown.GetPixel(107, 61)));
            Assert.True(IsRed(shown.GetPixel(shown.Width - 107, 61)));
            Assert.Equal(Color.LightBlue.ToArgb(), shown.GetPixel(300, 132).ToArgb());
            Assert.Equal(Color.LightBlue.ToArgb(), shown.GetPixel(300, 152).ToArgb());
            // The configuration's layout previews the first frame, also after another is chosen.
            Assert.Equal(startTime, previewTime);
            Assert.True(IsRed(preview.GetPixel(preview.Width / 2, preview.Height / 2)));
            Assert.Empty(messages);
        }

        [Fact]
        public void TheExportTimelinesEndMarkerCanBeDraggedWhereverTheTimelineIsPlaced()
        {
            using (Form form = new Form { ClientSize = new Size(400, 200) })
            {
                var timeline = new Welteria.LandaTor.Export.ExportTimeline { Location = new Point(0, 100), Size = new Size(400, 60) };
                form.Controls.Add(timeline);
                form.Show();
                timeline.SetStartAndEndTime(new SvSampleTime(Ms(0)), new SvSampleTime(Ms(2000)));
                Application.DoEvents();

                // The bar runs from x 10 to 390, 20 pixels above the timeline's bottom edge; the
                // end marker at its right end is dragged to the middle.
                Drag(timeline, 388, 200);

                Assert.InRange(timeline.SelectionEndTime.PlaybackTime, Ms(900), Ms(1100));
            }
        }

        [Fact]
        public void SaveVideoThroughTheEncoderServiceWritesOneFilePerCameraAndOneForTheSound()
        {
            Load(recording.Path2Cameras, 2);
            Model.ExportStartTime = new SvSampleTime(Ms(400));
            Model.ExportEndTime = new SvSampleTime(Ms(1600));

            string served = Path.Combine(output, "served");
            bool finished = false;
            WhenDialogsShow(Choose("AVI (encoder service)"), SaveAs(served), OkWhenFinished(() => finished = true));
            MenuItem("Save &video").PerformClick();

            Assert.True(finished);
            // Three streams that pair with none: a folder of one file each, named after the stream.
            string[] files = Directory.GetFiles(served).OrderBy(f => f).ToArray();
            Assert.Equal(new[] { "1 - Audio 1", "1 - Camera 1", "2 - Camera 2" }, files.Select(f => string.Join(" - ", Path.GetFileName(f).Split(new[] { " - " }, StringSplitOptions.None).Take(2))));
            Assert.Equal("video,64,48", Probe(files[1], "-select_streams v -show_entries stream=codec_type,width,height"));
            Assert.Equal("6", Probe(files[1], "-select_streams v -count_frames -show_entries stream=nb_read_frames"));
            Assert.Equal("12", Probe(files[2], "-select_streams v -count_frames -show_entries stream=nb_read_frames"));
            Assert.Equal("audio", Probe(files[0], "-show_entries stream=codec_type"));
        }
    }
}
