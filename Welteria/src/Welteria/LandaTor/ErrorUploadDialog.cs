/*
 * Collects diagnostics about a failure into a read-only report box and lets the user send it with
 * their own description. The constructors all funnel into Init, which builds the report from the
 * exception reporter, environment, license state, command line and optional model, and relabels
 * the dialog for non-fatal errors. The Report Error button copies the report to the clipboard,
 * then submits report text, user text and email synchronously while the form is disabled, and
 * shows the service's response or the failure. AddComments can extend the report after
 * construction, and whatever is in the box at click time is what gets sent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Windows.Forms;


namespace Welteria.LandaTor
{
    /// <summary>
    /// Form invoked when the application has an unrecoverable error and wants
    /// to allow the user to upload a bug report
    /// </summary>
    public partial class ErrorUploadDialog : Form
    {
        ExceptionReporter exceptionReporter;


        public ErrorUploadDialog(ExceptionReporter reporter, LandaTorModel model = null, ErrorType type = ErrorType.Fatal)
            : base()
        {
            Init(reporter, model, type, "Operation");
        }


        /// <summary>
        /// A call passing just a reporter and a model binds here instead of to the
        /// optional-parameter overload, because C# prefers the candidate that needs no default
        /// arguments; both end up as a fatal error for "Operation".
        /// </summary>
        public ErrorUploadDialog(ExceptionReporter reporter, LandaTorModel model)
            : base()
        {
            Init(reporter, model, ErrorType.Fatal, "Operation");
        }


        public ErrorUploadDialog(ExceptionReporter reporter, LandaTorModel model, ErrorType errorType, string operationName)
            : base()
        {
            Init(reporter, model, errorType, operationName);
        }


        private void Init(ExceptionReporter reporter, LandaTorModel model, ErrorType errorType, string operationName)
        {
            // Must run before anything else in Init, since it creates the controls the following
            // lines write to.
            InitializeComponent();
            this.exceptionReporter = reporter;
            this.linkLabelErrorUrl.Text = LandaTor.Config.LandaTorConfig.Current.ErrorUploadURL;
            this.linkLabelErrorUrl.Click += new EventHandler(linkLabelErrorUrl_Click);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Message: " + reporter.Message);
            sb.AppendLine(Environment.NewLine);
            sb.AppendLine("Stack Trace: ");
            sb.AppendLine(reporter.StackTrace);
            sb.AppendLine(Environment.NewLine);
            sb.AppendLine("Product: " + (ProductIdentity.Current ?? ProductIdentity.Default).Name + " " + (ProductIdentity.Current ?? ProductIdentity.Default).Version);
            sb.AppendLine("Username: " + Environment.UserName);
            sb.AppendLine("Machine: " + Environment.MachineName);
            sb.AppendLine("OS: " + Environment.OSVersion.ToString());
            sb.AppendLine("CLR: " + Environment.Version);
            sb.AppendLine("Is Nalpeiron Flag: " + EvmeMex.LicenseManager.CurrentLicense.IsNalpeiron);
            // Built with five zero arguments only to read its license code for the report.
            EvmeMex.Nalpeiron.NalpeironLicenseManager nalpManager = new EvmeMex.Nalpeiron.NalpeironLicenseManager(0, 0, 0, 0, 0);
            sb.AppendLine("NLS Code: " + nalpManager.LicenseCode);
            sb.AppendLine("Node code of License: " + EvmeMex.LicenseManager.CurrentLicense.NodeLockCode);
            sb.AppendLine("Node code of Machine: " + EvmeMex.LicenseManager.GetNodeCode());

            // The first entry is normally the executable path, so a plain launch still yields one
            // line such as "Arg 0: ...".
            string[] args = Environment.GetCommandLineArgs();
            if (args != null && args.Length > 0)
            {
                int ix = 0;
                foreach(string arg in args)
                {
                    sb.AppendLine("Arg " + ix + ": " + arg);
                    ix++;
                }
            }
            sb.AppendLine();

            sb.AppendLine("WelteriaCoreGlobals URL: " + WelteriaCoreGlobals.URL);
            // Model details are optional; without a model the report ends after the globals URL.
            if (model != null)
            {
                sb.AppendLine();
                sb.AppendLine("Load URL: " + model.LoadUrl);
                sb.AppendLine("Load State: " + model.LoadState);
                sb.AppendLine("Decoder Name: " + model.DecoderInfo);
                sb.AppendLine("DisplayMode: " + model.DisplayMode);
                sb.AppendLine("Playback Speed: " + model.PlaybackSpeed);
            }
            this.textBoxError.Text = sb.ToString();

            this.textBoxEmail.Text = "";

            // Fatal errors keep the designer's default heading and resource text; only the
            // non-fatal case replaces them, e.g. operationName "Export" gives the heading "Export
            // Failed".
            if (errorType == ErrorType.NonFatal)
            {
                this.textBoxErrorType.Text = "The operation failed. LandaTor can continue running, but we'd " 
                    +"appreciate it if you submit an error report so we can improve future versions.";
                this.labelErrorType.Text = operationName + " Failed";
            }

        }

        public enum ErrorType
        {
            Fatal,
            NonFatal
        }

        public void AddComments(string comments)
        {
            // Appends to the same box that buttonWebsite_Click submits, so added comments are sent
            // with the report.
            this.textBoxError.Text = this.textBoxError.Text + Environment.NewLine + comments;
        }

        void linkLabelErrorUrl_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(Welteria.LandaTor.Config.LandaTorConfig.Current.ErrorUploadURL);
        }

        void buttonWebsite_Click(object sender, EventArgs e)
        {
            // Clipboard calls need a single-threaded apartment thread; on any other thread the
            // copy is skipped and only logged, and submission still proceeds.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                try
                {
                    // The report is placed on the clipboard before submitting so the user can
                    // paste it into a manual report if submission fails.
                    Clipboard.Clear();
                    Clipboard.SetText(this.textBoxError.Text);
                }
                catch (Exception)
                {
                    Logger.WriteLine(LogLevel.ERROR, "ErrorUploadDialog > Clipboard operation failed");
                }
            }
            else
            {
                Logger.WriteLine(LogLevel.ERROR, "ErrorUploadDialog > CurrentThread apartment state isn't STA. Clipboard not used");
            }

            string response = "";
            try
            {
                string emailAddress = this.textBoxEmail.Text;
                if (string.IsNullOrEmpty(emailAddress))
                {
                    // An empty email box falls back to a fixed address so the submission always
                    // carries one.
                    emailAddress = "support@vendor.example";
                }

                // Submit runs synchronously on the UI thread; disabling the form blocks further
                // clicks and edits until it returns.
                this.Enabled = false;
                response = FogBugz.BugReport.Submit(
                                        Welteria.LandaTor.Config.LandaTorConfig.Current.ErrorSubmitURL,
                                        "BugzScout",
                                        "LandaTor 2.1",
                                        "Misc",
                                        emailAddress,
                                        true,
                                        "Thank you for submitting this bug report",
                                        this.textBoxError.Text,
                                        this.textBoxUser.Text
                                        );
                this.Enabled = true;
                MessageBox.Show(
                    response,
                    "Error Report Submitted", 
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception exc)
            {
                this.Enabled = true;
                // response stays empty if Submit itself threw, so the message then shows only the
                // exception text.
                MessageBox.Show(
                    "There was a problem submitting the error report, please submit a manual report in your web browser."
                    + Environment.NewLine
                    + Environment.NewLine
                    + response
                    + Environment.NewLine
                    + exc.Message, "There was a problem submitting the error report.", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
