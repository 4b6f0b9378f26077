/*
 * A Windows Forms control that plays audio samples on the sound card and shows buffer fill and
 * timing labels. ShowSample creates the WavePlayer lazily from the format of the first raw sample
 * and feeds each sample's data into it. It returns false when the sample is not audio or the
 * player reports a full buffer. Play starts output, while Pause stops output, discards the player
 * and returns the time reached. Times are measured from zeroPointTime, the timestamp of the first
 * sample shown since construction or the last Pause, plus the player's stream time. Every use of
 * the player holds wavePlayerLock, and UpdateUI re-posts itself to the UI thread.
 */
using System;
using System.Windows.Forms;
using Welteria.Audio;
using Welteria.CCTVModel;
using System.Drawing;

namespace Welteria.LandaTor
{
    /// <summary>
    /// views an audio sample by playing it to the soundcard
    /// </summary>
    public class AudioSamplePlayer : UserControl, ISampleControl, IComparable
    {
        private TrackBar trackBarVolume;
        private ProgressBar progressBarBufferFill;
        private Label labelAudioStreamTime;
        private Label labelAudioSampleTime;
        private Label labelAudioCurrentTime;
        private Label labelZeroPointTime;

        /// <summary>
        /// Guards the creation, use and release of wavePlayer. A null wavePlayer means no player
        /// yet, a failed Initialise or a completed Pause.
        /// </summary>
        private object wavePlayerLock;
        private WavePlayer wavePlayer;

        private IStream stream;
        private ISample currentSample;
        /// <summary>
        /// Set by ShowSample and SetCurrentTime; it is only displayed.
        /// </summary>
        private SvSampleTime currentTime;
        /// <summary>
        /// Empty until a sample is shown. Pause sets it back to Empty so the next ShowSample
        /// anchors a new zero point.
        /// </summary>
        private SvSampleTime zeroPointTime;
        /// <summary>
        /// Buffer fill from the player; UpdateUI scales it by 100 for the progress bar, so 0.42
        /// shows as 42.
        /// </summary>
        private double fill;
        /// <summary>
        /// Last stream time read from the player. It is added to PlaybackTime and used as TimeSpan
        /// ticks, so it is in the same tick units.
        /// </summary>
        private long audioStreamTime;
        /// <summary>
        /// The slider value is recorded here on the UI thread and applied to the player only inside
        /// ShowSample, under the lock, when volumeChanged is set.
        /// </summary>
        private int volume;
        private bool volumeChanged;

        public AudioSamplePlayer(IStream stream)
        {
            this.stream = stream;
            wavePlayer = null;
            wavePlayerLock = new object();

            // The slider runs from 0 to 0xFFFF and starts at 0x8000. The bars and labels are each
            // docked to the top, so the order of Add calls fixes their vertical stacking.
            trackBarVolume = new TrackBar();
            trackBarVolume.Maximum = 0xFFFF;
            trackBarVolume.Dock = DockStyle.Top;
            trackBarVolume.Value = 0x8000;
            trackBarVolume.ValueChanged +=new EventHandler(volume_ValueChanged);
            this.Controls.Add(trackBarVolume);

            progressBarBufferFill = new ProgressBar();
            progressBarBufferFill.Maximum = 100;
            progressBarBufferFill.Value = 0;
            progressBarBufferFill.Dock = DockStyle.Top;
            this.Controls.Add(progressBarBufferFill);
                       
            labelAudioSampleTime = new Label();
            labelAudioSampleTime.Text = "Sample Time: ";
            labelAudioSampleTime.Font = new Font(labelAudioSampleTime.Font.FontFamily, 16F, FontStyle.Regular);
            labelAudioSampleTime.Dock = DockStyle.Top;
            this.Controls.Add(labelAudioSampleTime);

            labelAudioStreamTime = new Label();
            labelAudioStreamTime.Text = "Stream Time: ";
            labelAudioStreamTime.Font = new Font(labelAudioStreamTime.Font.FontFamily, 16F, FontStyle.Regular);
            labelAudioStreamTime.Dock = DockStyle.Top;
            this.Controls.Add(labelAudioStreamTime);

            labelAudioCurrentTime = new Label();
            labelAudioCurrentTime.Text = "Current Time: ";
            labelAudioCurrentTime.Font = new Font(labelAudioStreamTime.Font.FontFamily, 16F, FontStyle.Regular);
            labelAudioCurrentTime.Dock = DockStyle.Top;
            this.Controls.Add(labelAudioCurrentTime);

            labelZeroPointTime = new Label();
            labelZeroPointTime.Text = "Zero Point Time: ";
            labelZeroPointTime.Font = new Font(labelAudioStreamTime.Font.FontFamily, 16F, FontStyle.Regular);
            labelZeroPointTime.Dock = DockStyle.Top;
            this.Controls.Add(labelZeroPointTime);

            // volumeChanged starts false, so this starting value is not sent to the player; only a
            // later slider move is.
            volume = trackBarVolume.Value;
            this.BackColor = Color.White;

            InPlayMode = false;
        }

        private void volume_ValueChanged(object sender, EventArgs e)
        {
            volume = trackBarVolume.Value;
            volumeChanged = true;
        }

        #region ISampleControl Members

        public ISample GetSample()
        {
            return currentSample;
        }

        /// <summary>
        /// Returns Empty with no player, otherwise zero point plus stream time: a PlaybackTime of
        /// 1000 with stream time 250 gives 1250. It also refreshes the cached audioStreamTime.
        /// </summary>
        public SvSampleTime GetCurrentTime()
        {
            lock (wavePlayerLock)
            {
                if (wavePlayer == null)
                    return SvSampleTime.Empty;

                audioStreamTime = wavePlayer.GetStreamTime();

                return new SvSampleTime(zeroPointTime.PlaybackTime + audioStreamTime);
            }
        }

        /// <summary>
        /// UpdateUI reads currentSample.TimeStamp, so this relies on ShowSample having accepted a
        /// sample first.
        /// </summary>
        public void SetCurrentTime(SvSampleTime currentTime)
        {
            this.currentTime = currentTime;
            UpdateUI();
        }

        public bool ShowSample(ISample sample)
        {
            if (!(sample is AudioSample))
                return false;

            currentSample = sample;

            // Only the first sample after construction or Pause sets the zero point; later samples
            // leave it in place.
            if (zeroPointTime == SvSampleTime.Empty)
            {
                zeroPointTime = sample.TimeStamp;
            }

            currentTime = sample.TimeStamp;

            AudioSample audioSample = sample as AudioSample;

            // Samples that are not raw or lack uncompressed data are still accepted (true), but
            // they only update currentSample and currentTime.
            if (audioSample != null && audioSample.UncompressedData != null && audioSample.SampleState == SampleState.Raw)
            {
                BufferPoolState state = BufferPoolState.Idle;
                lock (wavePlayerLock)
                {
                    // If Initialise fails, the error is logged and the player stays null, so the
                    // next raw sample tries again, and this call still returns true with fill 0.
                    if (wavePlayer == null)
                    {
                        wavePlayer = new WavePlayer();
                        if (!wavePlayer.Initialise(-1, audioSample.Description.SampleRate, audioSample.Description.BitsPerSample, audioSample.Description.Channels))
                        {
                            Logger.WriteLine(LogLevel.ERROR, "Failed to initialise wave player with audio sample {0}", audioSample.Description.ToString());
                            wavePlayer = null;
                        }
                    }

                    if (wavePlayer != null)
                    {
                        if (volumeChanged)
                        {
                            volumeChanged = false;
                            wavePlayer.SetVolume((short)volume);
                        }
                        state = wavePlayer.FeedIntoBuffer(audioSample.UncompressedData, audioSample.UncompressedData.Length, 0); 
                    }
                }

                // On Full, currentSample and currentTime have already moved but fill is not
                // refreshed; the caller gets false.
                if (state == BufferPoolState.Full)
                    return false;

                // This is a second lock, and Pause may have released the player since the first,
                // hence the null check again.
                lock (wavePlayerLock)
                {
                    if (wavePlayer != null)
                    {
                        fill = wavePlayer.GetBufferFill();
                        audioStreamTime = wavePlayer.GetStreamTime();
                    }
                    else
                    {
                        fill = 0;
                        audioStreamTime = 0;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the player live rather than returning the cached fill field.
        /// </summary>
        public double GetBufferFillLevel()
        {
            lock (wavePlayerLock)
            {
                if (wavePlayer != null)
                    return wavePlayer.GetBufferFill();
                else
                    return 0;
            }
        }

        /// <summary>
        /// Does nothing before a player exists, so InPlayMode stays false until a raw sample has
        /// been fed.
        /// </summary>
        public void Play()
        {
            lock (wavePlayerLock)
            {
                if (wavePlayer != null)
                {
                    wavePlayer.Play();
                    InPlayMode = true;
                }
            }
        }

        public void Flush()
        {
            lock (wavePlayerLock)
            {
                if (wavePlayer != null)
                {
                    wavePlayer.Flush();
                }
            }
        }

        public bool InPlayMode
        {
            get;
            private set;
        }

        /// <summary>
        /// Stream time is read before Stop and Reset. The player is then dropped, so the next
        /// ShowSample builds a new one and re-anchors. The result shifts both clock values by the
        /// stream time: playback 5000 and display 8000 with stream time 300 give 5300 and 8300, in
        /// the same timezone context.
        /// </summary>
        public SvSampleTime Pause()
        {
            lock (wavePlayerLock)
            {
                if (wavePlayer != null)
                {
                    long streamTime = wavePlayer.GetStreamTime();
                    wavePlayer.Stop();
                    InPlayMode = false;
                    wavePlayer.Reset();
                    wavePlayer = null;

                    SvSampleTime timeAtCurrentSample = new SvSampleTime(zeroPointTime.PlaybackTime + streamTime, zeroPointTime.DisplayTime + streamTime, zeroPointTime.TimezoneContext);
                    zeroPointTime = SvSampleTime.Empty;
                    UpdateUI();
                    return timeAtCurrentSample;
                }
            }
            return SvSampleTime.Empty;
        }

        private void UpdateUI()
        {
            // BeginInvoke queues the call and returns at once, so the labels show field values as
            // they are when the queued call runs. This also keeps the call inside Pause's lock
            // from waiting on the UI thread.
            if(InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(UpdateUI));
                return;
            }
            try
            {
                // A fill outside 0 to 1 gives a value outside 0 to 100; the resulting exception is
                // swallowed and the bar keeps its last value.
                progressBarBufferFill.Value = (int)(fill * 100);
            }
            catch (ArgumentOutOfRangeException)
            {
                //ignore progress bar out of value range
            }

            SvSampleTime sampleTime = currentSample.TimeStamp;
            DateTime sampleDateTime = new DateTime(sampleTime.PlaybackTime);
            labelAudioSampleTime.Text = "Sample Time: " + sampleDateTime.ToString("yyyy/MM/dd HH:mm:ss.fff");

            // PlaybackTime values are DateTime ticks. The stream line shows an absolute time and
            // the elapsed span: 15,000,000 ticks prints as 00:00:01.500.
            TimeSpan streamTimeSpan = new TimeSpan(audioStreamTime);
            DateTime streamDateTime = new DateTime(zeroPointTime.PlaybackTime + audioStreamTime);

            labelAudioStreamTime.Text = "Stream Time: " + streamDateTime.ToString("yyyy/MM/dd HH:mm:ss.fff") + "    " + streamTimeSpan.ToString("hh\\:mm\\:ss\\.fff");

            DateTime currentDateTime = new DateTime(currentTime.PlaybackTime);
            labelAudioCurrentTime.Text = "Current Time: " + currentDateTime.ToString("yyyy/MM/dd HH:mm:ss.fff");

            DateTime zeroPointDateTime = new DateTime(zeroPointTime.PlaybackTime);
            labelZeroPointTime.Text = "Zero Point Time: " + zeroPointDateTime.ToString("yyyy/MM/dd HH:mm:ss.fff");
        }

        public IStream Stream
        {
            get { return stream; }
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// Orders controls by stream number; an object that is not an ISampleControl compares as
        /// equal.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is ISampleControl)
            {
                ISampleControl sampleControl = obj as ISampleControl;
                return this.Stream.Number.CompareTo(sampleControl.Stream.Number);
            }

            return 0;
        }

        #endregion

        /// <summary>
        /// Stops and resets any player under the lock before the base class releases the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (wavePlayerLock)
                {
                    if (wavePlayer != null)
                    {
                        wavePlayer.Stop();
                        wavePlayer.Reset();
                    }
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This control shows no buffering message, so both calls do nothing.
        /// </summary>
        public void ShowBufferingMessage()
        {
        }

        public void HideBufferingMessage()
        {
        }
    }
}
