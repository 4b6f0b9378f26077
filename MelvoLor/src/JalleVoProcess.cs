using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using NLog;

namespace MelvoLor
{
    /// <summary>
    /// This launches the encoder service as a child process and echoes everything it prints to the
    /// console.
    /// </summary>
    class JalleVoProcess : HostedProcess
    {
        private Logger logger = LogManager.GetCurrentClassLogger();
        public JalleVoProcess(string serverOutputPath, int port, string serverExecutablePath = null)
        {
            // This relative path is resolved against the working directory, and that directory is
            // changed below only when no explicit path is given.
            String actualServerLocation = Path.Combine("JalleVo", "JalleVo.exe");

            if (serverExecutablePath != null)
            {
                actualServerLocation = serverExecutablePath;
            }
            else
            {
                // Change working directory to the current directory - not because we plan to use files in it,
                // but because the JalleVo will use the working directory to find it's dependent DLLs
                Assembly assembly = Assembly.GetAssembly(typeof(JalleVoProcess));
                if (assembly != null)
                {
                    // Changing Environment.CurrentDirectory affects the whole host application,
                    // not just this child process.
                    Environment.CurrentDirectory = Path.GetDirectoryName(assembly.Location);
                }
            }

            if (!File.Exists(actualServerLocation))
            {
                logger.Error("Could not locate JalleVo executable {0} (with working directory {1})", actualServerLocation, Environment.CurrentDirectory);
                throw new InvalidOperationException("Could not locate JalleVo executable");
            }

            processStartInfo.FileName = Path.GetFullPath(actualServerLocation);
            // Arguments are space-separated: the port, then the quoted output path, then this
            // process's id.
            processStartInfo.Arguments = string.Format("{0} \"{1}\" {2}", port.ToString(), serverOutputPath, Process.GetCurrentProcess().Id.ToString());
        }

        protected override void OnErrorDataReceived(System.Object sender, DataReceivedEventArgs e)
        {
            // e.Data is null once the stream closes, which writes a blank line.
            Console.WriteLine(e.Data);

            base.OnErrorDataReceived(sender, e);
        }
        protected override void OnOutputDataReceived(System.Object sender, DataReceivedEventArgs e)
        {
            Console.WriteLine(e.Data);

            base.OnOutputDataReceived(sender, e);
        }
    }
}
