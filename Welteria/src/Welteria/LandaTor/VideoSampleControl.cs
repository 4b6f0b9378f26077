using System;
using System.IO;
using System.Text;
using Welteria.Core;
using Welteria.CCTVModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using Welteria.Controls;
using System.Runtime.InteropServices;
using Welteria.LandaTor.Config;
namespace Welteria.LandaTor
{
	/// <summary>
	/// Displays a video sample.
	/// </summary>
	public class VideoSampleControl : UserControl, IComparable, ISampleControl 

	{
        //
        // VideoSampleControl
        //
        public VideoSampleControl(string decoderName, IVideoStream stream)
        {
            // Double buffering plus AllPaintingInWmPaint lets OnPaint draw the whole surface in
            // one pass, which is why OnPaintBackground is left empty.
            SetStyle(ControlStyles.ContainerControl | ControlStyles.UserPaint | ControlStyles.ResizeRedraw
                     | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Name = "VideoSampleControl " + this.GetHashCode().ToString();
            CreateControl();

            // The check comes after CreateControl, so a null stream still creates a window handle
            // before the exception is thrown.
            if (stream == null)
            {
                throw new ArgumentNullException("stream", "You must supply a valid VideoStream object.");
            }            

            InitializeComponent();

            localSample = null;
            this.decoderName = decoderName;
            // constrain captions to one line, and trim them with ellipses if too long to fit
            this.captionFormat = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.LineLimit);
            this.captionFormat.LineAlignment = StringAlignment.Near;
            this.captionFormat.Trimming = StringTrimming.EllipsisPath;

            // constrain time stamps to one line, and allow them to be clipped without ellipses if too long to fit
            this.timeStampFormat = StringFormat.GenericTypographic;
            // GenericTypographic returns a new instance on each access, so OR-ing flags here
            // changes only this control's copy.
            this.timeStampFormat.FormatFlags |=
                StringFormatFlags.MeasureTrailingSpaces |
                StringFormatFlags.NoWrap |
                StringFormatFlags.LineLimit |
                StringFormatFlags.NoClip;
            this.timeStampFormat.LineAlignment = StringAlignment.Near;
            this.timeStampFormat.Alignment = StringAlignment.Near;
            this.timeStampFormat.Trimming = StringTrimming.None;

            this.decoderNameFormat = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.LineLimit);
            this.decoderNameFormat.LineAlignment = StringAlignment.Center;
            this.decoderNameFormat.Alignment = StringAlignment.Center;
            this.decoderNameFormat.Trimming = StringTrimming.EllipsisCharacter;

            this.largeCaptionFont = ApplicationResources.CaptionFont;
            this.smallCaptionFont = new Font("Arial", 10);
            this.backgroundColourBrush = new SolidBrush(System.Drawing.Color.Black);

            this.stream = stream;

            loadingCircle = new LoadingCircle();
            loadingCircle.Color = SystemColors.InactiveCaption;
            loadingCircle.InnerCircleRadius = 12;
            loadingCircle.Margin = new System.Windows.Forms.Padding(4);
            loadingCircle.Name = "loadingCircle";
            loadingCircle.NumberSpoke = 16;
            loadingCircle.OuterCircleRadius = 24;
            loadingCircle.RotationSpeed = 100;
            loadingCircle.SpokeThickness = 3;
            loadingCircle.Text = "loadingCircle";
            loadingCircle.BackColor = System.Drawing.Color.Transparent;
            loadingCircle.Size = new System.Drawing.Size(100, 100);
            // ClientRectangle may still be zero-sized here, which gives a negative offset;
            // OnResize recentres the spinner once the real size is known.
            loadingCircle.Left = (this.ClientRectangle.Width - loadingCircle.Width) / 2;
            loadingCircle.Top = (this.ClientRectangle.Height - loadingCircle.Height) / 2;
            loadingCircle.Visible = false;
            this.Controls.Add(loadingCircle);

            // These handlers are removed again in Dispose; the stream holds a reference to this
            // control until that happens.
            stream.OperationStarted += new EventHandler(stream_OperationStarted);
            stream.OperationEnded += new EventHandler(stream_OperationEnded);

            operationInProgress = false;
            operationStartTime = DateTime.MinValue;
            watchdogAbort = false;
            watchdogAborted = new ManualResetEvent(false);

            // The watchdog is a background thread, so it never keeps the process alive. It stops
            // only when watchdogAbort is set, and then signals watchdogAborted.
            watchdogThread = new Thread(watchdogThreadProc);
            this.watchdogThread.Name = "VSC Watchdog (" + stream.Name + ")";
            watchdogThread.IsBackground = true;
            watchdogThread.Start();
            // The handler is added to a shared config object and is never removed, so that
            // object keeps this control reachable.
            LandaTorConfig.Current.Changed += new EventHandler(Current_Changed);
            showFramerate = LandaTorConfig.Current.ShowFramerate;
        }

        /// <summary>
        /// event handler for when LandaTorConfig changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Current_Changed(object sender, System.EventArgs e)
        {
            // The framerate overlay is only drawn when ShowSample next paints; no repaint is
            // requested here.
            showFramerate = LandaTorConfig.Current.ShowFramerate;
        }

        /// <summary>
        /// Event handler for when this VideoSampleControl is resized. Ensures the watchdog animator is always centered in this control.
        /// </summary>        
        protected override void OnResize(EventArgs e)
        {
            // The spinner is 100x100, so a 640x480 client area puts it at (270, 190).
            loadingCircle.Left = (this.ClientRectangle.Width - loadingCircle.Width) / 2;
            loadingCircle.Top = (this.ClientRectangle.Height - loadingCircle.Height) / 2;
            base.OnResize(e);
        }
        /// <summary>
        /// event handler for mouse down to show the detective info on click
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // infoIconRect is set only by PaintFunc. Before the first video frame is painted it is
            // empty, so clicks fall through to the base handler.
            if (infoIconRect.Contains(new PointF(e.Location.X, e.Location.Y)))
            {
                ShowTimeInfo();
                return;
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// This thread triggers the showing/hiding of the animated loading ring when the stream is decoding a sample.
        /// </summary>
        private void watchdogThreadProc()
        {
            Logger.WriteLine(LogLevel.Loading, "VideoSampleControl Watchdog {0} started", Thread.CurrentThread.Name);

            // This flag is only read every 100ms, so the thread may run for up to one more sleep
            // after Dispose sets it.
            while (!watchdogAbort)
            {
                // The length of this sleep affects how long the animated loading ring takes to show when decoding a sample.  This
                // sleep is a simple debounce to avoid accidentally showing the ring when decoding a sample.
                Thread.Sleep(100);
                // DateTime.MinValue marks "no operation pending". The start time is set on the
                // stream's thread and read here without a lock.
                if (operationStartTime > DateTime.MinValue)
                {
                    TimeSpan diff = DateTime.Now - operationStartTime;
                    // The spinner is shown only for operations lasting over 100ms, and only once
                    // per operation, because operationInProgress is latched until the operation
                    // ends.
                    if (diff.TotalMilliseconds > 100.0 && !operationInProgress)
                    {
                        operationInProgress = true;
                        HandleOperationProgress(this, EventArgs.Empty);
                    }
                }
            }

            Logger.WriteLine(LogLevel.Loading, "VideoSampleControl Watchdog {0} ended", Thread.CurrentThread.Name);
            watchdogAborted.Set();
        }

        /// <summary>
        /// Event handler for when the stream requests the control stop display the animated sample buffering ring.
        /// </summary>        
        private void stream_OperationEnded(object sender, EventArgs e)
        {
            // The start time is cleared before the flag so the watchdog cannot show the spinner
            // again for an operation that has just ended.
            operationStartTime = DateTime.MinValue;
            operationInProgress = false;
            HandleOperationProgress(sender, e);
        }

        /// <summary>
        /// Event handler for when the stream requests the control show the animated sample buffering ring.
        /// </summary>        
        private void stream_OperationStarted(object sender, EventArgs e)
        {
            operationStartTime = DateTime.Now;
        }

        /// <summary>
        /// Requests that this control handle the logic for showing/hiding the animated sample buffering ring.
        /// </summary>        
        /// <param name="sender"></param>        
        /// <param name="e"></param>        
        private void HandleOperationProgress(object sender, EventArgs e)
        {
            // This may be called from the watchdog or stream thread and re-posts itself onto the
            // UI thread. When disposed it falls through and touches the spinner directly.
            if (this.InvokeRequired && !this.IsDisposed)
            {
                this.BeginInvoke(new EventHandler(this.HandleOperationProgress), new object[2] { sender, e });
                return;
            }

            // if the control is currently loading a sample
            if (operationInProgress)
            {
                loadingCircle.Visible = true;
                loadingCircle.Active = true;
            }
            else
            {
                loadingCircle.Visible = false;
                loadingCircle.Active = false;
            }
        }

        /// <summary>
        /// Gets the stream that this control displays samples from.
        /// </summary>
        public IStream Stream
        {
            get { return this.stream; }
        }

        /// <summary>
        /// Instructs the control to display a new sample.
        /// </summary>        
        public bool ShowSample(ISample sample)
        {
            if (sample == null)
            {
                throw new ArgumentNullException("sample");
            }
            // This logs only the very first VideoSample this control receives.
            if (this.localSample == null && sample is VideoSample)
            {
                Logger.WriteLine(LogLevel.Params, "First sample on stream {0} is {1}", stream.Number,
                    ((sample as VideoSample).Description).ToString());
            }

            // The control owns each sample it shows and releases the previous one when replaced,
            // and the current one in Dispose.
            if (this.localSample != null)
            {
                // release the previous sample
                localSample.Release();
            }
            this.localSample = sample;


            if (showFramerate)
            {
                // FPS is averaged over each block of 10 frames. For example, 10 frames in 0.4s
                // gives 25 fps, shown as "25".
                if (totalFrames == 0)
                {
                    startTime = DateTime.Now;
                }
                totalFrames++;
                if ((totalFrames % 10) == 0)
                {
                    DateTime now = DateTime.Now;
                    TimeSpan diff = now - startTime;
                    fps = 10 / diff.TotalSeconds;
                    startTime = now;
                }
            }
            // This paints synchronously on the caller's thread through CreateGraphics, not through
            // Invalidate.
            try
            {
                BufferedGraphicsContext context = BufferedGraphicsManager.Current;

                using (Graphics graphics = this.CreateGraphics())
                using (BufferedGraphics buffer = context.Allocate(graphics, this.DisplayRectangle))
                {
                    this.PaintFunc(buffer.Graphics);

                    buffer.Render();
                }
            }
            catch (System.InvalidOperationException)
            {
                // exit quietly, as the graphics are no longer there
            }
            return true;
        }

        /// <summary>
        ///     This method is called to tell the sample control
        ///     to display a 'Buffering' message while it is waiting
        ///     to get data from the stream.
        /// </summary>
        public void ShowBufferingMessage()
        {
            this.showBufferingMessage = true;

            // Invalidate is only queued when called off the UI thread. A call on the UI thread
            // just sets the flag until the next paint.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(delegate()
                {
                    this.Invalidate();
                }));
            }
        }

        /// <summary>
        ///     This method must be called to remove the
        ///     'Buffering' message introduced by ShowBufferingMessage. 
        /// </summary>
        public void HideBufferingMessage()
        {
            this.showBufferingMessage = false;
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(delegate()
                {
                    this.Invalidate();
                }));
            }
        }

        /// <summary>
        /// Gets the sample currently displayed on this control.
        /// </summary>        
        public ISample GetSample()
        {
            return this.localSample;
        }

        /// <summary>
        /// Instructs the control to display an indication of the last time the stream was at when it paused.
        /// </summary>        
        public void SetCurrentTime(SvSampleTime currentTime)
        {
            // This is marshalled to the UI thread because it invalidates the control and reads
            // localSample for the overlay decision.
            if (this.InvokeRequired && !this.IsDisposed)
            {
                this.BeginInvoke(new SetCurrentTimeDelegate(this.SetCurrentTime), new object[1] { currentTime });
                return;
            }

            this.globalCurrentTime = currentTime;

            // The overlay is invalidated on every call while it applies, so its age text keeps
            // updating. When it stops applying, only one repaint clears it.
            if (ShowTimeOverlay())
            {
                overlayVisible = true;
                this.Invalidate();
            }
            else
            {
                if (this.overlayVisible)
                {
                    // need to force a repaint
                    this.overlayVisible = false;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets a sample time indicator for the last time the stream was playing.
        /// </summary>        
        /// <returns></returns>        
        public SvSampleTime GetCurrentTime()
        {
            return this.globalCurrentTime;
        }

        /// <summary>
        /// Renders an image into the sample control.
        /// </summary>
        /// <param name="sample">Sample containing the image to be rendered</param>
        /// <param name="graphics">Graphics object to render to</param>
        /// <param name="x">X position to render to</param>
        /// <param name="y">Y position to render to</param>
        /// <param name="width">Width to be rendered to (may not match display width)</param>
        /// <param name="height">Height to be rendered to (may not match display height)</param>
        private void RenderImage(VideoSample sample, Graphics graphics, int x, int y, int width, int height, int aspectW, int aspectH)
        {
            float displayWidth, displayHeight;
            // The width and height passed in are the right/bottom edges, so subtracting x and y
            // gives the area size.
            DisplaySize(width - x, height - y, sample.Description.Height, new System.Drawing.Size(aspectW, aspectH), 
                        out displayWidth, out displayHeight);

            // The image is centred in the area. For example, a 400-wide image in a 640-wide area
            // starts at drawLeft = 120.
            float drawLeft = (width - x - displayWidth) / 2;
            float drawTop = (height - y - displayHeight) / 2;

            if (sample.ImageHandle != IntPtr.Zero)
            {
                // as an optimisation to speed up our work with the unmanaged memory returned by the decoders,
                // use StretchDIBits to render the bitmap instead of marshalling the unmanaged memory into
                // a C# bitmap object

                // initialise a BITMAPINFO object to indicate we're going to render an DIB
                bmi = new BITMAPINFO();
                // biSize must hold the struct size so GDI can recognise the header as a
                // BITMAPINFOHEADER.
                bmi.biSize = Marshal.SizeOf(bmi);
                bmi.biWidth = sample.Description.Width;
                bmi.biHeight = -sample.Description.Height;			// negative height means to render top-down (start with the top-left of the image)
                bmi.biPlanes = 1;
                // The decoder buffer is taken as 24-bit RGB with rows top-down. DIB rows are
                // padded to 4 bytes, so the buffer must follow that stride.
                bmi.biBitCount = 24;
                bmi.biCompression = BI_RGB;			// no compression - straight bitmap
                bmi.biSizeImage = 0;				// image size is ignored for uncompressed DIBs
                bmi.biXPelsPerMeter = 3779;	        // X-pixels per metre, 3779 indicates 96 dpi
                bmi.biYPelsPerMeter = 3779;	        // Y-Pixels per metre, 3779 indicates 96 dpi
                bmi.biClrUsed = 0;					// Colour map size is ignored for uncompressed RGB DIBs
                bmi.biClrImportant = 0;				// All colours importance


                // change the render mode over to COLORONCOLOR, using the nearest pixel to source for scaling
                // this is the fastest render stretch mode available to us, BILINEAR and BICUBIC are slower
                // using ORE as a comparison, I could fit 2 extra SIFs on playback but responsiveness suffered
                // (so 11 -> 13 SIF's on playback, 19 -> 20 on watch).
                // We're slightly suboptimal using NN because this could have jagged lines in shape, but to
                // get this control performing correctly we have to trim render quality.
                IntPtr hdc = graphics.GetHdc();
                // The stretch mode changes the HDC returned by GetHdc, so it lasts only until
                // ReleaseHdc.
                SetStretchBltMode(hdc, COLORONCOLOR);

                // draw the bitmap using StretchDIBits
                StretchDIBits(hdc, (int)(drawLeft + 0.5), (int)(drawTop + 0.5), (int)(displayWidth + 0.5), (int)(displayHeight + 0.5),
                             0, 0, sample.Description.Width, sample.Description.Height,
                             sample.ImageHandle, ref bmi, DIB_RGB_COLORS, SRCCOPY);
                // GetHdc locks the Graphics object, so no GDI+ drawing may happen on it until this
                // release.
                graphics.ReleaseHdc();
            }
            else if (sample.RawImage != null)
            {
                // draw a bitmap object directly
                graphics.DrawImage(sample.RawImage, drawLeft, drawTop, displayWidth, displayHeight);
            }
            // display the framerate for the video if requested
            if (showFramerate)
            {
                // This is placed relative to the image size, not its drawn offset, so it sits at
                // the image's bottom-right only when the image fills from the left or top edge.
                graphics.FillRectangle(blackBrush, new Rectangle((int)(displayWidth - 150), (int)(displayHeight - 40), 150, 40));
                // A new Font is created on every frame and is not disposed.
                graphics.DrawString(fps.ToString("F0") + " fps", new Font(FontFamily.GenericSansSerif, 36, FontStyle.Regular, GraphicsUnit.Pixel), yellowBrush, new PointF(displayWidth - 150, displayHeight - 40));
            }
        }

        /// <summary>
        /// Determines a display size that will fit into a display area while preserving an aspect ratio.
        /// </summary>        
        /// <param name="displayAreaWidth">Maximum display area width</param>        
        /// <param name="displayAreaHeight">Maximum display area height</param>               
        /// <param name="bitmapHeight">Bitmap height</param>        
        /// <param name="aspectRatio">Aspect ratio to preserve</param>        
        /// <param name="displayWidth">Actual width to display the image at</param>        
        /// <param name="displayHeight">Actual height to display the image at</param>        
        private void DisplaySize(int displayAreaWidth, int displayAreaHeight, int bitmapHeight, Size aspectRatio, out float displayWidth, out float displayHeight)
        {
            // calculate the maximum size we can be without exceeding the aspect ratio specified
            float aspect = (float)aspectRatio.Width / (float)aspectRatio.Height;
            // Letterboxing: the limiting side decides the size. For example, a 1000x400 area with
            // a 4:3 aspect gives 533.3x400.
            if (displayAreaWidth > displayAreaHeight * aspect)
            {
                displayWidth = displayAreaHeight * aspect;
                displayHeight = displayAreaHeight;
            }
            else
            {
                displayWidth = displayAreaWidth;
                displayHeight = displayAreaWidth / aspect;
            }

            // find the closest integer block of pixels that matches the height of the bitmap, but is no larger
            // than the current control size.  this allows the system to go to 2x, 3x or 4x magnification
            // rather than slightly odd scalings of the pixels
            int blocksCount = (int)Math.Floor(displayHeight / bitmapHeight);
            // Snapping happens only when it loses at most 8 pixels. For example, a 488-high fit of
            // a 240-line bitmap snaps to 480 (2x); a 470-high fit stays unsnapped.
            if (blocksCount > 0 && bitmapHeight * blocksCount >= displayHeight - 8)
            {
                displayHeight = bitmapHeight * blocksCount;
                displayWidth = displayHeight * aspect;
            }
        }

        /// <summary>
        /// Checks if the overlay should be displayed as the current sample may be old or too new than the 'current' (last playback time,
        /// 0 for watch, x for backup display timestamp)
        /// </summary>
        /// <returns></returns>
        private bool ShowTimeOverlay()
        {
            if (localSample == null) { return false; }

            long sampleTime = localSample.TimeStamp.PlaybackTime;
            long diff;

            // long.MinValue marks "no current time", and in that case the overlay is never shown.
            if (this.globalCurrentTime.PlaybackTime != long.MinValue)
            {
                diff = this.globalCurrentTime.PlaybackTime - sampleTime;
                try
                {
                    // Math.Abs throws OverflowException only for long.MinValue, which the
                    // subtraction can produce by wrapping.
                    if (Math.Abs(diff) > TimeSpan.TicksPerMinute) { return true; }
                }
                catch (OverflowException)
                {
                    // Do not show TimeOverlay. 
                }
            }

            return false;
        }

        /// <summary>
        /// Shows the stream info dialog for the time information with this stream as its context
        /// </summary>
        private void ShowTimeInfo()
        {
            // This needs a painted video sample because infoIconRect is set only then, so
            // localSample is not null here.
            using (var timeInfo = new TimeInformationDialog(localSample.TimeStamp))
            {
                if (stream.Name != null && stream.Name.Length > 0)
                {
                    timeInfo.Text = timeInfo.Text + " - " + stream.Name;
                }
                else
                {
                    timeInfo.Text = timeInfo.Text + " - " + stream.Number.ToString();
                }
                timeInfo.ShowDialog();
            }
        }

        //
        // PaintFunc
        //
        private void PaintFunc(Graphics graphics)
        {
            // This function is called to render a sample image.
            // If the image is available the caption bar is drawn on top and the image scaled and drawn.
            // Otherwise a caption describing the sample's type is drawn.

            if (redPen == null)
            {
                redPen = new Pen(Color.Red);
            }
            if (overlayBrush == null)
            {
                overlayBrush = new SolidBrush(Color.FromArgb(192, 0, 0, 0));
            }
            if (whiteBrush == null)
            {
                whiteBrush = new SolidBrush(Color.White);
            }
            if (powderBlueBrush == null)
            {
                powderBlueBrush = new SolidBrush(Color.FromArgb(128, Color.PowderBlue));
            }
            if (powderBluePen == null)
            {
                powderBluePen = new Pen(Color.PowderBlue);
            }
            if (blackBrush == null)
            {
                blackBrush = new SolidBrush(Color.Black);
            }
            if (yellowBrush == null)
            {
                yellowBrush = new SolidBrush(Color.Yellow);
            }

            Font captionFontToUse = this.largeCaptionFont;

            // when we're working with tiny windows, we don't need the large captions
            // and it looks weird overlapping them.  As the small font is getting quite small
            // it looks wrong but it works better.
            if (Width < 420)
            {
                captionFontToUse = this.smallCaptionFont;
            }

            // A non-video sample, for example one carrying only a state, takes the placeholder
            // branch below.
            VideoSample videoSample = this.localSample as VideoSample;

            if (videoSample != null && this.stream != null)
            {
                SizeF captionSize = graphics.MeasureString(SvSampleTime.Empty.ToString(), captionFontToUse);
                SizeF colonSize = graphics.MeasureString("0:", captionFontToUse);

                // The caption band is 25px high at the bottom of the control and is drawn before
                // the image, which is sized to leave that band free.
                RectangleF captionRect = new RectangleF(0.0f, Height - captionHeight,
                    Width, captionHeight);
                graphics.FillRectangle(this.backgroundColourBrush, captionRect);

                RenderImage(videoSample, graphics, 0, 0, Width, Height - captionHeight, videoSample.Description.AspectRatioW, videoSample.Description.AspectRatioH);

                // How 'old' is the sample?
                // Do the calculation, if the sample is more than a minute from the current time show its age
                long sampleTime = this.localSample.TimeStamp.PlaybackTime;
                if (this.globalCurrentTime.PlaybackTime != long.MinValue)
                {
                    long diff = this.globalCurrentTime.PlaybackTime - sampleTime;
                    // Timestamps are in 100ns ticks (they are passed to TimeSpan). Math.Abs here is
                    // not guarded against long.MinValue, unlike ShowTimeOverlay.
                    if (Math.Abs(diff) > TimeSpan.TicksPerMinute)
                    {
                        overlayVisible = true;
                        TimeSpan sampleAge;
                        if (diff < 0L) sampleAge = new TimeSpan(-diff);
                        else sampleAge = new TimeSpan(diff);

                        StringBuilder sb = new StringBuilder();
                        if (sampleAge.Days > 0)
                        {
                            // TotalDays is rounded by "0", so 1.6 days prints "2d" alongside the
                            // leftover hours.
                            sb.Append(sampleAge.TotalDays.ToString("0") + "d ");
                            sb.Append(sampleAge.Hours.ToString("00") + ":");
                            sb.Append(sampleAge.Minutes.ToString("00") + ":");
                            sb.Append(sampleAge.Seconds.ToString("00"));
                        }
                        else if (sampleAge.Hours > 0)
                        {
                            sb.Append(sampleAge.Hours.ToString("00") + ":");
                            sb.Append(sampleAge.Minutes.ToString("00") + ":");
                            sb.Append(sampleAge.Seconds.ToString("00"));
                        }
                        else
                        {
                            // Under one hour the format is "MMmSSs", for example 05m07s.
                            sb.Append(sampleAge.Minutes.ToString("00") + "m");
                            sb.Append(sampleAge.Seconds.ToString("00") + "s");
                        }

                        if (diff < 0L)
                        {
                            sb.Append(" future");
                        }
                        else
                        {
                            sb.Append(" old");
                        }
                        SizeF sz = graphics.MeasureString(sb.ToString(), captionFontToUse);

                        float xPos = (Width - sz.Width) / 2;
                        // if the strings too wide, we should abbreviate it to just old or future.
                        // we could expand on that to also abbreviate to not show the units, just
                        // 00:00:00 for example if needed
                        if (sz.Width > Width)
                        {
                            // try not showing the time to save space, does it fit then?
                            sb = new StringBuilder();
                            if (diff < 0L)
                            {
                                sb.Append(" future");
                            }
                            else
                            {
                                sb.Append(" old");
                            }
                            sz = graphics.MeasureString(sb.ToString(), captionFontToUse, Width);
                            xPos = (Width - sz.Width) / 2;
                        }

                        RectangleF overlayRect = new RectangleF(Width / 2f - sz.Width / 2 - 10,
                            Height / 2f - captionFontToUse.Height - 10, sz.Width + 20, captionFontToUse.Height + 20);
                        graphics.FillRectangle(overlayBrush, overlayRect);
                        graphics.DrawString(sb.ToString(), captionFontToUse, Brushes.White, xPos, Height / 2f - captionFontToUse.Height);
                        overlayFrameAge = diff;
                    }
                    else
                    {
                        overlayVisible = false;
                    }
                }

                // calculate how wide the timestamp is, and lay it out below the image.  Subtract
                // it from the total width available to filter out that behind it
                float availableWidth = this.Width;

                SvSampleTime timeStamp = localSample.TimeStamp;
                string shortStampText = timeStamp.ToString(TimeBasis.Playback);
                captionSize = graphics.MeasureString(shortStampText, captionFontToUse);
                // The timestamp is right-aligned, and everything else must fit in the width to its
                // left.
                availableWidth -= captionSize.Width;
                graphics.DrawString(shortStampText, captionFontToUse, whiteBrush, new PointF(availableWidth, Height - captionHeight));

                // Draw the icon on the time info
                Image infoImage = ApplicationResources.InfoImage2;
                // The icon is one em square. At 9pt and 96 dpi, that is 9*96/72 = 12px.
                float spacing = captionFontToUse.SizeInPoints * graphics.DpiX / 72;
                float imagescale = 1;
                float imageSize = spacing * imagescale;
                float imagePos = availableWidth - spacing;
                infoIconRect = new RectangleF(imagePos, Height - captionHeight + 1, imageSize, imageSize);
                graphics.DrawImage(infoImage, infoIconRect);
                // A second em is reserved as a gap between the stream name and the icon.
                imagePos -= spacing;
                availableWidth = imagePos;

                // If there is space, put the stream number
                float xPosition = 0;
                string streamNumberText = stream.Number.ToString("00") + ":";
                colonSize = graphics.MeasureString(streamNumberText, captionFontToUse);
                // The number is drawn only if it fits; colonSize is still used as the name offset
                // even when it is skipped.
                if (xPosition + colonSize.Width < availableWidth)
                {
                    captionRect = new RectangleF(xPosition, Height - captionHeight, colonSize.Width, captionHeight);
                    graphics.DrawString(streamNumberText, captionFontToUse, whiteBrush, captionRect, captionFormat);
                }

                // hide the stream name if it's going to overlay the stream number
                SizeF nameSize = graphics.MeasureString(stream.Name, captionFontToUse);
                captionRect = new RectangleF(xPosition + colonSize.Width, Height - captionHeight, availableWidth - (xPosition + colonSize.Width), captionHeight);
                graphics.DrawString(stream.Name, captionFontToUse, whiteBrush, captionRect, captionFormat);

                // we have to hide the stream information ready for the encoder version of LandaTor coming along
                // as this was overlaying what I overlay in the middle of the stream.  Future version will be a button you can
                // click to view this info
                if (Width >= 420)
                {
                    // The decoder name is centred in the space left after the name's measured
                    // width. This space may be negative when the name is long.
                    captionRect = new RectangleF(colonSize.Width + nameSize.Width, Height - captionHeight, availableWidth - (colonSize.Width + nameSize.Width), captionHeight);
                    graphics.DrawString(decoderName, captionFontToUse, whiteBrush, captionRect, decoderNameFormat);
                }
            }
            else if (localSample != null)
            {
                // no image available: use PowderBlue colour to paint the background
                graphics.FillRectangle(powderBlueBrush, 0, 0, this.Width, this.Height - captionHeight);

                string msg = "";
                // Live has the same message as NoFrame. States not listed here show their enum
                // name.
                switch (localSample.SampleState)
                {
                    case SampleState.NoFrame:
                        msg = "No image available at this time";
                        break;

                    case SampleState.Live:
                        msg = "No image available at this time";
                        break;

                    case SampleState.NoFile:
                        msg = "No image: the stream hasn't started yet";
                        break;

                    case SampleState.EndOfFile:
                        msg = "No image: the stream has ended";
                        break;

                    case SampleState.Error:
                        msg = "No image: the stream has failed";
                        break;

                    case SampleState.Uninitialised:
                        msg = "The stream has an unknown state";
                        break;

                    default:
                        msg = localSample.SampleState.ToString();
                        break;
                }

                SizeF captionSize = graphics.MeasureString(msg, captionFontToUse);
                float xPos = (this.Width - captionSize.Width) / 2;
                // A negative xPos means the text is wider than the control, so the band is drawn
                // full-width and the text is trimmed by captionFormat.
                if (xPos < 0)
                {
                    // split drawing over 2 lines, it doesn't fit
                    RectangleF overlayRect = new RectangleF(0, Height / 2f - captionFontToUse.Height - 10, this.Width,
                                                            captionFontToUse.Height + 20);
                    RectangleF textRect = new RectangleF(0, overlayRect.Y + (overlayRect.Height / 4), this.Width, captionFontToUse.Height);
                    graphics.FillRectangle(overlayBrush, overlayRect);
                    graphics.DrawString(msg, captionFontToUse, Brushes.White, textRect, captionFormat);
                }
                else
                {
                    RectangleF overlayRect = new RectangleF(Width / 2f - captionSize.Width / 2 - 10,
                            Height / 2f - captionFontToUse.Height - 10, captionSize.Width + 20, captionFontToUse.Height + 20);
                    RectangleF textRect = new RectangleF(overlayRect.X + 10, overlayRect.Y + (overlayRect.Height / 4), captionSize.Width, captionFontToUse.Height);
                    graphics.FillRectangle(overlayBrush, overlayRect);
                    graphics.DrawString(msg, captionFontToUse, Brushes.White, textRect, captionFormat);
                }
            }
            // This is drawn after everything else, so it covers any age overlay in the same centre
            // band.
            if (showBufferingMessage)
            {
                string msg = "Buffering Audio";
                SizeF captionSize = graphics.MeasureString(msg, captionFontToUse);
                float xPos = (Width - captionSize.Width) / 2;
                RectangleF overlayRect = new RectangleF(Width / 2f - captionSize.Width / 2 - 10,
                    Height / 2f - captionFontToUse.Height - 10, captionSize.Width + 20, captionFontToUse.Height + 20);
                graphics.FillRectangle(overlayBrush, overlayRect);
                graphics.DrawString(msg, captionFontToUse, Brushes.White, xPos, Height / 2f - captionFontToUse.Height);
            }
        }

        /// <summary>
        /// OnPaint is an event handler for painting the control
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // This function is called by the Windows system when this window needs painting, typically
            // at initialisation time and when the window is obscured by another and then uncovered

            try
            {
                // Handle the OnPaint instead of OnPaintBackground so that we can paint everything required directly and skip 
                // an unnecessary call for repainting.
                e.Graphics.FillRectangle(this.backgroundColourBrush, 0, 0, Width, Height);
                PaintFunc(e.Graphics);
            }
            catch (System.Exception)
            {
                // exit quietly, as the graphics are no longer there
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Handle paint background in OnPaint. This event handler does nothing.
            // This should fix the flicker experienced when a control is resized, because the back ground is painted over the
            // control before OnPaint is invoked.
        }

        //
        // CompareTo
        //
        public int CompareTo(object obj)
        {
            if (obj is ISampleControl)
            {
                ISampleControl controlToCompareTo = obj as ISampleControl;

                // Controls are ordered by stream number. Non-sample-control objects compare as
                // equal.
                return this.Stream.Number.CompareTo(controlToCompareTo.Stream.Number);
            }
            return 0;
        }

        //
        // Dispose
        //
        public delegate void DisposeDelegate(Boolean disposing);

        protected override void Dispose(Boolean disposing)
        {
            // Dispose is forced onto the UI thread with a blocking Invoke, so the calling thread
            // waits.
            if (this.InvokeRequired)
            {
                this.Invoke(new DisposeDelegate(this.Dispose), new Object[1] { disposing });
                return;
            }

            // Release the controls resources.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (this.localSample != null)
                {
                    localSample.Release();
                    localSample = null;
                }
            }

            this.stream.OperationStarted -= new EventHandler(stream_OperationStarted);
            this.stream.OperationEnded -= new EventHandler(stream_OperationEnded);

            // This only signals the watchdog to stop; nothing waits on watchdogAborted here.
            watchdogAbort = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Has no effect for this control.
        /// </summary>        
        public void Play()
        {
        }

        /// <summary>
        /// Returns the last time stamp received from the streaming engine.
        /// </summary>        
        /// <returns></returns>        
        public SvSampleTime Pause()
        {
            return this.globalCurrentTime;
        }

        /// <summary>
        /// Always reports an empty buffer for this control.
        /// </summary>        
        /// <returns></returns>        
        public double GetBufferFillLevel()
        {
            return 0.0;
        }

        /// <summary>
        /// Has no effect for this control.
        /// </summary>        
        public void Flush()
        {
        }

        /// <summary>
        /// drawing context.
        /// </summary>
        public struct BITMAPINFO
        {
            public int biSize;
            public int biWidth;
            public int biHeight;
            public short biPlanes;
            public short biBitCount;
            public int biCompression;
            public int biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public int biClrUsed;
            public int biClrImportant;
        }

        /// <summary>
        /// StretchDIBits copies the color data for a rectangle of pixels in a DIB,
        /// JPEG, or PNG image to the specified destination rectangle.Returns the
        /// number of scan lines that were copied.
        /// </summary>
        /// <param name="hdc">Handle to the device context.</param>
        /// <param name="XDest">Specifies the x-coordinate, in logical units, of the upper-left
        /// corner of the destination rectangle.</param>
        /// <param name="YDest">Specifies the y-coordinate, in logical units, of the upper-left
        /// corner of the destination rectangle.</param>
        /// <param name="nDestWidth">Specifies the width, in logical units, of the destination rectangle.</param>
        /// <param name="nDestHeight">Specifies the height, in logical units, of the destination rectangle.</param>
        /// <param name="XSrc">Specifies the x-coordinate, in pixels, of the source rectangle
        /// in the image.</param>
        /// <param name="YSrc">Specifies the y-coordinate, in pixels, of the source rectangle
        /// in the image.</param>
        /// <param name="nSrcWidth">Specifies the width, in pixels, of the source rectangle in
        /// the image.</param>
        /// <param name="nSrcHeight">Specifies the height, in pixels, of the source rectangle
        /// in the image.</param>
        /// <param name="bits">Pointer to the image bits</param>
        /// <param name="lpBitsInfo">Pointer to the BITMAPINFO object</param>
        /// <param name="iUsage">Specifies whether the bmiColors member of the BITMAPINFO
        /// structure contains explicit red, green, blue (RGB) values or palette indexes</param>
        /// <param name="dwRop">Specifies the raster operation to be performed. Raster operation
        /// codes define how the color data for the source rectangle is to be combined
        /// with the color data for the destination rectangle to achieve the final color.</param>
        /// <returns>If the function succeeds, the return value is the number of scan lines
        /// copied. If the function fails or if DIBits is zero, the return value is GDI_ERROR
        /// (0xFFFFFFFF).</returns>
        [DllImport("gdi32.dll", EntryPoint = "StretchDIBits")]
        private static extern int StretchDIBits(IntPtr hdc, int XDest, int YDest, int nDestWidth, int nDestHeight,
            int XSrc, int YSrc, int nSrcWidth, int nSrcHeight, IntPtr bits,
            [In] ref BITMAPINFO lpBitsInfo, uint iUsage, uint dwRop);


        /// <summary>
        /// The SetStretchBltMode function sets the bitmap stretching mode in the specified device context.
        /// </summary>
        /// <param name="hdc">Handle to the device context.</param>
        /// <param name="iStretchMode">Specifies the stretching mode.</param>
        /// <returns>If the function succeeds, the return value is the previous stretching mode.
        /// If the function fails, the return value is zero.</returns>
        [DllImport("gdi32.dll", EntryPoint = "SetStretchBltMode")]
        private static extern int SetStretchBltMode(IntPtr hdc, int iStretchMode);


        // Some drawing constants that we need to use... these are via MSDN docs for the calls we make
        private const int BI_RGB = 0x0000;
        private const int DIB_RGB_COLORS = 0x0000;
        private const int SRCCOPY = 0x00CC0020;					// straight copy of source to back buffer, no blending, ignore ROP's
        /// <summary>
        /// Per pixel, COLORONCOLOR deletes the eliminated rows instead of blending them.
        /// </summary>
        private const int COLORONCOLOR = 3;			            // delete the pixels

        /// <summary>
        /// The height of the caption band PaintFunc draws along the bottom of the control.
        /// </summary>
        private const int captionHeight = 25;                   // size of the caption overlay text

        private bool showFramerate;

        private DateTime operationStartTime;
        /// <summary>
        /// These are volatile because they are written by the stream thread and the watchdog and
        /// read on the UI thread.
        /// </summary>
        private volatile bool operationInProgress;

        private ManualResetEvent watchdogAborted;
        private volatile bool watchdogAbort;
        private Thread watchdogThread;

        // Animated sample buffering ring.
        private LoadingCircle loadingCircle;

        private StringFormat captionFormat;
        private StringFormat timeStampFormat;
        private StringFormat decoderNameFormat;
        private Font largeCaptionFont;
        private Font smallCaptionFont;
        private System.Drawing.Brush backgroundColourBrush;

        private IVideoStream stream;					    // video stream this control is displaying samples from
        private ISample localSample;						// current video sample being displayed

        private SvSampleTime globalCurrentTime;             // last time stamp received from the streaming engine
        private long overlayFrameAge;
        private bool overlayVisible;
        private string decoderName;
        private double fps;
        private int totalFrames;
        private DateTime startTime;

        private bool showBufferingMessage;

        /// <summary>
        /// This is kept as a field only to pass by ref; it is rebuilt on every render.
        /// </summary>
        BITMAPINFO bmi;

        /// <summary>
        /// The area which when clicked on should show the time info dialog
        /// </summary>
        private RectangleF infoIconRect;

        private System.Drawing.Brush whiteBrush;
        private System.Drawing.Pen redPen;
        private System.Drawing.SolidBrush overlayBrush;
        private System.Drawing.Brush powderBlueBrush;
        private System.Drawing.Pen powderBluePen;
        private System.Drawing.Brush blackBrush;
        private System.Drawing.Brush yellowBrush;

        private System.ComponentModel.IContainer components;

        //
        // InitializeComponent
        //
        private void InitializeComponent()
        {
            //
            // VideoSampleControl
            //
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        private delegate void SetCurrentTimeDelegate(SvSampleTime currentTime);
    }
}
