/*
 * Drives the viewer's menus, dialogs and report paths end to end through a real window built by
 * WindowHarness, and checks what reaches the user messages, the logger, files on disk, or a report
 * server process started by the test. Tests swap LandaTorConfig.Current through UseSettings or
 * UseShippedSettings. Dispose restores the config object captured at construction, kills any
 * server and deletes the per-test temporary folder. Handlers for modal dialogs are registered with
 * WhenDialogShows before the action that opens them, because a click that opens a modal dialog
 * returns only after the dialog closes. The tests change process-wide state such as the config,
 * product identity, logger and message handler, and the xUnit collection keeps them from running
 * alongside the other tests in that collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EvmeMex;
using Welteria;
using Welteria.CCTVModel;
using Welteria.LandaTor;
using Welteria.LandaTor.Config;
using Xunit;
using static Viewer.Tests.RecordingFixture;
using static Viewer.Tests.Ui;

namespace Viewer.Tests
{
    /// <summary>
    /// The Help, Debug and Footpedal menus, the toolbar alert, the crash report dialog and the
    /// load-failure report, driven through the window under Xvfb. Reports go to the report server
    /// stand-in (stubs/FogBugzServer), started here on a free port, or to a mail pickup folder.
    /// </summary>
    [Collection("ViewerCoreGlobals")]
    public class ReportsAndMenusTests : WindowHarness, IClassFixture<RecordingFixture>
    {
        /// <summary>
        /// Captured before any test replaces LandaTorConfig.Current, so Dispose can put the same
        /// object back. Changes made to that object itself, such as the LogFilePath the harness
        /// sets, are not undone.
        /// </summary>
        readonly LandaTorConfig configBefore = LandaTorConfig.Current;
        /// <summary>
        /// Named with a GUID because xUnit builds a new instance for each test, so every test gets
        /// its own folder for settings, logs and reports.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "ReportsAndMenusTests-" + Guid.NewGuid());
        /// <summary>
        /// Set only by StartReportServer and left null when a test starts no server, which is why
        /// Dispose checks it.
        /// </summary>
        Process server;

        public ReportsAndMenusTests(RecordingFixture recording)
            : base(recording, LandaTorView.UIFlags.DebugMenu)
        {
            Directory.CreateDirectory(folder);
        }

        public override void Dispose()
        {
            // The window is closed while the test's settings are still in force, and the config is
            // put back only afterwards.
            base.Dispose();
            LandaTorConfig.Current = configBefore;
            if (server != null)
            {
                // WaitForExit follows Kill so the process has ended before the folder it writes
                // its reports to is deleted.
                server.Kill();
                server.WaitForExit();
            }
            Directory.Delete(folder, true);
        }

        static Form OpenForm(string typeName)
        {
            // Matches on the type's simple name, so the form's type need not be reachable from
            // here. Returns null when no such form is open, and the first match when several are
            // open.
            return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == typeName);
        }

        /// <summary>
        /// Handles the first modal form that matches, once it shows.
        /// </summary>
        static void WhenDialogShows(Func<Form, bool> match, Action<Form> handle)
        {
            // The single step returns false for a dialog that does not match, so the timer keeps
            // looking on later ticks. The handler runs at most once.
            WhenDialogsShow(dialog =>
            {
                if (!match(dialog))
                    return false;
                handle(dialog);
                return true;
            });
        }

        /// <summary>
        /// The viewer's settings as read from an app.config section holding these attributes.
        /// </summary>
        void UseSettings(string attributes)
        {
            // Each call overwrites the same file, so only the attributes of the latest call are in
            // the section that is read back.
            string file = Path.Combine(folder, "settings.config");
            ConfigFiles.WriteLandaTorSection(file, attributes);
            LandaTorConfig.Current = ConfigFiles.ReadSection(file, "LandaTor");
            // The new config object gets the event log path the harness gave the original one.
            // Tests that need another path set it after this call.
            LandaTorConfig.Current.LogFilePath = Path.Combine(recording.Folder, "events.csv");
        }

        /// <summary>
        /// The viewer's settings as shipped (LandaTor.exe.config).
        /// </summary>
        void UseShippedSettings()
        {
            // Reads the config file next to the assembly that defines LandaTorConfig, using the
            // section named after the current product, which the harness has set to the default
            // product.
            LandaTorConfig.Current = ConfigFiles.ReadSection(typeof(LandaTorConfig).Assembly.Location + ".config", ProductIdentity.Current.Name);
            LandaTorConfig.Current.LogFilePath = Path.Combine(recording.Folder, "events.csv");
        }

        /// <summary>
        /// Starts the report server stand-in on a free port; its reports go to the folder given.
        /// </summary>
        string StartReportServer(string reports)
        {
            // Port 0 lets the operating system choose a free port. The listener is stopped at once
            // so that the server process can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string exe = Path.Combine(Path.GetDirectoryName(typeof(ReportsAndMenusTests).Assembly.Location), "FogBugzServer.exe");
            // Runs the server under mono with the port and the reports folder as arguments. The
            // folder is quoted so paths with spaces survive. Standard output is redirected so its
            // first line can be read.
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " \"" + reports + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server prints its first line, so the requests the test sends later
            // find it listening.
            Assert.StartsWith("Listening on", server.StandardOutput.ReadLine());
            return "http://localhost:" + port + "/scoutSubmit.asp";
        }

        [Fact]
        public void AboutShowsTheNodeCode()
        {
            string nodeCode = null;
            // Registered before the click, because the About item shows the splash form modally
            // and PerformClick returns only once the form is closed.
            WhenDialogShows(f => f.GetType().Name == "SplashForm", dialog =>
            {
                nodeCode = All(dialog).OfType<TextBox>().Single(t => t.Name == "textBoxNodeCode").Text;
                All(dialog).OfType<Button>().Single(b => b.Text == "Ok").PerformClick();
            });
            MenuItem("&About").PerformClick();

            // The text shown must equal the node code computed directly by the licence manager.
            Assert.Equal(LicenseManager.GetNodeCode(), nodeCode);
        }

        [Fact]
        public void LicenceActivationIsRefusedWithoutTheLicenceLibrary()
        {
            // The activation prompt opens from inside the splash form's own loop, so its handler
            // is registered within the splash step, before the link click that opens it. The
            // splash is closed after that click returns.
            WhenDialogShows(f => f.GetType().Name == "SplashForm", splash =>
            {
                WhenDialogShows(f => f.Text == "Activate a licence", ask =>
                {
                    All(ask).OfType<TextBox>().Single().Text = "AAAA-BBBB-CCCC";
                    All(ask).OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                });
                LinkLabel activate = All(splash).OfType<LinkLabel>().Single(l => l.Name == "linkLabelActivate");
                // Calls OnLinkClicked through reflection, as a click on the link would.
                Raise(activate, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(null));
                splash.Close();
            });
            MenuItem("&License").PerformClick();

            // Both messages were captured by the harness's message handler rather than shown.
            Assert.Contains("\"filechck.dll\" missing.", messages);
            Assert.Contains(messages, m => m.Contains("could not be activated"));
            Assert.False(LicenseManager.IsLicensed);
            // With no licence activated, the licence lookup falls back to the default licence
            // object itself.
            Assert.Same(LicenseManager.DefaultLicense, LicenseManager.LookForNalpeironLicenses(ProductIdentity.Current, null));
        }

        [Fact]
        public void TheDecoderListListsTheEnginesPlugIn()
        {
            // Present only because the harness was built with UIFlags.DebugMenu.
            Assert.True(MenuItem("&Debug").Available);

            MenuItem("Decoder &list").PerformClick();

            Form list = OpenForm("DecoderInfoForm");
            // A DecoderCollection built with null arguments is expected to hold exactly one
            // decoder; Single throws otherwise. The form lists it with the index prefix "000: ".
            string plugIn = new DecoderCollection(null, null, null).Decoders.Single().Name;
            Assert.Contains("000: " + plugIn, All(list).OfType<TextBox>().Single().Text);
            list.Close();
        }

        [Fact]
        public void ChangingTheLogLevelTakesEffect()
        {
            // The logger level and event are global, so both are restored in the finally block
            // even if an assertion fails.
            LogLevel before = Logger.MaximumLevel;
            var logged = new List<string>();
            Logger.MessageEventHandler handler = (level, message) => { lock (logged) logged.Add(message); };
            Logger.Message += handler;
            try
            {
                MenuItem("Set log&ging level").PerformClick();
                Form control = OpenForm("LoggerLevelControl");
                TrackBar slider = All(control).OfType<TrackBar>().Single();
                // The slider position is the index of LogLevel.Error in Enum.GetValues, which
                // orders the values by their numeric value.
                UserMovesTo(slider, Array.IndexOf(Enum.GetValues(typeof(LogLevel)), LogLevel.Error));
                control.Close();

                Assert.Equal(LogLevel.Error, Logger.MaximumLevel);
                Logger.WriteLine(LogLevel.Debug, "ReportsAndMenusTests debug line");
                Logger.WriteLine(LogLevel.Error, "ReportsAndMenusTests error line");
                // With the maximum level at Error, the Debug line is filtered out before it
                // reaches the event and the Error line passes.
                Assert.DoesNotContain("ReportsAndMenusTests debug line", logged);
                Assert.Contains("ReportsAndMenusTests error line", logged);
            }
            finally
            {
                Logger.Message -= handler;
                Logger.MaximumLevel = before;
            }
        }

        [Fact]
        public void ACrashReportSentByHttpReachesTheReportServer()
        {
            string reports = Path.Combine(folder, "reports");
            // The crash report is posted to the URL of the server just started, and the server
            // writes each report it receives as a file in the reports folder.
            UseSettings("ErrorSubmitURL=\"" + StartReportServer(reports) + "\"");
            // A crash before start-up has chosen the product is reported as the default product's.
            ProductIdentity.Current = null;
            string answer = null;
            // The upload dialog is shown modelessly with Show, so the test goes on to fill it in.
            // The confirmation box is modal and is answered by the timer while the Report Error
            // click is still running.
            using (var dialog = new ErrorUploadDialog(new ExceptionReporter(new InvalidOperationException("decoder crashed")), Model))
            {
                dialog.Show(parent);
                All(dialog).OfType<TextBox>().Single(t => t.Name == "textBoxUser").Text = "I pressed play";
                WhenDialogShows(f => f.Text == "Error Report Submitted", box =>
                {
                    answer = box.Text;
                    box.Close();
                });
                All(dialog).OfType<Button>().Single(b => b.Text == "Report Error").PerformClick();
            }

            Assert.NotNull(answer);
            // Exactly one report file must exist; Single throws on none or several.
            string report = File.ReadAllText(Directory.GetFiles(reports).Single());
            Assert.Contains("Description: Message: decoder crashed", report);
            Assert.Contains("Product: " + ProductIdentity.Default.Name + " " + ProductIdentity.Default.Version, report);
            Assert.Contains("Extra: I pressed play", report);
            Assert.Contains("Email: support@vendor.example", report);
        }

        [Fact]
        public void ACrashInsideADialogClosesItAndEndsTheProgramFromTheMainLoop()
        {
            UseSettings("ReportErrors=\"False\"");
            // Set for this test only and cleared in the finally block, so the global does not
            // outlive this window.
            LandaTorApplication.LandaTorForm = window;
            var crashed = new Form();
            bool crashedOnce = false, dialogEnded = false, endedAfterTheDialog = false;
            CloseReason reason = CloseReason.None;
            // Records the close reason and whether the dialog had already returned at the moment
            // the parent began closing.
            parent.FormClosing += (s, e) => { reason = e.CloseReason; endedAfterTheDialog = dialogEnded; };
            // The handler runs from the dialog's own message loop, as for an error in its painting.
            crashed.Paint += (s, e) =>
            {
                // Paint can be raised many times, so the flag limits the crash to the first one.
                if (crashedOnce)
                    return;
                crashedOnce = true;
                // Calls the application's private thread-exception handler through reflection,
                // with the arguments Application.ThreadException would pass.
                typeof(LandaTorApplication).GetMethod("Application_ThreadException", BindingFlags.Static | BindingFlags.NonPublic)
                    .Invoke(null, new object[] { null, new ThreadExceptionEventArgs(new InvalidOperationException("tile painted")) });
            };
            try
            {
                // ShowDialog returns only after the handler has closed the dialog. dialogEnded is
                // set after that, so endedAfterTheDialog is true only if the parent closed once
                // the dialog's loop had ended.
                crashed.ShowDialog(parent);
                dialogEnded = true;
                // ApplicationExitCall is the reason forms get when Application.Exit closes them.
                WaitFor(() => reason == CloseReason.ApplicationExitCall);
            }
            finally
            {
                LandaTorApplication.LandaTorForm = null;
            }
            Assert.True(endedAfterTheDialog);
        }

        [Fact]
        public void AUserGuideThatCannotBeOpenedIsNamedToTheUser()
        {
            // A relative file name that does not exist. The message is expected to name it joined
            // to the program's base directory.
            UseSettings("HelpUrl=\"missing guide.chm\"");

            MenuItem("&User guide").PerformClick();

            Assert.Contains(messages, m => m.StartsWith("Could not open " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "missing guide.chm")));
        }

        [Fact]
        public void ClearLogFilesKeepsTheOpenErrorAndAuditLogs()
        {
            // The audit log is opened, in the log folder, by its first entry.
            FieldInfo instance = typeof(UserEventLogger).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic);
            // Clears the private singleton so the next LogMessage creates a logger in this test's
            // folder. It is cleared again in finally so later tests do not reuse a logger that
            // points into a deleted folder.
            instance.SetValue(null, null);
            UseSettings("AppErrorLog=\"" + Path.Combine(folder, "errorlog.txt") + "\"");
            // Set after UseSettings, which would otherwise point the event log at the recording
            // folder.
            LandaTorConfig.Current.LogFilePath = Path.Combine(folder, "events.csv");
            File.WriteAllText(Path.Combine(folder, "errorlog.txt"), "");
            // An ordinary log file in the same folder, which the menu command is expected to
            // delete.
            File.WriteAllText(Path.Combine(folder, "old.log"), "");
            UserEventLogger.LogMessage("before clearing");
            // Answers Yes to the confirmation question the menu command asks.
            UserMessageEventHandler yes = m => DialogResult.Yes;
            UserMessage.ShowMessage += yes;
            try
            {
                MenuItem("Clear Log Files").PerformClick();
                // Logging after the clear shows that the audit log file is still there and still
                // writable.
                UserEventLogger.LogMessage("after clearing");

                Assert.False(File.Exists(Path.Combine(folder, "old.log")));
                Assert.True(File.Exists(Path.Combine(folder, "errorlog.txt")));
                Assert.Contains("after clearing", File.ReadAllText(Path.Combine(folder, "events.csv")));
            }
            finally
            {
                UserMessage.ShowMessage -= yes;
                instance.SetValue(null, null);
            }
        }

        [Fact]
        public void SendLogFilesPostsTheLogsToTheReportServer()
        {
            string reports = Path.Combine(folder, "reports");
            string errorLog = Path.Combine(folder, "errorlog.txt");
            File.WriteAllText(errorLog, "2026-01-02 03:04:05.000 Error decoder stalled" + Environment.NewLine);
            // Both attributes go into one section, because each UseSettings call replaces the
            // whole settings file.
            UseSettings("LoadFailureURL=\"" + StartReportServer(reports) + "\" AppErrorLog=\"" + errorLog + "\"");

            MenuItem("Send Log Files").PerformClick();

            // The server fills the file after creating it, so the wait is for the log text too.
            WaitFor(() => Directory.Exists(reports) && Directory.GetFiles(reports).Length == 1 &&
                          File.ReadAllText(Directory.GetFiles(reports)[0]).Contains("Error decoder stalled"));
            string report = File.ReadAllText(Directory.GetFiles(reports).Single());
            // The report gives each log its own header line built from the log's full path.
            Assert.Contains("**** " + errorLog + " ****", report);
            Assert.Contains("Error decoder stalled", report);
        }

        [Fact]
        public void ALoadFailureReportByMailLandsInThePickupFolder()
        {
            string pickup = Path.Combine(folder, "mail");
            Directory.CreateDirectory(pickup);
            string failed = Path.Combine(folder, "failed");
            Directory.CreateDirectory(failed);
            string notVideo = Path.Combine(failed, "notes.txt");
            // A text file, so loading it fails and the window opens its load-failure report form.
            File.WriteAllText(notVideo, "not a recording");
            // Sends the report by mail into the pickup folder instead of over HTTP, with ffmpeg as
            // the probe tool and a configured recipient.
            UseSettings("LoadFailureUseEmail=\"true\" LoadFailureMailPickupFolder=\"" + pickup + "\" FileScanProbeTool=\"ffmpeg\" " +
                        "LoadFailureRecipientAddress=\"reports@vendor.example\"");

            window.LoadFile(notVideo, DecoderInfo.Unknown.Name);

            // The form is open once LoadFile returns, so it is shown modelessly and owned by the
            // parent form.
            Form form = Application.OpenForms.OfType<LoadFailureReportForm>().Single(f => f.Owner == parent);
            All(form).OfType<TextBox>().Single(t => t.Name == "textBoxEmail").Text = "user@example.org";
            // The mail is written only after the scan, hence the wait for the single file in the
            // pickup folder.
            All(form).OfType<Button>().Single(b => b.Text == "Send after scan").PerformClick();
            WaitFor(() => Directory.GetFiles(pickup).Length == 1);
            string mail = File.ReadAllText(Directory.GetFiles(pickup).Single());
            Assert.Contains("To: reports@vendor.example", mail);
            Assert.Contains("Failed to load " + notVideo, mail);
            Assert.Contains("Probe " + notVideo, mail);
            Assert.Contains("user@example.org", mail);
            form.Close();
        }

        [Fact]
        public void TheLoadFailureScanOutlastsAVerboseProbeAndTheClosedFormIgnoresItsTask()
        {
            // A probe tool that writes more diagnostics than a pipe holds before its answer.
            string tool = Path.Combine(folder, "probe.sh");
            // Writes 70000 'x' characters to standard error, more than a 64 KiB pipe buffer holds,
            // and only then echoes the second argument on standard output.
            File.WriteAllText(tool, "#!/bin/sh\nhead -c 70000 /dev/zero | tr '\\0' x >&2\necho probed \"$2\"\n");
            Process.Start("chmod", "+x \"" + tool + "\"").WaitForExit();
            string failed = Path.Combine(folder, "failed");
            Directory.CreateDirectory(failed);
            string notVideo = Path.Combine(failed, "notes.txt");
            File.WriteAllText(notVideo, "not a recording");
            UseSettings("FileScanProbeTool=\"" + tool + "\"");

            window.LoadFile(notVideo, DecoderInfo.Unknown.Name);

            Form form = Application.OpenForms.OfType<LoadFailureReportForm>().Single(f => f.Owner == parent);
            TextBox report = All(form).OfType<TextBox>().Single(t => t.Name == "textBoxError");
            // The probe's answer reaching the report box shows that the scan finished despite the
            // long stream of diagnostics.
            WaitFor(() => report.Text.Contains("probed " + notVideo));
            object task = Field(form, "loadFailureReportTask");
            form.Close();
            // Raises the task's partial-result event after the form is closed, as a late result
            // would. The test passes if nothing throws.
            Raise(task, "OnPartialResultAvailable");
        }

        class Pedal : UsbLibrary.HIDDevice
        {
            /// <summary>
            /// Only sets the report length; no device is opened.
            /// </summary>
            public Pedal(int outputReportLength) { OutputReportLength = outputReportLength; }
        }

        [Fact]
        public void TheFootPedalOutputReportTakesDataShorterThanTheReport()
        {
            // The output report is built for a report length of 5 bytes.
            var report = new UsbLibrary.SpecifiedOutputReport(new Pedal(5));

            // Three bytes go into the five-byte report, and the last two buffer bytes stay zero.
            Assert.True(report.SendData(new byte[] { 0, 1, 2 }));
            Assert.Equal(new byte[] { 0, 1, 2, 0, 0 }, report.Buffer);
        }

        class SendingTask : Welteria.LandaTor.MVC.Controller.IBackgroundTask
        {
            public event EventHandler<EventArgs<TaskResult>> Completed;
            public event EventHandler<EventArgs<string>> Message;
            public event EventHandler<EventArgs<double>> ProgressChanged { add { } remove { } }
            public TaskResult Result { get { return null; } }
            public void BeginAsync() { }
            public void CancelAsync() { }
            /// <summary>
            /// Both methods raise their events on the calling thread, so the notification's
            /// handlers have run when they return.
            /// </summary>
            public void Tell(string text) { Message(this, new EventArgs<string>(text)); }
            public void Complete() { Completed(this, new EventArgs<TaskResult>(TaskResult.Succeeded("sent"))); }
        }

        [Fact]
        public void TheTrayNotificationOfABackgroundTaskTakesALongMessageAndARepeatedShow()
        {
            var task = new SendingTask();
            var notification = new Welteria.LandaTor.WelteriaDebug.BackgroundTaskNotificationUI(task);
            notification.Show("Sending log files");
            // Showing the same text a second time must not fail or add another icon.
            notification.Show("Sending log files");

            string progress = "Sending log files to the report server: 3 of 4 files are sent so far";
            task.Tell(progress);
            // The progress text is longer than 63 characters, so the icon keeps only its first 63.
            Assert.Equal(progress.Substring(0, 63), ((NotifyIcon)Field(notification, "taskIcon")).Text);
            task.Complete();

            // Completing the task removes the icon, leaving the field null.
            Assert.Null(Field(notification, "taskIcon"));
        }

        [Fact]
        public void FootPedalPlayDrivesPlaybackAndReleaseGoesBackTheConfiguredSeconds()
        {
            UseShippedSettings();
            window.LoadFile(recording.Path2Cameras, DecoderInfo.Unknown.Name);
            WaitFor(() => Model.LoadState == LoadState.Loaded && Model.CurrentClockTime.PlaybackTime == RecordingFixture.Start);
            // Reaches the USB device object through the fields controller, footPedal and usb, to
            // raise its events directly.
            object usb = Field(Field(Field(window.LandaTorView, "controller"), "footPedal"), "usb");
            // A fresh configuration object sees the value the dialog saved, so the setting is
            // shared storage and is restored in finally.
            var configuration = new Welteria.LandaTor.FootPedal.FootPedalConfiguration();
            int rewindBefore = configuration.RewindSeconds;
            try
            {
                // Raising device arrival is what makes the Footpedal menu appear.
                Raise(usb, "RaiseSpecifiedDeviceArrived");
                WaitFor(() => MenuItem("Foot&pedal").Available);
                WhenDialogShows(f => f.Text == "Configure footpedal", dialog =>
                {
                    All(dialog).OfType<NumericUpDown>().Single().Value = 1;
                    All(dialog).OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                });
                MenuItem("Configure footpedal").PerformClick();
                Assert.Equal(1, configuration.RewindSeconds);

                // The data { 0, 0x02 } starts playback at speed 1, as the next assertion checks.
                Raise(usb, "RaiseDataReceived", new byte[] { 0, 0x02 });
                Assert.Equal(1.0, Model.PlaybackSpeed);
                WaitFor(() => Model.CurrentClockTime.PlaybackTime >= Ms(1200));
                long released = Model.CurrentClockTime.PlaybackTime;
                Raise(usb, "RaiseDataReceived", new byte[] { 0, 0x00 });

                Assert.Equal(0, Model.PlaybackSpeed);
                // Releasing the pedal halts playback and goes back by the configured second. For
                // example, released at 1.2 s the clock must drop below 0.7 s.
                WaitFor(() => Model.CurrentClockTime.PlaybackTime < released - TimeSpan.TicksPerSecond / 2);
            }
            finally
            {
                configuration.RewindSeconds = rewindBefore;
            }
        }

        [Fact]
        public void TheToolbarAlertTellsTheErrorsLoggedWhilePlaying()
        {
            window.LoadFile(recording.Path2Cameras, DecoderInfo.Unknown.Name);
            WaitFor(() => Model.LoadState == LoadState.Loaded);
            ToolStrip toolStrip = All(window).OfType<ToolStrip>().First(t => !(t is MenuStrip));
            // The alert is found by its tooltip rather than its caption.
            ToolStripItem alert = toolStrip.Items.Cast<ToolStripItem>().First(i => (i.ToolTipText ?? "").StartsWith("There were some problems"));

            Logger.WriteLine(LogLevel.Error, "camera 2 lost its picture");
            // The alert shows only after an error has been logged.
            WaitFor(() => alert.Available);
            alert.PerformClick();

            Assert.Contains(messages, m => m.Contains("camera 2 lost its picture"));
        }
    }
}
