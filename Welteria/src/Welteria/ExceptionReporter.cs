using System;

namespace Welteria
{
    /// <summary>
    /// The text of an exception for an error report: its message, and its full description with
    /// inner exceptions and stack traces.
    /// </summary>
    public class ExceptionReporter
    {
        public ExceptionReporter(Exception exception)
        {
            if (exception == null)
            {
                Message = "Unknown error";
                StackTrace = "";
                return;
            }
            Message = exception.Message;
            StackTrace = exception.ToString();
        }

        public string Message { get; private set; }

        public string StackTrace { get; private set; }
    }
}
