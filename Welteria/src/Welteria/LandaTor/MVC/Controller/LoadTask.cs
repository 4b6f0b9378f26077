/*
 * Loads a media path into a LandaTorModel by trying candidate decoders in turn until one exposes
 * at least one audio or video stream. Begin builds the candidate list, either by auto-detection or
 * from the decoders the definition names, then queries, loads and checks each one on
 * Model.Decoder. Model.LoadState and Model.LoadUrl are set to in progress at the start, then to
 * loaded or not loaded at the end. While Begin runs, every Logger message is copied into a log
 * buffer that LoadLog exposes. Progress, candidate count and current candidate are reported
 * through events, and the user can cancel from a progress callback or through Abort.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Welteria.CCTVModel;

namespace Welteria.LandaTor.MVC.Controller
{
    public class LoadTask : ITask
    {
        /// <summary>
        /// Uses the shared ActivityThread.Instance; the other constructor lets the caller pass the
        /// thread that decoders are created with.
        /// </summary>
        public LoadTask(LoadDefinition loadDefinition, LandaTorModel model)
        {
            if (loadDefinition == null) throw new ArgumentNullException("loadDefinition");
            if (model == null) throw new ArgumentNullException("model");

            this.activityThread = ActivityThread.Instance;
            this.LoadDefinition = loadDefinition;
            this.Model = model;
        }

        public LoadTask(IActivityThread activityThread, LoadDefinition loadDefinition, LandaTorModel model)
        {
            if (loadDefinition == null) throw new ArgumentNullException("loadDefinition");
            if (model == null) throw new ArgumentNullException("model");

            this.activityThread = activityThread;
            this.LoadDefinition = loadDefinition;
            this.Model = model;
        }

        /// <summary>
        /// Gives a readable summary of the requested path and decoders; the candidate section stays
        /// empty until Begin has built the list.
        /// </summary>
        public override string ToString()
        {

            StringBuilder sb = new StringBuilder();
            sb.Append("LoadTask Attempting to load ");
            sb.Append(LoadDefinition.Path);
            sb.Append(Environment.NewLine);
            sb.Append("With ");
            sb.Append(LoadDefinition.DecoderCount);
            sb.Append(" decoders: ");
            sb.Append(Environment.NewLine);
            for(int di = 0; di < LoadDefinition.DecoderCount; ++di)
            {
                sb.Append(LoadDefinition.Decoder(di).Name);
                sb.Append(Environment.NewLine);
            }
            sb.Append(Environment.NewLine);
            sb.Append("Cadidate decoders:");
            sb.Append(Environment.NewLine);
            if (candidateDecoders != null)
            {
                foreach (DecoderInfo di in candidateDecoders)
                {
                    sb.Append(di.ComponentId.ToString() +
                        " " + di.VersionMajor + "." + di.VersionMinor +
                        " " + di.Name);
                    sb.Append(Environment.NewLine);
                }
            }
            sb.Append(Environment.NewLine);
            return sb.ToString();
        }

        public LoadDefinition LoadDefinition { get; private set; }

        public LandaTorModel Model { get; private set; }

        /// <summary>
        /// Loaded and LoadInProgress record the URL, NotLoaded clears it, and any other state
        /// leaves LoadUrl as it was; LoadState itself is always updated last.
        /// </summary>
        private void SetLoadState(LoadState loadState, string loadUrl)
        {
            switch (loadState)
            {
                case LoadState.Loaded:
                    Model.LoadUrl = loadUrl;
                    break;
                case LoadState.NotLoaded:
                    Model.LoadUrl = null;
                    break;
                case LoadState.LoadInProgress:
                    Model.LoadUrl = loadUrl;
                    break;
            }
            Model.LoadState = loadState;
        }

        public override TaskResult Begin()
        {
            OnMessage("Opening: " + LoadDefinition.Path);


            SetLoadState(LoadState.LoadInProgress, LoadDefinition.Path);

            // A new buffer is made on each run, so LoadLog only holds the latest attempt; each
            // return path and the rethrow below unsubscribe this handler again.
            loadLog = new StringBuilder();
            Logger.Message += Logger_Message;


            Logger.WriteLine(LogLevel.Debug, "LoadTask::Begin");

            candidateDecoders = new List<DecoderInfo>();

            // The load path is the identifier, no manipulations of that is allowed.
            string loadPath = LoadDefinition.Path;


            try
            {
                // May throw:
                LoadDefinition.Decoder(0); 

                // Auto-detection is chosen only when the definition holds exactly one decoder and
                // it equals DecoderInfo.Unknown; any other list is tried as given, in order.
                if(LoadDefinition.DecoderCount == 1 
                    && LoadDefinition.Decoder(0) == Welteria.CCTVModel.DecoderInfo.Unknown)
                { // Auto detect

                    candidateDecoders.AddRange(Model.DecoderCollection.GetAutoDetectDecoders(loadPath));
                }
                else
                { // Decoder has been specified by (a) user(s).

                    for (int di = 0; di < LoadDefinition.DecoderCount; ++di)
                    {
                        candidateDecoders.Add(LoadDefinition.Decoder(di));
                    }
                }
                // Listeners get the total before any attempt starts, e.g. 3 for three
                // auto-detected decoders.
                OnLoadingDecoderCountChanged(candidateDecoders.Count);
            }
            catch (Exception ex)
            {
                // A failure while building the list ends the task as failed without trying any
                // decoder, and it is logged to the user event log with no decoder name.
                ExceptionReporter exRep = new ExceptionReporter(ex);
                Logger.WriteLine(LogLevel.Debug, exRep.Message);
                UserEventLogger.LoadAttemptComplete(UserEventLogger.LoadAttemptResult.FailedToLoad, "", 0, 0, false);
                Logger.Message -= Logger_Message;
                return TaskResult.Failed(ex);
            }

            // One-based position sent with LoadingCurrentDecoderChanged; with three candidates
            // listeners see 1, 2 and 3 unless a cancel or a success stops the loop first.
            int currentCandidateDecoderIndex = 1;
            // Try each candidate decoder, hoping for the best.
            foreach(DecoderInfo candidateDecoder in candidateDecoders)
            {
                // Abort only sets a flag, so it takes effect before the next candidate; the loop
                // then ends and the method reports FailedToLoad and returns Failed rather than
                // Cancelled.
                if (this.aborted)
                {   // Break from the loop
                    break;
                }

                try
                {
                    // Progress state messaging:
                    if (OnProgressChanged(0)) // Cancel was clicked
                    {
                        SetLoadState(LoadState.NotLoaded, null);
                        Logger.Message -= Logger_Message;
                        return TaskResult.Cancelled;
                    }

                    OnLoadingCurrentDecoderChanged(currentCandidateDecoderIndex, 
                        candidateDecoder.Name + " (" +
                        candidateDecoder.VersionMajor + "." +
                        candidateDecoder.VersionMinor + ")");
                    currentCandidateDecoderIndex++;


                    // Setup the decoder:
                    Model.Decoder = new Decoder(activityThread, Model.DecoderCollection, candidateDecoder);

                    // The global URL is set before querying so code outside this class can read
                    // the path being loaded.
                    WelteriaCoreGlobals.URL = loadPath;
                    Logger.WriteLine(LogLevel.Info, "Using Decoder {0} with {1}", Model.DecoderInfo.Name, loadPath);
                    Logger.WriteLine(LogLevel.Verbose, "Query results may not be accurate...");
                    Logger.WriteLine(LogLevel.Debug, "Querying (FastQuery)");
                    // Try the fastquery first,  
                    Decoder.QueryResult qr = Model.Decoder.Query(loadPath, QueryMode.FastQuery);

                    // The slow query runs only when the fast query returned WillAttempt; otherwise
                    // the check below fails and this candidate is skipped.
                    if (qr.QueryResultValue == QueryResult.WillAttempt)
                    {
                        Logger.WriteLine(LogLevel.Verbose, "FastQuery result: {0}", qr.ToString());
                        // IF fastquery result is WillAttempt
                        Logger.WriteLine(LogLevel.Debug, "Querying (SlowQuery)");
                        qr = Model.Decoder.Query(loadPath, QueryMode.SlowQuery);
                    }
                    else
                    {
                        Logger.WriteLine(LogLevel.Info, "Decoder {0} fast query result was CannotHandleURL", Model.Decoder.Info.Name);
                    }
                    
                    if(qr.QueryResultValue == QueryResult.WillAttempt)
                    {
                        Logger.WriteLine(LogLevel.Verbose, "SlowQuery result: {0}", qr.ToString());

                        // Check if decoder has any messages

                        if (qr.HasDescriptiveInfo && qr.DescriptiveInfo.StartsWith("INFO:"))
                        {
                            // Prior to opening we show this in order to not stall new frame requests 
                            // with the message pop-up being open.
                            Welteria.LandaTor.MVC.UserMessage.Show(qr.DescriptiveInfo);
                        }

                        // Hooked before Load so the decoder's progress can reach the listener and
                        // a cancel there can abort the load in progress.
                        Model.Decoder.LoadingProgress += decoder_LoadingProgress;

                        // IF slow query result is WillAttempt
                        Model.Decoder.Load(loadPath);

                        foreach (string s in Model.Decoder.Resources)
                        {
                            Logger.WriteLine(LogLevel.Verbose, "Decoder reserved resource: {0}", s);
                        }

                        Logger.WriteLine(LogLevel.Verbose, "Decoder: {0}", Model.DecoderInfo.Name);


                        //////// Check if decoder can actually play back content:
                        bool isAudio = false;
                        // Across all tracks, isAudio is set if any audio stream exists and
                        // vstreams counts video streams; e.g. one track with two video streams and
                        // an audio stream gives 2 and true, which counts as a success.
                        int vstreams = 0;

                        //// Check for video and audio:
                        foreach(ITrack t in Model.Decoder.Tracks)
                        {
                            foreach(IStream s in t.Streams)
                            {
                                if(s is Welteria.CCTVModel.AudioStream)
                                {
                                    isAudio = true;
                                }
                                else if(s is Welteria.CCTVModel.VideoStream)
                                {
                                    ++vstreams;
                                }
                            }
                        }

                        // Tracks are added to the model only after LoadState is Loaded, and the
                        // decoder stays on Model.Decoder for playback.
                        if (isAudio || vstreams > 0)
                        {
                            ///// It was a match! User will be able to see something now!
                            SetLoadState(LoadState.Loaded, LoadDefinition.Path);

                            UserEventLogger.LoadAttemptComplete(UserEventLogger.LoadAttemptResult.Success,
                                Model.DecoderInfo.Name, 0, vstreams, isAudio);

                            // Add the tracks:
                            foreach (Track t in Model.Decoder.Tracks)
                            {
                                Model.AddTrack(t);
                            }

                            WelteriaCoreGlobals.URL = "";
                            Logger.Message -= Logger_Message;
                            return TaskResult.Succeeded();
                        }
                        else
                        {   // DECODER MISMATCH
                            // Remove this decoder and move on:
                            Model.Decoder.Close();
                            Model.Decoder.LoadingProgress -= decoder_LoadingProgress;
                            Model.Decoder.Release();
                            Model.Decoder = null;
                            SetLoadState(LoadState.NotLoaded, null);
                            // A decoder that loads but exposes no audio or video stream is
                            // dropped and the next candidate is tried.
                            continue;
                        }
                    }
                    else
                    {
                        Logger.WriteLine(LogLevel.Info, 
                            "Decoder {0} slow query result was CannotHandleURL", Model.Decoder.Info.Name);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionReporter exRep = new ExceptionReporter(ex);
                    Logger.WriteLine(LogLevel.Debug, exRep.Message);

                    SetLoadState(LoadState.NotLoaded, null);

                    // We don't care about releasing decoder, it should have been
                    // Just remember that we lost control over the file, and need to use a new one
                    //  for the next attempt.
                    if (Model.Decoder != null)
                    {
                        // Read before Release, because the decoder is dropped from the model
                        // below.
                        bool cancelled = Model.Decoder.Aborted;
                        string decoderName = Model.DecoderInfo.Name;

                        // Check if this is some important exception, which will trickle through
                        //  the whole stacktrace
                        if (!cancelled
                            && !(ex is OperationNotDoneException)
                            && !(ex is ObjectFailedException))
                        {
                            Model.Decoder.LoadingProgress -= decoder_LoadingProgress;
                            Model.Decoder.Release();
                            Model.Decoder = null;
                            Logger.Message -= Logger_Message;
                            throw;
                        }

                        Model.Decoder.LoadingProgress -= decoder_LoadingProgress;
                        Model.Decoder.Release();
                        Model.Decoder = null;
                        // Aborted is true after decoder_LoadingProgress called Abort, so a cancel
                        // during Load ends the task as cancelled rather than trying the next
                        // decoder.
                        if (cancelled)
                        {
                            Logger.WriteLine(LogLevel.Verbose, "Note: Operation was aborted by user.");
                            UserEventLogger.LoadAttemptComplete(UserEventLogger.LoadAttemptResult.Aborted, decoderName,
                                0, 0, false);
                            Logger.Message -= Logger_Message;
                            return TaskResult.Cancelled;
                        }
                    }
                }
                // Reached when a query did not give WillAttempt, or after an exception was handled
                // above; the decoder is freed so the next candidate starts on a clean
                // Model.Decoder.
                if (Model.Decoder != null)
                {
                    Model.Decoder.LoadingProgress -= decoder_LoadingProgress;
                    Model.Decoder.Release();
                    Model.Decoder = null;
                }
            }

            // Reached when every candidate was rejected, the list was empty, or Abort stopped the
            // loop.
            UserEventLogger.LoadAttemptComplete(UserEventLogger.LoadAttemptResult.FailedToLoad, "", 0, 0, false);
            // We were unable to open it properly.
            SetLoadState(LoadState.NotLoaded, null);

            Logger.Message -= Logger_Message;
            return TaskResult.Failed();
        }

        /// <summary>
        /// Subscribed only while Begin runs; the log level is ignored, so every level is recorded.
        /// </summary>
        void Logger_Message(LogLevel level, string message)
        {
            loadLog.Append(message);
            loadLog.Append(Environment.NewLine);
        }
        /// <summary>
        /// Before the first Begin the buffer is null, so a fixed notice is returned instead of an
        /// empty log.
        /// </summary>
        public string LoadLog
        {
            get
            {
                if (loadLog == null)
                    return "LoadTask has not been run.";

                return loadLog.ToString();
            }
        }

        /// <summary>
        /// Forwards the decoder's progress value; if the listener answers true, the decoder is told
        /// to abort, and Begin's catch block then reports the task as cancelled.
        /// </summary>
        void decoder_LoadingProgress(object sender, EventArgs<double> e)
        {
            if (OnProgressChanged(e.Value))
            {
                Model.Decoder.Abort();
            }
        }

        public event EventHandler<EventArgs<int>> LoadingDecoderCountChanged;
        protected virtual void OnLoadingDecoderCountChanged(int count)
        {
            if (LoadingDecoderCountChanged != null)
            {
                LoadingDecoderCountChanged(this, new EventArgs<int>(count));
            }
        }

        public event EventHandler<EventArgs<int,string>> LoadingCurrentDecoderChanged;
        protected virtual void OnLoadingCurrentDecoderChanged(int currentDecoder, string name)
        {
            if(LoadingCurrentDecoderChanged != null)
            {
                LoadingCurrentDecoderChanged(this, new EventArgs<int, string>(currentDecoder, name));
            }
        }

        /// <summary>
        /// Only sets the flag read at the top of each candidate iteration; it does not stop a
        /// decoder that is already loading.
        /// </summary>
        public override void Abort()
        {
            aborted = true;
        }

        /// <summary>
        /// Handed to each Decoder that is created; the first constructor fills it with the shared
        /// instance.
        /// </summary>
        Welteria.CCTVModel.IActivityThread activityThread;
        // Autodetect may return multiple candidate decoders. user may specify only 1.
        List<DecoderInfo> candidateDecoders;

        StringBuilder loadLog;
        /// <summary>
        /// Written by Abort and read by Begin, possibly from a different thread; nothing here
        /// resets it, so it stays set for later runs of the same task.
        /// </summary>
        bool aborted;
    }
}
