namespace Welteria.Export
{
    /// <summary>
    /// What an exporter reports besides progress: a new message to read, a changed status text,
    /// and the end of an operation (complete, failed, closed).
    /// </summary>
    public enum ExportEventType
    {
        Message,
        MessageChanged,
        OperationComplete,
        OperationFailed,
        OperationClosed
    }

    public delegate void ExportEventHandler(ExportEventType eventType);
}
