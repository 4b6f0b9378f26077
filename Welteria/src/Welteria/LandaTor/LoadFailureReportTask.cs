/*
 * Builds a plain-text load failure report and sends it to the configured destination. The
 * constructor writes the failure message, product, user, machine, runtime, licence and
 * command-line details, the model text and the load task's log into one StringBuilder. BeginAsync
 * then starts a BackgroundFileScan of the load path, and its listings and final probe result are
 * appended to the same builder. SubmitReport passes the text, the sender address and the
 * LandaTorConfig settings to a SubmitReportTask. Status goes from Idle to Scanning, then either to
 * Finished or through Submitting to Finished or Failed, and StatusChanged fires only when the
 * value actually changes.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

using Welteria.LandaTor.MVC.Controller;
using System.IO;

namespace Welteria.LandaTor
{
    using ResultStatus = TaskStatus;

    public class LoadFailureReportTask : IBackgroundTask
    {
        public enum Status
        {
            Idle,
            Scanning,
            Submitting,
            Finished,
            Failed
        }

        const int NalpeironCustomerId = 0;
        const int NalpeironProductId = 0;
        const int NalpeironSecurityA = 0;
        const int NalpeironSecurityB = 0;
        const int NalpeironSecurityC = 0;

        /// <summary>
        /// Written only through the TaskStatus setter, so every change raises StatusChanged.
        /// </summary>
        Status status;
        public event EventHandler<EventArgs<Status>> StatusChanged;

        LoadTask loadTask;
        BackgroundFileScan fileScan;
        /// <summary>
        /// Keeps growing while the scan runs; FailureReport returns whatever it holds at the time
        /// of the call.
        /// </summary>
        StringBuilder errorTextBuilder;

        public LoadFailureReportTask(LoadTask loadTask, string message, string modelString)
        {
            if (loadTask == null)
                throw new ArgumentNullException("loadTask");

            this.TaskStatus = Status.Idle;
            this.loadTask = loadTask;
            // The scan covers the path of the definition that failed to load.
            fileScan = new BackgroundFileScan(loadTask.LoadDefinition.Path);
            fileScan.ListingResultAvailable += new EventHandler(fileScan_PartialResultAvailable);
            fileScan.Completed += new EventHandler(fileScan_Completed);

            errorTextBuilder = new StringBuilder();
            errorTextBuilder.AppendLine("Message: Failed to load " + message);
            // AppendLine(Environment.NewLine) writes two line breaks per call, so together with
            // the next line four empty lines separate the message from the environment block.
            errorTextBuilder.AppendLine(Environment.NewLine);
            errorTextBuilder.AppendLine(Environment.NewLine);
            errorTextBuilder.AppendLine("Product: " + (ProductIdentity.Current ?? ProductIdentity.Default).Name + " " + (ProductIdentity.Current ?? ProductIdentity.Default).Version);
            errorTextBuilder.AppendLine("Username: " + Environment.UserName);
            errorTextBuilder.AppendLine("Machine: " + Environment.MachineName);
            errorTextBuilder.AppendLine("OS: " + Environment.OSVersion.ToString());
            errorTextBuilder.AppendLine("CLR: " + Environment.Version);
            errorTextBuilder.AppendLine("Is Nalpeiron Flag: " + EvmeMex.LicenseManager.CurrentLicense.IsNalpeiron);
            EvmeMex.Nalpeiron.NalpeironLicenseManager nalpManager = new EvmeMex.Nalpeiron.NalpeironLicenseManager(NalpeironCustomerId, NalpeironProductId, NalpeironSecurityA, NalpeironSecurityB, NalpeironSecurityC);
            errorTextBuilder.AppendLine("NLS Code: " + nalpManager.LicenseCode);
            errorTextBuilder.AppendLine("Node code of License: " + EvmeMex.LicenseManager.CurrentLicense.NodeLockCode);
            errorTextBuilder.AppendLine("Node code of Machine: " + EvmeMex.LicenseManager.GetNodeCode());

            string[] args = Environment.GetCommandLineArgs();
            if (args != null && args.Length > 0)
            {
                // Arguments are numbered from 0, and entry 0 is the program's own path, as
                // GetCommandLineArgs returns it.
                int i = 0;
                foreach (string argVal in args)
                {
                    errorTextBuilder.AppendLine("Arg " + i + ": " + argVal);
                    i++;
                }
            }
            errorTextBuilder.AppendLine();

            errorTextBuilder.AppendLine("WelteriaCoreGlobals URL: " + WelteriaCoreGlobals.URL);

            // A null model string adds nothing, not even the blank separator line.
            if (modelString != null)
            {
                errorTextBuilder.AppendLine();
                errorTextBuilder.AppendLine(modelString);
            }

            errorTextBuilder.AppendLine("");
            errorTextBuilder.AppendLine(loadTask.ToString());
            errorTextBuilder.AppendLine(loadTask.LoadLog);
        }

        /// <summary>
        /// The setter is private, so only this class moves the status. Setting the current value
        /// again raises no event.
        /// </summary>
        public Status TaskStatus
        {
            get { return status; }
            private set
            {
                if (status != value)
                {
                    status = value;
                    OnStatusChanged(status);
                }
            }
        }

        protected virtual void OnStatusChanged(Status newStatus)
        {
            if (StatusChanged != null)
                StatusChanged(this, new EventArgs<Status>(newStatus));
        }

        public void BeginAsync()
        {
            // Scanning is raised before the scan starts, so listeners see it before any partial
            // result.
            TaskStatus = Status.Scanning;
            fileScan.Start();
        }

        /// <summary>
        /// Aborts only the file scan; it does not change the status or stop a submission that has
        /// already started.
        /// </summary>
        public void CancelAsync()
        {
            if (!Finished)
                fileScan.Abort();
        }

        public string SenderEmail { get; set; }

        public void SubmitReport()
        {
            // Uses SenderEmail as it is at call time; a null value is passed through unchanged.
            SubmitReport(SenderEmail);
        }

        /// <summary>
        /// The configuration is read afresh on each submission.
        /// </summary>
        private void SubmitReport(string emailAddress)
        {
            TaskStatus = Status.Submitting;
            SubmitReportTask submitReportTask = new SubmitReportTask(new SubmitReportParams
            {
                UserEmailAddress = emailAddress,
                ReportText = errorTextBuilder.ToString(),
                SubmissionURL = Config.LandaTorConfig.Current.LoadFailureURL,
                SendViaEmail = Welteria.LandaTor.Config.LandaTorConfig.Current.LoadFailureUseEmail,
                RecipientAddress = Welteria.LandaTor.Config.LandaTorConfig.Current.LoadFailureRecipientAddress,
                SenderAddress = Welteria.LandaTor.Config.LandaTorConfig.Current.LoadFailureSenderAddress,
                PickupFolder = Welteria.LandaTor.Config.LandaTorConfig.Current.LoadFailureMailPickupFolder
            });

            submitReportTask.Completed += submitReportTask_Completed;
            submitReportTask.BeginAsync();
        }

        void submitReportTask_Completed(object sender, EventArgs<TaskResult> e)
        {
            if (e.Value.TaskStatus != ResultStatus.Succeeded)
            {
                TaskStatus = Status.Failed;
                // The submit task's result, including its Error, replaces Result here; this is
                // where the form's failure message gets its error text. On success Result is left
                // as it was.
                result = (sender as SubmitReportTask).Result;
            }
            else
            {
                TaskStatus = Status.Finished;
            }
        }

        public string FailureReport { get { return errorTextBuilder.ToString(); } }

        public bool SendWhenComplete { get; set; }

        /// <summary>
        /// Tracks only the file scan, not the report submission.
        /// </summary>
        public bool Finished { get { return fileScan.Finished; } }

        void fileScan_PartialResultAvailable(object sender, EventArgs e)
        {
            // Each listing is appended before listeners are told, so a handler that reads
            // FailureReport already sees it.
            errorTextBuilder.AppendLine(fileScan.ListingResult);
            OnPartialResultAvailable();
        }

        public event EventHandler PartialResultAvailable;

        protected virtual void OnPartialResultAvailable()
        {
            if (PartialResultAvailable != null)
                PartialResultAvailable(this, EventArgs.Empty);
        }

        void fileScan_Completed(object sender, EventArgs e)
        {
            errorTextBuilder.AppendLine(fileScan.ProbeResult);

            // A report sent from here leaves the status at Submitting; the submit task's
            // completion sets Finished or Failed.
            if (SendWhenComplete)
                SubmitReport();
            else
                TaskStatus = Status.Finished;
            // Completed is raised for every scan completion, even when a submission has just
            // started, and it sets Result to a success.
            OnCompleted(TaskResult.Succeeded("Done!"));
        }

        public event EventHandler<EventArgs<TaskResult>> Completed;

        protected virtual void OnCompleted(TaskResult taskResult)
        {
            result = taskResult;
            if (Completed != null)
                Completed(this, new EventArgs<TaskResult>(taskResult));
        }

        public event EventHandler<EventArgs<string>> Message;
        public event EventHandler<EventArgs<double>> ProgressChanged;

        /// <summary>
        /// Null until the scan completes or a submission fails.
        /// </summary>
        TaskResult result;
        public TaskResult Result { get { return result; } }
    }
}
