using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Welteria.LandaTor
{
    /// <summary>
    /// OperationThread provides a thread which is dedicated to handling frequent time-sensitive
    /// critical operations, primarily video playback.  On a modern multi-core system, increased
    /// performance is expected in comparison to calling an operation routine from an unpredictable
    /// thread
    /// </summary>
    public class OperationThread : IDisposable
    {
        /// <summary>
        /// Called if an exception is thrown while handling an operation.  Re-throwing from this
        /// event handler will cause the operation thread to crash.
        /// </summary>
        public event EventHandler<EventArgs<Exception>> OperationException;

        /// <summary>
        /// Raises the OperationException event
        /// </summary>
        /// <param name="ex"></param>
        private void OnOperationException(Exception ex)
        {
            // The handler runs on the operation thread inside the catch block, so an exception
            // thrown from it escapes the loop and ends the thread.
            if (OperationException != null)
                OperationException(this, new EventArgs<Exception>(ex));
        }
        /// <summary>
        /// Construct an instance of OperationThread
        /// </summary>
        public OperationThread()
        {
            // Records the creating thread, because the single-argument Enslot only accepts calls
            // made from this thread.
            this.ownerThread = Thread.CurrentThread;

            this.slots = new Dictionary<int, SlottedFunction>();
            // Slot 0 is reserved for the single-argument Enslot, which fills it on each call.
            //start the threadprocess
            // The static count allows only one live instance at a time. It is checked before it
            // is incremented, so a rejected construction leaves it unchanged.
            if (instanceCount != 0)
            {
                throw new Exception("Only one instance of OperationThread is allowed at a time.");
            }
            OperationThread.instanceCount++;

            this.killThread = false;
            threadKilledEvent = new AutoResetEvent(false);
            internalThread = new Thread(OperationThreadProc);
            internalThread.Name = "Playback Operation Thread";
            internalThread.IsBackground = true;
            internalThread.Start();
        }

        /// <summary>
        /// Register an operation to be called by the OperationThread;
        /// this operation call will be the only operation called until it completes
        /// </summary>
        /// <param name="fn">SlottedFunction object containing the operation to execute, and any parameters to pass it</param>
        public void Enslot(SlottedFunction fn)
        {
            if(Thread.CurrentThread != this.ownerThread)
                throw new InvalidOperationException("Enslot must be called on the same thread that was used to create this instance of OperationThread");

            if (fn == null)
                throw new ArgumentNullException("op");
            //lock the operation queue to avoid race conditions
            lock (this.slots)
            {
                // Replacing slot 0 drops any operation still waiting there, so only the most
                // recent request made through this overload runs.
                if (!this.slots.ContainsKey(0))
                    this.registered[0] = this.registrations++;
                this.slots[0] = fn;
            }
        }

        /// <summary>
        /// Enslot() is used to register an operation to be called by the OperationThread;
        /// this operation call will be provided a slot index;  any operation called
        /// will occur in the order in which they are registered, although the provided queueing
        /// mechanism greatly enhances the ability to re-order, remove, and replace existing
        /// operations
        /// </summary>
        /// <param name="fn">SlottedFunction object containing the operation to execute, and any parameters to pass it</param>
        /// <param name="slotID">A value which uniquely identifies the operation</param>
        public void Enslot(SlottedFunction fn, int slotID)
        {
            //lock the operation queue to avoid race conditions
            lock (this.slots)
            {
                // Re-using an existing slot ID replaces the waiting operation instead of queueing
                // a second one, and keeps its place in the order.
                if (this.slots.ContainsKey(slotID))
                    this.slots[slotID] = fn;
                else
                {
                    this.slots.Add(slotID, fn);
                    this.registered[slotID] = this.registrations++;
                }
            }
        }

        /// <summary>
        /// Clear() is used to clear the slot containing a particular operation
        /// </summary>
        /// <param name="slotID">The value which uniquely identifies the operation</param>
        public void Clear(int slotID)
        {
            //lock the operation queue to avoid race conditions
            lock (this.slots)
            {
                if (this.slots.ContainsKey(slotID))
                    this.slots.Remove(slotID);
            }            
        }

        /// <summary>
        /// OperationThreadProc() executes repeatedly to see if any operations need 
        /// to be called, and executes them when found
        /// </summary>
        private void OperationThreadProc()
        {
            // Runs until Dispose sets killThread, polling about once per millisecond.
            while (killThread == false)
            {
                if (this.slots.Count > 0)
                {
                    //find the first operation in queue
                    List<KeyValuePair<int, SlottedFunction>> items;
                    lock (this.slots)
                    {
                        // Works from a snapshot so that operations can run without holding the
                        // lock, which lets other threads enslot or clear slots in the meantime. It
                        // is in the order the slots were registered, which the dictionary's own
                        // order is not once removed entries have been re-used.
                        items = this.slots.OrderBy(slot => this.registered[slot.Key]).ToList();
                    }

                    foreach (KeyValuePair<int, SlottedFunction> item in items)
                    {
                        // Skips entries that were cleared or already removed after the snapshot
                        // was taken; an entry replaced since then runs its newest operation.
                        SlottedFunction fn;
                        bool enslotted;
                        lock (this.slots)
                        {
                            // remove operation to play/run
                            // The entry is removed before it is invoked, so an operation runs
                            // once per enslotting. An operation that enslots its own slot ID
                            // again is queued for the next pass.
                            enslotted = this.slots.TryGetValue(item.Key, out fn);
                            if (enslotted)
                                this.slots.Remove(item.Key);
                        }
                        if (enslotted)
                        {
                            try
                            {
                                //call operation function specified by delegate
                                fn.Result = fn.Function.DynamicInvoke(fn.Params);
                                //signal anyone who might be waiting on the operation
                                fn.Complete.Set();
                            }
                            catch (Exception ex)
                            {
                                // Waiters are still signalled on failure, with Failed set and the
                                // exception stored in Result, so they are not left blocked.
                                if (fn != null)
                                {
                                    fn.Failed = true;
                                    fn.Result = ex;
                                    fn.Complete.Set();
                                }
                                OnOperationException(ex);
                            }
                        }
                    }
                }

                Thread.Sleep(1);
            }
            // Frees the single-instance count so that a new OperationThread can be constructed.
            instanceCount--;
            this.threadKilledEvent.Set();
        }

        /// <summary>
        /// Returns the internal thread which OperationThread uses for callbacks; for infrequently
        /// used debugging purposes only
        /// </summary>
        public Thread DebugThread
        {
            get
            {
                return this.internalThread;
            }
        }

        /// <summary>
        /// Dispose() terminates all operations and terminates the worker thread.
        /// </summary>
        public void Dispose()
        {
            this.killThread = true;
            // Waits up to 5 seconds, because the loop only checks killThread between passes and an
            // operation that is running has to finish first.
            if (this.threadKilledEvent.WaitOne(5000) == false)
                throw new Exception("OperationThread failed to die when requested");
        }


        #region Private members

        private Thread          ownerThread;
        private bool            killThread;
        private AutoResetEvent  threadKilledEvent;
        private Thread          internalThread;
        private Dictionary<int, SlottedFunction> slots = new Dictionary<int, SlottedFunction>();
        // The registration number of each slot ID, which orders the operations.
        private Dictionary<int, long> registered = new Dictionary<int, long>();
        private long registrations;

        private static int      instanceCount;
        #endregion
    }


}
