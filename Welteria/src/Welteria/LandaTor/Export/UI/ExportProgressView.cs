/*
 * Builds a progress panel and reports its two button clicks as the OkClicked and CancelClicked
 * events, each raised with the view as sender. All four setters send their UI change through the
 * private Invoke helper. On the UI thread the change runs at once; from any other thread it is
 * posted with BeginInvoke, so the setter returns before the change shows.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Welteria.LandaTor.Export.UI
{
    /// <summary>
    /// The body of ExportProgressDialog2: a message line, a progress bar from 0 to 100, a Cancel
    /// button and an OK button that appears when the export has finished. The setters may be
    /// called from any thread.
    /// </summary>
    public class ExportProgressView : UserControl
    {
        private Label messageLabel;
        private ProgressBar progressBar;
        private Button okButton;
        private Button cancelButton;

        public ExportProgressView()
        {
            messageLabel = new Label { Location = new Point(12, 12), Size = new Size(500, 40), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            progressBar = new ProgressBar { Location = new Point(12, 60), Size = new Size(500, 23), Minimum = 0, Maximum = 100, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            // OK starts hidden at the spot left of Cancel, and ShowOkButton swaps the two buttons.
            // The right anchor keeps both buttons at the right edge when the view is resized.
            okButton = new Button { Text = "OK", Location = new Point(356, 100), Size = new Size(75, 23), Visible = false, Anchor = AnchorStyles.Top | AnchorStyles.Right };
            cancelButton = new Button { Text = "Cancel", Location = new Point(437, 100), Size = new Size(75, 23), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            okButton.Click += (s, e) => OnOkClicked();
            cancelButton.Click += (s, e) => OnCancelClicked();
            // Sized before the anchored controls are added, so they keep their places when the
            // dialog resizes it.
            Size = new Size(528, 140);
            Controls.AddRange(new Control[] { messageLabel, progressBar, okButton, cancelButton });
        }

        public event EventHandler OkClicked;
        public event EventHandler CancelClicked;

        protected virtual void OnOkClicked()
        {
            // With no handler attached the event field is null, so the check stops a click from
            // throwing.
            if (OkClicked != null)
            {
                OkClicked(this, EventArgs.Empty);
            }
        }

        protected virtual void OnCancelClicked()
        {
            if (CancelClicked != null)
            {
                CancelClicked(this, EventArgs.Empty);
            }
        }

        public void SetProgressValue(int percent)
        {
            // Clamped because ProgressBar.Value throws outside Minimum..Maximum; for example 130
            // becomes 100 and -5 becomes 0.
            Invoke(() => progressBar.Value = Math.Max(0, Math.Min(100, percent)));
        }

        public void SetMessageText(string message)
        {
            Invoke(() => messageLabel.Text = message);
        }

        public void ShowOkButton()
        {
            // Both visibility changes happen in one action, so the buttons swap in the same step.
            Invoke(() => { cancelButton.Visible = false; okButton.Visible = true; });
        }

        public void HideCancelButton()
        {
            Invoke(() => cancelButton.Visible = false);
        }

        /// <summary>
        /// Never blocks the caller, unlike Control.Invoke.
        /// </summary>
        private void Invoke(Action action)
        {
            if (InvokeRequired)
            {
                BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
