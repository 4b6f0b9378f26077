using System;

namespace Welteria
{
    /// <summary>
    /// Event data carrying one value.
    /// </summary>
    public class EventArgs<T> : System.EventArgs
    {
        public readonly T Value;

        public EventArgs(T value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// Event data carrying two values.
    /// </summary>
    public class EventArgs<T1, T2> : System.EventArgs
    {
        public readonly T1 Value1;
        public readonly T2 Value2;

        public EventArgs(T1 value1, T2 value2)
        {
            Value1 = value1;
            Value2 = value2;
        }
    }
}
