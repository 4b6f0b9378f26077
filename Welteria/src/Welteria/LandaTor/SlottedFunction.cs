using System;
using System.Threading;

namespace Welteria.LandaTor
{
    /// <summary>
    /// An operation for OperationThread: the function and its arguments, and after it has run
    /// its result (or, when it threw, the exception with Failed set); Complete is signalled then.
    /// </summary>
    public class SlottedFunction
    {
        /// <param name="function">The operation to call.</param>
        /// <param name="sender">Who enslots the operation.</param>
        /// <param name="parameters">The arguments to call it with, or null for none.</param>
        public SlottedFunction(Delegate function, object sender, object[] parameters)
        {
            Function = function;
            Params = parameters;
            Complete = new ManualResetEvent(false);
        }

        public Delegate Function { get; private set; }

        public object[] Params { get; private set; }

        public object Result { get; set; }

        public bool Failed { get; set; }

        public ManualResetEvent Complete { get; private set; }
    }
}
