using System;
using System.Diagnostics;
using System.Text;

namespace MelvoLor
{
    /// <summary>
    /// Wrap a Process whilst signalling a thread to collect and store all output data.
    ///  - allows Wait to be called with timeout
    /// </summary>
    class HostedProcess
        : IDisposable
    {
        /// <summary>
        /// Output and error text is kept only while this is true. Lines that arrive before it is
        /// set are never stored, so set it before Start.
        /// </summary>
        private bool storeAllOutput;
        
        private StringBuilder errorStringBuilder;
        private StringBuilder outputStringBuilder;

        protected ProcessStartInfo processStartInfo;
        protected Process process;

        public HostedProcess()
        {
            storeAllOutput = false;

            outputStringBuilder = new StringBuilder();
            errorStringBuilder = new StringBuilder();

            // Create Process Start Info
            processStartInfo = new ProcessStartInfo();
            processStartInfo.UseShellExecute = false;
            processStartInfo.RedirectStandardOutput = true;
            processStartInfo.RedirectStandardError = true;
            processStartInfo.CreateNoWindow = true;
            processStartInfo.ErrorDialog = false;

            // Reset is virtual and is called from this constructor, so an override runs before the
            // subclass constructor body has run.
            Reset();
        }

        protected virtual void Reset()
        {
            // A fresh Process is built on the shared start info so the same settings can be used
            // to launch again. The three handlers are attached to each new instance.
            process = new Process();  // can't start a process twice: this probably protects against that
            process.EnableRaisingEvents = true;
            process.StartInfo = processStartInfo;
            process.ErrorDataReceived += new DataReceivedEventHandler(process_ErrorDataReceived);
            process.OutputDataReceived += new DataReceivedEventHandler(process_OutputDataReceived);
            process.Exited += new EventHandler(process_Exited);
        }

      
        public bool StoreAllOutput
        {
            get
            {
                return storeAllOutput;
            }
            set
            {
                storeAllOutput = value;
            }
        }

        /// <summary>
        /// Override to get callbacks when stuff is received
        /// </summary>
        protected virtual void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
        { }

        protected virtual void OnOutputDataReceived(object sender, DataReceivedEventArgs e)
        { }

        protected virtual void OnProcessExited(object sender, EventArgs e)
        { }

        void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Standard output lines are kept one per line, as error lines are below.
            if (storeAllOutput && e != null && e.Data != null)
            {
                outputStringBuilder.AppendLine(e.Data);
            }

            OnOutputDataReceived(sender, e);
        }

        void process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (storeAllOutput && e != null && e.Data != null)
            {
                errorStringBuilder.AppendLine(e.Data);
            }

            OnErrorDataReceived(sender, e);
        }

        void process_Exited(object sender, EventArgs e)
        {
            OnProcessExited(sender, e);
        }

        /// <summary>
        /// The async reads must begin after Start. BeginOutputReadLine throws if the process has
        /// not been started or if the output is not redirected.
        /// </summary>
        public virtual void Start()
        {
            process.Start();
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();
        }

        // Waits for the process to exit with a timeout
        public bool Wait(int timeout)
        {
            // process.WaitForExit(timeout) can return true when the process hasn't exited
            while(!process.HasExited)
            {
                // Each pass can wait up to the full timeout again. The total wait is not capped at
                // one timeout if HasExited stays false after WaitForExit returns true.
                if(!process.WaitForExit(timeout))
                {
                    return false;
                }
            }

            // The process has exited; this waits until its redirected output has been read to the
            // end, so Output and Error are complete.
            process.WaitForExit();
            return true;
        }

        // Kills the process but only waits for around 10 seconds
        public bool Kill()
        {
            try
            {
                // Any exception from Kill, including one for a process that has already exited, is
                // swallowed and treated as success.
                process.Kill();
                // A false result means the kill was requested but the exit was not seen within 10
                // s.
                if (!process.WaitForExit(10000))
                {
                    return false; // maybe not actually gone
                }
            }
            catch (Exception)
            {
            }

            return true;
        }

        
        public string Output
        {
            get
            {
                if (!storeAllOutput)
                {
                    throw new InvalidOperationException("Output data is not available unless StoreAllOutput is set to true");
                }
                
                return outputStringBuilder.ToString();
            }
        }

        public string Error
        {
            get
            {
                if (!storeAllOutput)
                {
                    throw new InvalidOperationException("Error data is not available unless StoreAllOutput is set to true");
                }
                
                return errorStringBuilder.ToString();
            }
        }

        /// <summary>
        /// ExitCode gives -1 while the process is still running or was never started, so -1 cannot
        /// be told apart from a real exit code of -1.
        /// </summary>
        public int ExitCode
        {
            get
            {
                try
                {
                    return process.ExitCode;
                }
                catch (InvalidOperationException)
                {
                    return -1; // unknown at the moment
                }
                catch (NotSupportedException)
                {
                    return -1; // unknown at the moment
                }
            }
        }
        public int Stage { get; set; }
        public int TotalStages { get; set; }

        #region IDisposable Members

        /// <summary>
        /// Only the Process is released. After Dispose, any member that touches process will throw.
        /// </summary>
        public void Dispose()
        {
            if (process != null)
            {
                process.Dispose();
                process = null;
            }
        }

        #endregion
    }
}
