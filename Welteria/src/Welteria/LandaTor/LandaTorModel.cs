using System;
using System.Collections.Generic;
using System.Linq;
using Welteria.CCTVModel;
using Welteria.LandaTor.PlaybackAlgorithm;
using Welteria.LandaTor.PlaybackController;

namespace Welteria.LandaTor
{
    /// <summary>
    /// The state of the viewer: the loaded recording, its tracks and streams, which streams are
    /// selected and how they are shown, the playback speed and the clock. Each change raises its
    /// event; between SuspendEvents and ResumeEvents the selection and display mode events are
    /// held back and raised once, with the final values, by ResumeEvents.
    /// </summary>
    public class LandaTorModel
    {
        /// <summary>
        /// How far back from a seek time the navigator looks for each stream's sample on show.
        /// </summary>
        private static readonly TimeSpan NavigatorSearchRange = TimeSpan.FromSeconds(5);

        public LandaTorModel(DecoderCollection decoderCollection)
        {
            DecoderCollection = decoderCollection;
            // Runs before any handler is attached, so resetting to the defaults through the
            // setters raises nothing here.
            Clear();
        }

        public DecoderCollection DecoderCollection { get; private set; }

        public Decoder Decoder { get; set; }

        /// <summary>
        /// The loaded decoder's description, or DecoderInfo.Unknown when there is none.
        /// </summary>
        public DecoderInfo DecoderInfo
        {
            get { return Decoder != null ? Decoder.Info : DecoderInfo.Unknown; }
        }

        public string LoadUrl { get; set; }

        public string CRISReference { get; set; }

        public event EventHandler<EventArgs<LoadState>> LoadStateChanged;

        public LoadState LoadState
        {
            get { return loadState; }
            set
            {
                // Setting the current state again raises nothing, so handlers see each change
                // once.
                if (loadState == value)
                    return;
                loadState = value;
                if (LoadStateChanged != null)
                    LoadStateChanged(this, new EventArgs<LoadState>(value));
            }
        }

        public event EventHandler<EventArgs<double>> PlaybackSpeedChanged;

        public double PlaybackSpeed
        {
            get { return playbackSpeed; }
            set
            {
                if (playbackSpeed == value)
                    return;
                playbackSpeed = value;
                if (PlaybackSpeedChanged != null)
                    PlaybackSpeedChanged(this, new EventArgs<double>(value));
            }
        }

        public event EventHandler<EventArgs<SvSampleTime>> CurrentClockTimeChanged;

        public SvSampleTime CurrentClockTime { get; private set; }

        public void SetCurrentClockTime(object sender, SvSampleTime time)
        {
            // Repeated ticks at the same time raise nothing. The caller's sender is passed on
            // rather than the model, so handlers can tell who moved the clock.
            if (CurrentClockTime == time)
                return;
            CurrentClockTime = time;
            if (CurrentClockTimeChanged != null)
                CurrentClockTimeChanged(sender, new EventArgs<SvSampleTime>(time));
        }

        public event EventHandler<EventArgs<SvSampleTime>> CurrentSampleTimeChanged;

        public event EventHandler<EventArgs<SvSampleTime>> ExportStartTimeChanged;

        public event EventHandler<EventArgs<SvSampleTime>> ExportEndTimeChanged;

        /// <summary>
        /// The start and end of the part to export (Convert menu), Empty until set.
        /// </summary>
        public SvSampleTime ExportStartTime
        {
            get { return exportStartTime; }
            set
            {
                // Unlike the other setters there is no equality check: setting the same time
                // raises the event again.
                exportStartTime = value;
                if (ExportStartTimeChanged != null)
                    ExportStartTimeChanged(this, new EventArgs<SvSampleTime>(value));
            }
        }

        public SvSampleTime ExportEndTime
        {
            get { return exportEndTime; }
            set
            {
                exportEndTime = value;
                if (ExportEndTimeChanged != null)
                    ExportEndTimeChanged(this, new EventArgs<SvSampleTime>(value));
            }
        }

        public event EventHandler<EventArgs<bool>> FootPedalConnectedChanged;

        public bool FootPedalConnected
        {
            get { return footPedalConnected; }
            set
            {
                if (footPedalConnected == value)
                    return;
                footPedalConnected = value;
                if (FootPedalConnectedChanged != null)
                    FootPedalConnectedChanged(this, new EventArgs<bool>(value));
            }
        }

        public event EventHandler<EventArgs<IStream>> StreamAvailable;

        public ITrack[] KnownTracks
        {
            // A copy, so callers can neither change the list nor be disturbed by a track added
            // while they enumerate it.
            get { return knownTracks.ToArray(); }
        }

        /// <summary>
        /// The streams of every known track, or null when no track is known.
        /// </summary>
        public IStream[] KnownStreams
        {
            get
            {
                // Null rather than empty; callers guard with ?? new IStream[0].
                if (knownTracks.Count == 0)
                    return null;
                return knownTracks.SelectMany(t => t.Streams).ToArray();
            }
        }

        public void AddTrack(ITrack track)
        {
            // A track added twice announces its streams only once. A new track raises
            // StreamAvailable once per stream, in the track's order.
            if (knownTracks.Contains(track))
                return;
            knownTracks.Add(track);
            foreach (IStream stream in track.Streams)
            {
                if (StreamAvailable != null)
                    StreamAvailable(this, new EventArgs<IStream>(stream));
            }
        }

        /// <summary>
        /// From the first sample of the earliest stream to the last sample of the latest one.
        /// </summary>
        public TimeRange TimeRange
        {
            get
            {
                // Only Stream instances widen the range. For example, streams from 10 to 20 and
                // from 5 to 30 give 5 to 30; with none, both ends are Empty.
                Stream[] streams = (KnownStreams ?? new IStream[0]).OfType<Stream>().ToArray();
                if (streams.Length == 0)
                    return new TimeRange(SvSampleTime.Empty, SvSampleTime.Empty);
                return new TimeRange(
                    new SvSampleTime(streams.Min(s => s.FirstTime.PlaybackTime)),
                    new SvSampleTime(streams.Max(s => s.LastTime.PlaybackTime)));
            }
        }

        public event EventHandler<EventArgs<ITrack>> SelectedTrackChanged;

        public ITrack SelectedTrack
        {
            get { return selectedTrack; }
            set
            {
                if (selectedTrack == value)
                    return;
                selectedTrack = value;
                if (SelectedTrackChanged != null)
                    SelectedTrackChanged(this, new EventArgs<ITrack>(value));
            }
        }

        public event EventHandler<EventArgs<IStream[]>> SelectedStreamsChanged;

        public event EventHandler<EventArgs<IStream[]>> SelectedVideoStreamsChanged;

        /// <summary>
        /// The selected streams in the order of KnownStreams.
        /// </summary>
        public IStream[] SelectedStreams
        {
            // Selected streams that are not known are left out, and the order follows the tracks,
            // not the order of selection.
            get { return (KnownStreams ?? new IStream[0]).Where(s => selectedStreams.Contains(s)).ToArray(); }
        }

        public IStream[] SelectedVideoStreams
        {
            get { return SelectedStreams.Where(s => s.StreamType == StreamType.Video).ToArray(); }
        }

        public void SelectStream(IStream stream)
        {
            // Null, or a stream already selected, changes nothing and raises nothing.
            if (stream == null || selectedStreams.Contains(stream))
                return;
            selectedStreams.Add(stream);
            OnSelectionChanged();
        }

        public void DeselectStream(IStream stream)
        {
            // Deselecting a stream that is not selected raises nothing.
            if (!selectedStreams.Remove(stream))
                return;
            OnSelectionChanged();
        }

        public void SetSelectedStreams(IStream[] streams)
        {
            // Always raises, even when the selection is unchanged. The array is copied, so later
            // changes to it do not reach the model.
            selectedStreams = new List<IStream>(streams);
            OnSelectionChanged();
        }

        public void SelectAllStreams()
        {
            SetSelectedStreams(KnownStreams ?? new IStream[0]);
        }

        public void DeselectAllStreams()
        {
            SetSelectedStreams(new IStream[0]);
        }

        /// <summary>
        /// A navigator over the selected streams of the selected track. Once the clock has been
        /// set it is positioned at the clock time, so its current samples are those on show.
        /// </summary>
        public INavigator SelectedTrackNavigator
        {
            get
            {
                // With no track selected the name is empty and every selected stream is added.
                StreamsTrack track = new StreamsTrack(selectedTrack != null ? selectedTrack.Name : "");
                foreach (IStream stream in SelectedStreams)
                {
                    // With a track selected, selected streams of other tracks are left out.
                    if (selectedTrack == null || selectedTrack.Streams.Contains(stream))
                        track.AddStream(stream);
                }
                LockingTrackNavigator navigator = new LockingTrackNavigator(track, NavigatorSearchRange);
                // Empty and MinValue both mean the clock is unset; the navigator then stays where
                // it starts.
                if (CurrentClockTime != SvSampleTime.Empty && CurrentClockTime != SvSampleTime.MinValue)
                    navigator.GoToTime(new NavigationTime(CurrentClockTime.PlaybackTime));
                return navigator;
            }
        }

        public event EventHandler<EventArgs<DisplayMode>> DisplayModeChanged;

        public DisplayMode DisplayMode
        {
            get { return displayMode; }
            set
            {
                if (displayMode == value)
                    return;
                displayMode = value;
                // While suspended only a flag is kept. A change that is changed back still raises
                // one event at resume, carrying the value current then.
                if (suspendCount > 0)
                    displayModePending = true;
                else if (DisplayModeChanged != null)
                    DisplayModeChanged(this, new EventArgs<DisplayMode>(value));
            }
        }

        public void SuspendEvents()
        {
            suspendCount++;
        }

        public void ResumeEvents()
        {
            // An unmatched call does nothing, and only the outermost of nested calls raises the
            // held events.
            if (suspendCount == 0 || --suspendCount > 0)
                return;
            // The selection is raised before the display mode, so layout on the display mode
            // change already sees the new selection's controls.
            if (selectionPending)
            {
                selectionPending = false;
                OnSelectionChanged();
            }
            if (displayModePending)
            {
                displayModePending = false;
                if (DisplayModeChanged != null)
                    DisplayModeChanged(this, new EventArgs<DisplayMode>(displayMode));
            }
        }

        private void OnSelectionChanged()
        {
            // While suspended both selection events are held back together.
            if (suspendCount > 0)
            {
                selectionPending = true;
                return;
            }
            // SelectedStreamsChanged goes first; the view builds the controls in it before the
            // video-only event and the controller's handlers run.
            if (SelectedStreamsChanged != null)
                SelectedStreamsChanged(this, new EventArgs<IStream[]>(SelectedStreams));
            if (SelectedVideoStreamsChanged != null)
                SelectedVideoStreamsChanged(this, new EventArgs<IStream[]>(SelectedVideoStreams));
        }

        /// <summary>
        /// Closes and releases the decoder and forgets the recording: no tracks or streams, nothing
        /// selected, all streams shown, speed 0, the clock unset and NotLoaded.
        /// </summary>
        public void Clear()
        {
            // Closed before released. Once null, DecoderInfo reads Unknown.
            if (Decoder != null)
            {
                Decoder.Close();
                Decoder.Release();
                Decoder = null;
            }
            knownTracks.Clear();
            selectedTrack = null;
            // The list is cleared in place rather than through SetSelectedStreams, so the events
            // are raised only when something was selected.
            bool hadSelection = selectedStreams.Count > 0;
            selectedStreams.Clear();
            if (hadSelection)
                OnSelectionChanged();
            DisplayMode = DisplayMode.AllStreams;
            PlaybackSpeed = 0;
            SetCurrentClockTime(this, SvSampleTime.Empty);
            ExportStartTime = SvSampleTime.Empty;
            ExportEndTime = SvSampleTime.Empty;
            LoadUrl = null;
            // Set last, so NotLoaded handlers find everything else already reset.
            LoadState = LoadState.NotLoaded;
        }

        private LoadState loadState;
        private double playbackSpeed;
        private bool footPedalConnected;
        private SvSampleTime exportStartTime = SvSampleTime.Empty;
        private SvSampleTime exportEndTime = SvSampleTime.Empty;
        private DisplayMode displayMode;
        private ITrack selectedTrack;
        private List<ITrack> knownTracks = new List<ITrack>();
        private List<IStream> selectedStreams = new List<IStream>();
        private int suspendCount;
        private bool selectionPending;
        private bool displayModePending;
    }
}
