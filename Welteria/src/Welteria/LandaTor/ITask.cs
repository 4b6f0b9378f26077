using System;

namespace Welteria.LandaTor
{
    /// <summary>
    /// Work run by Begin on the calling thread. It reports messages and progress through its
    /// events; a progress handler returns true to ask it to stop, as Abort does.
    /// </summary>
    public abstract class ITask
    {
        public abstract TaskResult Begin();

        public abstract void Abort();

        public event EventHandler<EventArgs<string>> Message;

        public event TaskProgress ProgressChanged;

        protected virtual void OnMessage(string message)
        {
            if (Message != null)
            {
                Message(this, new EventArgs<string>(message));
            }
        }

        /// <summary>
        /// Returns true when a handler asks to cancel.
        /// </summary>
        protected virtual bool OnProgressChanged(double progress)
        {
            if (ProgressChanged != null)
            {
                return ProgressChanged(progress);
            }
            return false;
        }
    }
}
