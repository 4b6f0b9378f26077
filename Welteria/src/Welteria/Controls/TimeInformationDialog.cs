/*
 * Builds a fixed-size dialog that lists one sample time's parts as label and value rows, with an
 * OK button that closes it.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Welteria.CCTVModel;

namespace Welteria.Controls
{
    /// <summary>
    /// What is known about one sample's time: its playback (recording) time, the display time the
    /// recorder stamped, the recorder's time-zone and daylight-saving offsets, and the display time
    /// with them applied.
    /// </summary>
    public class TimeInformationDialog : Form
    {
        public TimeInformationDialog(SvSampleTime time)
        {
            ListView list = new ListView();
            list.View = View.Details;
            list.HeaderStyle = ColumnHeaderStyle.None;
            list.FullRowSelect = true;
            list.Columns.Add("", 170);
            list.Columns.Add("", 200);
            list.Dock = DockStyle.Fill;
            list.Items.Add(new ListViewItem(new string[] { "Playback time", time.ToString(TimeBasis.Playback) }));
            // Wrapping DisplayTime in a new time and formatting it on the playback basis shows the
            // stamped value with no offsets applied.
            list.Items.Add(new ListViewItem(new string[] { "Recorded display time", new SvSampleTime(time.DisplayTime).ToString(TimeBasis.Playback) }));
            list.Items.Add(new ListViewItem(new string[] { "Time zone offset", time.HasTimeZoneOffset ? Offset(time.TimezoneOffset) : "Not recorded" }));
            list.Items.Add(new ListViewItem(new string[] { "Daylight saving offset", time.HasDaylightOffset ? Offset(time.DaylightOffset) : "Not recorded" }));
            // The display basis adds the recorded offsets, so this row differs from the raw
            // display time by exactly those offsets.
            list.Items.Add(new ListViewItem(new string[] { "Display time", time.ToString(TimeBasis.Display) }));

            Button buttonOk = new Button();
            buttonOk.Text = "OK";
            // This closes the dialog when it is shown with ShowDialog, and AcceptButton makes
            // Enter do the same.
            buttonOk.DialogResult = DialogResult.OK;
            buttonOk.Dock = DockStyle.Bottom;

            this.Text = "Time Information";
            this.ClientSize = new Size(380, 150);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.AcceptButton = buttonOk;
            // Docking lays out the last-added control first, so the button claims the bottom edge
            // before the list fills the rest.
            this.Controls.Add(list);
            this.Controls.Add(buttonOk);
        }

        private static string Offset(long ticks)
        {
            TimeSpan span = new TimeSpan(ticks);
            // Duration drops the sign and the custom hh:mm format writes none, so the sign is
            // prepended by hand: minus five hours gives -05:00.
            return (ticks < 0 ? "-" : "+") + span.Duration().ToString(@"hh\:mm", CultureInfo.InvariantCulture);
        }
    }
}
