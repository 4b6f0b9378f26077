using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace Welteria.LandaTor
{
    /// <summary>
    /// A BackgroundFileScan directory. The instance of the class must be created on the main thread while
    /// the actual scan work is done using a Worker thread we create here. Work won't start until
    /// the Start() method is called. When the work is completed, the object will fire the onScanCompleted
    /// event.
    /// NOTE: The class is NOT designed for multiple use!
    /// </summary>
    public class BackgroundFileScan : IDisposable
    {
        /// <summary>
        /// Nothing runs until Start(); the thread is only created here, so constructing the object
        /// does no I/O.
        /// </summary>
        public BackgroundFileScan(string url)
        {
            this.url = url;

            // create the worker thread but don't start it
            this.workerThread = new Thread(new ThreadStart(this.threadProc));
            // A background thread does not keep the process alive, so an unfinished scan never
            // blocks application exit.
            this.workerThread.IsBackground = true;
            this.workerThread.Name = "Background File Scan";

            // create the completed event
            this.CompletedEvent = new ManualResetEvent(false);
            this.finished = false;
            Logger.WriteLine("BGFS", LogLevel.ERROR, "Initialised BackgroundFileScan object");
        }


        // Start the thread running
        public bool Start()
        {
            Logger.WriteLine("BGFS", LogLevel.ERROR, "Start()");
            // finished is set only at the end of threadProc and never cleared, so a completed scan
            // object cannot be started again; a Thread also cannot be started twice.
            if (this.finished)
            {
                Logger.WriteLine("BGFS", LogLevel.ERROR, "Cannot re-use a scan object");
                return false;
            }
            this.abortWorker = false;
            this.finished = false;
            this.workerThread.Start();
            return true;
        }


        /// <summary>
        /// Returns every file in path, then each subfolder followed by its own contents, depth
        /// first. Returns null once abortWorker is set, and the null propagates up so a partial
        /// list is never returned as complete.
        /// </summary>
        private String[] ScanFolder(String path)
        {
            if (this.abortWorker)
            {
                return null;
            }
            List<String> results = new List<string>();
            var files = System.IO.Directory.EnumerateFiles(path);
            results.AddRange(files);

            var folders = System.IO.Directory.EnumerateDirectories(path);
            foreach (var folder in folders)
            {
                results.Add(folder);
                // A null from a nested call means abort; it is skipped here and the abort check
                // below returns null for this level too.
                String[] folderContents = null;
                try
                {
                    folderContents = ScanFolder(folder);
                }
                catch (UnauthorizedAccessException)
                {
                    // A subfolder that cannot be read is listed without its contents.
                }
                if (folderContents != null)
                {
                    results.AddRange(folderContents);
                }
                if (this.abortWorker)
                {
                    return null;
                }
            }
            return results.ToArray();
        }

        private void threadProc()
        {
            Logger.WriteLine("BGFS", LogLevel.ERROR, "Entering threadProc()");
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("**** File Scan Report ****");
            sb.AppendLine("Scanning URL [" + url + "]");

            try
            {
                // A null url skips all scanning, and both results then hold only the report
                // header.
                if (url != null)
                {
                    String[] result;
                    if (System.IO.Directory.Exists(url))
                    {
                        result = ScanFolder(url);
                    }
                    else
                    {
                        // A url that is not an existing folder is treated as a file path and its
                        // containing folder is scanned instead.
                        var dirName = System.IO.Path.GetDirectoryName(url);
                        result = ScanFolder(dirName);
                    }
                    if (result != null)
                    {
                        bool aborted = false;
                        foreach (var item in result)
                        {
                            try
                            {
                                // Folders are mixed into the result list; FileInfo.Exists is false
                                // for them, so they are listed without a size. An entry such as
                                // "C:\a\b.avi(1048576)" shows a file of 1048576 bytes.
                                var info = new System.IO.FileInfo(item);
                                sb.Append(item);
                                if (info.Exists)
                                {
                                    sb.AppendLine("(" + info.Length + ")");
                                }
                                else
                                {
                                    sb.AppendLine();
                                }
                            }
                            catch
                            {
                                sb.AppendLine(item);
                            }
                            if (this.abortWorker)
                            {
                                aborted = true;
                                break;
                            }
                        }
                        // ListingResult and its event are published only when the listing
                        // finished, so an aborted scan leaves ListingResult null.
                        if (!aborted)
                        {
                            this.ListingResult = sb.ToString();
                            OnListingResultAvailable();

                            // The builder is replaced, so ProbeResult holds only the probe output,
                            // or the header plus listing if the probe stage was never reached.
                            sb = new StringBuilder();
                            foreach (var item in result)
                            {
                                // bail out if we were asked to stop
                                if (this.abortWorker)
                                {
                                    break;
                                }
                                // Only files are probed; folder entries in the result are skipped.
                                if (System.IO.File.Exists(item))
                                {
                                    System.Diagnostics.ProcessStartInfo processInfo =
                                            new System.Diagnostics.ProcessStartInfo(Config.LandaTorConfig.Current.FileScanProbeTool, "-i \"" + item + "\"");
                                    processInfo.RedirectStandardOutput = true;
                                    processInfo.RedirectStandardError = true;
                                    processInfo.CreateNoWindow = true;
                                    processInfo.UseShellExecute = false;
                                    var proc = System.Diagnostics.Process.Start(processInfo);
                                    // Stderr is drained alongside stdout, so a tool that writes more
                                    // than a pipe's worth of diagnostics cannot stall on it.
                                    var procErrRead = proc.StandardError.ReadToEndAsync();
                                    String procOut = proc.StandardOutput.ReadToEnd();
                                    String procErr = procErrRead.Result;

                                    sb.AppendLine("Probe " + item);
                                    sb.AppendLine(procOut);
                                    sb.AppendLine(procErr);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure ends the scan early, but the exception text goes into ProbeResult
                // and completion is still signalled.
                sb.AppendLine(exc.ToString());
            }
            // ProbeResult is assigned before finished and the event, so readers woken by
            // completion see the final text.
            this.ProbeResult =
                sb.ToString();

            // store completion indicator
            this.finished = true;

            // signal we have finished
            this.CompletedEvent.Set();

            // fire the completion event
            OnCompleted();

            // Once this runs, Abort can no longer reach the thread; it relies on finished being
            // true to skip it.
            this.workerThread = null;
            Logger.WriteLine("BGFS", LogLevel.ERROR, "Leaving threadProc()");
        }

        /// <summary>
        /// Blocks the caller for up to one second while the worker notices abortWorker; Interrupt
        /// only wakes a thread that is sleeping or waiting.
        /// </summary>
        public void Abort()
        {
            // check if already finished
            if (!this.finished)
            {
                // try to stop the scanning thread
                this.abortWorker = true;

                // try to force the thread to wake so he notices we want to stop
                this.workerThread.Interrupt();

                // wait for him to stop
                this.CompletedEvent.WaitOne(1000);

                // abort thread if still running
                if (!this.finished)
                {
                    // Forced abort is the fallback when the worker has not set finished within the
                    // one second wait.
                    this.workerThread.Abort();
                }
            }
        }

        // indicate if we have finished
        volatile private bool finished;
        /// <summary>
        /// Volatile backing field so the calling thread sees the worker's final write without
        /// locking.
        /// </summary>
        public bool Finished
        {
            get { return finished; }
        }

        // this mini object can signal when it completes the scan
        public ManualResetEvent CompletedEvent { get; private set; }

        // define scan complete event
        public event EventHandler Completed;
        protected virtual void OnCompleted()
        {
            if (Completed != null)
            {
                Completed(this, EventArgs.Empty);
            }
        }

		/// <summary>
		/// Set on the worker thread; handlers of both events also run on the worker thread, not the
		/// UI thread.
		/// </summary>
		public String ListingResult { get; private set; }
        public String ProbeResult { get; private set; }

		public event EventHandler ListingResultAvailable;
        protected virtual void OnListingResultAvailable()
        {
            if (null != ListingResultAvailable)
            {
                ListingResultAvailable(this, EventArgs.Empty);
            }
        }


        string url;
        Thread workerThread;
        bool abortWorker;



        #region IDisposable Members

        /// <summary>
        /// Only the completion event is released; the worker thread is not stopped here, so call
        /// Abort first if a scan may still be running.
        /// </summary>
        public void Dispose()
        {
            if(this.CompletedEvent != null)
            {
                this.CompletedEvent.Dispose();
                this.CompletedEvent = null;
            }
        }

        #endregion
    }
}
