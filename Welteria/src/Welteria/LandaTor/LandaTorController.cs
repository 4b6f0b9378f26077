/*
 * Coordinates a video playback session between the model, a playback controller created per load,
 * and a USB foot pedal. Speed, stream and track changes on the model are forwarded to the current
 * playback controller. The controller's time and halt events are written back into the model, and
 * speed 0 is the stopped state. LoadVideo closes any loaded video, builds and wires a fresh
 * controller, and returns a load task. HandleLoadCompleted then either shows the first sample or
 * shuts the controller down. Foot-pedal presses map to play, stop or seek, and a timer repeats
 * seeks while a seek pedal stays held.
 */
using System;
using Welteria.CCTVModel;
using Welteria.LandaTor.MVC.Controller;
using Welteria.LandaTor.Export;
using Welteria.Export;
using Welteria.Print;
using Welteria.Privilege;
using Welteria.LandaTor.FootPedal;

namespace Welteria.LandaTor
{
    public class LandaTorController : IDisposable
    {
        /// <summary>
        /// Passed to each playback controller built in LoadVideo, so every load reuses the same
        /// handler.
        /// </summary>
        private Welteria.LandaTor.PlaybackController.ISampleHandler sampleHandler;
        private LandaTorModel model;

        /// <summary>
        /// Both arguments are required. The pedal and its configuration are created here once and
        /// live as long as the controller, across any number of video loads.
        /// </summary>
        public LandaTorController(LandaTorModel model,
            Welteria.LandaTor.PlaybackController.ISampleHandler sampleHandler)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            if (sampleHandler == null)
            {
                throw new ArgumentNullException("sampleHandler", "Need a sample handler");
            }
            this.sampleHandler = sampleHandler;
            Logger.WriteLine(LogLevel.Debug, "LandaTorControl constructor");
            this.model = model;
            this.model.SelectedStreamsChanged += model_SelectedStreamsChanged;
            this.model.PlaybackSpeedChanged += new EventHandler<EventArgs<double>>(model_PlaybackSpeedChanged);
            this.model.SelectedTrackChanged += new EventHandler<EventArgs<ITrack>>(model_SelectedTrackChanged);
            footPedal = new UsbFootPedal();
            footPedal.KeyPressed += new EventHandler<EventArgs<Welteria.LandaTor.FootPedal.UsbFootPedal.FootPedalKeys>>(footPedal_KeyPressed);
            footPedal.Connected += new EventHandler(footPedal_Connected);
            footPedal.Disconnected += new EventHandler(footPedal_Disconnected);
            footPedalConfiguration = new FootPedalConfiguration();
            
        }

        public void Dispose()
        {
            Logger.WriteLine(LogLevel.Debug, "LandaTorController::Dispose");
            // Handlers are detached so the model and pedal no longer call into this instance.
            // Removing with a fresh delegate works because delegates compare equal by target and
            // method.
            model.SelectedStreamsChanged -= model_SelectedStreamsChanged;
            model.PlaybackSpeedChanged -= model_PlaybackSpeedChanged;
            model.SelectedTrackChanged -= model_SelectedTrackChanged;
            footPedal.KeyPressed -= new EventHandler<EventArgs<FootPedal.UsbFootPedal.FootPedalKeys>>(footPedal_KeyPressed);
            footPedal.Disconnected -= new EventHandler(footPedal_Disconnected);
            footPedal.Connected -= new EventHandler(footPedal_Connected);
            if (playbackController != null)
            {
                playbackController.CurrentTimeChanged -= playbackController_CurrentTimeChanged;
                playbackController.PlaybackHalted -= playbackController_PlaybackHalted;
            }
        }

        void playbackController_CurrentTimeChanged(object sender, EventArgs<SvSampleTime> e)
        {
            // Passes the sender through so the model receives the origin of the time change along
            // with the new sample time.
            model.SetCurrentClockTime(sender, e.Value);
        }

        void playbackController_PlaybackHalted(object sender, EventArgs<SvSampleTime> e)
        {
            // A halt from the controller is recorded in the model as speed 0. Controls reading the
            // model then show playback as stopped.
            model.PlaybackSpeed = 0;
        }

        void playbackController_OperationException(object sender, EventArgs<Exception> e)
        {
            OnOperationException(sender, e);
        }

        public event EventHandler<EventArgs<Exception>> OperationException;

        /// <summary>
        /// Exceptions raised by the playback controller are re-raised from this object with the
        /// original sender.
        /// </summary>
        protected virtual void OnOperationException(object sender, EventArgs<Exception> e)
        {
            if (OperationException != null)
            {
                OperationException(sender, e);
            }
        }

        /// <summary>
        /// This is the single path by which a model speed reaches the controller. Setting
        /// model.PlaybackSpeed anywhere in this class relies on the model raising this event. With
        /// no video loaded, the speed is kept only in the model.
        /// </summary>
        void model_PlaybackSpeedChanged(object sender, EventArgs<double> e)
        {
            if (playbackController != null)
            {
                playbackController.SetSpeed(e.Value, sender);
            }
        }

        /// <summary>
        /// Any change of stream selection stops playback. Samples are refreshed only when a
        /// controller exists and at least one stream remains selected. An empty selection leaves
        /// the controller's navigator unchanged.
        /// </summary>
        void model_SelectedStreamsChanged(object sender, EventArgs<IStream[]> e)
        {
            model.PlaybackSpeed = 0;
            if (playbackController != null && model.SelectedStreams.Length > 0)
            {
                playbackController.SetTrackNavigator(model.SelectedTrackNavigator);
                playbackController.RefreshSamples(sender);
            }
        }

        void model_SelectedTrackChanged(object sender, EventArgs<ITrack> e)
        {
            if (playbackController != null)
            {
                playbackController.SetTrackNavigator(model.SelectedTrackNavigator);
            }
        }

        /// <summary>
        /// Ends the session without detaching the controller's events or clearing the field. Unlike
        /// CloseVideo, this does not consult LoadState.
        /// </summary>
        public void Close(object sender)
        {
            Logger.WriteLine(LogLevel.Debug, "LandaTorController::Close");
            model.PlaybackSpeed = 0;
            if (playbackController != null)
            {
                playbackController.Shutdown(sender);
            }
            model.Clear();
            UserEventLogger.Unload(0, "");
        }

        /// <summary>
        /// Because CloseVideo runs first, this throws InvalidOperationException while a previous
        /// load is still in progress. The new controller is subscribed before the LoadTask is
        /// returned, so time updates produced during the load reach the model.
        /// </summary>
        public LoadTask LoadVideo(LoadDefinition loadDefinition)
        {
            Logger.WriteLine(LogLevel.Debug, "LandaTorController::LoadVideo {0}", loadDefinition.Path);
            CloseVideo();
            UserEventLogger.LoadAttempt(loadDefinition.Path, model.CRISReference,
                OpenStyle.Wizard);
            bool enableAudio = Config.LandaTorConfig.Current.EnableAudio;
            playbackController = new PlaybackController.PlaybackController(ActivityThread.Instance, enableAudio);
            playbackController.CurrentTimeChanged += playbackController_CurrentTimeChanged;
            playbackController.PlaybackHalted += playbackController_PlaybackHalted;
            playbackController.OperationException += playbackController_OperationException;
            playbackController.SetSampleHandler(sampleHandler);
            return new LoadTask(ActivityThread.Instance, loadDefinition, model);
        }

        /// <summary>
        /// Handles the result of the task from LoadVideo. On success, KnownTracks must hold at
        /// least one entry, and the first track plus all streams are selected. Cancelled and Error
        /// both shut the controller down but leave it assigned.
        /// </summary>
        public void HandleLoadCompleted(TaskResult taskResult)
        {
            switch (taskResult.TaskStatus)
            {
                case TaskStatus.Cancelled:
                    if (playbackController != null)
                    {
                        playbackController.Shutdown(this);
                    }
                    break;
                case TaskStatus.Success:
                    model.SelectedTrack = model.KnownTracks[0];
                    model.SelectAllStreams();
                    Logger.WriteLine(LogLevel.Warn, "Loaded {0}", model.LoadUrl);
                    try
                    {
                        if (playbackController != null)
                        {
                            // Advancing one sample puts a first frame on screen right after
                            // loading. A decode failure here is logged rather than propagated.
                            playbackController.NextSample(this);
                        }
                    }
                    catch (OperationNotDoneException ex)
                    {
                        Logger.WriteLine(LogLevel.Debug, "OperationNotDoneException {0}", ex.ToString());
                        Logger.WriteLine(LogLevel.Error, "ObjectFailed to decode image {0}", ex.ToString());
                    }
                    break;
                case TaskStatus.Error:
                    if (playbackController != null)
                    {
                        playbackController.Shutdown(this);
                    }
                    break;
            }
        }

        /// <summary>
        /// Stops playback, then acts by load state. LoadInProgress throws and the caller must abort
        /// the task first. Loaded shuts down, detaches and drops the controller, then clears the
        /// model. NotLoaded does nothing.
        /// </summary>
        public void CloseVideo()
        {
            Logger.WriteLine(LogLevel.Debug, "LandaTorController::CloseVideo");
            model.PlaybackSpeed = 0;
            switch (model.LoadState)
            {
                case LoadState.LoadInProgress:
                    throw new InvalidOperationException("Attempt to CloseVideo while still loading. Client must Abort the existing LoadTask first.");
                case LoadState.Loaded:
                    if (playbackController != null)
                    {
                        playbackController.Shutdown(this);
                        playbackController.CurrentTimeChanged -= playbackController_CurrentTimeChanged;
                        playbackController.PlaybackHalted -= playbackController_PlaybackHalted;
                        playbackController.OperationException -= playbackController_OperationException;
                        playbackController = null;
                    }
                    model.Clear();
                    break;
                case LoadState.NotLoaded:
                    break;
            }
        }

        /// <summary>
        /// Any non-zero speed, such as 2 or -1, toggles to 0. Only a speed of exactly 0 starts
        /// normal playback at 1.
        /// </summary>
        public void TogglePlay()
        {
            Logger.WriteLine(LogLevel.Debug, "LandaTorController::TogglePlay");
            if (model.PlaybackSpeed == 0)
            {
                model.PlaybackSpeed = 1;
            }
            else
            {
                model.PlaybackSpeed = 0;
            }
        }

        /// <summary>
        /// Stops playback before stepping so the step is not overtaken by running playback. Returns
        /// null when no video is loaded or the controller throws OperationNotDoneException.
        /// </summary>
        public ISample[] StepBackward(object sender)
        {
            Logger.WriteLine(LogLevel.Debug, "LandaTorController::StepBackward");
            model.PlaybackSpeed = 0;
            ISample[] actualSamples = null;
            try
            {
                if (playbackController != null)
                {
                    actualSamples = playbackController.PreviousSample(sender);
                }
            }
            catch (OperationNotDoneException ex)
            {
                Logger.WriteLine(LogLevel.Debug, "OperationNotDoneException {0}", ex.ToString());
                Logger.WriteLine(LogLevel.Error, "ObjectFailed to decode image {0}", ex.ToString());
            }
            return actualSamples;
        }

        /// <summary>
        /// Same contract as StepBackward, but moves one sample forward.
        /// </summary>
        public ISample[] StepForward(object sender)
        {
            Logger.WriteLine(LogLevel.Debug, "LandaTorController::StepForward");
            model.PlaybackSpeed = 0;
            ISample[] actualSamples = null;
            try
            {
                if (playbackController != null)
                {
                    actualSamples = playbackController.NextSample(sender);
                }
            }
            catch (OperationNotDoneException ex)
            {
                Logger.WriteLine(LogLevel.Debug, "OperationNotDoneException {0}", ex.ToString());
                Logger.WriteLine(LogLevel.Error, "ObjectFailed to decode image {0}", ex.ToString());
            }
            return actualSamples;
        }

        /// <summary>
        /// requestedTime uses the same tick units as SvSampleTime.PlaybackTime, which is how the
        /// pedal code calls it. The result is null on no controller or OperationNotDoneException.
        /// </summary>
        public ISample[] GoToTime(long requestedTime, object sender)
        {
            Logger.WriteLine(LogLevel.Debug, "LandaTorController::GoToTime");
            model.PlaybackSpeed = 0;
            ISample[] actualSamples = null;
            try
            {
                if (playbackController != null)
                {
                    actualSamples = playbackController.GoToTime(requestedTime, sender);
                }
            }
            catch (OperationNotDoneException ex)
            {
                Logger.WriteLine(LogLevel.Debug, "OperationNotDoneException {0}", ex.ToString());
                Logger.WriteLine(LogLevel.Error, "ObjectFailed to decode image {0}", ex.ToString());
            }
            return actualSamples;
        }

        public ExportTask ExportVideo(ExportDefinition exportDefinition)
        {
            Logger.WriteLine(LogLevel.Debug, "LandaTorController::ExportVideo");
            return new ExportTask(exportDefinition);
        }

        /// <summary>
        /// The export is logged before printing, so a print that throws is still recorded. The
        /// alarm id is always 0 here.
        /// </summary>
        public void PrintFrame(ExportSampleDefinition exportDefinition)
        {
            Logger.WriteLine(LogLevel.Debug, "LandaTorController::PrintFrame");
            int stream = exportDefinition.Stream.Number;
            long alarmId = 0;
            SvSampleTime timeStamp = exportDefinition.Sample.TimeStamp;
            UserEventLogger.ImageExport(UserEventLogger.ImageExportType.Printer, stream,
                alarmId, timeStamp.PlaybackTime, null);
            WelteriaPrinter welteriaPrinter = new WelteriaPrinter();
            welteriaPrinter.Print(exportDefinition.PageSource);
        }

        /// <summary>
        /// Unlike PrintFrame, the image is written first. The export entry is logged only if Write
        /// returns normally.
        /// </summary>
        public void SaveFrame(ExportSampleDefinition exportDefinition)
        {
            Logger.WriteLine(LogLevel.Debug, "LandaTorController::SaveFrame");
            WelteriaImageWriter welteriaImageWriter = new WelteriaImageWriter();
            welteriaImageWriter.Write(exportDefinition.Path, exportDefinition.PageSource);
            int stream = exportDefinition.Stream.Number;
            long alarmId = 0;
            SvSampleTime timeStamp = exportDefinition.Sample.TimeStamp;
            UserEventLogger.ImageExport(UserEventLogger.ImageExportType.BMP, stream,
                alarmId, timeStamp.PlaybackTime, null);
        }

        /// <summary>
        /// Null whenever no video is loaded. It is replaced on each LoadVideo and set back to null
        /// by CloseVideo.
        /// </summary>
        private Welteria.LandaTor.PlaybackController.PlaybackController playbackController = null;
        private Welteria.LandaTor.FootPedal.FootPedalConfiguration footPedalConfiguration = null;
        private Welteria.LandaTor.FootPedal.UsbFootPedal footPedal = null;
        /// <summary>
        /// Raw key of the last pedal press handled while loaded. A release (None) uses it to detect
        /// that Play was just let go.
        /// </summary>
        private Welteria.LandaTor.FootPedal.UsbFootPedal.FootPedalKeys lastKey;
        /// <summary>
        /// Created lazily on the first pedal press. It is a Windows Forms timer, so its ticks run
        /// on the UI thread like the pedal handlers.
        /// </summary>
        private System.Windows.Forms.Timer seekTimer;
        /// <summary>
        /// Signed seek step in seconds, used by both the first seek and each timer tick. A positive
        /// value moves forward and a negative value moves back.
        /// </summary>
        private int seekInterval;

        void footPedal_KeyPressed(object sender, EventArgs<Welteria.LandaTor.FootPedal.UsbFootPedal.FootPedalKeys> args)
        {
            if (seekTimer == null)
            {
                seekTimer = new System.Windows.Forms.Timer();
                // A held seek pedal repeats the seek every 250 ms.
                seekTimer.Interval = 250;
                seekTimer.Tick+= new EventHandler(seekTimer_Tick);
            }
            // Pedal input is ignored until a video is fully loaded, and lastKey is not updated for
            // ignored presses; a seek still running from a held pedal stops.
            if (model.LoadState != LoadState.Loaded)
            {
                seekTimer.Stop();
                return;
            }
            // KeyMapper turns the raw pedal key into a navigation operation. The switch only acts
            // on the four operations listed below.
            var navigation = KeyMapper.Map(args.Value);
            switch (navigation)
            {
                // Release of all pedals stops any seek and playback. If Play was just released and
                // RewindSeconds is non-zero, it jumps back and steps forward one sample. For
                // example, with RewindSeconds 3 at 100 s, it seeks to 100·10^7 − 3·10^7 ticks,
                // which is 97 s.
                case Welteria.LandaTor.FootPedal.KeyMapper.NavigationOperation.None:
                    seekTimer.Stop();
                    model.PlaybackSpeed = 0;
                    if (this.lastKey == UsbFootPedal.FootPedalKeys.Play &&
                        footPedalConfiguration.RewindSeconds != 0)
                    {
                        this.GoToTime(model.CurrentClockTime.PlaybackTime -
                            (footPedalConfiguration.RewindSeconds * TimeSpan.TicksPerSecond), sender);
                        this.StepForward(sender);
                    }
                    break;
                case Welteria.LandaTor.FootPedal.KeyMapper.NavigationOperation.Play:
                    seekTimer.Stop();
                    model.PlaybackSpeed = 1;
                    break;
                case Welteria.LandaTor.FootPedal.KeyMapper.NavigationOperation.FastForward:
                    // The interval is reread from config on each press. With an interval of 5,
                    // each seek adds 5 × 10,000,000 ticks, which is 5 s.
                    this.seekInterval = Config.LandaTorConfig.Current.FootPedalSeekInterval;
                    // give output for first toggle, no matter how quick
                    GoToTime(model.CurrentClockTime.PlaybackTime +
                        (seekInterval * TimeSpan.TicksPerSecond), sender);
                    // keep stepping through if held down
                    seekTimer.Start();
                    break;
                case Welteria.LandaTor.FootPedal.KeyMapper.NavigationOperation.Rewind:
                    // Negating the configured interval makes the shared tick handler move
                    // backwards.
                    this.seekInterval = -Config.LandaTorConfig.Current.FootPedalSeekInterval;
                    // give output for first toggle, no matter how quick
                    if (model.CurrentClockTime.PlaybackTime == 0)
                    {
                        // At time 0 there is nothing to rewind to, so one forward step is shown
                        // instead. This gives the press some visible output.
                        this.StepForward(sender);
                    }
                    else
                    {
                        GoToTime(model.CurrentClockTime.PlaybackTime +
                            (seekInterval * TimeSpan.TicksPerSecond), sender);
                    }
                    // keep stepping through if held down
                    seekTimer.Start();
                    break;
            }
            // Recorded after handling, so on a release the None case still sees the key pressed
            // before it.
            this.lastKey = args.Value;
        }

        /// <summary>
        /// Repeats the last seek direction each tick until a release or another pedal operation
        /// stops the timer. Like Rewind, it steps forward at time 0, and at time 0 this also
        /// applies to fast-forward.
        /// </summary>
        void seekTimer_Tick(object sender, EventArgs e)
        {
            if (model.CurrentClockTime.PlaybackTime == 0)
            {
                this.StepForward(sender);
            }
            else
            {
                GoToTime(model.CurrentClockTime.PlaybackTime +
                    (seekInterval * TimeSpan.TicksPerSecond), sender);
            }
        }

        /// <summary>
        /// Only the model's connection flag changes. Pedal events stay subscribed, so a reconnected
        /// pedal works without rewiring.
        /// </summary>
        void footPedal_Disconnected(object sender, EventArgs e)
        {
            model.FootPedalConnected = false;
        }

        void footPedal_Connected(object sender, EventArgs e)
        {
            model.FootPedalConnected = true;
        }

    }
}
