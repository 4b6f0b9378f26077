/*
 * Shows progress for one ExportTask, run through a BackgroundExportTask that the constructor
 * creates and OnLoad starts. Progress, message and completion events from that task feed an
 * ExportProgressView that fills the form. The view's Cancel button requests cancellation, and its
 * OK button closes the form. On completion the handler unsubscribes, then shows OK or closes on
 * success. Any error is reported through an upload dialog when configured to, and every other
 * outcome closes the form.
 */
using System;
using System.Windows.Forms;

namespace Welteria.LandaTor.Export.UI
{
    public partial class ExportProgressDialog2 : Form
    {
        bool hideWhenComplete = false;
        ExportProgressView exportProgressView;
        BackgroundExportTask backgroundExportTask;
        ExportTask exportTask;
        /// <summary>
        /// Holds the result passed to the Completed handler; ExportTaskResult reads the background
        /// task's Result instead.
        /// </summary>
        TaskResult exportWorkerResult = null;

        public ExportProgressDialog2(ExportTask exportTask, bool hideWhenComplete)
        {
            if (exportTask == null)
            {
                throw new ArgumentNullException("exportTask", "ExportTask instance must not be null.");
            }
            this.exportTask = exportTask;
            this.hideWhenComplete = hideWhenComplete;

            InitializeComponent();

            // The title names the destination's base path, or the device ID when there is no path;
            // with no destination the designer title stays.
            if (exportTask.ExportDefinition != null
                && exportTask.ExportDefinition.Destination != null)
            {
                if (exportTask.ExportDefinition.Destination.WelteriaPath != null)
                {
                    this.Text = "Saving to " + exportTask.ExportDefinition.Destination.WelteriaPath.BasePath;
                }
                else
                {
                    this.Text = "Saving to device " + exportTask.ExportDefinition.Destination.DeviceID;
                }
            }
            
            backgroundExportTask = new BackgroundExportTask(exportTask);
            backgroundExportTask.Completed += new EventHandler<EventArgs<Welteria.LandaTor.TaskResult>>(backgroundExportTask_Completed);
            backgroundExportTask.ProgressChanged += new EventHandler<EventArgs<double>>(backgroundExportTask_ProgressChanged);
            backgroundExportTask.Message += new EventHandler<EventArgs<string>>(backgroundExportTask_Message);


            exportProgressView = new ExportProgressView();
            exportProgressView.Dock = DockStyle.Fill;
            exportProgressView.OkClicked += new EventHandler(exportProgressView_OkClicked);
            exportProgressView.CancelClicked += new EventHandler(exportProgressView_CancelClicked);
            this.Controls.Add(exportProgressView);
        }

        void backgroundExportTask_Message(object sender, EventArgs<string> e)
        {
            SetMessageText(e.Value);            
        }

        void backgroundExportTask_ProgressChanged(object sender, EventArgs<double> e)
        {
            // The value is scaled by 100 and truncated, so 0.425 shows as 42.
            exportProgressView.SetProgressValue((int)(e.Value * 100));
        }

        void backgroundExportTask_Completed(object sender, EventArgs<Welteria.LandaTor.TaskResult> e)
        {
            this.exportWorkerResult = e.Value;
            // Detached first, so no later progress or message event from the task reaches these
            // handlers after completion is handled.
            backgroundExportTask.Completed -= backgroundExportTask_Completed;
            backgroundExportTask.ProgressChanged -= backgroundExportTask_ProgressChanged;
            backgroundExportTask.Message -= backgroundExportTask_Message;
        
            if (exportWorkerResult.TaskStatus == Welteria.LandaTor.TaskStatus.Finished)
            {
                exportProgressView.SetProgressValue(100);
                // With hideWhenComplete, a successful export closes the dialog at once; otherwise
                // the OK button waits for the user.
                if (hideWhenComplete)
                {
                    Close();
                    return;
                }
                ShowOkButton();
            }
            else if ((exportWorkerResult is AggregateTaskResult && (exportWorkerResult as AggregateTaskResult).Error != null)
                     || exportWorkerResult.Error != null)
            {
                // Shown only when error reporting is on in LandaTorConfig. The result's own Error
                // is used when set, and the aggregate's Error otherwise. The dialog closes after
                // the report either way.
                if (Welteria.LandaTor.Config.LandaTorConfig.Current.ReportErrors)
                {
                    if (exportWorkerResult.Error != null)
                    {
                        using (var errorDialog = new Welteria.LandaTor.ErrorUploadDialog(
                                        new ExceptionReporter(exportWorkerResult.Error), 
                                        null,
                                        Welteria.LandaTor.ErrorUploadDialog.ErrorType.NonFatal))
                        {
                            errorDialog.ShowDialog();
                        }

                    }
                    else
                    {
                        using (var errorDialog = new Welteria.LandaTor.ErrorUploadDialog(
                                        new ExceptionReporter((exportWorkerResult as AggregateTaskResult).Error), 
                                        null,
                                        Welteria.LandaTor.ErrorUploadDialog.ErrorType.NonFatal))
                        {
                            errorDialog.ShowDialog();
                        }
                    }
                }
                Close();
            }
            else
            {
                // Any other outcome with no error closes the dialog without a message.
                Close();
            }    
        }
             
       
        void exportProgressView_CancelClicked(object sender, EventArgs e)
        {
            SetMessageText("Cancelling export...");
            // The Cancel button is hidden so cancellation is requested once. The form has no
            // control box, so it stays open until the Completed handler or OK closes it.
            exportProgressView.HideCancelButton();
            backgroundExportTask.CancelAsync();
        }

        void exportProgressView_OkClicked(object sender, EventArgs e)
        {
            Close();
        }

        void SetMessageText(string message)
        {
            exportProgressView.SetMessageText(message);
        }

        void ShowOkButton()
        {
            exportProgressView.ShowOkButton();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The constructor already rejects a null task, so this check always passes. Starting
            // on load keeps the task from running until the form is first shown.
            if (exportTask != null)
            {
                SetMessageText("Starting export...");
                backgroundExportTask.BeginAsync();
            }
        }

        /// <summary>
        /// Reads the background task's own Result, not the value cached by the Completed handler.
        /// </summary>
        public TaskResult ExportTaskResult
        {
            get { return backgroundExportTask.Result; }                  
        }



    }
}
