using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Welteria.CCTVModel;
using Welteria.LandaTor;
using Welteria.LandaTor.Config;
using Xunit;

namespace Viewer.Tests
{
    /// <summary>
    /// What the tests that drive Windows Forms share: walking a control tree, waiting while the
    /// message loop runs, and answering modal dialogs.
    /// </summary>
    static class Ui
    {
        public static IEnumerable<Control> All(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        public static void WaitFor(Func<bool> condition, int seconds = 30)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Application.DoEvents();
            Assert.True(condition());
        }

        /// <summary>
        /// The fixture recording's time this many milliseconds after its start.
        /// </summary>
        public static long Ms(long milliseconds)
        {
            return RecordingFixture.Start + milliseconds * TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Handles the modal dialogs that show from now on, one step each, in order: a step
        /// returns false while its dialog is not ready yet. The steps not taken yet stay in the
        /// queue returned.
        /// </summary>
        public static Queue<Func<Form, bool>> WhenDialogsShow(params Func<Form, bool>[] steps)
        {
            var queue = new Queue<Func<Form, bool>>(steps);
            var timer = new System.Windows.Forms.Timer { Interval = 10 };
            Form handled = null;
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && f != handled);
                if (dialog == null)
                    return;
                if (queue.Peek()(dialog))
                {
                    handled = dialog;
                    queue.Dequeue();
                    if (queue.Count == 0)
                        timer.Stop();
                }
            };
            timer.Start();
            return queue;
        }
    }

    /// <summary>
    /// The main window as the program builds it: a LandaTorForm inside a shown parent form, as the
    /// default product, with every UserMessage answered OK and kept in messages. Dispose puts the
    /// product and the message handler back.
    /// </summary>
    public abstract class WindowHarness : IDisposable
    {
        protected readonly RecordingFixture recording;
        protected readonly List<string> messages = new List<string>();
        protected readonly Form parent = new Form();
        protected readonly LandaTorForm window;
        readonly ProductIdentity identityBefore;
        readonly UserMessageEventHandler onMessage;

        protected WindowHarness(RecordingFixture recording, LandaTorView.UIFlags flags = LandaTorView.UIFlags.None)
        {
            this.recording = recording;
            identityBefore = ProductIdentity.Current;
            ProductIdentity.Current = ProductIdentity.Default;
            LandaTorConfig.Current.LogFilePath = Path.Combine(recording.Folder, "events.csv");
            onMessage = m => { lock (messages) messages.Add(m.Message); return DialogResult.OK; };
            UserMessage.ShowMessage += onMessage;
            window = new LandaTorForm(parent, ProductIdentity.Current, flags, new DecoderCollection(null, null, null));
            parent.Show();
            Application.DoEvents();
        }

        public virtual void Dispose()
        {
            if (!parent.IsDisposed)
                parent.Close();
            Application.DoEvents();
            UserMessage.ShowMessage -= onMessage;
            ProductIdentity.Current = identityBefore;
        }

        protected LandaTorModel Model { get { return window.LandaTorView.Model; } }

        protected VideoSampleControl[] Cameras
        {
            get { return Ui.All(window).OfType<VideoSampleControl>().OrderBy(c => c.Stream.Number).ToArray(); }
        }

        protected void PressKeys(Keys keys)
        {
            Message message = new Message();
            typeof(LandaTorView).GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(window.LandaTorView, new object[] { message, keys });
        }
    }
}
