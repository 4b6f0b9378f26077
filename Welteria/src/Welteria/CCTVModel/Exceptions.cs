using System;

namespace Welteria.CCTVModel
{
    /// <summary>
    /// A decoder operation failed. The derived types say how.
    /// </summary>
    public class CCTVModelException : Exception
    {
        public CCTVModelException(string message) : base(message) { }
    }

    /// <summary>The operation was not carried out (aborted, or no answer); it may be tried again.</summary>
    public class OperationNotDoneException : CCTVModelException
    {
        public OperationNotDoneException(string message) : base(message) { }
    }

    /// <summary>A read went back past the first sample of the stream.</summary>
    public class EndOfStreamBeforeStartException : CCTVModelException
    {
        public EndOfStreamBeforeStartException(string message) : base(message) { }
    }

    /// <summary>A read went on past the last sample of the stream.</summary>
    public class EndOfStreamAfterEndException : CCTVModelException
    {
        public EndOfStreamAfterEndException(string message) : base(message) { }
    }

    /// <summary>No sample was found within the search window.</summary>
    public class OperationTimedoutException : CCTVModelException
    {
        public OperationTimedoutException(string message) : base(message) { }
    }

    /// <summary>The decoder, stream or file can no longer be used.</summary>
    public class ObjectFailedException : CCTVModelException
    {
        public ObjectFailedException(string message) : base(message) { }
    }
}
