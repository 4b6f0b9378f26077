/*
 * Runs an ExportTask on a BackgroundWorker and re-raises the task's messages, its progress and its
 * final TaskResult as this object's own events. The task's progress callback pushes a whole-number
 * percentage through the worker and returns the worker's CancellationPending flag, which is how
 * CancelAsync reaches the running task. When the worker finishes, the result is stored and the
 * worker is unhooked, disposed and set to null. Only then do Message and Completed fire, so
 * BeginAsync and CancelAsync work only until the run completes.
 */
using System;
using Welteria.Logging;
using System.ComponentModel;

namespace Welteria.LandaTor.Export
{
    public class BackgroundExportTask : Welteria.LandaTor.MVC.Controller.IBackgroundTask, IDisposable
    {
        private ExportTask exportTask;
        private BackgroundWorker exportWorker;

        public BackgroundExportTask(ExportTask exportTask)
        {
            if (exportTask == null)
            {
                throw new ArgumentNullException("exportTask");
            }

            this.exportTask = exportTask;
            // Subscribing before the worker starts means every message and progress report raised
            // during Begin is caught. Messages are forwarded on whichever thread the task raises
            // them.
            this.exportTask.Message += new EventHandler<EventArgs<string>>(exportTask_Message);
            this.exportTask.ProgressChanged += new TaskProgress(exportTask_ProgressChanged);

            this.exportWorker = new BackgroundWorker();
            this.exportWorker.DoWork += new DoWorkEventHandler(exportWorker_DoWork);
            this.exportWorker.ProgressChanged +=new ProgressChangedEventHandler(exportWorker_ProgressChanged);
            this.exportWorker.RunWorkerCompleted +=new RunWorkerCompletedEventHandler(exportWorker_RunWorkerCompleted);
            this.exportWorker.WorkerReportsProgress = true;
            this.exportWorker.WorkerSupportsCancellation = true;

        }

        private void exportTask_Message(object sender, EventArgs<string> e)
        {
            this.OnMessage(e.Value);
        }

        /// <summary>
        /// An exception thrown out of Begin inside DoWork arrives as e.Error and becomes a failed
        /// result; otherwise DoWork's return value is used. DoWork never sets Cancel, so reading
        /// e.Result is allowed even after a cancellation request, and any cancellation shows only
        /// in what the task returns.
        /// </summary>
        void exportWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                this.result = TaskResult.Failed(e.Error);
            }
            else
            {
                this.result = (TaskResult)e.Result;
            }

            this.exportWorker.DoWork -= new DoWorkEventHandler(exportWorker_DoWork);
            this.exportWorker.ProgressChanged -= new ProgressChangedEventHandler(exportWorker_ProgressChanged);
            this.exportWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(exportWorker_RunWorkerCompleted);
            this.exportWorker.Dispose();
            this.exportWorker = null;

            this.OnMessage(this.result.Message);
            this.OnCompleted(this.result);

        }

        private bool exportTask_ProgressChanged(double progress)
        {
            // The fraction is scaled and truncated, so 0.759 is reported as 75.
            // exportWorker_ProgressChanged divides it back, so subscribers see steps of one
            // hundredth.
            this.exportWorker.ReportProgress((int)(progress * 100.0));
            // This is true once CancelAsync has been called, and it is the only way a cancel
            // request gets into the task.
            return this.exportWorker.CancellationPending;
        }

        private void exportWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.OnProgressChanged((double)e.ProgressPercentage / 100.0);
        }
        private void exportWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = this.exportTask.Begin();
        }

        public event EventHandler<EventArgs<string>> Message;
        protected virtual void OnMessage(string message)
        {
            if (this.Message != null)
            {
                this.Message(this, new EventArgs<string>(message));
            }
        }

        public event EventHandler<EventArgs<double>> ProgressChanged;
        protected virtual void OnProgressChanged(double progress)
        {
            if (this.ProgressChanged != null)
            {
                this.ProgressChanged(this, new EventArgs<double>(progress));
            }
        }

        public event EventHandler<EventArgs<TaskResult>> Completed;
        protected virtual void OnCompleted(TaskResult result)
        {
            if (this.Completed != null)
            {
                this.Completed(this, new EventArgs<TaskResult>(result));
            }
        }

        public void BeginAsync()
        {
            this.exportWorker.RunWorkerAsync();
        }

        public void CancelAsync()
        {
            this.exportWorker.CancelAsync();
        }

        TaskResult result;
        public TaskResult Result
        {
            get { return this.result; }
        }

        #region IDisposable implementation

        /// <summary>
        /// Calling this after completion does nothing, since the completion handler has already
        /// disposed and nulled the worker.
        /// </summary>
        public void Dispose()
        {
            if (this.exportWorker != null)
            {
                this.exportWorker.Dispose();
                this.exportWorker = null;
            }
        }

        #endregion
    }
}
