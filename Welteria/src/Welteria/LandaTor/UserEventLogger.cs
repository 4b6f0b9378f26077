using System;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Principal;
using System.Windows.Forms;

using Welteria.LandaTor.Config;

namespace Welteria.LandaTor
{
    /// <summary>
    /// Class to embrace requirements for Welteria.LandaTor.UserEventLogger.idf.
    /// </summary>
    /// <remarks>
    /// The UserEventLogger class is used for logging LandaTor user actions.
    /// Events such as the LandaTor process opening and closing, loading images, exporting images etc
    /// are written (ASCII) to a file (defined in the config).
    /// All entries are preceeded by the time, user name, machine name and ip address(es). 
    /// </remarks>
    public class UserEventLogger
    {
        #region enumerations
        public enum LoadAttemptResult : int
        {
            FailedToLoad,
            FailedToRead,
            FailedUnknown,
            Aborted,
            Success
        }

        public enum ImageExportType : int
        {
            BMP,
            Printer
        }

        public enum VideoExportType : int
        {
            MOV,
            DVD,
            PLUGIN
        }
        #endregion

        #region static instance and accessors
        static UserEventLogger instance;

        /// <summary>
        /// The instance is created lazily on first use with no locking, so the first call must not
        /// race with another thread or two loggers could each open the file.
        /// </summary>
        private static UserEventLogger Instance 
        {
            get
            {
                // Create the UserEventLogger instance the first time it is accessed
                if (instance == null) instance = new UserEventLogger(Welteria.LandaTor.Config.LandaTorConfig.Current);
                return instance;
            }
        }
        #endregion

        #region static external methods 
        /// <summary>
        /// This method logs the result of an export (actuall in a separate thread).
        /// </summary>
        /// <remarks>
        /// An export externally began (presumably) with a call to VideoExport is actually
        /// executed using a call to VideoTool.export().
        /// That function actually executes the export in a separete thread which returns a result code after completion.
        /// Subsequently, onto_VideoExportFinished is called to determine the result code of the operation.
        /// The result of the operation can then be sent here.
        /// </remarks>
        /// <param name="result">Result of the export operation</param>
        /// <returns></returns>
        static public string VideoExportComplete(TaskStatus result)
        {
            return Instance._VideoExportComplete(result);
        }

        /// <summary>
        /// This method logs the result of an export (actuall in a separate thread) and includes a message.
        /// </summary>
        /// <remarks>
        /// An export externally began (presumably) with a call to VideoExport is actually
        /// executed using a call to VideoTool.export().
        /// That function actually executes the export in a separete thread which returns a result code after completion.
        /// Subsequently, onto_VideoExportFinished is called to determine the result code of the operation.
        /// The result of the operation can then be sent here.
        /// </remarks>
        /// <param name="result">Result of the export operation</param>
        /// <returns></returns>
        static public string VideoExportComplete(TaskStatus result, string message)
        {
            return Instance._VideoExportComplete(result, message);
        }

        /// <summary>
        /// This method logs a generic text message.
        /// </summary>
        /// <param name="message">Text to be logged.</param>
        /// <returns>The written log entry</returns>
        static public string LogMessage(string message)
        {
            return Instance._LogMessage(message);
        }

        /// <summary>
        /// This method logs the opening of LandaTor.
        /// </summary>
        /// <param name="hasFootPedal">Is a foot pedal attached.</param>
        /// <returns>The written log entry</returns>
        static public string Opened(bool hasFootPedal)
        {
            return Instance._Opened(hasFootPedal);
        }

        /// <summary>
        /// This method logs the closing of LandaTor.
        /// </summary>
        /// <returns>The written log entry</returns>
        static public string Closed()
        {
            return Instance._Closed();
        }

        /// <summary>
        /// This method logs a LandaTor crash.
        /// </summary>
        /// <param name="crashData">Details of the crash.</param>
        /// <returns>The written log entry</returns>
        static public string Crashed(string crashData)
        {
            return Instance._Crashed(crashData);
        }

        /// <summary>
        /// This method logs a LandaTor load attempt.
        /// The assumption is that a <see cref="LoadAttempt"/> is quickly followed by a <see cref="LoadAttemptComplete"/>.
        /// </summary>
        /// <param name="pathname">Full path, unlocator or volume root to load data from.</param>
        /// <param name="crisReference">CRIS reference</param>
        /// <param name="openStyle">Open style e.g., ReferenceSpecific</param>
        /// <returns>The written log entry</returns>
        static public string LoadAttempt(string pathname, string crisReference, OpenStyle openStyle)
        {
            return Instance._LoadAttempt(pathname, crisReference, openStyle);
        }

        /// <summary>
        /// This method logs the result of an attempted LandaTor load operation (see <see cref="LoadAttempt"/>).
        /// </summary>
        /// <param name="result">Result of the load attempt.</param>
        /// <param name="decoderName">Display form of decoder used to decode images.</param>
        /// <param name="numberOfImages">Count of images loaded.</param>
        /// <param name="numberOfCameras">Count of cameras found when loading.</param>
        /// <param name="audioDetected">Was audio present on any camera.</param>
        /// <returns>The written log entry</returns>
        static public string LoadAttemptComplete(LoadAttemptResult result, string decoderName, int numberOfImages, int numberOfCameras, bool audioDetected)
        {
            return Instance._LoadAttemptComplete(result, decoderName, numberOfImages, numberOfCameras, audioDetected);
        }

        /// <summary>
        /// This method logs a LandaTor unload of data (attempted).
        /// The assumption is that a load attempt is quickly followed by a <see cref="LoadAttemptComplete"/>.
        /// </summary>
        /// <param name="numberOfCameras">Number of cameras to unload.</param>
        /// <param name="formattedCameraCounts">Image counts for each camera (this is not sent as an array so that the parameter can be empty).</param>
        /// <returns>The written log entry</returns>
        static public string Unload(int numberOfCameras, string formattedCameraCounts)
        {
            return Instance._Unload(numberOfCameras, formattedCameraCounts);
        }

        /// <summary>
        /// This method logs the export of an image (image(s) still frame(s) in some sense)
        /// </summary>
        /// <param name="exportType">Specify image or printer</param>
        /// <param name="cameraNumber">Camera number of the camera which corresponds to the exported image(s).</param>
        /// <param name="frameNumber">Frame number of the image exported.</param>
        /// <param name="frameTime">Frame time of the image exported.</param>
        /// <param name="formattedExportParameters">Pairs of logical-field-name/value (standard LandaTor export parameters are : "dim" and "name") </param>
        /// <returns>The written log entry</returns>
        static public string ImageExport(ImageExportType exportType, int cameraNumber, long frameNumber, long frameTime, string formattedExportParameters)
        {
            return Instance._ImageExport(exportType, cameraNumber, frameNumber, frameTime, formattedExportParameters);
        }

        /// <summary>
        /// This method logs the export of a video of some kind (requested).
        /// It does not attempt to determine the result (file creations not done in threads or to GUI).
        /// </summary>
        /// <returns>The written log entry</returns>
        static public string VideoExport(VideoExportType exportType, int cameraNumber,
                    long firstImageNumber, long firstImageTime, long lastImageNumber, long lastImageTime,
                    long imagesExported, string formattedExportParameters)
        {
            return Instance._VideoExport(exportType, cameraNumber, firstImageNumber, firstImageTime, lastImageNumber, lastImageTime, imagesExported, formattedExportParameters);
        }
        #endregion

        #region instance member variables
        string machineName;
        string ipAddress;
        string userName;
        string fileName;
        string backupFilename;
        System.IO.Stream logStream;
        int maximumSize;
        long bytesLogged;
        #endregion

        #region constructor etc
        /// <summary>
        /// Constructor obtains most of the information it needs to write log entries from the environment.
        /// Checks the log file does not exceeded its maximum size, and it not archives it.
        /// Opens the log file for writing (or appending)
        /// </summary>
        /// <param name="config">Configuration settings, which include the LogFilePath</param>
        private UserEventLogger(LandaTorConfig config)
        {
            try
            {
                machineName = Dns.GetHostName();

                IPAddress[] ipAddresses = Dns.GetHostAddresses(machineName);
                foreach (IPAddress address in ipAddresses)
                {
                    if (!address.IsIPv6LinkLocal && !address.IsIPv6Multicast && !address.IsIPv6SiteLocal)
                    {
                        if (!String.IsNullOrEmpty(ipAddress))
                        {
                            ipAddress += "|";
                        }
                        ipAddress += address.ToString();
                    }
                }
            }
            catch
            {
                // Only the machine name gets a placeholder here. If the host name was found but
                // the address lookup failed, ipAddress stays null and that field is written empty.
                machineName = "socket_exception_obtaining_machine_name";
            }

            try
            {
                userName = WindowsIdentity.GetCurrent().Name;
            }
            catch
            {
                userName = "security_exception_obtaining_username";
            }

            fileName = config.LogFilePath;
            maximumSize = config.LogFileMaximumSize;

            if (!String.IsNullOrEmpty(fileName))
            {
                backupFilename = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + ".bak");

                try
                {
                    if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                        Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                    // Append mode keeps earlier sessions' entries. FileShare.ReadWrite lets other
                    // processes read the log while it is open.
                    logStream = File.Open(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                }
                catch (Exception exc)
                {
                    // A failure to open the log only disables logging for this session. Later
                    // calls still build and return their text but write nothing.
                    UserMessage.Show(exc.Message + Environment.NewLine + Environment.NewLine + "Usage data will not be recorded in this session.", "Error - LandaTor Logger", MessageBoxButtons.OK);
                    logStream = null;
                    return;
                }
                // The counter starts at the existing file length, so the size limit covers earlier
                // sessions as well as this one.
                bytesLogged = logStream.Length;

                // The size check runs when the logger is created and again before each entry.
                if (!CheckFileSize() && logStream != null)
                {
                    logStream.Close();
                    logStream = null;
                    return;
                }
            }
            else
            {
                // A null fileName leaves logStream null, and every write then becomes a no-op.
                fileName = null;
            }
        }
        #endregion

        #region instance private methods
        /// <summary>
        /// This method checks the file size of the current log file.
        /// It resets the <see cref="bytesLogged"/> value as it goes.
        /// The log file gets it's extension replaced with .bak extension if too large.
        /// </summary>
        /// <returns>True if the file does not need to be backed up.</returns>
        private bool CheckFileSize()
        {
            if (logStream != null)
            {
                if (bytesLogged > maximumSize)
                {
                    // The old backup is deleted first because File.Copy without overwrite fails if
                    // the target exists.
                    if (File.Exists(backupFilename))
                    {
                        try
                        {
                            File.Delete(backupFilename);
                        }
                        catch
                        {
                            // This message is written to the current oversized log just before the
                            // stream closes, so it is the last entry on record.
                            WriteToLog("Log file exceeds size limit. ObjectFailed to delete backup file. No more logging is possible");
                            logStream.Close();
                            logStream = null;
                            return false;
                        }
                    }
                    try
                    {
                        File.Copy(fileName, backupFilename);
                    }
                    catch
                    {
                        WriteToLog("Log file exceeds size limit. ObjectFailed to create backup log file. No More logging is possible");
                        logStream.Close();
                        logStream = null;
                        return false;
                    }
                    // The stream is closed before the delete because an open handle would make
                    // File.Delete fail.
                    logStream.Close();
                    logStream = null;
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch
                    {
                        return false;
                    }
                    // overwrite
                    logStream = File.Open(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    bytesLogged = 0;
                    return true;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// This method writes a string to the log file.
        /// </summary>
        /// <param name="message">Message to write out to file (ascii).</param>
        private void WriteToLog(string message)
        {
            if (logStream != null)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(message);
                logStream.Write(bytes, 0, bytes.Length);
                // Flushing after each entry means a crash loses at most the entry being written.
                logStream.Flush();
                bytesLogged += bytes.Length; 
            }
        }
        #endregion

        #region instance public methods
        private string _LogMessage(string message)
        {
            DateTime now = DateTime.Now;
            string time = now.ToString("yyyyMMddHHmmssfff");
            string logText = time + "," + userName + "," + machineName + "," + ipAddress + "," + message + Environment.NewLine;
            CheckFileSize();
            WriteToLog(logText);
            return logText;
        }

        private string _Opened(bool hasFootPedal)
        {
            // The Windows identity at the start of every entry can differ from
            // Environment.UserDomainName\UserName, for example when the process runs as another
            // account. That is why both are recorded.
            return LogMessage("LandaTorOpened,\"" + Environment.UserDomainName + "\\" + Environment.UserName + "\"," + hasFootPedal.ToString());
        }

        private string _Closed()
        {
            return LogMessage("LandaTorClosed");
        }

        private string _Crashed(string crashData)
        {
            return LogMessage("LandaTorCrashed," + "\"" + EscapeString(crashData) + "\"");
        }

        private string _LoadAttempt(string pathname, string crisReference, OpenStyle openStyle)
        {
            return LogMessage("LoadAttempt," + "\"" + EscapeString(pathname) + "\"" + "," + "\"" + EscapeString(crisReference) + "\"" + "," + openStyle.ToString());
        }

        private string _LoadAttemptComplete(LoadAttemptResult result, string decoderName, int numberOfImages, int numberOfCameras, bool audioDetected)
        {
            // decoderName is escaped but not quoted, unlike the path and reference in
            // _LoadAttempt.
            return LogMessage("LoadAttemptComplete," + "\"" + result.ToString() + "\"," + EscapeString(decoderName) + "," + numberOfImages.ToString() + "," + numberOfCameras.ToString() 
                + "," + audioDetected.ToString());
        }

        private string _Unload(int numberOfCameras, string formattedCameraCounts)
        {
            string entry = "Unload," + numberOfCameras.ToString();
            if (formattedCameraCounts != null && formattedCameraCounts != "")
                entry += "," + formattedCameraCounts;
            return LogMessage(entry);            
        }

        private string _ImageExport(ImageExportType exportType, int cameraNumber, long frameNumber, long frameTime, string formattedExportParameters)
        {
            string imageTime = "";
            try
            {
                // frameTime is treated as DateTime ticks, which are 100 ns units. Values outside
                // the DateTime tick range throw, and the entry then shows "invalid frameTime"
                // instead.
                DateTime plainDateTime = new DateTime(frameTime);
                imageTime = plainDateTime.ToString("yyyy/MM/dd HH:mm:ss.fff");
            }
            catch
            {
                imageTime = "invalid frameTime";
            }

            string entry = "ImageExport" + "," + exportType.ToString() + "," + cameraNumber.ToString() + "," + frameNumber.ToString() + ",\"" + imageTime + "\"";
            if (formattedExportParameters != null && formattedExportParameters != "")
                entry += "," + formattedExportParameters;
            return LogMessage(entry);
        }

        private string _VideoExport(VideoExportType exportType, int cameraNumber,
            long firstImageNumber, long firstImageTime, long lastImageNumber, long lastImageTime,
            long imagesExported, string formattedExportParameters)
        {
            string imageTime1 = "";
            string imageTime2 = "";

            try
            {
                DateTime plainDateTime = new DateTime(firstImageTime);
                imageTime1 = plainDateTime.ToString("yyyy/MM/dd HH:mm:ss.fff");
            }
            catch
            {
                imageTime1 = "invalid time";
            }

            try
            {
                DateTime plainDateTime = new DateTime(lastImageTime);
                imageTime2 = plainDateTime.ToString("yyyy/MM/dd HH:mm:ss.fff");
            }
            catch
            {
                imageTime2 = "invalid time";
            }

            string entry = "VideoExport"
                + "," + exportType.ToString()
                + "," + cameraNumber.ToString()
                + "," + firstImageNumber.ToString()
                + ",\"" + imageTime1 + "\""
                + "," + lastImageNumber.ToString()
                + ",\"" + imageTime2 + "\""
                + "," + imagesExported.ToString()
                ;

            if (formattedExportParameters != null && formattedExportParameters != "")
                entry += "," + formattedExportParameters;

            return LogMessage(entry);
        }

        private string _VideoExportComplete(TaskStatus result)
        {
            UserOperationResult operationResult = UserOperationResult.Cancelled;
            // Any status not listed falls back to Cancelled.
            switch(result)
            {
                case TaskStatus.Cancelled:
                    operationResult = UserOperationResult.Cancelled;
                    break;
                case TaskStatus.Failed:
                    operationResult = UserOperationResult.Failed;
                    break;
                case TaskStatus.Success:
                    operationResult = UserOperationResult.Success;
                    break;
            }
            return LogMessage("VideoExportComplete" + "," + operationResult.ToString());
        }

        private string _VideoExportComplete(TaskStatus result, string message)
        {
            UserOperationResult operationResult = UserOperationResult.Cancelled;
            switch(result)
            {
                case TaskStatus.Cancelled:
                    operationResult = UserOperationResult.Cancelled;
                    break;
                case TaskStatus.Failed:
                    operationResult = UserOperationResult.Failed;
                    break;
                case TaskStatus.Success:
                    operationResult = UserOperationResult.Success;
                    break;
            }
            return LogMessage("VideoExportComplete" + "," + operationResult.ToString() + "," + EscapeString(message));
        }

        /// <summary>
        /// Commas and CRLF pairs are replaced with tokens so a free-text field cannot break the
        /// comma-separated, one-line-per-entry format. A lone "\n" or "\r" is left untouched. Null
        /// becomes "[null]".
        /// </summary>
        private string EscapeString(string source)
        {
            if (source != null)
            {
                /* replace all the commas by a [comma] token
                 */
                string escaped = source.Replace(",", "[comma]");
                /* replace all the CRLF pairs by a [newline] token
                 */
                return escaped.Replace("\r\n", "[newline]");
            }
            return "[null]";
        }
        #endregion

    }
}
