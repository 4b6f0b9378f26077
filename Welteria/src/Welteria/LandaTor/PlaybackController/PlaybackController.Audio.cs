using System;
using System.Collections.Generic;
using Welteria.LandaTor.PlaybackAlgorithm;
using Welteria.CCTVModel;

namespace Welteria.LandaTor.PlaybackController
{
    /// <summary>
    /// The audio side of the player. Audio plays only forwards at normal speed: as each video
    /// sample is delivered, the audio samples up to AudioLead past it are handed to the control
    /// that the sample handler gives for their stream, and that control is started. Any speed
    /// change, and the end of playback, stops and flushes the audio controls.
    /// </summary>
    public partial class PlaybackController
    {
        private static readonly TimeSpan AudioLead = TimeSpan.FromSeconds(1);

        private bool enableAudio;
        private object audioLock = new object();
        private List<ISampleControl> playingAudioControls = new List<ISampleControl>();
        // An audio sample the control refused because its buffer was full, offered again first.
        private ISample pendingAudioSample;

        public PlaybackController(IActivityThread activityThread, bool enableAudio)
            : this()
        {
            this.enableAudio = enableAudio;
        }

        /// <summary>
        /// Raised on the playback thread when an exception escapes a playback step.
        /// </summary>
        public event EventHandler<EventArgs<Exception>> OperationException;

        protected virtual void OnOperationException(Exception ex)
        {
            if (OperationException != null)
                OperationException(this, new EventArgs<Exception>(ex));
        }

        private void PlayAudioTo(SvSampleTime videoTime)
        {
            if (!this.enableAudio || this.currentSpeed != 1.0 || this.sampleHandler == null || this.navigator == null)
                return;

            lock (this.audioLock)
            {
                NavigationTime endTime = new NavigationTime(videoTime.PlaybackTime) + AudioLead;
                while (true)
                {
                    ISample sample = this.pendingAudioSample;
                    this.pendingAudioSample = null;
                    if (sample == null)
                    {
                        SSIResult next = this.navigator.NextAudioSample(endTime);
                        if (next.Result == false || next.Sample == null || next.Sample.Sample == null || next.Sample.Sample.Parent == null)
                            break;
                        sample = next.Sample.Sample;
                    }

                    ISampleControl control = this.sampleHandler.GetControl(sample.Parent);
                    if (control == null)
                        continue;
                    if (!control.ShowSample(sample))
                    {
                        this.pendingAudioSample = sample;
                        break;
                    }
                    if (!this.playingAudioControls.Contains(control))
                    {
                        control.Play();
                        this.playingAudioControls.Add(control);
                    }
                }
            }
        }

        private void StopAudio()
        {
            lock (this.audioLock)
            {
                foreach (ISampleControl control in this.playingAudioControls)
                {
                    control.Pause();
                    control.Flush();
                }
                this.playingAudioControls.Clear();
                this.pendingAudioSample = null;
            }
        }
    }
}
