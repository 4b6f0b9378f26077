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
                // The messages, then the Idle event that Application.Run raises when they are done.
                Application.DoEvents();
                Application.RaiseIdle(EventArgs.Empty);
                Thread.Sleep(10);
            }
            Application.DoEvents();
            Assert.True(condition());
        }

        /// <summary>
        /// Calls the target's method of that name, public or not, as the control would on a
        /// user's action.
        /// </summary>
        public static void Raise(object target, string method, params object[] args)
        {
            MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            m.Invoke(target, args);
        }

        /// <summary>
        /// The value of the target's non-public field of that name.
        /// </summary>
        public static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>
        /// Lets the slider go at a track position, as a user drag or key press ends.
        /// </summary>
        public static void UserMovesTo(TrackBar slider, int value)
        {
            slider.Value = value;
            Raise(slider, "OnScroll", EventArgs.Empty);
        }

        /// <summary>
        /// The first item of the window's menu bar, a menu or an item on one, whose caption starts so.
        /// </summary>
        public static ToolStripMenuItem MenuItem(Control root, string caption)
        {
            MenuStrip menu = All(root).OfType<MenuStrip>().Single();
            return menu.Items.OfType<ToolStripMenuItem>().SelectMany(m => new[] { m }.Concat(m.DropDownItems.OfType<ToolStripMenuItem>()))
                .First(i => i.Text.StartsWith(caption));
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
            get { return Ui.All(window).OfType<VideoSampleControl>().Where(c => c.Visible).OrderBy(c => c.Stream.Number).ToArray(); }
        }

        /// <summary>
        /// The window's menu bar item, a menu or an item on one, whose caption starts so.
        /// </summary>
        protected ToolStripMenuItem MenuItem(string caption)
        {
            return Ui.MenuItem(window, caption);
        }

        /// <summary>
        /// Opens the file in the window and waits until it shows this many cameras, each with a frame.
        /// </summary>
        protected void Load(string path, int cameras)
        {
            window.LoadFile(path, DecoderInfo.Unknown.Name);
            Ui.WaitFor(() => Cameras.Length == cameras && Cameras.All(c => c.GetSample() != null));
        }

        /// <summary>
        /// Goes to the fixture recording's time this many milliseconds after its start through the
        /// Go to time dialog (Ctrl+G), and waits until the window's clock is there.
        /// </summary>
        protected void GoTo(long milliseconds)
        {
            Ui.WhenDialogsShow(dialog =>
            {
                Ui.All(dialog).OfType<DateTimePicker>().Single().Value = new DateTime(RecordingFixture.Ms(milliseconds));
                dialog.AcceptButton.PerformClick();
                return true;
            });
            PressKeys(Keys.Control | Keys.G);
            Ui.WaitFor(() => Model.CurrentClockTime.PlaybackTime == RecordingFixture.Ms(milliseconds));
        }

        protected void PressKeys(Keys keys)
        {
            Message message = new Message();
            typeof(LandaTorView).GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(window.LandaTorView, new object[] { message, keys });
        }
    }
}
