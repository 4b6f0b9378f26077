/*
 * Drives the external cdrecord.exe tool to find DVD writers, to check whether the disc in a drive
 * can be recorded, and to burn an ISO image. Each public operation first sets an operation mode
 * and then starts the tool with matching arguments through the base class's process. It reads the
 * tool's stdout and stderr line by line, and the two data handlers send each line to the parser
 * for the current mode. Those parsers update shared fields: the device list, the writer flag, the
 * record flag and the write status. Synchronous operations wait for the process to exit and for
 * both streams to signal their end, then go back to Idle. A write is asynchronous: BeginWrite
 * locks the device and returns at once, and the exit handler unlocks it, signals writeFinished and
 * raises WriteComplete.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.IO;

namespace Welteria.LandaTor.Export.DVD.DVDAuthoring
{
    // makes use of cdrecord.exe
    class CDRecordProcess : HostedProcess
    {
        private static List<RecordingDevice> recordingDevices;

        /// <summary>
        /// All three events start unsignalled and the mode starts Idle, so the first public call is
        /// accepted. The tool path is relative.
        /// </summary>
        public CDRecordProcess()
        {
            errorStreamFinished = new System.Threading.ManualResetEvent(false);
            outputStreamFinished = new System.Threading.ManualResetEvent(false);
            writeFinished = new System.Threading.ManualResetEvent(false);
            operationMode = OperationMode.Idle;
            devices = new List<RecordingDevice>();

            processStartInfo.FileName = @"DVDExporter\BinaryTools\cdrecord.exe";
        }

        private OperationMode operationMode;
        private System.Threading.ManualResetEvent outputStreamFinished;
        private System.Threading.ManualResetEvent errorStreamFinished;
        private System.Threading.ManualResetEvent writeFinished;

        private List<RecordingDevice> devices;

        /// <summary>
        /// Runs cdrecord -scanbus to list devices, then runs -prcap once per device and keeps only
        /// those that report DVD-R writing. If another operation is running, it returns the current
        /// list unchanged. The list returned is this instance's own field, so the next enumeration
        /// clears and refills it.
        /// </summary>
        public List<RecordingDevice> EnumerateDevices()
        {
            if (operationMode != OperationMode.Idle)
                return devices;

            // first pass lists the devices on the bus, second pass queries each device's capabilities

            this.processStartInfo.Arguments = "-scanbus";
            // Scanbus mode makes both stream handlers pass lines to ParseDevice, which adds each
            // parsed device to devices.
            this.operationMode = OperationMode.Scanbus;
            this.devices.Clear();
            this.Reset();
            try
            {
                process.Start();
            }
            catch
            {
                // A failed start must go back to Idle; otherwise every later public call would see
                // a busy mode and do nothing.
                this.operationMode = OperationMode.Idle;
                throw;
            }
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();

            // Waits up to ten minutes (600000 ms). On timeout the partial list is discarded, but
            // the stream waits below still run.
            if (!process.WaitForExit(600000))            
            {
                this.devices.Clear(); // timed out, so invalidate            
            }
            // Asynchronous lines can still be arriving after WaitForExit returns, so each stream's
            // end-of-data event is awaited before the list is read.
            this.errorStreamFinished.WaitOne(600000, true);
            this.outputStreamFinished.WaitOne(600000, true);            

            // A snapshot is taken because devices is cleared and refilled with the filtered result
            // during the loop.
            RecordingDevice[] firstPassDevices = new RecordingDevice[devices.Count];
            devices.CopyTo(firstPassDevices, 0);

            devices.Clear();

            // This mode sends lines to ParseDeviceCapabilities, and it is also the precondition
            // IsDVDWriter checks before it runs anything.
            operationMode = OperationMode.Scanbus_Capabilities;
            foreach (RecordingDevice device in firstPassDevices)
            {
                if (this.IsDVDWriter(device))
                { 
                    this.devices.Add(device);
                }
            }           

            // leave devices that can record in the list

            operationMode = OperationMode.Idle;
            return this.devices;
        }

        /// <summary>
        /// Runs cdrecord -prcap for one device and returns the isDVDWriter flag that
        /// ParseDeviceCapabilities set. It only runs in Scanbus_Capabilities mode. A timeout of the
        /// process or of either stream returns false, even if the flag was already set.
        /// </summary>
        private bool IsDVDWriter(RecordingDevice device)
        {
            if (operationMode != OperationMode.Scanbus_Capabilities)
                return false;

            // Cleared before each device so that an earlier device's result cannot carry over.
            isDVDWriter = false;

            Reset();

            processStartInfo.Arguments = "-prcap dev=" + device.Id;

            this.process.Start();
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();

            if (!process.WaitForExit(600000))            
            {
                return false;
            }

            if (!this.errorStreamFinished.WaitOne(600000, true))
            {
                return false; // didn't complete parsing
            }

            if (!this.outputStreamFinished.WaitOne(600000, true))
            {
                return false; // didn't complete parsing
            }

            return isDVDWriter;
        }

        /// <summary>
        /// Runs cdrecord -toc on the device and returns the canRecord flag set by ParseTOC. If
        /// another operation is active, it returns the last canRecord value without running. If the
        /// device is already locked, it returns false. Otherwise the device is locked for the run,
        /// and the finally block unlocks it and resets the mode to Idle.
        /// </summary>
        public bool CanRecord(RecordingDevice device)
        {
            if (operationMode != OperationMode.Idle)
                return canRecord;

            if (!device.Lock(this))
            {
                return false;
            }

            try
            {
                this.processStartInfo.Arguments = "-toc dev=" + device.Id;

                this.operationMode = OperationMode.GetTOC;
                // Starts false, so output that contains none of ParseTOC's markers counts as not
                // recordable.
                this.canRecord = false;

                Reset();
                this.process.Start();
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();

                if (!this.process.WaitForExit(600000))                
                {
                    this.canRecord = false; // didn't complete parsing
                }
                
                this.errorStreamFinished.WaitOne(600000, true);
                this.outputStreamFinished.WaitOne(600000, true);
            }
            catch
            {
                // A failure to start or to wait counts as not recordable instead of propagating.
                this.canRecord = false;
            }
            finally
            {
                device.Unlock(this);
                this.operationMode = OperationMode.Idle;
            }                        

            return canRecord;
        }

        public override void Start()
        {
            throw new NotSupportedException("CDRecordProcess does not support calling Start(). Please use one of: BeginWrite, CanRecord or EnumerateDevices");
        }

        /// <summary>
        /// Validates the arguments, starts cdrecord -v -sao speed=2 with the ISO path in quotes,
        /// and returns without waiting. Argument errors throw before any state changes. It returns
        /// false when busy, when the device is locked by another owner, or when the start fails. On
        /// success the device stays locked until OnProcessExited.
        /// </summary>
        public bool BeginWrite(RecordingDevice device, string isoFilename)
        {
            if (device == null || string.IsNullOrEmpty(device.Id))
                throw new ArgumentException("Invalid device specification. Device ID must refer to a previously enumerated device.", "device");

            if (string.IsNullOrEmpty(isoFilename) || !File.Exists(isoFilename))
                throw new ArgumentException("Invalid filename. isoFilename must refer to a valid iso9660 file.", "isoFilename");

            if (operationMode != OperationMode.Idle)
                return false;

            if (!device.Lock(this))
            {
                return false;
            }

            // Cleared here so that WaitForWriteComplete blocks until this write's process exits,
            // instead of seeing the signal left by an earlier write.
            writeFinished.Reset();

            this.processStartInfo.Arguments = "-v -sao speed=2 dev=" + device.Id + " \"" + isoFilename + "\"";

            try
            {
                operationMode = OperationMode.Write;
                this.writeStarted = false;
                // Unknown stays as the final status if no parsed line sets NoDisk or Suceeded.
                this.writeCompleteStatus = WriteCompleteStatus.Unknown;

                // Kept for OnProcessExited, which unlocks this device and reports it.
                this.recordingDevice = device;
                Reset();
                this.process.Start();
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();
                this.writeStarted = true;
            }
            catch
            {
                // On a failed start the mode and the lock are released. writeStarted is still
                // false, so false is returned.
                operationMode = OperationMode.Idle;
                device.Unlock(this);
            }
            

            return this.writeStarted;
        }

        bool canRecord; // set to true or false by parsing to TOC output to indicate success status
        bool writeStarted;

        /// <summary>
        /// Final result of a write, reported through WaitForWriteComplete and WriteComplete.
        /// ParseWriteProgress sets it from cdrecord output.
        /// </summary>
        public enum WriteCompleteStatus
        {
            Unknown,
            NoDisk,
            Failed,
            Suceeded
        }
        private WriteCompleteStatus writeCompleteStatus;

        /// <summary>
        /// Waits up to timeout ms on writeFinished, which is set when the write process exits. On
        /// success it returns true with that write's status and device. On timeout it returns
        /// false, Unknown and null. Because the event is manual-reset, later calls keep returning
        /// true until the next BeginWrite.
        /// </summary>
        public bool WaitForWriteComplete(int timeout, out WriteCompleteStatus status, out RecordingDevice device)
        {            
            bool timedout = !this.writeFinished.WaitOne(timeout, true);
            if (!timedout)
            {
                status = this.writeCompleteStatus;
                device = recordingDevice;
            }
            else
            {
                status = WriteCompleteStatus.Unknown;
                device = null;
            }

            return !timedout;
        }

        private RecordingDevice recordingDevice;

        /// <summary>
        /// Sets canRecord from -toc output. A "Cannot read TOC header" line sets it true, and a
        /// line containing first: sets it false. Lines that match no marker leave the flag as it
        /// is, so the last matching line wins.
        /// </summary>
        private void ParseTOC(string line)
        {
            if (!string.IsNullOrEmpty(line))
            {                
                if (line.Contains("Cannot read TOC header"))
                {                    
                    this.canRecord = true;

                    return;
                }
                else if (line.Contains("first:")) // empty TOC error                
                {                    
                    this.canRecord = false;

                    return;
                }
                else if (line.Contains("No error. Cannot open SCSI driver."))
                {                    
                    // why cdrecord -toc on BD-RE may yield something like this..
                    this.canRecord = false;                    
                }                
            }
        }

        /// <summary>
        /// Parses one -scanbus line into a device. Only tab-indented lines longer than 12
        /// characters qualify. Characters at indexes 1, 3 and 5 are read as single digits, and the
        /// name starts at index 12. For example, a line starting with a tab and then 1,0,0 gives
        /// the id 1,0,0. A non-digit at those positions makes Int32.Parse throw.
        /// </summary>
        private RecordingDevice ParseDevice(string line)
        {
            if (string.IsNullOrEmpty(line))
                return null;

            if (line[0] == '\t' && line.Length > 12)
            {
                int bus, dev1, dev2;

                bus = Int32.Parse(line.Substring(1, 1));
                dev1 = Int32.Parse(line.Substring(3, 1));
                dev2 = Int32.Parse(line.Substring(5, 1));

                // actual list excludes 'HOST ADAPTOR', but for sanity (can happen when insufficient privs) we filter 
                if (line[12] == '*' || line.Substring(12) == "HOST ADAPTOR")
                {
                    return null;
                }

                // The second RecordingDevice constructor turns the three numbers into the id
                // "bus,dev1,dev2", the form later passed as dev=.
                return new RecordingDevice(line.Substring(12) /*name*/, bus, dev1, dev2);
            }

            return null;
        }

        bool isDVDWriter = false;
        /// <summary>
        /// Sets isDVDWriter as soon as any -prcap line reports DVD-R writing. No later line clears
        /// it, so one match per run is enough.
        /// </summary>
        private void ParseDeviceCapabilities(string line)
        {
            if (string.IsNullOrEmpty(line))
            {
                return;
            }

            if (line.Contains("Does write DVD-R media"))
            {
                isDVDWriter = true;
            }      
        }       

        public delegate void WriteCompleteHandler(WriteCompleteStatus status, RecordingDevice device);
        public event CDRecordProcess.WriteCompleteHandler WriteComplete;

        /// <summary>
        /// Reads write output. A media load failure sets NoDisk, progress lines update the progress
        /// fraction, and a "Fixating time:" line sets Suceeded. The checks are independent, so one
        /// line can match several of them.
        /// </summary>
        private void ParseWriteProgress(string line)
        {
            if (string.IsNullOrEmpty(line))
                return;

            if (line.Contains("cdrecord: cannot load media."))
            {
                this.writeCompleteStatus = WriteCompleteStatus.NoDisk;
            }

            if (line.Contains("MB written"))
            {
                // Reads fixed columns: five characters from index 9 hold MB written and five from
                // index 17 hold the total. For example, 1200 of 4000 gives 0.3, and 3900 of 4000
                // gives 0.975, which is capped to 0.95.
                string strWritten = line.Substring(9, 5);
                string strTotal = line.Substring(17, 5);
                
                // If parsing fails, these defaults give a progress of 0 rather than an exception,
                // and a total of 1 keeps the division defined.
                int mbWritten=0, mbTotal=1;               

                try
                {
                    mbWritten = Int32.Parse(strWritten);
                    mbTotal = Int32.Parse(strTotal);
                }
                catch
                {

                }                
                
                if (mbTotal == 0) 	// happens when closing a DVD+RW that has already been finalized
                    mbTotal = 1;                

                // progress is capped below 100% until the write has finished
                progress = Math.Min(Math.Max(0, (double)mbWritten / mbTotal), 0.95);                
            }

            if (line.Contains("Fixating time:"))
            {
                // If the process exits without this line, the status stays Unknown or NoDisk.
                this.writeCompleteStatus = WriteCompleteStatus.Suceeded;
            }

            if (line.Contains("Fixating"))
            {
                line += " may take 5-10 minutes";
            }
        }

        /// <summary>
        /// A null line means the stream has ended. It still passes through the switch, where every
        /// parser ignores empty lines.
        /// </summary>
        protected override void OnOutputDataReceived(Object sender, DataReceivedEventArgs e)
        {
            if (e.Data == null)
            {               
                this.outputStreamFinished.Set();
            }

            // The current mode picks the parser, and Idle drops the line.
            switch (operationMode)
            {
                case OperationMode.Scanbus:
                    {
                        RecordingDevice device = ParseDevice(e.Data);
                        if (device != null)
                        {
                            devices.Add(device);
                        }

                        break;
                    }

                case OperationMode.Scanbus_Capabilities:
                    {
                        ParseDeviceCapabilities(e.Data);
                        break;
                    }

                case OperationMode.GetTOC:
                    {
                        ParseTOC(e.Data);                                                
                        break;
                    }

                case OperationMode.Write:
                    {
                        ParseWriteProgress(e.Data);
                        break;
                    }
                
                case OperationMode.Idle:
                default:
                    break;
            }

            base.OnOutputDataReceived(sender, e);
        }

        /// <summary>
        /// Mirrors the output handler for stderr, so each mode's markers are found whichever stream
        /// carries them.
        /// </summary>
        protected override void OnErrorDataReceived(Object sender, DataReceivedEventArgs e)
        {
            if (e.Data == null)
            {
                this.errorStreamFinished.Set();
            }

            switch (operationMode)
            {
                case OperationMode.Scanbus:
                    {
                        RecordingDevice device = ParseDevice(e.Data);
                        if (device != null)
                        {
                            devices.Add(device);
                        }

                        break;
                    }

                case OperationMode.Scanbus_Capabilities:
                    {
                        ParseDeviceCapabilities(e.Data);
                        break;
                    }

                case OperationMode.GetTOC:
                    {
                        ParseTOC(e.Data);                        
                        break;
                    }
                case OperationMode.Write:
                    {
                        ParseWriteProgress(e.Data);                        
                        break;
                    }               
                case OperationMode.Idle:
                default:
                    break;
            }

            base.OnErrorDataReceived(sender, e);
        }

        /// <summary>
        /// Only a write is finished here; synchronous operations wait on WaitForExit and reset the
        /// mode themselves. The mode goes back to Idle and the device is unlocked before
        /// writeFinished is set and WriteComplete is raised. A caller woken by either one can
        /// therefore start a new operation at once.
        /// </summary>
        protected override void OnProcessExited(Object sender, EventArgs e)
        {
            if (this.operationMode == OperationMode.Write)
            {
                operationMode = OperationMode.Idle;
                this.writeStarted = false;
                this.recordingDevice.Unlock(this);
                this.writeFinished.Set();

                this.OnWriteComplete(writeCompleteStatus, recordingDevice);
            }

            base.OnProcessExited(sender, e);
        }

        /// <summary>
        /// Handlers receive the stored writeCompleteStatus together with the given device.
        /// </summary>
        protected virtual void OnWriteComplete(WriteCompleteStatus status, RecordingDevice device)
        {
            if (WriteComplete != null)
                WriteComplete(this.writeCompleteStatus, device);
        }

        /// <summary>
        /// Chooses which parser handles incoming lines and guards the public calls: any mode but
        /// Idle means an operation is running.
        /// </summary>
        enum OperationMode
        {
            Idle,
            Scanbus,
            Scanbus_Capabilities,
            GetTOC,
            Write
        }

        /// <summary>
        /// A cdrecord device named by the id string passed as dev=. It has a single-owner lock that
        /// keeps two operations off one drive.
        /// </summary>
        public class RecordingDevice
        {
            public RecordingDevice(string name, string id)
            {
                this.name = name;
                this.id = id;
                this.parent = null;
            }

            public RecordingDevice(string name, int bus, int dev1, int dev2) : this(name, bus.ToString() + "," + dev1.ToString() + "," + dev2.ToString())
            {
            }

            private string name;
            public string Name
            {
                get
                {
                    return this.name;
                }
            }

            private string id;
            public string Id
            {
                get
                {
                    return this.id;
                }
            }

            private CDRecordProcess parent;

            /// <summary>
            /// Succeeds only when no owner holds the lock. It is not re-entrant, so the same owner
            /// locking twice gets false.
            /// </summary>
            public bool Lock(CDRecordProcess parent)
            {
                if (this.parent != null)
                    return false;

                this.parent = parent;

                return true;               
            }

            /// <summary>
            /// Releases the lock only when called by the current owner; otherwise it returns false
            /// and the lock stays held.
            /// </summary>
            public bool Unlock(CDRecordProcess parent)
            {
                if (this.parent == null || this.parent != parent)
                    return false;

                this.parent = null;

                return true;
            }
        }
    }
}
