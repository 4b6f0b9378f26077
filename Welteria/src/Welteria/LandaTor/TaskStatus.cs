namespace Welteria.LandaTor
{
    /// <summary>
    /// How a task ended. The success spellings share one value, as do the failure spellings.
    /// </summary>
    public enum TaskStatus
    {
        Success = 0,
        Succeeded = Success,
        Complete = Success,
        Finished = Success,
        Error = 1,
        Failed = Error,
        Cancelled = 2
    }

    /// <summary>
    /// Progress from 0 to 1; a handler returns true to cancel the task.
    /// </summary>
    public delegate bool TaskProgress(double progress);
}
