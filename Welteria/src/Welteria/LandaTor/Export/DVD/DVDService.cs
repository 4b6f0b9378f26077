/*
 * Wraps one shared BinaryMagic MCDBControl to list burner devices, check whether a disc is
 * writable and burn an ISO with progress reports. Initialise must run first: it creates the
 * control and records the indexes of burner devices, and those indexes are the device ids the
 * other methods take. Every call on the control after it is created happens under a lock on it.
 * BurnISO holds that lock for the whole burn, checking progress each second until the write-done
 * callback or Abort sets a flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using Welteria.LandaTor.Export.DVD.DVDAuthoring;

namespace Welteria.LandaTor.Export.DVD
{
    internal class DVDService
    {
        /// <summary>
        /// Created once by Initialise. It also serves as the lock object for every call made on it.
        /// </summary>
        static BinaryMagic.MCDBControl mcdbControl = null;
        static bool burnCompleted;  // set to true by mcdbControl_OnWriteDone
        static object burnPendingDeviceID;  // the deviceID for which we're expecting a write completion
        static bool burnResult;     // will be set to true if mcdbControl event says we were successful and it's for burnPendingDeviceID
        static bool aborted;
        /// <summary>
        /// Burner device indexes, boxed as objects. These are the ids passed to the other methods.
        /// </summary>
        static List<object> recordingDevices;

        static DVDService()
        {
            aborted = false;
        }

        private DVDService()
        {
        }

        /// <summary>
        /// Creates the control once, then rebuilds the burner list on every call. It throws if a
        /// device index cannot be selected, and returns false when no burner is found. ReadyToBurn
        /// takes the same lock again, which the same thread is allowed to do.
        /// </summary>
        internal static bool Initialise()
        {
            if (mcdbControl == null)
            {
                mcdbControl = new BinaryMagic.MCDBControl();

                mcdbControl.AuthorizationKey = "<authorization key>";
                mcdbControl.AuthorizationName = "<authorization name>";
            }

            lock (mcdbControl)
            {
                short total = mcdbControl.DeviceCount();

                recordingDevices = new List<object>();

                for (int i = 0; i < total; i++)
                {
                    if (!mcdbControl.SelectDevice(i))
                    {
                        throw new InvalidOperationException("Failed to select device index " + i);
                    }
                    else if (mcdbControl.DeviceIsBurner())
                    {
                        recordingDevices.Add(i);
                        ReadyToBurn(i); // triggers initial device scan, not because we need the status, but because we need to block until complete
                    }
                }            

                if (recordingDevices.Count == 0)
                    return false;

                return true;
            }
        }
 
        /// <summary>
        /// Returns false without burning if the device is not writable, the file is missing, or
        /// selecting the device or starting the burn fails. Otherwise it blocks and reports
        /// BlocksWritten/ImageSize each second: 500000 of 2000000 blocks gives 0.25. It stops when
        /// the callback sets burnCompleted or Abort sets aborted, then returns burnResult, or false
        /// if aborted.
        /// </summary>
        internal static bool BurnISO(object deviceID, string isoPath)
        {
            lock (mcdbControl)
            {
            if (!ReadyToBurn(deviceID))
                return false;

            if (!File.Exists(isoPath))
                return false;

                        if (!mcdbControl.SelectDevice((int)deviceID))
                            return false;

                        burnCompleted = false;
                        aborted = false;

                        // Removing the handler before adding it keeps exactly one subscription
                        // across repeated burns, because delegate removal matches by target
                        // method.
                        mcdbControl.OnWriteDone -= new BinaryMagic.DoneEvent(mcdbControl_OnWriteDone);
                        mcdbControl.OnWriteDone += new BinaryMagic.DoneEvent(mcdbControl_OnWriteDone);
                        mcdbControl.FinalizeDisc = true;
                        mcdbControl.EnableConsoleEvents();

                        // Set before the burn starts so that the callback can check which device
                        // finished.
                        burnPendingDeviceID = deviceID;

                        bool result = mcdbControl.BurnISOImage(isoPath);

                        if (!result)
                            return false;

                        while (!burnCompleted && !aborted)
                        {
                            int actual = mcdbControl.BlocksWritten();
                            int total = mcdbControl.ImageSize();

                            double progress = (double)actual / total;

                            OnBurnProgress(progress);

                            System.Threading.Thread.Sleep(1000);
                        }

                        // Cleared so that a callback arriving late is not treated as this burn's
                        // result.
                        burnPendingDeviceID = null;

                        // handle abort
                        if (aborted)
                        {
                            return false;                            
                        }

                        return burnResult;
            }
        }

        // called by mcdbControl, we're responsible for determining whether this event
        // represents the same burning operation as we currently expect
        static private void mcdbControl_OnWriteDone(int DeviceId, bool Failed)
        {
            // For example, a callback for device 1 with Failed false while device 2 is pending
            // leaves burnResult false.
            burnResult = !Failed;   // set default result

            if (burnPendingDeviceID == null || DeviceId != (int)burnPendingDeviceID)
            {
                // only take account of changes we requested ourselves
                burnResult = false;
            }

            burnCompleted = true;   // let BurnISO return
        }

        public static void Abort()
        {
            // The flag is set before the lock is taken, so a BurnISO holding the lock leaves its
            // loop and releases it. AbortOperation runs after that.
            aborted = true;

            if (mcdbControl != null)
            {
                lock (mcdbControl)
                {
                    mcdbControl.AbortOperation();
                }
            }
        }

        public static event EventHandler<EventArgs<double>> BurnProgress;
        /// <summary>
        /// Raised on the thread that runs BurnISO, with a null sender and the progress fraction.
        /// </summary>
        private static void OnBurnProgress(double v)
        {
            if (BurnProgress!=null)
                BurnProgress(null, new EventArgs<double>(v));
        }

        /// <summary>
        /// Selects the device and asks the control whether it is writable. Any exception is logged
        /// and gives false, including a failed selection, an id that is not an int, or a call made
        /// before Initialise.
        /// </summary>
        internal static bool ReadyToBurn(object deviceID)
        {
            bool result = false;
            
            try
            {
                lock (mcdbControl)
                {
                    if (!mcdbControl.SelectDevice((int)deviceID))
                    {
                        throw new InvalidOperationException("Failed to select device");
                    }
                    result = mcdbControl.Writable();
                }
            }
            catch (Exception ex)
            {
                ExceptionReporter reporter = new ExceptionReporter(ex);
                Logger.WriteLine(LogLevel.Error, reporter.Message);
                Logger.WriteLine(LogLevel.Error, reporter.StackTrace);
                result = false;
            }

            return result;
        }        

        /// <summary>
        /// Returns a new array each time, so callers cannot change the stored list. Before
        /// Initialise the list is null and this throws.
        /// </summary>
        internal static object[] RecordingDevices
        {
            get
            {
                return recordingDevices.ToArray();
            }
        }
        
        /// <summary>
        /// Unlike ReadyToBurn, this lets exceptions reach the caller.
        /// </summary>
        internal static string DeviceName(object deviceID)
        {
            string result;
            lock (mcdbControl)
            {
                result = mcdbControl.DeviceName((int)deviceID);
            }

            return result;
        }
    }
}
