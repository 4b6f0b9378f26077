using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Welteria.CCTVModel;
using Welteria.FileOpenWizard;
using Welteria.LandaTor;
using Welteria.LandaTor.Config;
using Xunit;
using static Viewer.Tests.Ui;

namespace Viewer.Tests
{
    /// <summary>
    /// The open video wizard: searching a folder tree with the decoders' search rules, listing the
    /// candidates, loading the one picked into the window (under Xvfb); and the rule and pattern
    /// matching the search rests on.
    /// </summary>
    [Collection("ViewerCoreGlobals")]
    public class OpenVideoWizardTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "OpenVideoWizardTests-" + Guid.NewGuid());
        readonly DecoderInfo generic;

        public OpenVideoWizardTests()
        {
            RecordingFixture.StartDecoders();
            Directory.CreateDirectory(folder);
            generic = new DecoderCollection(null, null, null).Decoders.Single();
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        string MakeFile(string relativePath, string text = "")
        {
            string path = Path.Combine(folder, relativePath.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        CachedFolder Base
        {
            get { return CachedFolder.Create(folder + Path.DirectorySeparatorChar); }
        }

        /// <summary>
        /// The files of each candidate the rule finds in the folder, the file to open first.
        /// </summary>
        string[] Find(string rule, CachedFolder where)
        {
            VideoSearchRule searchRule = VideoSearchRule.Make(generic, 0, rule.Replace('/', Path.DirectorySeparatorChar));
            return searchRule.FindFilesInFolder(where)
                .Select(c => string.Join(" ", c.Files.Select(f => f.Path.Substring(folder.Length + 1).Replace(Path.DirectorySeparatorChar, '/'))))
                .ToArray();
        }

        /// <summary>
        /// Posts to the window's thread.
        /// </summary>
        class WindowContext : SynchronizationContext
        {
            readonly Control control;
            public WindowContext(Control control) { this.control = control; }
            public override void Post(SendOrPostCallback d, object state) { control.BeginInvoke(d, state); }
            public override void Send(SendOrPostCallback d, object state) { control.Invoke(d, state); }
        }

        [Fact]
        public void TheWizardListsTheVideosItsRulesFindAndLoadsTheOnePicked()
        {
            RecordingFixture.MakeOneCameraClip(Path.Combine(folder, "clip.mkv"));
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            string camera = RecordingFixture.MakeOneCameraClip(Path.Combine(folder, "sub", "camera.avi"));
            MakeFile("sub/broken.avi", "an .avi name, but not a video");
            MakeFile("notes.txt", "not a video");

            ProductIdentity identityBefore = ProductIdentity.Current;
            string folderBefore = LandaTorConfig.Current.FileOpenWizardFolder;
            string logBefore = LandaTorConfig.Current.LogFilePath;
            SynchronizationContext contextBefore = SynchronizationContext.Current;
            List<string> messages = new List<string>();
            // As a modal message box would, the stand-in lets the window's events run.
            UserMessageEventHandler onMessage = m => { messages.Add(m.Message); Application.DoEvents(); return DialogResult.OK; };
            Form parent = new Form();
            try
            {
                ProductIdentity.Current = ProductIdentity.Default;
                LandaTorConfig.Current.FileOpenWizardFolder = "";
                LandaTorConfig.Current.LogFilePath = Path.Combine(Path.GetTempPath(), "OpenVideoWizardTests-events-" + Guid.NewGuid() + ".csv");
                UserMessage.ShowMessage += onMessage;
                LandaTorForm window = new LandaTorForm(parent, ProductIdentity.Current, LandaTorView.UIFlags.None, new DecoderCollection(null, null, null));
                parent.Show();
                Application.DoEvents();
                // The searches report back to the window's thread, as they do under Application.Run
                // (Mono's own context posts to the thread that first made a control).
                WindowsFormsSynchronizationContext.AutoInstall = false;
                SynchronizationContext.SetSynchronizationContext(new WindowContext(parent));

                // With no folder configured the wizard first asks for a drive (none here) or a folder.
                All(window).OfType<ToolStrip>().First(t => !(t is MenuStrip)).Items.Cast<ToolStripItem>()
                    .First(i => i.ToolTipText == "Wizard for Opening CCTV video files").PerformClick();
                Form deviceForm = null;
                WaitFor(() => (deviceForm = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Open Video Wizard")) != null
                    && All(deviceForm).OfType<ListBox>().Single().Items.Count == 1);
                Assert.Equal("Browse for a folder...", All(deviceForm).OfType<ListBox>().Single().Items[0].ToString());
                All(deviceForm).OfType<Button>().Single(b => b.Text == "Cancel").PerformClick();
                WaitFor(() => deviceForm.IsDisposed);

                LandaTorConfig.Current.FileOpenWizardFolder = folder;
                ToolStripMenuItem menuItem = MenuItem(window, "Open video &wizard");
                menuItem.PerformClick();

                Form selectForm = null;
                WaitFor(() => (selectForm = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Select CCTV Video")) != null
                    && selectForm.Visible
                    && All(selectForm).OfType<Button>().Single(b => b.Text == "OK").Enabled == false
                    && !All(selectForm).OfType<ProgressBar>().Single().Visible);
                ListView list = All(selectForm).OfType<ListView>().Single();
                Assert.Same(parent, selectForm.Owner);

                // The two videos, each once; the broken .avi fails the decoder's query and the text
                // file matches no rule.
                Assert.Equal(new[] { "camera.avi|" + Path.Combine(folder, "sub") + "|" + generic.Name, "clip.mkv|" + folder + "|" + generic.Name },
                    list.Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)))
                    .OrderBy(s => s).ToArray());

                list.Items.Cast<ListViewItem>().Single(i => i.Text == "camera.avi").Selected = true;
                Button ok = All(selectForm).OfType<Button>().Single(b => b.Text == "OK");
                Assert.True(ok.Enabled);
                ok.PerformClick();

                WaitFor(() => window.LandaTorView.Model.LoadState == LoadState.Loaded);
                Assert.Equal(camera, window.LandaTorView.Model.LoadUrl);
                Assert.Single(window.LandaTorView.Model.KnownStreams);
                WaitFor(() => !selectForm.Visible);
                Assert.Empty(messages);

                // A folder with no video in it ends the next search with a message.
                LandaTorConfig.Current.FileOpenWizardFolder = Path.GetDirectoryName(MakeFile("empty/notes.txt"));
                menuItem.PerformClick();
                WaitFor(() => messages.Contains("No video files found"));
            }
            finally
            {
                parent.Close();
                Application.DoEvents();
                UserMessage.ShowMessage -= onMessage;
                if (File.Exists(LandaTorConfig.Current.LogFilePath))
                    File.Delete(LandaTorConfig.Current.LogFilePath);
                LandaTorConfig.Current.FileOpenWizardFolder = folderBefore;
                LandaTorConfig.Current.LogFilePath = logBefore;
                ProductIdentity.Current = identityBefore;
                SynchronizationContext.SetSynchronizationContext(contextBefore);
                WindowsFormsSynchronizationContext.AutoInstall = true;
            }
        }

        [Fact]
        public void SearchRulesMatchNamesByTheirPartsAndGroupTheFilesOfOneVideo()
        {
            foreach (string name in new[] { "REC.AVI", "07_gate.avi", "7_door.avi", "1_yard.avi", "2_yard.avi", "1_lane.avi",
                "day.idx", "day.dat", "night.idx", "raw", "cam1/front.avi", "cam2/rear.avi", "cam2/rear.txt", "other/side.avi" })
            {
                MakeFile(name);
            }

            // A name part takes whatever is left; the fixed text matches in any case.
            Assert.Equal(new[] { "07_gate.avi", "1_lane.avi", "1_yard.avi", "2_yard.avi", "7_door.avi", "REC.AVI" }, Find("<name:c>.avi", Base));
            // A sized part takes exactly that many of its kind.
            Assert.Equal(new[] { "07_gate.avi" }, Find("<cam:d2>_<name:c>.avi", Base));
            // Unsized parts fill the gap in turn: the digits, then the rest. Files differing only in
            // a "+" part are one video; an exclusive part makes a video of each file.
            Assert.Equal(new[] { "07_gate.avi", "1_lane.avi", "1_yard.avi 2_yard.avi", "7_door.avi" }, Find("<part:+d>_<name:c>.avi", Base));
            Assert.Equal(new[] { "07_gate.avi", "1_lane.avi", "1_yard.avi", "2_yard.avi", "7_door.avi" }, Find("<part:d>_<name:c>.avi", Base));
            // A later path rule resolves from the names the earlier one found: the video is the
            // data file with its index; an index without data is none.
            Assert.Equal(new[] { "day.dat day.idx" }, Find("<name:c>.idx|<name>.dat", Base));
            // A name ending in "." stands for a file with no extension.
            Assert.Equal(new[] { "raw" }, Find("<name:a>.", Base));
            // Folder parts match sub-folder names, fixed ones walk straight down.
            Assert.Equal(new[] { "cam1/front.avi", "cam2/rear.avi" }, Find("cam<n:d>/<name:c>.avi", Base));
            Assert.Equal(new[] { "cam2/rear.avi" }, Find("CAM2/<name:c>.avi", Base));
            // A base folder named without the trailing separator is that folder, not its parent.
            Assert.Equal(new[] { "cam2/rear.avi" }, Find("CAM2/<name:c>.avi", CachedFolder.Create(folder)));
            // An empty name after the last separator matches no file.
            Assert.Empty(Find("cam<n:d>/", Base));

            // Rules that do not parse are refused, the absolute path in any of the rule's parts too.
            foreach (string bad in new[] { "<name:x>.avi", "<name:c.avi", "name>.avi", "<1st:c>.avi", "<n:d3,2>.avi",
                "<n:d>_<n:a>.avi", "/data/<n:c>.avi", "<n:c>.idx|/data/<n>.dat", "<n:c>.avi|" })
            {
                Assert.Null(VideoSearchRule.Make(generic, 0, bad.Replace('/', Path.DirectorySeparatorChar)));
            }
        }

        [Fact]
        public void TheListShowsEachFileOnceWithTheDecodersThatClaimIt()
        {
            MakeFile("a.avi");
            MakeFile("b.avi");
            CachedFolder where = Base;
            VideoSearchRule genericRule = VideoSearchRule.Make(generic, 0, "<name:c>.avi");
            VideoSearchRule otherRule = VideoSearchRule.Make(DecoderInfo.Unknown, 3, "<name:a>.avi");
            using (SelectVideoForm form = new SelectVideoForm(null, where))
            {
                ListView list = All(form).OfType<ListView>().Single();
                foreach (VideoCandidate c in genericRule.FindFilesInFolder(where).Concat(otherRule.FindFilesInFolder(where)))
                {
                    form.Add(c);
                }
                // A second decoder's candidate for a listed file joins its row.
                Assert.Equal(new[] { "a.avi: Generic video file (FFmpeg), Unknown", "b.avi: Generic video file (FFmpeg), Unknown" },
                    list.Items.Cast<ListViewItem>().Select(i => i.Text + ": " + i.SubItems[2].Text).ToArray());

                // A sure candidate replaces the rows it shares a file with, and weaker ones for it
                // are not listed.
                VideoCandidate sure = otherRule.FindFilesInFolder(where)[1];
                sure.LoadConfidence = 100;
                form.Add(sure);
                form.Add(genericRule.FindFilesInFolder(where)[1]);
                Assert.Equal(new[] { "b.avi: Unknown", "a.avi: Generic video file (FFmpeg), Unknown" },
                    list.Items.Cast<ListViewItem>().Select(i => i.Text + ": " + i.SubItems[2].Text).ToArray());
            }

            // A decoder that claims a file again with more confidence than the others goes first.
            CachedVideoFile video = new CachedVideoFile(where.GetFile("a.avi"));
            video.Add(generic, 0, 50);
            video.Add(DecoderInfo.Unknown, 3, 40);
            video.Add(DecoderInfo.Unknown, 3, 60);
            Assert.Equal(new[] { DecoderInfo.Unknown, generic }, new[] { video.Decoder(0), video.Decoder(1) });
        }

        [Fact]
        public void AVideoPickedDuringAQueryOpensOnceAndThenTheWizardEnds()
        {
            List<string> messages = new List<string>();
            // Were the wizard to wait for ever, the third message ends the test.
            UserMessageEventHandler onMessage = m => { messages.Add(m.Message); Assert.True(messages.Count < 3, m.Message); return DialogResult.OK; };
            UserMessage.ShowMessage += onMessage;
            try
            {
                using (OpenVideoWizard wizard = new OpenVideoWizard(null, new DecoderCollection(null, null, null)))
                {
                    // As the view does: a video loaded ends the wizard.
                    List<string> opened = new List<string>();
                    wizard.wizardCompleteEvent += (s, e) =>
                    {
                        if (e.LoadCandidate == null)
                            return;
                        opened.Add(e.LoadCandidate.Path);
                        wizard.ShutDownWizard();
                    };

                    // The user picks while a candidate's query runs: the pick waits for it.
                    FieldInfo query = typeof(OpenVideoWizard).GetField("currentVideoCandidate", BindingFlags.Instance | BindingFlags.NonPublic);
                    query.SetValue(wizard, new VideoCandidateWithProgress(null, 10, false));
                    wizard.VideoSelected(new LoadCandidate("camera.avi", generic));
                    Assert.Empty(opened);
                    query.SetValue(wizard, null);

                    // The next progress reports open it once; with no search running the wizard ends.
                    Raise(wizard, "QueryNextFromQueue");
                    Raise(wizard, "QueryNextFromQueue");
                    Assert.Equal(new[] { "camera.avi" }, opened);
                    Assert.Empty(messages);
                }
            }
            finally
            {
                UserMessage.ShowMessage -= onMessage;
            }
        }
    }
}
