/*
 * Wraps a hidden child process with redirected standard output and error for subclasses to drive.
 * The constructor fills one shared ProcessStartInfo, and Reset binds a new Process to it and wires
 * the data and exit handlers to the virtual hooks. Subclasses set the program and arguments on
 * processStartInfo, then call Start, then Wait or Kill. Output and Error are readable only when
 * StoreAllOutput was set before the lines arrived. Output lines are joined with no separator,
 * while each error line ends with a newline.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;

namespace Welteria.LandaTor.Export.DVD.DVDAuthoring
{
  class HostedProcess : IDisposable
  {
    /// <summary>
    /// When false, received lines only go to the virtual hooks and are not kept, and Output and
    /// Error throw.
    /// </summary>
    private bool storeAllOutput;
    private StringBuilder errorStringBuilder;
    private StringBuilder outputStringBuilder;
    protected ProcessStartInfo processStartInfo;
    protected Process process;
    protected double progress;

    public HostedProcess()
    {
      storeAllOutput = false;
      outputStringBuilder = new StringBuilder();
      errorStringBuilder = new StringBuilder();
      processStartInfo = new ProcessStartInfo();
      // Process requires shell execution to be off before it can redirect the standard streams.
      processStartInfo.UseShellExecute = false;
      processStartInfo.RedirectStandardOutput = true;
      processStartInfo.RedirectStandardError = true;
      processStartInfo.CreateNoWindow = true;
      processStartInfo.ErrorDialog = false;
      // Reset runs here so a Process exists before Start is called.
      Reset();
    }

    protected virtual void Reset()
    {
      // The Process holds a reference to the same processStartInfo, so settings a subclass makes
      // after construction still apply when Start runs.
      process = new Process();
      // Without this, the Exited event and therefore OnProcessExited never fire.
      process.EnableRaisingEvents = true;
      process.StartInfo = processStartInfo;
      process.ErrorDataReceived += new DataReceivedEventHandler(process_ErrorDataReceived);
      process.OutputDataReceived += new DataReceivedEventHandler(process_OutputDataReceived);
      process.Exited += new EventHandler(process_Exited);
    }

    public bool StoreAllOutput
    {
      get { return storeAllOutput; }
      set { storeAllOutput = value; }
    }

    protected virtual void OnErrorDataReceived(object sender, DataReceivedEventArgs e) { }
    protected virtual void OnOutputDataReceived(object sender, DataReceivedEventArgs e) { }
    protected virtual void OnProcessExited(object sender, EventArgs e) { }

    void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
    {
      if (storeAllOutput && e != null && e.Data != null)
      {
        outputStringBuilder.Append(e.Data);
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

    public virtual void Start()
    {
      Logger.WriteLine(LogLevel.DEBUG, "HostedProcess running in working directory {0} with commandline {1} {2}", processStartInfo.WorkingDirectory, processStartInfo.FileName, processStartInfo.Arguments);
      process.Start();
      // Asynchronous reading may only begin after Start, and the data handlers then run on
      // background threads rather than the UI thread.
      process.BeginErrorReadLine();
      process.BeginOutputReadLine();
    }
    public bool Wait(int timeout)
    {
      // Returns false as soon as a single WaitForExit call times out; for example, Wait(5000) on a
      // process that is still running returns false after about five seconds.
      while (!process.HasExited)
      {
        if (process.WaitForExit(timeout) == false)
          return false;
      }
      return true;
    }
    public bool Kill()
    {
      try
      {
        // All exceptions, such as those for a process that already exited or never started, are
        // swallowed and reported as true. False means only that the process was still alive ten
        // seconds after the kill.
        process.Kill();
        if (process.WaitForExit(10000) == false)
          return false;
      }
      catch (InvalidOperationException) { }
      catch (Exception) { }
      return true;
    }
    public string Output
    {
      get
      {
        if (!storeAllOutput)
          throw new InvalidOperationException("Output data is not available unless StoreAllOutput is set to true");
        return outputStringBuilder.ToString();
      }
    }

    public string Error
    {
      get
      {
        if (!storeAllOutput)
          throw new InvalidOperationException("Error data is not available unless StoreAllOutput is set to true");
        return errorStringBuilder.ToString();
      }
    }

    public double Progress
    {
      // Nothing in this class assigns progress, so it stays 0 unless a subclass updates it.
      get { return progress; }
    }

    public int ExitCode
    {
      get
      {
        // Reading ExitCode before the process has exited throws, so -1 is returned in that case
        // instead.
        try { return process.ExitCode; }
        catch (InvalidOperationException) { return -1; }
        catch (NotSupportedException) { return -1; } 
      }
    }

    public int Stage { get; set; }
    public int TotalStages { get; set; }
    public void Dispose()
    {
      // The process is set to null, so after Dispose, Start, Wait and ExitCode fail on this
      // instance.
      if(process != null)
      {
        process.Dispose();
        process = null;
      }
    }
  }
}
