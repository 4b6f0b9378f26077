using System;
using System.Windows.Forms;
using Welteria.LandaTor.MVC.Controller;

namespace Welteria.LandaTor.WelteriaDebug {
    /// <summary>
    /// Simple notification UI for background processes.
    /// </summary>
    public class BackgroundTaskNotificationUI {
        private IBackgroundTask task;
        private NotifyIcon taskIcon;

        public BackgroundTaskNotificationUI(IBackgroundTask task) {
            this.task = task;
        }

        /// <summary>
        /// The icon is created only when none exists, so initialText applies only to a fresh icon.
        /// </summary>
        public void Show(string initialText = "Performing background task") {
            if (taskIcon == null) {
                taskIcon = new NotifyIcon();
                taskIcon.BalloonTipText = initialText;
                taskIcon.BalloonTipIcon = ToolTipIcon.Info;
                taskIcon.BalloonTipTitle = "LandaTor Background Task";
                taskIcon.Text = initialText;
                taskIcon.Icon = ApplicationResources.CCTVIcon;
            }

            // A repeated Show keeps one subscription of each handler.
            task.Completed -= task_Completed;
            task.Message -= task_Message;
            task.Completed += task_Completed;
            task.Message += task_Message;

            // The task is started before the icon is shown; Windows may clamp the 4000 ms balloon
            // time to its own limits.
            task.BeginAsync();
            taskIcon.Visible = true;
            taskIcon.ShowBalloonTip(4000);
        }

        void task_Message(object sender, EventArgs<string> e) {
            if (taskIcon != null) {
                // NotifyIcon.Text accepts at most 63 characters in this framework, so a longer
                // message is cut to that; the balloon text copies it so both show the same message.
                taskIcon.Text = e.Value.Length > 63 ? e.Value.Substring(0, 63) : e.Value;
                taskIcon.BalloonTipText = taskIcon.Text;
            }
        }

        /// <summary>
        /// Hidden before disposal so the icon does not linger in the tray; nulling it lets a later
        /// Show create a new one.
        /// </summary>
        void task_Completed(object sender, EventArgs<TaskResult> e) {
            taskIcon.Visible = false;
            taskIcon.Dispose();
            taskIcon = null;
        }
    }
}
