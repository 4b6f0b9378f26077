using System;
using System.Collections.Generic;

namespace Welteria.LandaTor
{
    /// <summary>
    /// The outcome of a task: its status, the exception that failed it if any, and a message.
    /// </summary>
    public class TaskResult
    {
        protected TaskResult(TaskStatus taskStatus, Exception error, string message)
        {
            TaskStatus = taskStatus;
            Error = error;
            Message = message;
        }

        public TaskStatus TaskStatus { get; protected set; }

        public Exception Error { get; protected set; }

        public string Message { get; protected set; }

        public static TaskResult Succeeded()
        {
            return new TaskResult(TaskStatus.Success, null, "");
        }

        public static TaskResult Succeeded(string message)
        {
            return new TaskResult(TaskStatus.Success, null, message);
        }

        public static TaskResult Failed()
        {
            return new TaskResult(TaskStatus.Error, null, "");
        }

        public static TaskResult Failed(Exception error)
        {
            // A null exception gives an empty message instead of throwing.
            return new TaskResult(TaskStatus.Error, error, error != null ? error.Message : "");
        }

        public static TaskResult Failed(string message)
        {
            return new TaskResult(TaskStatus.Error, null, message);
        }

        public static TaskResult Failed(Exception error, string message)
        {
            return new TaskResult(TaskStatus.Error, error, message);
        }

        public static TaskResult Cancelled
        {
            // Builds a new instance on every read.
            get { return new TaskResult(TaskStatus.Cancelled, null, ""); }
        }

        public override string ToString()
        {
            // Gives e.g. "Error: timeout", or just "Success" when there is no message.
            return TaskStatus + (String.IsNullOrEmpty(Message) ? "" : ": " + Message);
        }
    }

    /// <summary>
    /// The results of several tasks run one after another: failed if any failed, else cancelled
    /// if any was cancelled, else succeeded. Error is the first error among them.
    /// </summary>
    public class AggregateTaskResult : TaskResult
    {
        public AggregateTaskResult(List<TaskResult> results)
            : base(TaskStatus.Success, null, "")
        {
            List<string> messages = new List<string>();
            foreach (TaskResult result in results)
            {
                if (result.TaskStatus == TaskStatus.Error)
                {
                    // An error outranks everything and is never reset, whatever order the results
                    // come in.
                    TaskStatus = TaskStatus.Error;
                }
                else if (result.TaskStatus == TaskStatus.Cancelled && TaskStatus != TaskStatus.Error)
                {
                    // Only reached while no earlier result was an error, so a later cancel never
                    // hides a failure.
                    TaskStatus = TaskStatus.Cancelled;
                }
                // Keeps the first non-null Error; later exceptions are dropped, though their
                // messages still go into Message.
                if (Error == null)
                {
                    Error = result.Error;
                }
                if (!String.IsNullOrEmpty(result.Message))
                {
                    messages.Add(result.Message);
                }
            }
            // An empty list leaves the base values: Success, no error, empty message. Messages "a"
            // and "b" give "a" and "b" on separate lines.
            Message = String.Join(Environment.NewLine, messages.ToArray());
        }
    }
}
