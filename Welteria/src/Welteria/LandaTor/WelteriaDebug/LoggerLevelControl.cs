/*
 * A tool window that lets the user pick a LogLevel with a slider and set the logger's tag filter
 * from a text box. Slider positions map by index to the values in the order Enum.GetValues returns
 * them. Moving the slider, or setting LogLevel in code, updates the label and raises
 * LogLevelChanged.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace Welteria.LandaTor.WelteriaDebug {
    internal partial class LoggerLevelControl : Form {
        private Array logLevelValues;

        public LoggerLevelControl() {
            logLevelValues = Enum.GetValues(typeof(LogLevel));

            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e) {
            trackBarLogLevel.Minimum = 0;
            // The range is set at load time, so it matches the number of LogLevel values. For
            // example, five levels give positions 0 to 4.
            trackBarLogLevel.Maximum = logLevelValues.Length - 1;

            base.OnLoad(e);
        }

        private void trackBarLogLevel_Scroll(object sender, EventArgs e) {
            label.Text = this.LogLevel.ToString();
            OnLogLevelChanged(this.LogLevel);
        }

        public event EventHandler<EventArgs<LogLevel>> LogLevelChanged;
        public LogLevel LogLevel {
            get {
                return (LogLevel)logLevelValues.GetValue(trackBarLogLevel.Value);
            }
            // The setter calls the scroll handler directly, because setting Value in code does not
            // raise Scroll; the label and LogLevelChanged still update. A value not found in the
            // enum leaves the slider unchanged.
            set {
                for (int i = 0; i < logLevelValues.Length; i++) {
                    if ((LogLevel)logLevelValues.GetValue(i) == value) {
                        trackBarLogLevel.Value = i;
                        trackBarLogLevel_Scroll(this, EventArgs.Empty);
                        break;
                    }
                }
            }
        }

        protected virtual void OnLogLevelChanged(LogLevel level) {
            if (LogLevelChanged != null) {
                LogLevelChanged(this, new EventArgs<LogLevel>(level));
            }
        }

        private void textBoxTags_TextChanged(object sender, EventArgs e) {
            // Each text change passes the whole box contents to the logger's tag filter.
            Logger.TagFilter.Set(textBoxTags.Text);
        }
    }
}
