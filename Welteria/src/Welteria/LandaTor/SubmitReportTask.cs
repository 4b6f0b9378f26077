/*
 * Sends an error report in the background, either as an email or as an HTTP post through
 * BugReport.Submit, and hands the outcome to listeners as a TaskResult. SubmitReportParams carries
 * the addresses, report text and delivery choice. The task passes it as the argument to a
 * BackgroundWorker: DoWork picks the route, and the completion handler stores the result and
 * raises Completed. Exceptions inside DoWork's try block are returned as a failed result rather
 * than thrown.
 */
using System;
using System.Linq;
using System.ComponentModel;
using FogBugz;
using System.Net.Mail;

namespace Welteria.LandaTor {
    class SubmitReportParams {
        public string UserEmailAddress { get; set; }
        public string SubmissionURL { get; set; }
        public string ReportText { get; set; }
        public bool SendViaEmail { get; set; }
        public string SenderAddress { get; set; }
        public string RecipientAddress { get; set; }
        /// <summary>
        /// When set, the mail is written as a file into this folder instead of being sent over the
        /// network.
        /// </summary>
        public string PickupFolder { get; set; }
    }

    class SubmitReportTask : Welteria.LandaTor.MVC.Controller.IBackgroundTask {
        private TaskResult result;
        private BackgroundWorker worker;
        private SubmitReportParams parameters;

        public SubmitReportTask(SubmitReportParams parameters) {
            this.parameters = parameters;
            // Checked before the worker is created, so a null argument leaves no worker behind.
            if (parameters == null) {
                throw new ArgumentNullException("parameters");
            }
            worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.WorkerReportsProgress = false;
            worker.WorkerSupportsCancellation = true;

            result = null;
        }

        /// <summary>
        /// Forwards the TaskResult that DoWork put in e.Result. When the worker was started on a UI
        /// thread, this handler runs back on that thread.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            OnCompleted(e.Result as TaskResult);
        }

        void worker_DoWork(object sender, DoWorkEventArgs e) {
            var param = e.Argument as SubmitReportParams;
            if (param == null) {
                throw new ArgumentNullException("SubmitReportParams");
            }
            try {
                string emailSrc = param.UserEmailAddress;
                // A blank user address is replaced by a fixed fallback address, but only for the
                // HTTP route. The email body appends UserEmailAddress as given.
                if (string.IsNullOrWhiteSpace(emailSrc)) {
                    emailSrc = "support@viewer-vendor.example";
                }

                if (param.SendViaEmail) {
                    using (var message = new System.Net.Mail.MailMessage()) {
                        message.From = new MailAddress(param.SenderAddress);
                        message.To.Add(new MailAddress(param.RecipientAddress));
                        message.Subject = "LandaTor Error Report from";
                        message.Body = param.ReportText + Environment.NewLine + param.UserEmailAddress;
                        using (var smtp = new SmtpClient()) {
                            // With no pickup folder, SmtpClient keeps its default delivery
                            // settings, such as those from the application configuration.
                            if (!string.IsNullOrEmpty(param.PickupFolder)) {
                                smtp.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                                smtp.PickupDirectoryLocation = param.PickupFolder;
                            }
                            smtp.Send(message);
                        }
                    }
                    e.Result = TaskResult.Succeeded("Email message sent");
                } else {
                    //submit http post
                    string response = BugReport.Submit(param.SubmissionURL,
                        "BugzScout",
                        "LandaTor 2.1",
                        "Misc",
                        emailSrc,
                        true,
                        "Thank you for submitting this bug report",
                        param.ReportText,
                        Environment.UserName);
                    // The server's response text becomes the success message.
                    e.Result = TaskResult.Succeeded(response);
                }
            } catch (Exception ex) {
                // Any failure, such as a malformed address or a send or post error, becomes a
                // failed result delivered through Completed.
                e.Result = TaskResult.Failed(ex);
            }
        }

        #region IBackgroundTask Members

        /// <summary>
        /// Passes the parameters given to the constructor as the worker argument. BackgroundWorker
        /// throws InvalidOperationException if this is called while the worker is still busy.
        /// </summary>
        public void BeginAsync() {
            worker.RunWorkerAsync(parameters);
        }

        public void CancelAsync() {
            worker.CancelAsync();
        }

        public event EventHandler<EventArgs<TaskResult>> Completed;
        /// <summary>
        /// The result is stored before Completed is raised, so handlers can already read Result.
        /// </summary>
        protected virtual void OnCompleted(TaskResult taskResult) {
            result = taskResult;
            if (Completed != null) {
                Completed(this, new EventArgs<TaskResult>(taskResult));
            }
        }

        public event EventHandler<EventArgs<string>> Message;

        protected virtual void OnMessage(string message) {
            if (Message != null) {
                Message(this, new EventArgs<string>(message));
            }
        }

        public event EventHandler<EventArgs<double>> ProgressChanged;

        #endregion

        #region IBackgroundTaskMembers
        public TaskResult Result {
            get { return result; }
        }

        #endregion
    }
}
