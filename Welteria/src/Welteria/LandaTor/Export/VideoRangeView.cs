/*
 * Shows the start and end frames of a selected time range of one stream. It also draws a bar for
 * the stream itself when it is audio, and one bar for each linked stream that is also selected.
 * Each Update...Thumbnail method queues itself on opThread when called from another thread. There
 * it seeks the stream and passes the sample to a Set...Sample method. That method marshals to the
 * UI thread, swaps in the new sample and releases the old one, repaints, and raises the matching
 * event. Release stops this work through the released flag and clears both queued slots. OnPaint
 * lays out the thumbnails and bars and resizes the control to fit them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Drawing.Drawing2D;

namespace Welteria.LandaTor.Export
{
    public partial class VideoRangeView : UserControl
    {
        public VideoRangeView(
            CCTVModel.IStream stream,
            Welteria.CCTVModel.SvSampleTime startTime,
            Welteria.CCTVModel.SvSampleTime endTime,
            CCTVModel.IStream[] selectedStreams,
            OperationThread opThread)
        {
            // User painting with double buffering lets OnPaint draw everything itself without
            // flicker. ResizeRedraw repaints when OnPaint changes the height.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            // Set before any thumbnail work, so the update and set methods below do not return
            // early.
            this.released = false;

            InitializeComponent();

            this.opThread = opThread;
            this.stream = stream;
            this.startTime = startTime;
            this.endTime = endTime;
            this.selectedStreams = selectedStreams;

            // Both fetches start here. For a video stream they are queued on opThread unless the
            // constructor itself runs on opThread.DebugThread, so the thumbnails normally arrive
            // later through SetStartSample and SetEndSample.
            UpdateStartThumbnail();

            UpdateEndThumbnail();

            // The height left by InitializeComponent is the base to which OnPaint adds 20 pixels
            // for each linked stream bar.
            originalHeight = Height;
        }

        public CCTVModel.IStream[] LinkedStreams
        {
            get
            {
                // Keeps only the linked streams that are also in selectedStreams, in the order
                // LinkedStreams returns them; none when there is no stream or parent.
                if ((stream != null) && (stream.Parent != null))
                {
                    List<Welteria.CCTVModel.IStream> selected = new List<CCTVModel.IStream>();
                    Welteria.CCTVModel.IStream[] linkedStreams = stream.Parent.LinkedStreams(stream);
                    foreach (Welteria.CCTVModel.IStream linkedStream in linkedStreams)
                    {
                        if (selectedStreams.Contains(linkedStream))
                        {
                            selected.Add(linkedStream);
                        }
                    }
                    return selected.ToArray();
                }

                return new CCTVModel.IStream[0];
            }
        }

        /// <summary>
        /// Refresh repaints at once, which recomputes LinkedStreams against the new selection and
        /// resizes the control.
        /// </summary>
        public void UpdateLinkedStreams(CCTVModel.IStream[] selectedStreams)
        {
            this.selectedStreams = selectedStreams;
            Refresh();
        }

        /// <summary>
        /// After this, queued or in-progress updates stop at their released check. The two slots
        /// used with Enslot are cleared: the hash code for the start thumbnail and the hash code
        /// plus one for the end thumbnail.
        /// </summary>
        public void Release()
        {
            this.released = true;

            opThread.Clear(this.GetHashCode());
            opThread.Clear(this.GetHashCode() + 1);
        }

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        /// <value>The start time.</value>
        public Welteria.CCTVModel.SvSampleTime StartTime
        {
            get
            {
                return startTime;
            }

            // Each assignment starts a new fetch, even when the time has not changed.
            set
            {
                startTime = value;

                UpdateStartThumbnail();
            }
        }

        /// <summary>
        /// Gets or sets the end time.
        /// </summary>
        /// <value>The end time.</value>
        public Welteria.CCTVModel.SvSampleTime EndTime
        {
            get
            {
                return endTime;
            }

            set
            {
                endTime = value;

                UpdateEndThumbnail();
            }
        }

        private int originalHeight;

        /// <summary>
        /// Occurs when the starting thumbnail is updated
        /// </summary>
        public event EventHandler<EventArgs<Welteria.CCTVModel.VideoSample>> StartThumbnailUpdated;

        /// <summary>
        /// Called when the starting thumbnail is updated
        /// </summary>
        /// <param name="sample">The new thumbnail sample</param>
        protected virtual void OnStartThumbnailUpdated(CCTVModel.VideoSample sample)
        {
            // Runs on the UI thread, after the repaint in SetStartSample. The argument is null for
            // an audio stream.
            if (StartThumbnailUpdated != null)
            {
                StartThumbnailUpdated(this, new EventArgs<Welteria.CCTVModel.VideoSample>(sample));
            }

            return;
        }

        /// <summary>
        /// Occurs when the ending thumbnail is updated
        /// </summary>
        public event EventHandler<EventArgs<Welteria.CCTVModel.VideoSample>> EndThumbnailUpdated;

        /// <summary>
        /// Called when the ending thumbnail is updated
        /// </summary>
        /// <param name="sample">The new thumbnail sample</param>
        protected virtual void OnEndThumbnailUpdated(CCTVModel.VideoSample sample)
        {
            if (EndThumbnailUpdated != null)
            {
                EndThumbnailUpdated(this, new EventArgs<Welteria.CCTVModel.VideoSample>(sample));
            }

            return;
        }

        private bool released;

        // The thread to use for operations involving the video streams
        private OperationThread opThread;

        /// <summary>
        /// Streams chosen for export. OnPaint draws this view's own content only when stream is
        /// among them, and LinkedStreams keeps only the linked streams found here.
        /// </summary>
        Welteria.CCTVModel.IStream[] selectedStreams;

        // The stream that this view represents
        private Welteria.CCTVModel.IStream stream;

        // The start time for the selected region of the stream
        private Welteria.CCTVModel.SvSampleTime startTime;

        // The end time for the selected region of the stream
        private Welteria.CCTVModel.SvSampleTime endTime;

        /// <summary>
        /// The thumbnails currently shown. Each is replaced and released only through
        /// SetStartSample or SetEndSample, on the UI thread.
        /// </summary>
        private Welteria.CCTVModel.VideoSample startSample;
        private Welteria.CCTVModel.VideoSample endSample;

        private void UpdateStartThumbnail()
        {
            // Once released, no new fetch is queued or run.
            if (released)
            {
                return;
            }

            switch (stream.StreamType)
            {
                case CCTVModel.StreamType.AudioStream:
                    // An audio stream has no frame to show, so the thumbnail is cleared directly
                    // without going through opThread.
                    SetStartSample(null);
                    break;

                case Welteria.CCTVModel.StreamType.VideoStream:
                    {
                        // When the current thread is not opThread.DebugThread, the method queues
                        // itself under this view's hash code and returns. The queued call then
                        // takes the else branch.
                        if (Thread.CurrentThread != opThread.DebugThread)
                        {
                            opThread.Enslot(new SlottedFunction(UpdateStartThumbnail, this, null), this.GetHashCode());
                        }
                        else
                        {
                            try
                            {
                                // Seeks the stream to startTime. The sample is kept only when its
                                // parent is a video stream. The as cast turns any other sample
                                // type into null, which clears the thumbnail.
                                Welteria.CCTVModel.ISample sample =
                                    stream.GoToTime(new Welteria.CCTVModel.SvSeekParams(startTime));

                                if (sample.Parent.StreamType == Welteria.CCTVModel.StreamType.VideoStream)
                                {
                                    SetStartSample(sample as Welteria.CCTVModel.VideoSample);
                                }
                            }
                            catch (Welteria.CCTVModel.EndOfStreamBeforeStartException ex)
                            {
                                // When the seek reports EndOfStreamBeforeStartException, the
                                // stream's next sample is used instead; any CCTVModelException
                                // here leaves the current thumbnail unchanged.
                                try
                                {
                                    Welteria.CCTVModel.ISample sample = stream.GetNextSample();

                                    if (sample.Parent.StreamType == Welteria.CCTVModel.StreamType.VideoStream)
                                    {
                                        SetStartSample(sample as Welteria.CCTVModel.VideoSample);
                                    }
                                }
                                catch (Welteria.CCTVModel.CCTVModelException)
                                {
                                    // do nothing
                                }
                            }
                            catch (Welteria.CCTVModel.CCTVModelException)
                            {
                                // do nothing
                            }
                        }
                    }
                    break;

                default:
                    break;
            }

            return;
        }

        private void UpdateEndThumbnail()
        {
            if (released)
            {
                return;
            }

            switch (stream.StreamType)
            {
                case CCTVModel.StreamType.AudioStream:
                    SetEndSample(null);
                    break;

                case Welteria.CCTVModel.StreamType.VideoStream:
                    {
                        if (Thread.CurrentThread != opThread.DebugThread)
                        {
                            // Queues the same way as the start thumbnail, but under hash code plus
                            // one, so start and end requests occupy separate slots.
                            opThread.Enslot(new SlottedFunction(UpdateEndThumbnail, this, null), this.GetHashCode() + 1);
                        }
                        else
                        {
                            try
                            {
                                Welteria.CCTVModel.ISample sample =
                                    stream.GoToTime(new Welteria.CCTVModel.SvSeekParams(endTime));

                                // Unlike the start case, there is no fallback: any
                                // CCTVModelException leaves the previous end thumbnail in place.
                                if (sample is Welteria.CCTVModel.VideoSample)
                                {
                                    SetEndSample(sample as Welteria.CCTVModel.VideoSample);
                                }
                            }
                            catch (Welteria.CCTVModel.CCTVModelException)
                            {
                                // do nothing
                            }
                        }
                    }
                    break;

                default:
                    break;
            }

            return;
        }

        private void SetStartSample(Welteria.CCTVModel.VideoSample sample)
        {
            if (released)
            {
                return;
            }

            // Invoke is synchronous, so the calling thread waits here until the UI thread has
            // stored the sample and repainted.
            if (InvokeRequired)
            {
                Invoke(new Action<Welteria.CCTVModel.VideoSample>(SetStartSample), new object[] { sample });
            }
            else
            {
                // The old sample is released only when it differs from the new one, so setting the
                // same sample twice does not release the one still on show.
                if ((startSample != null) && (startSample != sample))
                {
                    startSample.Release();
                }

                startSample = sample;

                Refresh();

                OnStartThumbnailUpdated(sample);
            }

            return;
        }

        private void SetEndSample(Welteria.CCTVModel.VideoSample sample)
        {
            if (released)
            {
                return;
            }

            if (InvokeRequired)
            {
                Invoke(new Action<Welteria.CCTVModel.VideoSample>(SetEndSample), new object[] { sample });
            }
            else
            {
                // Follows the same release-and-replace rule as SetStartSample, for the end
                // thumbnail.
                if ((endSample != null) && (endSample != sample))
                {
                    endSample.Release();
                }

                endSample = sample;

                Refresh();

                OnEndThumbnailUpdated(sample);
            }

            return;
        }

        /// <summary>
        /// Fills one rounded bar for an audio stream, running from leftBoundary.X to 120 pixels
        /// before rightBoundary.X. Each end cap is 20 wide and 40 tall, from Y-20 to Y+20, and the
        /// caps are joined by a 20-pixel band from Y to Y+20 with the loudspeaker icon at its left.
        /// Returns the band's bottom-right corner. For example, left (120, 0) and right (683, 0)
        /// give caps at 120–140 and 543–563 and a band at 140–543, and return (543, 20).
        /// </summary>
        private Point DrawAudioLink(Graphics g, Point leftBoundary, Point rightBoundary)
        {
            Point topLeftRoundedCorner = new Point(leftBoundary.X, leftBoundary.Y);
            Point topLeftArcCorner = new Point(topLeftRoundedCorner.X, topLeftRoundedCorner.Y - 20);
            Point topLeftJoinCorner = new Point(topLeftRoundedCorner.X + 20, topLeftArcCorner.Y);
            Point bottomLeftJoinCorner = new Point(topLeftJoinCorner.X, topLeftRoundedCorner.Y + 20);

            GraphicsPath leftPath = new GraphicsPath();
            leftPath.AddLine(topLeftArcCorner, topLeftJoinCorner);
            leftPath.AddLine(topLeftJoinCorner, bottomLeftJoinCorner);
            // A 40x40 ellipse box at (X, Y-20), swept from 90° to 180°, rounds the cap's
            // lower-left corner between (X+20, Y+20) and (X, Y).
            leftPath.AddArc(topLeftArcCorner.X, topLeftArcCorner.Y, 40, 40, 90, 90);

            g.FillPath(Brushes.LightBlue, leftPath);

            Point topRightRoundedCorner = new Point(rightBoundary.X - 120, leftBoundary.Y);
            Point topRightArcCorner = new Point(topRightRoundedCorner.X, topRightRoundedCorner.Y - 20);
            Point topRightJoinCorner = new Point(topRightRoundedCorner.X - 20, topRightArcCorner.Y);
            Point bottomRightJoinCorner = new Point(topRightJoinCorner.X, topRightRoundedCorner.Y + 20);

            GraphicsPath rightPath = new GraphicsPath();
            rightPath.AddLine(topRightArcCorner, topRightJoinCorner);
            rightPath.AddLine(topRightJoinCorner, bottomRightJoinCorner);
            // The mirror arc, swept from 90° back to 0°, rounds the right cap's lower-right
            // corner.
            rightPath.AddArc(topRightArcCorner.X - 40, topRightArcCorner.Y, 40, 40, 90, -90);

            g.FillPath(Brushes.LightBlue, rightPath);

            // The width is the span minus 160: 20 for the left cap, 120 of right margin and 20 for
            // the right cap. The band therefore ends exactly at the right cap's inner edge.
            Rectangle rectMid = new Rectangle(topLeftRoundedCorner.X + 20, topLeftRoundedCorner.Y, rightBoundary.X - leftBoundary.X - 160, 20);

            g.FillRectangle(Brushes.LightBlue, rectMid);

            // Centres the icon vertically inside the 20-pixel band.
            g.DrawImageUnscaled(ApplicationResources.LoudspeakerImage, new Point(rectMid.Left, rectMid.Top + (20 - ApplicationResources.LoudspeakerImage.Height) / 2)); 

            return new Point(rectMid.Right, rectMid.Bottom);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Two 215x122 thumbnail boxes sit at the left and right edges, and the linked stream
            // bars stack downward in 20-pixel steps.
            Point lastPoint = new Point(0, 0);
            Rectangle rectLeft = new Rectangle(0, 0, 215, 122);
            Rectangle rectRight = new Rectangle(this.Width - 215, 0, 215, 122);

            // When this stream is selected, the first linked bar starts at Y 122, below the
            // thumbnails; otherwise it starts at the top.
            if (selectedStreams.Contains(stream))
            {
                lastPoint = new Point(rectRight.Right, rectRight.Bottom);
            }

            Welteria.CCTVModel.IStream[] linkedStreams = LinkedStreams;

            // Grows the control so the bars fit: two linked streams on a base of 122 give 162.
            Height = originalHeight + 20*linkedStreams.Length;

            Rectangle rect;

            foreach (Welteria.CCTVModel.IStream otherStream in linkedStreams)
            {
                // Every bar starts 120 pixels in from the left. Only Y carries over, taken from
                // the bottom returned for the previous bar, so each bar sits 20 pixels below the
                // last.
                lastPoint = new Point(rectLeft.Left + 120, lastPoint.Y);
                lastPoint = DrawAudioLink(e.Graphics, lastPoint, new Point(rectRight.Right, lastPoint.Y));
            }

            if (selectedStreams.Contains(stream))
            {
                switch (stream.StreamType)
                {
                    case CCTVModel.StreamType.AudioStream:
                        // A selected audio stream gets its own bar at the top, in the space that
                        // thumbnails use for video.
                        lastPoint = new Point(rectLeft.Left + 120, 0);
                        DrawAudioLink(e.Graphics, lastPoint, new Point(rectRight.Right, lastPoint.Y));
                        break;

                    case Welteria.CCTVModel.StreamType.VideoStream:
                        // A missing sample or image shows as a light blue box. A present one is
                        // scaled to fit, centred and outlined in black.
                        if ((startSample != null) && (startSample.Image != null))
                        {
                            rect = AspectRatio.ResizeAndCenterInRectangle(startSample.Image.Size, rectLeft);
                            e.Graphics.DrawImage(startSample.Image, rect);
                            e.Graphics.DrawRectangle(Pens.Black, rectLeft);
                        }
                        else
                        {
                            e.Graphics.FillRectangle(Brushes.LightBlue, rectLeft);
                        }

                        if ((endSample != null) && (endSample.Image != null))
                        {
                            rect = AspectRatio.ResizeAndCenterInRectangle(endSample.Image.Size, rectRight);
                            e.Graphics.DrawImage(endSample.Image, rect);
                            e.Graphics.DrawRectangle(Pens.Black, rectRight);
                        }
                        else
                        {
                            e.Graphics.FillRectangle(Brushes.LightBlue, rectRight);
                        }
                        break;

                    default:
                        break;
                }

                lastPoint = new Point(rectRight.Right, rectRight.Bottom);
            }

            base.OnPaint(e);
        }
    }
}
