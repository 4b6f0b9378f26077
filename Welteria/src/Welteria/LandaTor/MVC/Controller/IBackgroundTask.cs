/*
 * Contract for a background task started and cancelled asynchronously, reporting messages,
 * progress and its outcome through events.
 */
using System;

namespace Welteria.LandaTor.MVC.Controller
{
    public interface IBackgroundTask
    {
        void BeginAsync();

        void CancelAsync();

        event EventHandler<EventArgs<TaskResult>> Completed;

        event EventHandler<EventArgs<string>> Message;

        event EventHandler<EventArgs<double>> ProgressChanged;

        TaskResult Result { get; }
    }
}
