/*
 * Finds candidate video files and passes the user's chosen one, or a null result when the wizard
 * ends, to listeners of wizardCompleteEvent. SelectVideo either searches the configured folder
 * directly or, when none is set, shows a device chooser. The device list is built on a background
 * worker, and the chooser's answer comes back through OpenVideoWizardFormClosed. ProcessFolder
 * first checks for a DVD drive root, then shows SelectVideoForm and starts a search worker that
 * tries every rule on every folder. Results are queued on the UI thread and queried one at a time
 * by QueryNextFromQueue, gated by currentVideoCandidate, attemptingOpen and pendingVideoSelection,
 * and only successful queries reach the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.IO;
using System.Windows.Forms;
using Welteria.CCTVModel;
using Welteria.LandaTor.Config;

namespace Welteria.FileOpenWizard
{
    /// <summary>
    /// Manages the process of attempting to find possible video files and opening the right decoder to open the file
    /// </summary>
    internal class OpenVideoWizard : IDisposable
    {
        /// <summary>
        /// Set true by SelectVideo. Cleared by TerminateWizard, by SelectVideo when the folder
        /// can't be searched, and by VideoSelected when no search form exists.
        /// </summary>
        public bool IsActive { get { return active; } }

        /// <summary>
        /// Only decoderCollection is checked for null. The constructor also builds the whole search
        /// rule list once, so decoders added to the collection later contribute no rules unless
        /// AddRule is called.
        /// </summary>
        public OpenVideoWizard(Form owner, DecoderCollection decoderCollection)
        {
            if (decoderCollection == null)
                throw new ArgumentNullException("decoderCollection");

            this.decoderCollection = decoderCollection;

            this.owner = owner;
            this.pendingVideoSelection = null;
            this.attemptingOpen = false;
            this.active = false;
            this.rule = new List<VideoSearchRule>();
            this.videoCandidateQueue = new Queue<VideoCandidateWithProgress>();
            this.pastProgress = 0;
            this.currentVideoCandidate = null;

            // The device worker is created up front because BeginDeviceForm only starts it.
            CreateDeviceSearchWorker();

            // BackgroundWorker raises ProgressChanged and RunWorkerCompleted through the
            // synchronization context captured at RunWorkerAsync, so when the search is started
            // from the UI thread the queue and form updates below run there.
            videoSearchWorker = new BackgroundWorker();
            videoSearchWorker.WorkerReportsProgress = true;             
            videoSearchWorker.WorkerSupportsCancellation = true;
            videoSearchWorker.DoWork += new DoWorkEventHandler(videoSearchWorker_DoWork);
            videoSearchWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(videoSearchWorker_RunWorkerCompleted);
            videoSearchWorker.ProgressChanged += new ProgressChangedEventHandler(videoSearchWorker_ProgressChanged);
            
            // Non-generic decoders are inserted at the front and generic ones appended, so
            // specific rules run before generic ones for each folder. Example: enumeration
            // A(generic), B, C(generic), D gives the order D, B, A, C, with the non-generic ones
            // reversed.
            List<DecoderInfo> decoderInfoList = new List<DecoderInfo>();
            
            foreach (DecoderInfo d in decoderCollection.Decoders)
                if (d.IsGeneric)
                    decoderInfoList.Add(d);
                else
                    decoderInfoList.Insert(0, d);

            foreach (DecoderInfo d in decoderInfoList)
            {
                // Decoders flagged ProhibitWizard contribute no rules at all.
                if (d.ProhibitWizard)
                    continue;

                string[] searchRules = d.SearchRules;
 								
                if (searchRules != null)
                {
                    // The rule number passed on is the index within this decoder's SearchRules. A
                    // rule that VideoSearchRule.Make rejects is logged and skipped rather than
                    // stopping construction.
                    for (int r = 0; r < searchRules.Length; r++)
                    {
                        string ruleText = searchRules[r];

                        if (!AddRule(d, r, ruleText))
                        {
                            Logger.WriteLine(LogLevel.debug10, String.Format("Bad wizard rule: {0} {1} {2}\n", d.Name, r, ruleText));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false, adding nothing, when VideoSearchRule.Make returns null. Accepted rules go
        /// after the ordered constructor rules and are used by the next search, since the worker
        /// reads the list when it runs.
        /// </summary>
        public bool AddRule(DecoderInfo decoder, int ruleNumber, string ruleText)
        {
            VideoSearchRule r = VideoSearchRule.Make(decoder, ruleNumber, ruleText);
            if (r == null)
                return false;

            this.rule.Add(r);
            return true;
        }

        /// <summary>
        /// Clears any earlier selection state before starting. A true result means the wizard is
        /// running and its outcome will arrive later through wizardCompleteEvent. A false result
        /// means it has already ended with a message and raises no event.
        /// </summary>
        public bool SelectVideo()
        {           
            active = true;
            this.pendingVideoSelection = null;
            this.attemptingOpen = false;

            string folderPath = LandaTorConfig.Current.FileOpenWizardFolder;           

            // With no configured folder the user picks a device first, and the search starts from
            // OpenVideoWizardFormClosed.
            if (string.IsNullOrEmpty(folderPath))
            {
                BeginDeviceForm();

                return true;
            }

            if (!ProcessFolder(folderPath))
            {
                // Terminate wizard
                active = false;
                UserMessage.Show(owner, folderPath + " contains no media", "Open Video Wizard");
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// The event args carry the chosen LoadCandidate, or null when the wizard ends without a
        /// selection.
        /// </summary>
        public event EventHandler<VideoSearchWorkerEventArgs> wizardCompleteEvent;

        protected virtual void OnRaiseWizardCompleteEvent(VideoSearchWorkerEventArgs e)
        {
            // Copy to a temporary variable to be thread-safe.
            EventHandler<VideoSearchWorkerEventArgs> wizardCompleteEventCaller = wizardCompleteEvent;
            if (wizardCompleteEventCaller != null)
                wizardCompleteEventCaller(this, e);
        }

        #region Device Search

        private void CreateDeviceSearchWorker()
        {
            deviceSearchWorker = new BackgroundWorker();

            deviceSearchWorker.WorkerReportsProgress = false;
            deviceSearchWorker.WorkerSupportsCancellation = false;
            deviceSearchWorker.DoWork += new DoWorkEventHandler(deviceSearchWorker_DoWork);
            deviceSearchWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(deviceSearchWorker_RunWorkerCompleted);
        }

        /// <summary>
        /// The form is shown modelessly before the worker starts, so it is on screen while devices
        /// are enumerated. It receives the list through SetDevices when the worker completes.
        /// </summary>
        private void BeginDeviceForm()
        {
            deviceForm = new OpenVideoWizardForm(this);
            deviceForm.ShowInTaskbar = false;
            deviceForm.Owner = owner;
            deviceForm.Show();

            deviceSearchWorker.RunWorkerAsync();
        }

        void deviceSearchWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. A null list is passed through unsorted and ends the
            // wizard in the completion handler.
            List<VideoExportDevice> devices = VideoExportDevice.GetDevices(false);           

            if (devices != null)
                devices.Sort();

            e.Result = devices;
        }

        /// <summary>
        /// On error, cancellation or a null list the device form is closed and the wizard ends.
        /// Only the error case shows a message.
        /// </summary>
        void deviceSearchWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                deviceForm.Close();
                UserMessage.Show(owner, e.Error.Message, "Open Video Wizard");
                TerminateWizard(null);
                return;
            }

            if (e.Cancelled)
            {
                deviceForm.Close();
                TerminateWizard(null);
                return;
            }
            List<VideoExportDevice> devices = e.Result as List<VideoExportDevice>;
            if (devices == null)
            {
                deviceForm.Close();
                TerminateWizard(null);
                return;
            }

            deviceForm.SetDevices(devices);

            // now waiting for the OpenVideoWizardForm to report the user's choice
        }

        /// <summary>
        /// Called back by the device form. Its three outcomes are user cancel, no device meaning
        /// browse for a folder, and a chosen device.
        /// </summary>
        public void OpenVideoWizardFormClosed(bool success, VideoExportDevice device)
        {
            deviceForm.Close();

            if (!success)
            {
                // User bailed out
                TerminateWizard(null);
                return;
            }

            if (device == null)
            {
                // User didn't select a drive - use a folder browser
                FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
                folderBrowserDialog.Description = "Select the folder to search for CCTV video files.\nThe folder and all sub-folders within it will be searched.";
                folderBrowserDialog.ShowNewFolderButton = false;
                // The browser is shown without an owner, and any result other than OK ends the
                // wizard silently.
                DialogResult dialogResult = folderBrowserDialog.ShowDialog();

                if (dialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    if (!ProcessFolder(folderBrowserDialog.SelectedPath))
                    {
                        UserMessage.Show(owner, folderBrowserDialog.SelectedPath + " contains no media", "Open Video Wizard");
                        TerminateWizard(null);
                    }
                }
                else
                {
                    TerminateWizard(null);
                }
            }
            else
            {
                // Raw disks are not searched here. The wizard ends, showing the text
                // "ProcessRawDisk " followed by the device path as its message.
                if (device.Type == VideoExportDeviceType.RawDisk)
                {
                    TerminateWizard("ProcessRawDisk " + device.Path);
                }
                else
                {
                    // Device selected, define the path to use as the drive's root
                    if (!ProcessFolder(device.Path))
                    {
                        UserMessage.Show(owner, device.Path + " contains no media", "Open Video Wizard");
                        TerminateWizard(null);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the path of the IFO file to open, or null. It only acts when the path is a drive
        /// root: Path.GetDirectoryName returns null for a root such as "D:\", while "D:\Movies\"
        /// returns "D:\Movies" and falls straight through to null. ProcessFolder's trailing
        /// separator makes "D:" match GetPathRoot's "D:\".
        /// </summary>
        private string HandleDriveAsDVDVideo(string path)
        {
            // we want to handle the special case that the user has asked to open a folder that isn't rooted - only interested in drives that aren't directories
            //
            if (Path.IsPathRooted(path))
            {
                string parentPath = Path.GetDirectoryName(path);
                if ( parentPath == null )
                {
                    // are we being asked to open a DVD video drive?
                    //
                    string drive = Path.GetPathRoot(path);
                    if ( path == drive )
                    {
                        DirectoryInfo diDrive = new DirectoryInfo(path);


                        if (diDrive != null && diDrive.Exists)
                        {
                            // Requires exactly one VIDEO_TS directory and at least one IFO file
                            // inside it.
                            DirectoryInfo[] diSubs = diDrive.GetDirectories("VIDEO_TS");                         
                            if (diSubs != null && diSubs.Length != 0)
                            {
                                // there must only be one VIDEO_TS folder
                                if (diSubs.Length == 1)
                                {
                                    // if it is a DVD of any sort there will be at least one .IFO file
                                    DirectoryInfo di = diSubs[0];
                                    FileInfo[] ifoFiles = di.GetFiles("*.IFO");
                                    if (ifoFiles != null && ifoFiles.Length > 0)
                                    {
                                        foreach (FileInfo fi in ifoFiles)
                                        {
                                            // The exact-case name VIDEO_TS.IFO is preferred. If
                                            // the user declines it, null is returned without
                                            // offering the other IFO files.
                                            if (fi.Name == "VIDEO_TS.IFO")
                                            {
                                                if (AttemptLoadDVD(fi.FullName))
                                                {
                                                    return fi.FullName;
                                                }
                                                return null;
                                            }
                                        }
                                        // otherwise use ifoFiles[0] since that seems to work for the latest decrypt dll too
                                        if (AttemptLoadDVD(ifoFiles[0].FullName))
                                        {
                                            return ifoFiles[0].FullName;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Asks the user with a Yes/No box and returns true only for Yes.
        /// </summary>
        private bool AttemptLoadDVD(String ifoPath)
        {
            if (MessageBox.Show("DVD Video in drive - would you like to play it?", "DVD Video detected", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false only when the folder can't be cached, and the caller then reports it as
        /// containing no media. The trailing separator makes a bare drive letter look like a root
        /// for HandleDriveAsDVDVideo.
        /// </summary>
        private bool ProcessFolder(string path)
        {
            // add a trailing backslash if the path doesn't already end in one
            //  
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                path += Path.DirectorySeparatorChar;

            if (LandaTorConfig.Current.WizardSpecialDVDHandling)
            {
                // On the DVD path no search form or worker is used. searchComplete is set and the
                // selection is delivered at once, and because videoForm stays null VideoSelected
                // also clears active.
                string ifoPath = HandleDriveAsDVDVideo(path);
                if (ifoPath != null)
                {
                    // It is a drive+folder containing VIDEO_TS contents - to work out what the file name is those DLLs need to get involved
                    DecoderInfo decoderInfo = this.decoderCollection.FindDecoder("DVD Video");
                    searchComplete = true;
                    VideoSelected(new LoadCandidate(ifoPath, decoderInfo));

                    return true;
                }
            }

            CachedFolder cachedBase = CachedFolder.Create(path);

            if (cachedBase == null)
                return false; // Folder doesn't exist

            videoForm = new SelectVideoForm(this, cachedBase);
            videoForm.Owner = owner;
            videoForm.ShowInTaskbar = false;
            videoForm.Show();

            // Both flags are reset before the worker starts so a previous search's state can't end
            // this one early.
            operationCancelled = false;
            searchComplete = false;
            // Blocks with a modal prompt, repeated until any earlier search worker has stopped,
            // because RunWorkerAsync throws on a busy worker.
            while (videoSearchWorker.IsBusy)
            {
                UserMessage.Show(owner, "Background Thread busy\nPress OK to try again", "Open Video Wizard");
            }

            videoSearchWorker.RunWorkerAsync(cachedBase);

            return true;
        }

        /// <summary>
        /// Runs on the worker thread and walks every folder, and within each folder every rule, in
        /// the constructor's rule order. It reports once per pair even when nothing is found, so
        /// progress and the last-batch flag always reach the UI.
        /// </summary>
        void videoSearchWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Logger.WriteLine("Wizard", LogLevel.debug10, "videoSearchWorker_DoWork start");

            BackgroundWorker worker = sender as BackgroundWorker;
            CachedFolder cachedBase = e.Argument as CachedFolder;
            
            List<CachedFolder> folderList = CachedFolder.GetFullFolderList(cachedBase);

            for (int pathIndex = 0; pathIndex < folderList.Count; pathIndex++)
            {
                CachedFolder folder = folderList[pathIndex];

                for (int rulesIndex = 0; rulesIndex < rule.Count; rulesIndex++)
                {
                    VideoSearchRule r = rule[rulesIndex];
 
                    // Cancellation is checked before each rule. Either flag makes
                    // RunWorkerCompleted see e.Cancelled.
                    if (operationCancelled || worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    VideoCandidate[] videoCandidateList = r.FindFilesInFolder(folder);

                    // Integer percentage of pairs done before this one. Example: 4 folders and 3
                    // rules, at pathIndex 1 and rulesIndex 2, gives 100*(2+3)/12 = 41. The final
                    // pair reports 91, never 100. With no folders or no rules nothing is reported
                    // and this division is never reached.
                    int progressAsAPercentage = 100 * (rulesIndex + pathIndex * rule.Count) / (folderList.Count * rule.Count);

                    // True only for the last rule of the last folder.
                    bool probablyTheLastTime = pathIndex >= folderList.Count - 1 && !(rulesIndex < rule.Count - 1);

                    Logger.WriteLine("Wizard", LogLevel.debug11, "videoSearchWorker calling ReportProgress with complete={0} pathIndex={1} folderLIst.Count-1={2} rulesIndex={3} rule.Count-1={4}", probablyTheLastTime, pathIndex, folderList.Count-1, rulesIndex, rule.Count-1);
                    Logger.WriteLine("Wizard", LogLevel.debug11, "videoSearchWorker calling ReportProgress with complete={0} and videoCandidateList.Length={1}", probablyTheLastTime, videoCandidateList.Length);
                    if ( videoCandidateList.Length > 0 )
                    {
                        foreach (VideoCandidate c in videoCandidateList)
                        {
                            Logger.WriteLine("Wizard", LogLevel.debug11, "VCS: {0}", c.ToString());
                        }
                    }
                    
                    worker.ReportProgress(progressAsAPercentage, new object[] { videoCandidateList, probablyTheLastTime});
                }
            }
            e.Result = null;
            Logger.WriteLine("Wizard", LogLevel.debug10, "videoSearchWorker_DoWork end");
        }

        /// <summary>
        /// Runs on the UI thread. Reports are dropped once videoForm is null, for example after
        /// ChangeLocation or Dispose.
        /// </summary>
        void videoSearchWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (videoForm != null)
            {
                int newPercentage = e.ProgressPercentage;

                object[] progressChangedArgs = e.UserState as object[];
                VideoCandidate[] videoCandidateArray = progressChangedArgs[0] as VideoCandidate[];

                bool probablyTheLastTime = (bool)progressChangedArgs[1];

                // As this decoder has found something of interest it gets to go in the list in place of the generic decoder
                if (videoCandidateArray.Length > 0)
                {
                    for (int i = 0; i < videoCandidateArray.Length; i++)
                    {
                        // Spreads the candidates evenly between the previous and the new
                        // percentage. Example: pastProgress 40, newPercentage 60 and 4 candidates
                        // give 45, 50, 55 and 60. Every entry in the batch carries the same last
                        // flag.
                        int intermediateProgress = pastProgress + ((newPercentage - pastProgress) * (i + 1) / (videoCandidateArray.Length));

                        this.videoCandidateQueue.Enqueue(new VideoCandidateWithProgress(videoCandidateArray[i], intermediateProgress, probablyTheLastTime));                        
                    }
                }
                else
                {   // the add will fail if VideoCandidate=null but was it actually null? If not then any overdue query result may abort prematurely if Last=true is included
                    Logger.WriteLine("Wizard", LogLevel.debug10, "videoSearchWorker_ProgressChanged Enqueue null VideoCandidate");
                    // The entry with a null candidate carries only the percentage and last flag,
                    // so an empty batch still updates progress and can end the search.
                    this.videoCandidateQueue.Enqueue(new VideoCandidateWithProgress(null, newPercentage, probablyTheLastTime));                
                }

                pastProgress = newPercentage;

                QueryNextFromQueue();
            }
        }

        /// <summary>
        /// Only one entry is processed at a time. currentVideoCandidate stays set while a query
        /// runs, and attemptingOpen stays set while a selection is being opened, so calls made
        /// meanwhile return without doing anything.
        /// </summary>
        private void QueryNextFromQueue()
        {
            if (!attemptingOpen && currentVideoCandidate == null)
            {
                // A selection recorded by VideoSelected while a query was in flight is delivered
                // here, and the queue is left untouched.
                if (pendingVideoSelection != null)
                {
                    attemptingOpen = true;
                    OnRaiseWizardCompleteEvent(new VideoSearchWorkerEventArgs(pendingVideoSelection));
                }
                else
                {
                    while (videoCandidateQueue.Count > 0 && videoForm != null)
                    {
                        // Only run one query at a time, wait until finished!
                        currentVideoCandidate = this.videoCandidateQueue.Dequeue();

                        // VideoCandidate is null for entries that carry only progress and the
                        // last-batch flag. Those entries are handled by the block after this if.
                        VideoCandidate candidate = currentVideoCandidate.VideoCandidate;

                        if (candidate != null)
                        {
                            Decoder decoder = new Decoder(ActivityThread.Instance, decoderCollection, candidate.Rule.Decoder);
                            // The query is synchronous on the UI thread and uses the candidate's
                            // first file, so each candidate must hold at least one file.
                            Decoder.QueryResult queryResult = decoder.Query(candidate.Files[0].Path, QueryMode.DoNotUse_4x3x30);

                            if (queryResult.QueryResultValue == CCTVModel.QueryResult.Success && videoForm != null)
                            {
                                videoForm.Progress = currentVideoCandidate.Progress;
                                // Only candidates whose query succeeded are shown, each with a
                                // confidence of 50. The decoder is released after the query
                                // whether or not it succeeded.
                                candidate.LoadConfidence = 50;
                                videoForm.Add(candidate);
                            }
                            decoder.Release();

                            // The last batch turns off the form's searching state and ends the
                            // wizard with a message if nothing was added.
                            if (currentVideoCandidate.Last && videoForm != null)
                            {
                                videoForm.Searching = false;
                                if (!videoForm.FilesFound)
                                {
                                    TerminateWizard("No video files found");
                                }
                            }
                            currentVideoCandidate = null;

                            // do not continue to dequeue and query candidates if the Wizard form closes during this MessageBox :
                            if (videoForm == null)
                            {
                                this.videoCandidateQueue.Clear();
                                currentVideoCandidate = null;
                                Logger.WriteLine(LogLevel.debug10, "File query ignored");
                                break;
                            }
                        }

                        // Only reached for entries with a null candidate, because the branch above
                        // clears currentVideoCandidate.
                        if (currentVideoCandidate != null)
                        {
                            videoForm.Progress = currentVideoCandidate.Progress;
                            if (currentVideoCandidate.Last)
                            {
                                videoForm.Searching = false;
                                if (!videoForm.FilesFound)
                                    TerminateWizard("No video files found");
                            }
                            currentVideoCandidate = null;
                        }
                    } 
                    // searchComplete is only set by RunWorkerCompleted, which does not drain the
                    // queue itself. This check therefore applies on a later call that finds the
                    // queue empty after the search has finished normally.
                    if (searchComplete && videoForm != null)
                    {
                        // This is a fallback in case one or more of our 'last' VideoSearch results is ignored
                        videoForm.Searching = false;
                        if (!videoForm.FilesFound)
                        {
                            TerminateWizard("No video files found");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The form is left open because queued queries may still be running. When videoForm is
        /// already null nothing happens and searchComplete stays false.
        /// </summary>
        private void videoSearchWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Logger.WriteLine("Wizard", LogLevel.debug10, "videoSearchWorker_RunWorkerCompleted start");
            // Leave form open as might be long delay during analysis upon query result callback, form closed when done

            if (videoForm != null)
            {
                // An error ends the wizard with its message. Either kind of cancellation ends it
                // silently. Otherwise the search is only marked complete.
                if (e.Error != null)
                {
                    Logger.WriteLine("Wizard", LogLevel.debug10, "videoSearchWorker_RunWorkerCompleted Call TerminateWizard({0})", e.Error.Message);
                    TerminateWizard(e.Error.Message);
                }
                else if (e.Cancelled)
                {
                    Logger.WriteLine("Wizard", LogLevel.debug10, "videoSearchWorker_RunWorkerCompleted Call TerminateWizard(null) because e.Cancelled");
                    TerminateWizard(null);
                }
                else if (this.operationCancelled)
                {
                    Logger.WriteLine("Wizard", LogLevel.debug10, "videoSearchWorker_RunWorkerCompleted Call TerminateWizard(null) because operationCancelled");
                    TerminateWizard(null);
                }
                else
                {
                    Logger.WriteLine("Wizard", LogLevel.debug10, "videoSearchWorker_RunWorkerCompleted set searchComplete = true");
                    searchComplete = true;
                }
            }

            Logger.WriteLine("Wizard", LogLevel.debug10, "videoSearchWorker_RunWorkerCompleted end");
        }

        #endregion

        /// <summary>
        /// Returns true when the wizard ended at once or a cancel was just requested, and false
        /// when a cancel is already pending on a busy worker. In the requested case the wizard
        /// actually ends later, in RunWorkerCompleted's cancelled branch.
        /// </summary>
        public bool CancelOperation()
        {
            // Once the search has finished, or none is running, there is nothing left to cancel,
            // so the wizard simply ends.
            if (searchComplete || !videoSearchWorker.IsBusy)
            {
                TerminateWizard(null);
                return true;
            }

            // Returns false if the search is already cancelling. ShutDownWizard then asks the user
            // and loops until the worker has stopped.
            if (!operationCancelled && videoSearchWorker.IsBusy)
            {
                operationCancelled = true;
                videoSearchWorker.CancelAsync();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called by the search form, or by ProcessFolder for a DVD. With a query in flight the
        /// selection waits in pendingVideoSelection until a later QueryNextFromQueue call, and
        /// attemptingOpen then holds off further queue processing until AllowUserRetry.
        /// </summary>
        public void VideoSelected(LoadCandidate loadCandidate)
        {
            active = videoForm != null;
            if (active)
            {
                // Since an overdue query result from OpenVideoWizard may show something that I should/might have already noticed - so hide. This may be reversed if the selection doesn't result in a video being loaded.
                // This only works for a search and not the case created "DVD Video" addition as we don't create a Form in that case see : OpenVideoWizard::ProcessFolder
                videoForm.Enabled = false;      
            }

            pendingVideoSelection = loadCandidate;
            if (currentVideoCandidate == null)
            {
                attemptingOpen = true;
                OnRaiseWizardCompleteEvent(new VideoSearchWorkerEventArgs(pendingVideoSelection));
            }
        }

        /// <summary>
        /// Returns true after re-showing the existing form. Without a form it restarts from
        /// SelectVideo and returns its result.
        /// </summary>
        public bool AllowUserRetry()
        {
            // Open didn't work on selected video, allow user to choose again, and restart
            pendingVideoSelection = null;
            attemptingOpen = false;

            if (videoForm != null)
            {
                videoForm.Enabled = true;
                videoForm.Show();                
                return true;
            }
            else
            {
                // Form was already running, this was our second or later attempt to open a video, restart wizard at previous location
                return SelectVideo();
            }
        }

        /// <summary>
        /// Requires an open search form. The previous search is not cancelled, its progress reports
        /// are dropped once videoForm is null, and ProcessFolder's busy loop holds the new search
        /// until the old one stops.
        /// </summary>
        public bool ChangeLocation()
        {
            // User wants to restart search from a different initial folder

            // Terminate current wizard
            videoForm.Close();
            videoForm = null;

            // Start a new attempt
            return SelectVideo();
        }

        /// <summary>
        /// Loops with a modal prompt until CancelOperation reports that the wizard ended or a
        /// cancel was requested.
        /// </summary>
        public void ShutDownWizard()
        {
            // needs to be able to cancel to return here... otherwise cycle round retrying
            while (!CancelOperation())
            {
                UserMessage.Show(owner, "Waiting for wizard to complete\nPress OK to attempt to close wizard again", "Open Video Wizard");
            }
        }

        /// <summary>
        /// The form is only hidden, so late query results still have a form to check. The
        /// completion event is raised with null on every call, so listeners can see more than one
        /// termination for a single search.
        /// </summary>
        private void TerminateWizard(string message)
        {
            // User has cancelled the search, but maybe hit the case where the last results are coming in at this moment
            if (videoForm != null)
                videoForm.Hide();

            if (message != null)
                UserMessage.Show(owner, message, "Open Video Wizard");
            active = false;
            OnRaiseWizardCompleteEvent(new VideoSearchWorkerEventArgs(null));
        }

        #region IDisposable Members

        /// <summary>
        /// Clearing videoForm also makes any later progress report or queued query step stop
        /// touching the form.
        /// </summary>
        public void Dispose()
        {
            if (videoSearchWorker != null)
            {
                videoSearchWorker.Dispose();
                videoSearchWorker = null;
            }
            if (deviceForm != null)
            {
                deviceForm.Dispose();
                deviceForm = null;
            }
            if (videoForm != null)
            {
                videoForm.Dispose();
                videoForm = null;
            }
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Search rules in constructor order, with specific decoders first, followed by any added
        /// through AddRule.
        /// </summary>
        private List<VideoSearchRule> rule;

        private Form owner;
        private bool active;
        /// <summary>
        /// Filled by ProgressChanged and drained one entry at a time by QueryNextFromQueue, both on
        /// the UI thread.
        /// </summary>
        private Queue<VideoCandidateWithProgress> videoCandidateQueue;
        /// <summary>
        /// The last reported percentage, used as the base for spreading the next batch's progress.
        /// </summary>
        private int pastProgress;
        /// <summary>
        /// Non-null while a dequeued entry is being handled. This is the gate that keeps queries
        /// one at a time and defers VideoSelected.
        /// </summary>
        private VideoCandidateWithProgress currentVideoCandidate;
        private DecoderCollection decoderCollection;

        private OpenVideoWizardForm deviceForm;

        private BackgroundWorker deviceSearchWorker;

        private BackgroundWorker videoSearchWorker;
        private SelectVideoForm videoForm;
        /// <summary>
        /// Set when the worker finished without cancellation, and on the DVD shortcut.
        /// CancelOperation treats it as nothing left to cancel.
        /// </summary>
        private bool searchComplete;
        /// <summary>
        /// The selection waiting to be raised as the wizard result, and null when none is waiting.
        /// </summary>
        private LoadCandidate pendingVideoSelection;
        /// <summary>
        /// True from raising a selection until AllowUserRetry, and while set it stops queue
        /// processing.
        /// </summary>
        private bool attemptingOpen;
        /// <summary>
        /// Set by CancelOperation and read by the worker thread before each rule.
        /// </summary>
        private bool operationCancelled;

        #endregion

    }
}
