/*
 * Draws a time bar with a selected region between two handles that the user drags with the left
 * mouse button. SetStartAndEndTime fixes the full range and resets the selection to it. Each paint
 * recomputes the bar from the control's size, converts the selection times to pixels, and caches
 * those pixels and the handle hit areas for the mouse handlers to test against. Dragging a handle
 * updates the selection time, raises the matching change event and repaints.
 */
using System;
using System.Windows.Forms;
using Welteria.CCTVModel;

namespace Welteria.LandaTor.Export
{
    public partial class ExportTimeline : UserControl
    {
        ToolTip toolTip;

        SvSampleTime startTime;
        SvSampleTime selectionStartTime;
        int selectionStartPixel;

        SvSampleTime endTime;
        SvSampleTime selectionEndTime;
        int selectionEndPixel;

        int timelineTop;
        int timelineHeight;

        System.Drawing.Rectangle timelineRect;

        System.Drawing.Rectangle selectionRegionStartRect;
        System.Drawing.Rectangle selectionRegionEndRect;

        int oldPosX = 0;
        int oldPosY = 0;

        /// <summary>
        /// mouseDown is set only by a left press. The moving flags keep a drag going after the
        /// cursor leaves a handle's hit area, until the button is released.
        /// </summary>
        bool mouseDown = false;
        bool movingStartPoint = false;
        bool movingEndPoint = false;

        public event EventHandler<EventArgs<SvSampleTime>> SelectionStartTimeChanged;
        public event EventHandler<EventArgs<SvSampleTime>> SelectionEndTimeChanged;

        public ExportTimeline()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            toolTip = new ToolTip();
            InitializeComponent();

            labelEndTime.Text = SvSampleTime.Empty.ToString();
            labelStartTime.Text = SvSampleTime.Empty.ToString();
        }

        /// <summary>
        /// Resets the selection to the whole range, discarding any earlier selection, and repaints
        /// at once. No change event is raised here, and none is raised by the SelectionStartTime or
        /// SelectionEndTime setters either; only a drag raises one.
        /// </summary>
        public void SetStartAndEndTime(SvSampleTime startTime, SvSampleTime endTime)
        {
            this.startTime = startTime;
            this.endTime = endTime;

            this.selectionStartTime = startTime;
            this.selectionEndTime = endTime;

            labelEndTime.Text = endTime.ToString();
            labelStartTime.Text = startTime.ToString();

            Refresh();
        }

        public SvSampleTime SelectionStartTime
        {
            get { return selectionStartTime; }
            set {
                selectionStartTime = value;
                Refresh();
            }
        }

        public SvSampleTime SelectionEndTime
        {
            get { return selectionEndTime; }
            set
            {
                selectionEndTime = value;
                Refresh();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Geometry comes from the current size on every paint. At the designer size of 693 by
            // 40, the bar starts at x 10, y 0 and is 673 by 20 pixels.
            timelineTop = this.ClientSize.Height - 40;
            timelineHeight = 20;
            timelineRect = new System.Drawing.Rectangle(10, timelineTop, (ClientSize.Width - 20), timelineHeight);

            selectionStartPixel = GetPixelAtTime(selectionStartTime);
            selectionEndPixel = GetPixelAtTime(selectionEndTime);

            e.Graphics.DrawRectangle(System.Drawing.Pens.LightGray, timelineRect);
            DrawSelectionRegion(selectionStartPixel, selectionEndPixel, e.Graphics);           
        }

        /// <summary>
        /// When either end maps outside the bar, nothing is drawn, and the handle hit areas keep
        /// the values from the last paint that drew them.
        /// </summary>
        void DrawSelectionRegion(int startPixel, int endPixel, System.Drawing.Graphics g)
        {
            //Bounds checking - don't attempt to draw
            if (startPixel < timelineRect.Left || endPixel > timelineRect.Right)
            {
                return;
            }

            // The red fill sits between the handles: 2 pixels right of the start, 3 pixels
            // narrower than the span, and 5 pixels in from the bar's top and bottom.
            g.FillRectangle(System.Drawing.Brushes.IndianRed, 
                new System.Drawing.Rectangle(startPixel + 2, timelineTop + 5, endPixel - startPixel - 3, timelineHeight - 10));

            // Each hit area is 10 pixels wide, centred on its handle, and reaches 10 pixels below
            // the bar.
            selectionRegionStartRect = new System.Drawing.Rectangle(startPixel - 5, timelineTop, 10, timelineHeight + 10);
            DrawPointerAt(startPixel, g);
            selectionRegionEndRect = new System.Drawing.Rectangle(endPixel - 5, timelineTop, 10, timelineHeight + 10);
            DrawPointerAt(endPixel, g);
        }

        void DrawPointerAt(int x, System.Drawing.Graphics g)
        {
            g.FillRectangle(System.Drawing.Brushes.Gray, new System.Drawing.Rectangle(x - 1, timelineTop + 5, 3, timelineHeight - 10));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The tooltip is reset only on a real change of position, and hidden while the cursor
            // is off the bar.
            if (e.X != oldPosX || e.Y != oldPosY)
            {
                oldPosX = e.X;
                oldPosY = e.Y;

                if (timelineRect.Contains(e.Location))
                {
                    toolTip.SetToolTip(this, GetTimeAtPosition(e.X).ToString());
                }
                else
                {
                    toolTip.Hide(this);
                }
            }

            //Check for dragging of selection ends
            if (selectionRegionStartRect.Contains(e.Location) || movingStartPoint)
            {
                Cursor = Cursors.SizeWE;
                // The start handle moves only while the cursor is on the bar and more than 10
                // pixels left of the end handle, so the handles cannot cross. The start test comes
                // first, so it wins where the two hit areas overlap.
                if (mouseDown && e.X >= timelineRect.Left && e.X < timelineRect.Right && e.X < selectionEndPixel - 10)
                {
                    movingStartPoint = true;
                    selectionStartTime = GetTimeAtPosition(e.X);
                    OnSelectionStartTimeChanged(selectionStartTime);
                    Refresh();
                }
            }
            else if (selectionRegionEndRect.Contains(e.Location) || movingEndPoint)
            {
                Cursor = Cursors.SizeWE;
                // Mirror of the start rule: the end handle must stay more than 10 pixels right of
                // the start handle.
                if (mouseDown && e.X >= timelineRect.Left && e.X < timelineRect.Right && e.X > selectionStartPixel + 10)
                {
                    selectionEndTime = GetTimeAtPosition(e.X);
                    OnSelectionEndTimeChanged(SelectionEndTime);
                    movingEndPoint = true;
                    Refresh();
                }
            }
            else
            {
                Cursor = Cursors.Default;
            }

            base.OnMouseMove(e);
        }
        
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                mouseDown = true;
            }
            else
            {
                mouseDown = false;
            }

            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            mouseDown = false;
            movingStartPoint = false;
            movingEndPoint = false;

            base.OnMouseUp(e);
        }
                
        /// <summary>
        /// The position becomes a fraction of the bar width, scaled over the AdjustedDisplayTime
        /// span and added to startTime.DisplayTime. The result uses that value for both times, with
        /// the start's timezone context. Example: with the bar at x 10 and 673 wide, x 178 gives
        /// 168 / 673, about a quarter of the span.
        /// </summary>
        SvSampleTime GetTimeAtPosition(int positionX)
        {
            positionX -= timelineRect.Location.X;

            long timeRange =  endTime.AdjustedDisplayTime - startTime.AdjustedDisplayTime;
            double positionProportion = (double)positionX / (double)timelineRect.Width;

            long timeval = (long)(positionProportion * timeRange) + startTime.DisplayTime;
            return new SvSampleTime(timeval, timeval, startTime.TimezoneContext);
        }

        /// <summary>
        /// Inverse mapping on AdjustedDisplayTime: the time's fraction of the span is scaled to the
        /// bar width, rounded and offset by the bar's left edge. Example: a quarter into the range
        /// on a 673-pixel bar gives 168.25, rounded to 168, plus 10 gives pixel 178. Times outside
        /// the range give pixels off the bar.
        /// </summary>
        int GetPixelAtTime(SvSampleTime time)
        {
            long timeRange = endTime.AdjustedDisplayTime - startTime.AdjustedDisplayTime;
            int timelineWidth = timelineRect.Width;

            double timeProportion = (double)(time.AdjustedDisplayTime - startTime.AdjustedDisplayTime) / (double)timeRange;
            int positionOnBar = (int)Math.Round(timelineWidth * timeProportion);

            return positionOnBar + timelineRect.X;
        }

        protected virtual void OnSelectionStartTimeChanged(SvSampleTime time)
        {
            if (SelectionStartTimeChanged != null)
            {
                SelectionStartTimeChanged(this, new EventArgs<SvSampleTime>(time));
            }
        }

        protected virtual void OnSelectionEndTimeChanged(SvSampleTime time)
        {
            if (SelectionEndTimeChanged != null)
            {
                SelectionEndTimeChanged(this, new EventArgs<SvSampleTime>(time));
            }
        }
    }
}
