/*
 * Shows a dialog after a video fails to load, where the user can read the report a
 * LoadFailureReportTask builds, enter an email address, and choose to send the report now, after
 * the background scan, or not at all. The constructor subscribes to the task's status,
 * partial-result and completed events and starts its scan. Each of those handlers first re-queues
 * itself onto the owner's UI thread with BeginInvoke before it touches any control. "Send after
 * scan" hides the form behind a tray icon, and the hiding flag tells OnClosing to leave the task
 * running and attached. The email address is saved to the registry on close and restored from it
 * on open.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Windows;
using Welteria.Registry;
using Welteria.Controls;
using System.Management;

namespace Welteria.LandaTor
{
    public partial class LoadFailureReportForm : Form
    {
        /// <summary>
        /// Set to null in OnClosing once the form detaches, which is why the UI handlers check it
        /// before reading the report.
        /// </summary>
        LoadFailureReportTask loadFailureReportTask;
        Form owner;
        LoadingCircle loadingCircle;
        /// <summary>
        /// Created by the first "Send after scan" click and disposed in OnClosing.
        /// </summary>
        NotifyIcon awaitScanIcon;
        /// <summary>
        /// True while the form is hidden behind the tray icon; OnClosing skips all of its cleanup
        /// while this is set.
        /// </summary>
        bool hiding;
        /// <summary>
        /// False gives the compact layout; buttonMore toggles it.
        /// </summary>
        bool expandedMode;

        public LoadFailureReportForm(Form owner, LoadFailureReportTask loadFailureReportTask, string userEmailFromAD)
        {
            if (loadFailureReportTask == null)
                throw new ArgumentNullException("loadFailureReportTask");

            this.Owner = owner;
            this.loadFailureReportTask = loadFailureReportTask;

            InitializeComponent();
            // Runs after InitializeComponent because it sets Size and buttonMore.Text on
            // designer-created controls; the form starts collapsed.
            UpdateView();

            pictureBoxIcon.Image = SystemIcons.Exclamation.ToBitmap();

            // create circular spinner
            loadingCircle = new LoadingCircle();
            loadingCircle.Dock = DockStyle.Fill;
            loadingCircle.Active = true;
            loadingCircle.Color = SystemColors.InactiveCaption;
            loadingCircle.InnerCircleRadius = 8;
            loadingCircle.NumberSpoke = 12;
            loadingCircle.OuterCircleRadius = 10;
            loadingCircle.RotationSpeed = 100;
            loadingCircle.SpokeThickness = 3;
            panelSpinner.Controls.Add(loadingCircle);

            loadingCircle.Visible = false;
            buttonMore.Enabled = false;

            if (loadFailureReportTask != null)
            {
                buttonMore.Enabled = true;
                loadFailureReportTask.StatusChanged += new EventHandler<EventArgs<LoadFailureReportTask.Status>>(loadFailureReportTask_StatusChanged);
                loadFailureReportTask.PartialResultAvailable += new EventHandler(loadFailureReportTask_PartialResultAvailable);
                loadFailureReportTask.Completed += new EventHandler<EventArgs<TaskResult>>(loadFailureReportTask_Completed);
                // The handlers are attached before BeginAsync so that no status change or partial
                // result raised by the scan is missed.
                loadFailureReportTask.BeginAsync();

                loadingCircle.Visible = true;
            }

            // initialize content
            textBoxError.Text = loadFailureReportTask.FailureReport;

            // restore email address
            textBoxEmail.TextChanged += textBoxEmail_TextChanged;

            Microsoft.Win32.RegistryKey key = LandaTorRegistryKey.UserSuppliedEmail;
            string userSuppliedEmail = (key.GetValue("email")) as string;

            if (!string.IsNullOrEmpty(userSuppliedEmail))
            {
                // TextChanged is already attached, so this assignment also copies the restored
                // address into the task's SenderEmail.
                textBoxEmail.Text = userSuppliedEmail;
            }
            else
            {
                // With no saved address, the directory address goes straight to the task and the
                // box stays empty.
                loadFailureReportTask.SenderEmail = userEmailFromAD;
            }
        }

        void loadFailureReportTask_Completed(object sender, EventArgs<TaskResult> e)
        {
            HandleScanCompleted();
        }

        void textBoxEmail_TextChanged(object sender, EventArgs e)
        {
            loadFailureReportTask.SenderEmail = textBoxEmail.Text;
        }

        void loadFailureReportTask_PartialResultAvailable(object sender, EventArgs e)
        {
            HandlePartialResult();
        }
        
        /// <summary>
        /// Replaces the whole error text with the task's full report, which already holds every
        /// listing appended so far.
        /// </summary>
        void HandlePartialResult()
        {
            // Task events may come from the scan's thread; the call is queued onto the owner's
            // thread and this invocation returns.
            if (Owner.InvokeRequired)
            {
                Owner.BeginInvoke(new Action(HandlePartialResult));
                return;
            }
            if (loadFailureReportTask != null)
                textBoxError.Text = loadFailureReportTask.FailureReport;
        }

        /// <summary>
        /// After the scan, the immediate-send button is hidden and "Send after scan" is relabelled,
        /// because that handler submits at once when the status is Finished or Failed; the final
        /// report now includes the probe result.
        /// </summary>
        void HandleScanCompleted()
        {
            if (Owner.InvokeRequired)
            {
                Owner.BeginInvoke(new Action(HandleScanCompleted));
                return;
            }

            loadingCircle.Visible = false;
            textBoxDetails.Text = @"Detailed scan has completed.";
            buttonSend.Visible = false;
            buttonSendAfterScan.Text = "Send report";

            if (loadFailureReportTask != null)
                textBoxError.Text = loadFailureReportTask.FailureReport;
        }

        void buttonSend_Click(object sender, EventArgs e)
        {
            // Disabling the form blocks further clicks while the scan is cancelled and submission
            // is started; SubmitReport only starts the submit task.
            this.Enabled = false;

            if (!loadFailureReportTask.Finished)
                loadFailureReportTask.CancelAsync();

            loadFailureReportTask.SubmitReport();
            this.Enabled = true;

            // hiding is false here, so OnClosing saves the email and detaches from the task.
            Close();
        }

        /// <summary>
        /// Registry failures are swallowed so a bad email setting never stops the form from
        /// closing. Detaching sets SendWhenComplete to false and cancels the scan, so a scan that
        /// finishes later does not submit a report or update this form.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!hiding)
            {
                // save configurations
                try
                {
                    Microsoft.Win32.RegistryKey key = LandaTorRegistryKey.UserSuppliedEmail;
                    key.SetValue("email", textBoxEmail.Text);
                }
                catch
                { // do nothing
                }

                if (loadFailureReportTask != null)
                {       // dereference load failure report
                    loadFailureReportTask.SendWhenComplete = false;
                    loadFailureReportTask.StatusChanged -= loadFailureReportTask_StatusChanged;
                    loadFailureReportTask.PartialResultAvailable -= loadFailureReportTask_PartialResultAvailable;
                    loadFailureReportTask.Completed -= loadFailureReportTask_Completed;
                    loadFailureReportTask.CancelAsync();
                    loadFailureReportTask = null;
                }

                if (awaitScanIcon != null)
                {   // dispose the notify icon
                    awaitScanIcon.Visible = false;
                    awaitScanIcon.Dispose();
                }
            }

            base.OnClosing(e);
        }
        
        /// <summary>
        /// Flags the task to submit when its scan completes, or submits at once if the status is
        /// already Finished or Failed. The form then hides behind a tray icon whose tooltip tracks
        /// progress, and setting hiding before Hide keeps a later close from cancelling the pending
        /// send. A second click reuses the existing icon.
        /// </summary>
        void buttonSendAfterScan_Click(object sender, EventArgs e)
        {
            loadFailureReportTask.SendWhenComplete = true;
            if (loadFailureReportTask.TaskStatus == LoadFailureReportTask.Status.Finished ||
                loadFailureReportTask.TaskStatus == LoadFailureReportTask.Status.Failed)
            {
                // if we are not scanning, send the message now
                loadFailureReportTask.SubmitReport();
            }

            if (awaitScanIcon == null)
            {
                awaitScanIcon = new NotifyIcon();
                awaitScanIcon.Click += new EventHandler(awaitScanIcon_Click);
                awaitScanIcon.BalloonTipText = GetStatusString(loadFailureReportTask.TaskStatus);
                awaitScanIcon.BalloonTipIcon = ToolTipIcon.Info;
                awaitScanIcon.BalloonTipTitle = "LandaTor Background Task";
                awaitScanIcon.Text = GetStatusString(loadFailureReportTask.TaskStatus);
                awaitScanIcon.Icon = ApplicationResources.CCTVIcon;
                awaitScanIcon.Visible = true;
                // The balloon is shown for 4000 ms.
                awaitScanIcon.ShowBalloonTip(4000);
            }

            hiding = true;
            this.Hide();
        }

        /// <summary>
        /// Toggles the form's visibility and keeps hiding in step with it, so closing while the
        /// form is shown does the normal cleanup.
        /// </summary>
        void awaitScanIcon_Click(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                hiding = true;
                this.Hide();
            }
            else
            {
                hiding = false;
                this.Show();
            }

            return;
        }

        void loadFailureReportTask_StatusChanged(object sender, EventArgs<LoadFailureReportTask.Status> e)
        {
            HandleStatusChanged(e.Value);
        }

        /// <summary>
        /// Acts only once the tray icon exists, that is, after "Send after scan". Scanning and
        /// Submitting only update the icon text. Idle and Finished hide the icon, which is kept
        /// until OnClosing disposes it. Failed shows an error that includes the submit task's error
        /// message when one was recorded.
        /// </summary>
        void HandleStatusChanged(LoadFailureReportTask.Status status)
        {
            if (Owner.InvokeRequired)
            {
                Owner.BeginInvoke(new Action<LoadFailureReportTask.Status>(HandleStatusChanged), new object[] { status });
                return;
            }

            if (awaitScanIcon != null)
            {
                awaitScanIcon.Text = GetStatusString(status);
                awaitScanIcon.BalloonTipText = awaitScanIcon.Text;

                switch (status)
                {
                    case LoadFailureReportTask.Status.Scanning:
                    case LoadFailureReportTask.Status.Submitting:
                        return;

                    case LoadFailureReportTask.Status.Idle:
                        awaitScanIcon.Visible = false;
                        return;

                    case LoadFailureReportTask.Status.Finished:
                        awaitScanIcon.Visible = false;
                        return;

                    case LoadFailureReportTask.Status.Failed:
                        {
                            // error screen notification
                            string errorMessage = "Error sending report ";
                            if (loadFailureReportTask != null
                                && loadFailureReportTask.Result != null
                                && loadFailureReportTask.Result.Error != null)
                                errorMessage += loadFailureReportTask.Result.Error.Message;

                            UserMessage.Show(errorMessage, "Error: Load failure report could not be submitted",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Any value outside the five known statuses maps to "Unknown".
        /// </summary>
        string GetStatusString(LoadFailureReportTask.Status status)
        {
            switch (status)
            {
                case LoadFailureReportTask.Status.Finished: return "Task has finished";
                case LoadFailureReportTask.Status.Idle: return "Task is idle";
                case LoadFailureReportTask.Status.Scanning: return "Performing background scan";
                case LoadFailureReportTask.Status.Submitting: return "Submitting report";
                case LoadFailureReportTask.Status.Failed: return "Error report submission failed";
                default: return "Unknown";
            }
        }

        /// <summary>
        /// Escape also reaches this handler, because the designer makes this button the form's
        /// CancelButton.
        /// </summary>
        void buttonDontSend_Click(object sender, EventArgs e)
        {
            if (loadFailureReportTask != null)
            {
                loadFailureReportTask.SendWhenComplete = false;
                loadFailureReportTask.CancelAsync();
            }

            Close();
        }

        void buttonMore_Click(object sender, EventArgs e)
        {
            expandedMode = !expandedMode;
            UpdateView();
        }

        /// <summary>
        /// At the collapsed height of 203, the client area ends above panelMoreInfo, which starts
        /// at y 189. The error text and "Send report now" are therefore visible only at the
        /// expanded height of 479.
        /// </summary>
        void UpdateView()
        {
            if (!expandedMode)
            {
                this.Size = new Size(735, 203);
                buttonMore.Text = "More...";
            }
            else
            {
                this.Size = new Size(735, 479);
                buttonMore.Text = "Less...";
            }
        }
    }
}
