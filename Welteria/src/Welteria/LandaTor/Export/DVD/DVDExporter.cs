/*
 * Runs a DVD export in one blocking Begin call. Begin prepares an empty staging folder, has
 * DVDAuthorHost author the disc content into it, runs mkisofs to build an ISO image from that
 * folder, then either burns the ISO to a device through DVDService or records the ISO path as the
 * exported file. Progress from the three stages (authoring, imaging, burning) is folded into one
 * 0..1 value raised through ExportProgress. Abort only sets abortFlag and calls DVDService.Abort;
 * each stage polls the flag and stops at its next check. Results are read afterwards through
 * Succeeded, Aborted, ErrorMessage and Exception.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using Welteria.LandaTor.Export;
using Welteria.LandaTor.Export.DVD.DVDAuthoring;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using Welteria.Export;
namespace Welteria.LandaTor.Export.DVD
{

    public class DVDExporter
    {

        /// <summary>
        /// Set by Init; Begin dereferences it, so Init must be called first.
        /// </summary>
        ExportDefinition exportDefinition;
        /// <summary>
        /// Doubles as the current status text: SetMessage overwrites it with every progress
        /// message, so it holds an error only after a failed run.
        /// </summary>
        private string errorMessage;
        /// <summary>
        /// Result flag reported by Aborted, separate from abortFlag, which is only the request
        /// raised by Abort.
        /// </summary>
        private bool aborted;
        private bool succeeded;
        private DVDAuthorHost dvdAuthorHost;

        private List<string> exportedFilenames = new List<string>();

        /// <summary>
        /// Used as the divisor when stage progress is mapped onto overall progress.
        /// </summary>
        int totalStages;
        bool abortFlag;

        public DVDExporter()
        {
            new IppEncoder(IppEncoders.MPEG2Encoder);
        }

        public bool Init(ExportDefinition exportDefinition)
        {
            this.exportDefinition = exportDefinition;
            return true;
        }

        public string[] GetExportedFilenames()
        {
            return exportedFilenames.ToArray();
        }
        
        public void Begin()
        {
            // Resets all per-run state so the exporter can run Begin more than once.
            exportedFilenames.Clear();
            aborted = false;
            abortFlag = false;
            errorMessage = "";
            totalStages = 3; //Encode, mkisofs, burn
            // For device exports the burner is checked before any work, so a missing drive fails
            // fast without authoring or imaging.
            if (exportDefinition.Destination.DestinationType == ExportDestination.ExportDestinationType.Device)
            {
                SetMessage("Checking DVD Burner");
                if (!DVDService.ReadyToBurn(exportDefinition.Destination.DeviceID))
                {
                    errorMessage = "Burning device is not ready";
                    succeeded = false;
                    return;
                }
            }
            #region Init
            if (string.IsNullOrEmpty(exportDefinition.Destination.StagingPath))
            {
                errorMessage = "Fatal error: staging path was not set. Check ExportTempPath in config file.";
                succeeded = false;
                return;
            }


            // An existing staging folder is deleted and recreated, so each run starts empty and
            // mkisofs never picks up files from an earlier run.
            if (!Directory.Exists(exportDefinition.Destination.StagingPath))
            {
                Directory.CreateDirectory(exportDefinition.Destination.StagingPath);
            }
            else
            {
                try
                {
                    Directory.Delete(exportDefinition.Destination.StagingPath, true);
                }
                catch
                {
                    errorMessage = "Could not clear staging area at: " + exportDefinition.Destination.StagingPath + ". Perhaps some other process is using a file?";
                    succeeded = false;
                    return;
                }
                try
                {
                    Directory.CreateDirectory(exportDefinition.Destination.StagingPath);
                }
                catch
                {
                    errorMessage = "Could not create staging area at: " + exportDefinition.Destination.StagingPath;
                    succeeded = false;
                    return;
                }
            }

            // With no streams, authoring, imaging and burning are skipped and only
            // OperationComplete is raised.
            if (exportDefinition.Streams != null)
            {
                #region Create DVDAuthorHost
                try
                {
                    dvdAuthorHost = new DVDAuthorHost(exportDefinition.Destination.StagingPath, exportDefinition);


                    // Authoring progress and messages are routed through this class so they reach
                    // ExportProgress and ExportEvent.
                    dvdAuthorHost.Progress += new SV_MultiStageProgressHandler(dvdAuthorHost_Progress);
                    dvdAuthorHost.MessageAvailable += new ExportEventHandler(dvdAuthorHost_MessageAvailable);
                }
                catch (Exception ex)
                {
                    this.Exception = ex;
                    errorMessage = "DVDAuthorHost could not be created. Installation or licensing error.";
                    succeeded = false;
                    return;
                }
                #endregion Create DVDAuthorHost

                #region DVDAuthorHost.Create
                UserOperationResult result;
                try
                {
                    result = dvdAuthorHost.Create(TimeMode.DuplicateFramesAndSkipGaps,
                                          VideoMode.IncludeMetadata,
                                          exportDefinition.Configuration.Layout.ContainerSize.Height);
                }
                catch (Exception ex)
                {
                    this.Exception = ex;
                    errorMessage = ex.Message + Environment.NewLine + ex.StackTrace;
                    succeeded = false;
                    return;
                }
                // A cancelled result counts as an abort; any other result that is not Succeeded is
                // a failure and leaves aborted false.
                aborted = (result == UserOperationResult.Cancelled);
                if (aborted)
                {
                    succeeded = false;
                    return;
                }
                succeeded = (result == UserOperationResult.Succeeded);
                if (!succeeded)
                {
                    aborted = false;
                    return;
                }
                #endregion DVDAuthorHost.Create

                #region MkisofsProcess.Start
                MkisofsProcess mkisofs = null;
                try
                {
                    // The ISO is written to WelteriaPath.FullPath from the staging folder's
                    // contents.
                    mkisofs = new MkisofsProcess(exportDefinition.Destination.StagingPath, exportDefinition.Destination.WelteriaPath.FullPath);
                }
                catch (ArgumentException aex)
                {
                    SetMessage(aex.Message);
                    succeeded = false;
                    return;
                }
                bool isoAborted = false;
                SetMessage("Creating ISO9660 disk image");

                mkisofs.Start();
                // Polls every 50 ms. The loop ends when Wait(50) returns true; otherwise it
                // reports stage-1 progress and stops if Abort has set abortFlag.
                do
                {
                    if (mkisofs.Wait(50))
                        break;
                    OnExportProgress(1, totalStages, mkisofs.Progress);
                    isoAborted = abortFlag;
                } while (!isoAborted);
                // On abort the mkisofs process is killed and any partly written ISO is deleted, so
                // no truncated image is left behind.
                if (isoAborted)
                {
                    aborted = true;
                    mkisofs.Kill();
                    if (File.Exists(exportDefinition.Destination.WelteriaPath.FullPath))
                        File.Delete(exportDefinition.Destination.WelteriaPath.FullPath);
                    succeeded = false;
                    return;
                }
                if (mkisofs.ExitCode != 0)
                {
                    errorMessage = "Creating the ISO9660 disk image failed";
                    succeeded = false;
                    return;
                }
                #endregion  MkisofsProcess.Start

                // Marks the imaging stage as fully done (overall 2/3), since the loop may exit
                // before the last progress report.
                OnExportProgress(1, totalStages, 1.0);

                #region If staging mode, remove staging folder
                // Once the ISO exists, the authored VIDEO_TS and AUDIO_TS folders are removed. A
                // failure here is only stored in Exception and does not stop the export.
                try
                {
                    if (Directory.Exists(Path.Combine(exportDefinition.Destination.StagingPath, "VIDEO_TS")))
                        Directory.Delete(Path.Combine(exportDefinition.Destination.StagingPath, "VIDEO_TS"), true);
                    if (Directory.Exists(Path.Combine(exportDefinition.Destination.StagingPath, "AUDIO_TS")))
                        Directory.Delete(Path.Combine(exportDefinition.Destination.StagingPath, "AUDIO_TS"), true);
                }
                catch (Exception ex)
                {
                    Exception = ex;
                }
                #endregion If staging mode, remove staging folder

                SetMessage("ISO9660 disk image finished");

                // The staging location must still exist after cleanup; if not, OperationFailed is
                // raised, and this is the only failure path that raises an event.
                if (!(File.Exists(exportDefinition.Destination.StagingPath) || Directory.Exists(exportDefinition.Destination.StagingPath)))
                {
                    errorMessage = "Source location " + exportDefinition.Destination.StagingPath + " does not exist.";
                    OnExportEvent(ExportEventType.OperationFailed);
                    succeeded = false;
                    return;
                }
                OnExportProgress(2, totalStages, 0.0);

                #region Burn
                if (exportDefinition.Destination.DestinationType == ExportDestination.ExportDestinationType.Device)
                {
                    SetMessage("Burning disk");
                    //The multiburner may not be ready to write yet because it is still processing the previous thing.
                    //Wait for it to be ready
                    int tries = 0;
                    // Polls once a second; the run fails when tries passes 60, that is after 61
                    // failed checks.
                    while (!DVDService.ReadyToBurn(exportDefinition.Destination.DeviceID))
                    {
                        System.Threading.Thread.Sleep(1000);
                        ++tries;
                        if (tries > 60)
                        {
                            errorMessage = "Recording device was not ready, even after 60 tries";
                            succeeded = false;
                            return;
                        }
                    }

                    //OK - lets burn
                    if (DVDService.ReadyToBurn(exportDefinition.Destination.DeviceID))
                    {
                        // The handler is attached only for the duration of BurnISO and detached on
                        // both the success and failure paths. Detaching with a new delegate works
                        // because delegates to the same target and method compare equal.
                        DVDService.BurnProgress += new EventHandler<EventArgs<double>>(DVDService_BurnProgress);
                        // If WelteriaPath.FullPath is absolute, Path.Combine returns it unchanged
                        // and the staging path is ignored.
                        if (!DVDService.BurnISO(exportDefinition.Destination.DeviceID, Path.Combine(exportDefinition.Destination.StagingPath, exportDefinition.Destination.WelteriaPath.FullPath)))
                        {
                            DVDService.BurnProgress -= new EventHandler<EventArgs<double>>(DVDService_BurnProgress);
                            errorMessage = "Burn failed";
                            succeeded = false;
                            return;
                        }
                        DVDService.BurnProgress -= new EventHandler<EventArgs<double>>(DVDService_BurnProgress);
                    }
                }
                #endregion
                else
                //File mode
                {
                    // In file mode no burn happens; the ISO path is the one output returned by
                    // GetExportedFilenames.
                    exportedFilenames.Add(exportDefinition.Destination.WelteriaPath.FullPath);
                }

                aborted = false;
                // On success the final message is the authoring host's last message if it has one,
                // otherwise empty.
                if (!string.IsNullOrEmpty(dvdAuthorHost.Message))
                {
                    errorMessage = dvdAuthorHost.Message;
                }
                else
                {
                    errorMessage = "";
                }
            }
            #endregion Init


            // Reached on success or when there are no streams; the earlier failure returns do not
            // raise this event.
            OnExportEvent(ExportEventType.OperationComplete);

        }

        /// <summary>
        /// Maps burn progress onto stage 2, the last third of overall progress.
        /// </summary>
        void DVDService_BurnProgress(object sender, EventArgs<double> e)
        {
            OnExportProgress(2, totalStages, e.Value);
        }


        public void Close()
        {
            OnExportEvent(ExportEventType.OperationClosed);
        }

        /// <summary>
        /// Only requests a stop. Begin notices the flag at its next poll, and DVDService.Abort is
        /// called for a burn that may be in progress.
        /// </summary>
        public void Abort()
        {
            abortFlag = true;
            DVDService.Abort();
        }

        public string[] SupportedFileExtensions
        {
            get { return new[] { ".iso" }; }
        }

        [Obfuscation(Feature = "rename", Exclude = true)]
        public string Description
        {
            get { return "DVD-Video Disc Image File (.ISO)"; }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
        }

        public event EventHandler<EventArgs<ExportEventType>> ExportEvent;
        public event EventHandler<EventArgs<double>> ExportProgress;

#region ExportProgress
        /// <summary>
        /// Forwards a value as overall progress without stage scaling. The stage-based calls in
        /// this class use the int overload below.
        /// </summary>
        protected virtual void OnExportProgress(object sender, double progress)
        {
            if (ExportProgress != null)
                ExportProgress(this, new EventArgs<double>(progress));
        }
        protected virtual void OnExportEvent(ExportEventType t)
        {
            if (ExportEvent != null)
                ExportEvent(this, new EventArgs<ExportEventType>(t));
        }
        #endregion

        public bool Aborted
        {
            get { return aborted; }
        }

        public bool Succeeded
        {
            get { return succeeded; }
        }

        void cdRecordProcess_Message(object sender, string message)
        {
            SetMessage(message);
        }

        void dvdAuthorHost_MessageAvailable(ExportEventType t)
        {
            SetMessage(dvdAuthorHost.Message);
        }

        /// <summary>
        /// Every status message is logged, stored in errorMessage and announced with
        /// MessageChanged, so listeners read the text through ErrorMessage.
        /// </summary>
        void SetMessage(string message)
        {
            errorMessage = message;
            Logger.WriteLine(LogLevel.Status, "DVD Export > " + message);
            OnExportEvent(ExportEventType.MessageChanged);
        }

        /// <summary>
        /// The host's own stage numbers are ignored and its progress is mapped onto stage 0, the
        /// first third. Returning abortFlag passes a pending Abort back to the host.
        /// </summary>
        bool dvdAuthorHost_Progress(object sender, int stage, int totalStages, double progress)
        {
            OnExportProgress(0, this.totalStages, progress);
            return abortFlag;
        }

        /// <summary>
        /// Scales a stage-local fraction into overall progress: stage 1 of 3 at 0.5 gives 1/3 * 0.5
        /// + 1/3 = 0.5. Returns abortFlag whether or not anyone is listening.
        /// </summary>
        protected virtual bool OnExportProgress(int stage, int totalStages, double progress)
        {
            if (ExportProgress != null)
            {

                double stageSize = 1.0 / totalStages;
                double stageStart = (double)stage / totalStages;

                double totalProgress = stageSize * progress + stageStart;

                ExportProgress(this, new EventArgs<double>(totalProgress));
                return abortFlag;
            }
            return abortFlag;
        }

        /// <summary>
        /// Holds the last caught exception. It can be set on runs that still succeed, for example
        /// when the staging subfolders could not be deleted.
        /// </summary>
        public Exception Exception { get; private set; }


    }

}
