/*
 * Plays video from an INavigator on a background thread and hands video samples to an
 * ISampleHandler. SetSpeed drives that thread. A nonzero speed calls Play, which resets the pacing
 * clock and sets the play event. Zero calls Pause, which waits for the thread to reach the top of
 * its loop. On each pass the thread fetches forward or steps backward, depending on the sign of
 * currentSpeed, and holds the sample until its timestamp gap, scaled by speed, has elapsed on the
 * wall clock. The seek and step methods show samples at once on the caller's thread, and both
 * threads share the speed, end-of-stream and timing fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welteria.LandaTor.PlaybackAlgorithm;
using Welteria.CCTVModel;
using System.Threading;


namespace Welteria.LandaTor.PlaybackController
{
    public partial class PlaybackController : IPlayer, IDisposable
    {
        /// <summary>
        /// Set by Shutdown; the loop checks it at the top of each pass and again after waking from
        /// the play event.
        /// </summary>
        private bool            killPlaybackLoop;
        private Thread          playbackThread;
        /// <summary>
        /// Manual-reset and only ever set, by Play and Shutdown, so after the first Play the thread
        /// no longer blocks on it and runs every pass; speed 0 then turns each pass into a short
        /// sleep.
        /// </summary>
        private ManualResetEvent playbackThreadPlayEvent;
        /// <summary>
        /// Set by the playback thread at the start of each pass and reset once it is past the wait;
        /// Pause waits on it.
        /// </summary>
        private ManualResetEvent playbackThreadPausedEvent;
        /// <summary>
        /// Signalled as the playback thread exits, so that Shutdown can wait for it.
        /// </summary>
        private AutoResetEvent  playbackThreadEndedEvent;
        /// <summary>
        /// The sign chooses the direction (positive fetches forward, negative steps backward, zero
        /// idles), and the magnitude divides the time between samples.
        /// </summary>
        private double          currentSpeed;
        /// <summary>
        /// The last time reported through CurrentTimeChanged; SetCurrentTime raises the event only
        /// when this changes.
        /// </summary>
        SvSampleTime currentTime = SvSampleTime.MinValue;
        /// <summary>
        /// Timestamp of the last ValidData sample the loop fetched; this is the value
        /// PlaybackHalted reports.
        /// </summary>
        SvSampleTime currentVideoTime = SvSampleTime.MinValue;
        private ISampleHandler sampleHandler;
        private bool            paused = true;

        /// <summary>
        /// Once set, the loop stops fetching and halts playback on that pass; Play, Pause and the
        /// seek and step methods clear it.
        /// </summary>
        private bool videoEndOfStream;

        /// <summary>
        /// Wall-clock ticks at the last delivered sample, or at Play; the wait for the next sample
        /// is measured from here.
        /// </summary>
        private long simpleClock;
        /// <summary>
        /// Signed remainder from the previous delivery, added to the next wait so that lateness or
        /// earliness carries over.
        /// </summary>
        private double carryOver;

        private INavigator navigator = null;
        /// <summary>
        /// Timestamp of the last delivered sample; Empty means the next sample has no gap to wait
        /// for.
        /// </summary>
        private SvSampleTime previousVideoTime = SvSampleTime.MinValue;
        

        public PlaybackController()
        {  
            this.playbackThreadPlayEvent = new ManualResetEvent(false);
            this.playbackThreadPausedEvent = new ManualResetEvent(false);
            this.playbackThreadEndedEvent = new AutoResetEvent(false);
            this.playbackThread = new Thread(this.playbackThreadProc);
            this.playbackThread.IsBackground = true;
            this.playbackThread.Name = "TrackNavigatorPlayer ThreadProc";
            this.playbackThread.Start();

            this.currentSpeed = 1.0;
            // The thread never reaches the pacing code before Play overwrites this: only Play and
            // Shutdown set the play event, and after Shutdown the thread exits first.
            this.simpleClock = Int64.MinValue;
        }


        /// <summary>
        /// Media playback thread procedure
        /// </summary>
        private void playbackThreadProc()
        {
            // The sample waiting to be shown; null means the next pass fetches or steps for a new
            // one.
            SampleWithStreamIndex last = null;
            while (this.killPlaybackLoop == false)
            {
                // Marks the thread as between passes before it blocks, which is what lets Pause
                // return.
                this.playbackThreadPausedEvent.Set();
                this.playbackThreadPlayEvent.WaitOne();
                this.playbackThreadPausedEvent.Reset();

                // Shutdown sets the kill flag before the play event, so a wake-up caused by
                // Shutdown ends here.
                if (this.killPlaybackLoop == true)
                {
                    this.playbackThread = null;
                    this.playbackThreadEndedEvent.Set();
                    return;
                }

                // Without a navigator the thread polls every millisecond until SetTrackNavigator
                // supplies one.
                if (this.navigator == null)
                {
                    Thread.Sleep(1);
                    continue;
                }

                #region Playback steps at same timestamp concurrently
                try
                {
                    // Speed 0 (after Pause, or after the loop halts itself at end of stream) drops
                    // any held sample and clears the previous timestamp, so the next start shows
                    // its first sample without waiting.
                    if (this.currentSpeed == 0)
                    {
                        this.previousVideoTime = SvSampleTime.Empty;
                        last = null;
                        Thread.Sleep(1);
                        continue;
                    }

                    // The loop fetches only when no sample is held, so a sample that is not yet
                    // due is kept across passes until its time comes.
                    if (last == null || last.Sample == null)
                    {
                        if (this.videoEndOfStream == false)
                        {
                            if (this.currentSpeed > 0.0)
                            {
                                NavigationTime endTime = NavigationTime.MaxValue;
                                SSIResult next = this.navigator.NextVideoSample(endTime);
                                // A false Result leaves last null, which the check below treats
                                // like a missing sample, retrying after 10 ms.
                                if (next.Result == true)
                                    last = next.Sample;

                                if (last == null || last.Sample == null)
                                {
                                    Logger.WriteLine(LogLevel.Debug, "TrackNavigatorPlayer > playbackThreadProc got null videoSample/videoSample.Sample from trackNavigator");
                                    
                                    Thread.Sleep(10);
                                    continue;
                                }
                                // An EndOfStream or NullValue state marks the end. It is then
                                // reported through PlaybackHalted, and the player stops.
                                if ((last.Sample.SampleState == SampleState.EndOfStream) || (last.Sample.SampleState == SampleState.NullValue))
                                {
                                    this.videoEndOfStream = true;
                                }
                            }
                            else if (this.currentSpeed < 0.0)
                            {
                                // allAtEnd stays true only when every stepped sample is at its
                                // end. An empty step result also leaves it true and ends playback.
                                bool        allAtEnd = true;
                                SampleWithStreamIndex[] stepSamples = navigator.StepBackward();
                                foreach (SampleWithStreamIndex sample in stepSamples)
                                {
                                    if  ((sample.Sample.SampleState != SampleState.EndOfStream) && (sample.Sample.SampleState != SampleState.NullValue))
                                        allAtEnd = false;
                                }
                                // Stepped samples are shown at once; the first one is then held
                                // only to pace the next step and to update the current time.
                                ShowVideoSamples(stepSamples); 
                                if(stepSamples.Length>0)
                                    last = stepSamples[0];
                                else
                                    last = null;
                            
                                if (allAtEnd)
                                    this.videoEndOfStream = true;
                            }
                            else
                            {
                                Thread.Sleep(1);
                                continue;
                            }

                            // currentVideoTime follows only ValidData samples, so an end marker
                            // does not overwrite the last real position reported on halt.
                            if (last != null && last.Sample != null)
                            {
                                if (last.Sample.SampleState == SampleState.ValidData)
                                    currentVideoTime = last.Sample.TimeStamp;
                            }
                        }
                    }

                    if (last != null && last.Sample != null)
                    {
                        if (this.videoEndOfStream == false)
                        {
                            // calculate when media sample should be displayed based on current speed
                            long now = DateTime.Now.Ticks;
                            // Ticks elapsed since the last delivery or since Play.
                            long elapsed = now - this.simpleClock;

                            long videoTimestamp = last.Sample.TimeStamp.PlaybackTime;
                            // The gap from the previously delivered timestamp sets the wait, and
                            // its absolute value covers reverse play. An Empty previous time makes
                            // the gap 0, so the first sample after Play, a seek or a step is shown
                            // at once.
                            double videoDuration = Math.Abs(videoTimestamp - this.previousVideoTime.PlaybackTime);
                            if (this.previousVideoTime == SvSampleTime.Empty)
                                videoDuration = 0;

                            // Worked example: timestamps 1,000,000 then 1,400,000 give a gap of
                            // 400,000, which becomes 200,000 at speed 2. With carryOver 0 and
                            // 150,000 elapsed, the remainder is 50,000 and the sample stays held.
                            // At 210,000 elapsed it is -10,000 and the sample is delivered.
                            if(Math.Abs(this.currentSpeed)!=1.0 && this.currentSpeed !=0)
                                videoDuration = videoDuration / Math.Abs(this.currentSpeed);

                            // A negative carryOver from a late delivery shortens this wait by the
                            // same amount.
                            double remainder = videoDuration - elapsed + carryOver;

                            if (remainder <= 0)
                            {
                                // deliver media sample, and reset simple clock accumulator
                                // Video Samples Handling
                                // In reverse the stepped samples were already shown above, so
                                // only forward play delivers the sample here.
                                if (this.currentSpeed > 0.0 && last != null && last.Sample != null && last.Sample.Parent != null && last.Sample.Parent.StreamType == StreamType.Video)
                                {
                                    // OnSampleAvailable delivers the video sample, then
                                    // PlayAudioTo is given its timestamp.
                                    this.OnSampleAvailable(last.Sample);
                                    this.PlayAudioTo(last.Sample.TimeStamp);
                                }
                                //also update the MediaPlayer currentTime
                                if (last != null && last.Sample != null)
                                {
                                    // Runs in both directions; in reverse, this and the pacing are
                                    // the only effects of delivery.
                                    SetCurrentTime(this, last.Sample.TimeStamp);
                                    this.previousVideoTime = last.Sample.TimeStamp;
                                }

                                // accumulate the clock; overflow is not expected as long as playback
                                // will eventually be shut down
                                this.simpleClock = DateTime.Now.Ticks;
                                // Releases the held sample so that the next pass fetches or steps
                                // again.
                                last = null;

                                // Continuing the example, carryOver becomes -10,000 and the next
                                // wait is 10,000 shorter. A remainder larger in size than the
                                // whole gap resets it to 0, as any nonzero remainder does when the
                                // gap was 0.
                                carryOver = remainder;
                                if (Math.Abs(carryOver) > videoDuration)
                                    carryOver = 0; // catch emergency case
                            }
                            else
                            {
                                // While waiting more than 5,000,000 ticks (half a second) on a
                                // long gap, CurrentTime moves forward by the elapsed ticks from
                                // the last delivered timestamp, so CurrentTimeChanged keeps firing
                                // during the wait.
                                if (elapsed > 5000000)
                                {
                                    SetCurrentTime(this, new SvSampleTime(previousVideoTime.PlaybackTime + elapsed));
                                }
                            }
                        }
                    }

                    if (this.videoEndOfStream == true)
                    {
                        // buffer has been depleted of all display engine samples
                        // The player stops itself, dropping the end sample: a SetSpeed(0) made
                        // by a PlaybackHalted handler runs on this thread and is ignored.
                        this.currentSpeed = 0;
                        last = null;
                        this.StopAudio();
                        // Reports the last ValidData timestamp, and the handler runs on this
                        // playback thread.
                        this.OnPlaybackHalted(this.currentVideoTime);
                    }
                }
                catch (ObjectFailedException ex)
                {
                    // Logged only; the loop carries on with its next pass and keeps any held
                    // sample.
                    Logger.WriteLine(LogLevel.Error, "TrackNavigatorPlayer > Object failed exception {0}", ex.Message);
                }
                catch (System.Exception ex)
                {
                    // Other failures are logged and passed to OnOperationException, and the loop
                    // continues.
                    Logger.WriteLine(LogLevel.Error, "TrackNavigatorPlayer > Unhandled exception");
                    this.OnOperationException(ex);
                }

                Thread.Sleep(0); // release timeslice, reduce cpu usage - also needed for when busy-waiting
                #endregion
            }

            // Reached when the kill flag is seen at the top of the loop rather than after the
            // wait.
            this.playbackThread = null;
            playbackThreadEndedEvent.Set();
        }

        /// <summary>
        /// The loop reads this field on each pass, so it can be set before or during playback.
        /// </summary>
        public void SetTrackNavigator(INavigator navigator)
        {
            this.navigator = navigator;
        }

        /// <summary>
        /// Reverse play uses this to show every stepped video sample at once; null and non-video
        /// samples are skipped.
        /// </summary>
        private void ShowVideoSamples(SampleWithStreamIndex[] samples)
        {
            foreach (SampleWithStreamIndex sample in samples)
            {
                // Video Samples Handling
                if (sample.Sample != null && sample.Sample.Parent != null && sample.Sample.Parent.StreamType == StreamType.Video)
                    OnSampleAvailable(sample.Sample);
            }
        }

        /// <summary>
        /// Signals playback to pause at the current position
        /// </summary>
        private void Pause()
        {
            // Pause waits for the playback thread, so calling it from that thread would wait on
            // itself; SetSpeed already returns early there.
            if (System.Threading.Thread.CurrentThread == this.playbackThread)
                throw new Exception("Deadlock ahead!");

            // A repeated pause returns without waiting.
            if (this.paused == true)
                return;

            this.paused = true;
            this.videoEndOfStream = false;
            // Clearing carryOver drops lateness from before the pause so that it does not shorten
            // the first wait after Play.
            this.carryOver = 0;

            // After Shutdown the thread field is null and there is nothing to wait for.
            if (this.playbackThread == null)
                return;
            // The paused event is set at the top of each pass, so this returns once the thread
            // finishes its current pass or is already between passes; it throws after 5 seconds
            // without that.
            if (this.playbackThreadPausedEvent.WaitOne(5000) == false)
                throw new Exception("Timeout waiting for playback thread to pause.");
        }

        /// <summary>
        /// Signals playback to begin
        /// </summary>
        /// <param name="sender">The object requesting playback.</param>
        private void Play(object sender)
        {
            // Unlike Pause, Play does not wait for the thread.
            this.paused = false;
            this.videoEndOfStream = false;

            // Restarting the clock and clearing previousVideoTime makes the first sample after
            // Play due immediately.
            this.simpleClock = DateTime.Now.Ticks;
            this.previousVideoTime = SvSampleTime.Empty;
            
            this.playbackThreadPlayEvent.Set();
        }


        #region IPlayer methods

        /// <summary>
        /// The speed is stored before Play or Pause so that the thread sees it on its next pass,
        /// and audio is stopped on every accepted change.
        /// </summary>
        public void SetSpeed(double speed, object sender)
        {
            // ignore calls from the playback thread to avoid deadlock
            if (System.Threading.Thread.CurrentThread == this.playbackThread)
                return;

            Logger.WriteLine(LogLevel.Debug, "TrackNavigatorPlayer > SetSpeed {0}", speed);
            this.currentSpeed = speed;

            if (this.currentSpeed == 0.0)
                    Pause();
            else
                Play(sender);
            this.StopAudio();
        }

        public void Shutdown(object sender)
        {
            // The field is null once the thread has exited, so a second Shutdown returns at once.
            if (this.playbackThread == null)
                return;
            this.killPlaybackLoop = true; // tell playback thread to die
            this.playbackThreadPlayEvent.Set(); // let the playback thread wake up, and see that it is time to die

            // Throws if the thread has not signalled its exit within 5 seconds.
            if (this.playbackThreadEndedEvent.WaitOne(5000) == false)
                throw new Exception("Timeout waiting for playback thread to end during shutdown.");
        }

        // return samples available for display
        public ISample[] GoToTime(long time, object sender)
        {
            if (navigator == null)
                return null;
            // Clearing end-of-stream and the previous timestamp lets playback, if running,
            // continue from the new position without waiting.
            this.videoEndOfStream = false;
            this.previousVideoTime = SvSampleTime.Empty;

            SampleWithStreamIndex[] samples = navigator.GoToTime(new Welteria.LandaTor.PlaybackAlgorithm.NavigationTime(time));

            // Only video samples are returned and shown; CurrentTime moves only for ValidData
            // ones, but samples in other states are still shown.
            List<ISample> showSamples = new List<ISample>(0);
            // Display all samples available
            foreach (SampleWithStreamIndex sample in samples)
            {
                // Video Samples Handling
                if (sample.Sample != null && sample.Sample.Parent != null && sample.Sample.Parent.StreamType == StreamType.Video)
                {
                    // update the MediaPlayer currentTime
                    if (sample.Sample.SampleState == SampleState.ValidData)
                    {
                        // The time change is reported with the caller's sender, not with this
                        // controller.
                        SetCurrentTime(sender, sample.Sample.TimeStamp);
                    }

                    #region Show Video Samples
                    showSamples.Add(sample.Sample);
                    this.OnSampleAvailable(sample.Sample);
                    #endregion
                }
            }
            return showSamples.ToArray();
        }

        // return samples available for display after stepping forward
        public ISample[] NextSample(object sender)
        { 
            if (this.navigator != null)
            {
                this.videoEndOfStream = false; // force not to be end of stream
                this.previousVideoTime = SvSampleTime.Empty;
                
                SampleWithStreamIndex[] samples = this.navigator.StepForward();
                List<ISample> showSamples = new List<ISample>(0);
                 // Display all samples available
                    foreach (SampleWithStreamIndex sample in samples)
                    {
                        // Video Samples Handling
                        if (sample.Sample != null && sample.Sample.Parent != null && sample.Sample.Parent.StreamType == StreamType.Video)
                        {
                            // update the MediaPlayer currentTime
                            if (sample.Sample.SampleState == SampleState.ValidData)
                            {
                                SetCurrentTime(sender, sample.Sample.TimeStamp);
                            }

                            #region ShowVideoSample
                            // occur when display next sample(from seek bar move)
                            showSamples.Add(sample.Sample);
                            // As in GoToTime, each sample is both returned and passed to the
                            // handler.
                            this.OnSampleAvailable(sample.Sample);
                            #endregion
                        }
                    }
                 return showSamples.ToArray();
            }
            return null;
        }

        // return samples available for display after stepping backward
        public ISample[] PreviousSample(object sender)
        {
            if (this.navigator != null)
            {
                this.videoEndOfStream = false; // force not to be end of stream
                this.previousVideoTime = SvSampleTime.Empty;

                // Same filtering as NextSample, stepping the other way.
                SampleWithStreamIndex[] samples = this.navigator.StepBackward();
                List<ISample> showSamples = new List<ISample>(0);
                foreach (SampleWithStreamIndex sample in samples)
                {
                    if (sample.Sample != null && sample.Sample.Parent != null && sample.Sample.Parent.StreamType == StreamType.Video)
                    {
                         // update the MediaPlayer currentTime
                        if(sample.Sample.SampleState == SampleState.ValidData)
                        {
                            SetCurrentTime(sender, sample.Sample.TimeStamp);
                        }
                    
                        #region Show Video Samples
                        showSamples.Add(sample.Sample);
                        this.OnSampleAvailable(sample.Sample);
                        #endregion
                        
                    }
                }
                return showSamples.ToArray();
            }
            return null;
        }

        // return current samples
        public ISample[] RefreshSamples(object sender)
        {
            if (this.navigator != null)
            {
                // Shows the navigator's current samples again without moving it or changing the
                // playback state.
                List<ISample> showSamples = new List<ISample>(0);
                // Display all samples available
                foreach (SampleWithStreamIndex sample in this.navigator.CurrentSamples)
                {
                    // Video Samples Handling
                    if (sample.Sample != null && sample.Sample.Parent != null && sample.Sample.Parent.StreamType == StreamType.Video)
                    {
                        showSamples.Add(sample.Sample);
                        this.OnSampleAvailable(sample.Sample);
                    }
                }
                return showSamples.ToArray();
            }
            return null;
        }

        #region Events
        public event EventHandler<EventArgs<SvSampleTime>> PlaybackHalted;

         /// <summary>
        /// Called when playback has been halted.  Methods which override this function must call the base class.
        /// </summary>
        /// <param name="time">New time</param>
        protected virtual void OnPlaybackHalted(SvSampleTime time)
        {
            // Raised from the playback thread when the loop reaches end of stream.
            if (this.PlaybackHalted != null)
                PlaybackHalted(this, new EventArgs<SvSampleTime>(time));
        }

        public SvSampleTime CurrentTime
        {
            get
            {
                return this.currentTime;
            }
        }

        /// <summary>
        /// An equal value raises nothing, so repeated calls with the same time do not fire the
        /// event.
        /// </summary>
        private void SetCurrentTime(object sender, SvSampleTime value)
        {

            if (this.currentTime != value)
            {
                this.currentTime = value;
                OnCurrentTimeChanged(sender, currentTime);
            }
        }


        /// <summary>
        /// Called when player has changed CurrentTime property.  Methods which override this function must call the base class.
        /// </summary>
        /// <param name="time">New time</param>
        protected virtual void OnCurrentTimeChanged(object sender, SvSampleTime time)
        {
            if (CurrentTimeChanged != null)
                CurrentTimeChanged(sender, new EventArgs<SvSampleTime>(time));
        }

        public event EventHandler<EventArgs<SvSampleTime>> CurrentTimeChanged;

        #endregion

        public void SetSampleHandler(ISampleHandler sampleHandler)
        {
            this.sampleHandler = sampleHandler;
        }

        public double CurrentSpeed
        {
            get
            {
                return this.currentSpeed; 
            }
        }

        /// <summary>
        /// Called when a sample is available for displaying, IPlayer shouldn't handle decoding and displaying
        /// process (WelteriaPlayer)
        /// </summary>
        /// <param name="sample"></param>
        protected virtual void OnSampleAvailable(ISample sample)
        {
            // Only video samples reach the handler, and nothing is delivered while no handler is
            // set.
            if (this.sampleHandler != null && sample != null && sample.Parent!= null && sample.Parent.StreamType == StreamType.Video)
                this.sampleHandler.SampleAvailable(sample);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Releases the three event handles and sets them to null so that a second Dispose
            // skips them; it does not signal the playback thread, which is what Shutdown does.
            if (this.playbackThreadPlayEvent != null)
            {
                this.playbackThreadPlayEvent.Dispose();
                this.playbackThreadPlayEvent = null;
            }

            if (this.playbackThreadPausedEvent != null)
            {
                this.playbackThreadPausedEvent.Dispose();
                this.playbackThreadPausedEvent = null;
            }

            if (this.playbackThreadEndedEvent != null)
            {
                this.playbackThreadEndedEvent.Dispose();
                this.playbackThreadEndedEvent = null;
            }
        }
        #endregion
    }
}
