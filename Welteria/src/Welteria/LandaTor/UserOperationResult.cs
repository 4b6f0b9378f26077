namespace Welteria.LandaTor
{
    /// <summary>
    /// How a user operation ended, as recorded in the user event log. Success and Succeeded are
    /// the same result.
    /// </summary>
    public enum UserOperationResult
    {
        Success = 0,
        Succeeded = Success,
        Warning = 1,
        Failed = 2,
        Cancelled = 3
    }
}
