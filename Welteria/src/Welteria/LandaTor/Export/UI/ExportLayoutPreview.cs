/*
 * A Windows Forms control that draws a scaled diagram of an export layout. The diagram shows a
 * frame for the full output size, an optional active region centred in the control, and brace
 * markers with size labels along the edges. Once Preview has been given a sample, the control also
 * draws that sample as the layout transforms it. Preview stores the transformed sample and forces
 * an immediate repaint. OnPaint recomputes all geometry from the control's current size on each
 * paint, so only the layout and the last sample are kept between paints.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Welteria.LandaTor.Export.Layouts;
using Welteria.CCTVModel;

namespace Welteria.LandaTor.Export.UI
{
    public class ExportLayoutPreview : UserControl
    {
        /// <summary>
        /// The sample last passed to Preview, transformed by the layout when both exist. It is null
        /// until then, which makes OnPaint draw grey placeholders instead of an image.
        /// </summary>
        private VideoSample previewSample;
        /// <summary>
        /// Set at construction; when it is null, OnPaint returns at once without drawing or calling
        /// base.OnPaint.
        /// </summary>
        IExportLayout layout;
        private System.ComponentModel.IContainer components;

        public ExportLayoutPreview(IExportLayout layout)
        {
            // All drawing happens in OnPaint with double buffering, and ResizeRedraw repaints on
            // every resize, which matters because every size and position is derived from Width
            // and Height.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            InitializeComponent();
            this.layout = layout;
        }

        /// <summary>
        /// With no layout, or no sample, the sample is shown as given (possibly null) without
        /// passing through the layout. The layout transforms a copy, as it releases the sample it
        /// is given and the caller still shows this one.
        /// </summary>
        public void Preview(Welteria.CCTVModel.VideoSample sample, int hourCorrection)
        {
            if (sample != null && layout != null)
            {
                previewSample = layout.Transform(new VideoSample(null, sample.Parent, sample.Description, sample.TimeStamp, (Bitmap)sample.RawImage.Clone()), hourCorrection);
            }
            else
            {
                previewSample = sample;
            }
            // Refresh invalidates and paints synchronously, so the new sample is on screen when
            // Preview returns.
            this.Refresh();
        }

        /// <summary>
        /// Draws a bracket along one side of bounds with a 5-pixel point at its middle, pointing in
        /// the given direction.
        /// </summary>
        private void RenderSquareBrace(Graphics graphics, Rectangle bounds, ArrowDirection direction)
        {
            switch (direction)
            {
                case ArrowDirection.Up:
                    // Example for Up with bounds (0, 0, 100, 20): the crossbar runs at y 10, and
                    // the ends drop from y 10 to y 20 at x 0 and x 100. The point goes from (45,
                    // 10) up to (50, 0) and back down to (55, 10).
                    int upLineY = bounds.Top + bounds.Height / 2;
                    graphics.DrawLine(Pens.Black, bounds.Left, bounds.Bottom, bounds.Left, upLineY);
                    graphics.DrawLine(Pens.Black, bounds.Left, upLineY, bounds.Left + bounds.Width / 2 - 5, upLineY);
                    graphics.DrawLine(Pens.Black, bounds.Left + bounds.Width / 2 - 5, upLineY, bounds.Left + bounds.Width / 2, bounds.Top);
                    graphics.DrawLine(Pens.Black, bounds.Left + bounds.Width / 2, bounds.Top, bounds.Left + bounds.Width / 2 + 5, upLineY);
                    graphics.DrawLine(Pens.Black, bounds.Left + bounds.Width / 2 + 5, upLineY, bounds.Right, upLineY);
                    graphics.DrawLine(Pens.Black, bounds.Right, upLineY, bounds.Right, bounds.Bottom);
                    break;
                case ArrowDirection.Down:
                    // Mirror of Up: the ends rise to the top edge and the point reaches the bottom
                    // edge.
                    int downLineY = bounds.Top + bounds.Height / 2;
                    graphics.DrawLine(Pens.Black, bounds.Left, bounds.Top, bounds.Left, downLineY);
                    graphics.DrawLine(Pens.Black, bounds.Left, downLineY, bounds.Left + bounds.Width / 2 - 5, downLineY);
                    graphics.DrawLine(Pens.Black, bounds.Left + bounds.Width / 2 - 5, downLineY, bounds.Left + bounds.Width / 2, bounds.Bottom);
                    graphics.DrawLine(Pens.Black, bounds.Left + bounds.Width / 2, bounds.Bottom, bounds.Left + bounds.Width / 2 + 5, downLineY);
                    graphics.DrawLine(Pens.Black, bounds.Left + bounds.Width / 2 + 5, downLineY, bounds.Right, downLineY);
                    graphics.DrawLine(Pens.Black, bounds.Right, downLineY, bounds.Right, bounds.Top);
                    break;
                case ArrowDirection.Left:
                    // Left and Right swap the axes: the bar is vertical at the middle x, and the
                    // point spans 5 pixels above and below the middle y. For Left the ends run to
                    // the right edge and the point to the left edge; Right mirrors this.
                    int leftLineX = bounds.Left + bounds.Width / 2;
                    graphics.DrawLine(Pens.Black, bounds.Right, bounds.Top, leftLineX, bounds.Top);
                    graphics.DrawLine(Pens.Black, leftLineX, bounds.Top, leftLineX, bounds.Top + bounds.Height / 2 - 5);
                    graphics.DrawLine(Pens.Black, leftLineX, bounds.Top + bounds.Height / 2 - 5, bounds.Left, bounds.Top + bounds.Height / 2);
                    graphics.DrawLine(Pens.Black, bounds.Left, bounds.Top + bounds.Height / 2, leftLineX, bounds.Top + bounds.Height / 2 + 5);
                    graphics.DrawLine(Pens.Black, leftLineX, bounds.Top + bounds.Height / 2 + 5, leftLineX, bounds.Bottom);
                    graphics.DrawLine(Pens.Black, leftLineX, bounds.Bottom, bounds.Right, bounds.Bottom);
                    break;
                case ArrowDirection.Right:
                    int rightLineX = bounds.Left + bounds.Width / 2;
                    graphics.DrawLine(Pens.Black, bounds.Left, bounds.Top, rightLineX, bounds.Top);
                    graphics.DrawLine(Pens.Black, rightLineX, bounds.Top, rightLineX, bounds.Top + bounds.Height / 2 - 5);
                    graphics.DrawLine(Pens.Black, rightLineX, bounds.Top + bounds.Height / 2 - 5, bounds.Right, bounds.Top + bounds.Height / 2);
                    graphics.DrawLine(Pens.Black, bounds.Right, bounds.Top + bounds.Height / 2, rightLineX, bounds.Top + bounds.Height / 2 + 5);
                    graphics.DrawLine(Pens.Black, rightLineX, bounds.Top + bounds.Height / 2 + 5, rightLineX, bounds.Bottom);
                    graphics.DrawLine(Pens.Black, bounds.Left, bounds.Bottom, rightLineX, bounds.Bottom);
                    break;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (layout == null)
            {
                return;
            }
            try
            {
                // The height of one digit in this font is the unit for every margin and label
                // strip below.
                Font textFont = new Font(FontFamily.GenericSansSerif, 8);
                SizeF sampleSize = e.Graphics.MeasureString("0", textFont);
                int textHeight = (int)Math.Round(sampleSize.Height);

                Size sampleFrameSize = layout.ContainerSize;
                // When the layout sets no frame size, it falls back to the sample's size. That is
                // the aspect-corrected Image size or the RawImage size, depending on
                // ApplyAspectRatioCorrection, or 640 by 480 when there is no sample.
                if (sampleFrameSize.IsEmpty)
                {
                    if (previewSample == null)
                    {
                        sampleFrameSize = new Size(640, 480);
                    }
                    else
                    {
                        if (layout.ApplyAspectRatioCorrection)
                        {
                            sampleFrameSize = previewSample.Image.Size;
                        }
                        else
                        {
                            sampleFrameSize = previewSample.RawImage.Size;
                        }
                    }
                }
                // Two text heights are kept free on each side for the labels and braces outside
                // the frame.
                int availableHeight = this.Height - (textHeight * 4);
                int availableWidth = this.Width - (textHeight * 4);

                float heightRatio = ((float)availableHeight) / ((float)sampleFrameSize.Height);
                float widthRatio = ((float)availableWidth) / ((float)sampleFrameSize.Width);
                float overallRatio = 1;
                // The smaller ratio is used so the frame fits both ways and keeps its aspect
                // ratio. Example: a 400 by 300 control with textHeight 12 leaves 352 by 252. A 640
                // by 480 frame then gives widthRatio 0.55 and heightRatio 0.525, so the scale is
                // 0.525 and the frame is drawn 336 by 252 at left 32, top 24.
                if (heightRatio > widthRatio)
                {
                    overallRatio = widthRatio;
                }
                else
                {
                    overallRatio = heightRatio;
                }

                SizeF containerSize = new SizeF(sampleFrameSize.Width * overallRatio, sampleFrameSize.Height * overallRatio);
                int left = (this.Width - (int)Math.Round(containerSize.Width)) / 2;
                int top = (this.Height - (int)Math.Round(containerSize.Height)) / 2;
                Rectangle containerBounds = new Rectangle(left, top, (int)Math.Round(containerSize.Width), (int)Math.Round(containerSize.Height));

                Rectangle activeBounds = Rectangle.Empty;
                if (!layout.ActiveRegion.IsEmpty)
                {
                    // Only the active region's Width and Height are used, scaled by the same
                    // ratio. The region is centred on the control like the frame, so the two share
                    // a centre whatever the region's X and Y.
                    SizeF activeSize = new SizeF(layout.ActiveRegion.Width * overallRatio, layout.ActiveRegion.Height * overallRatio);
                    left = (this.Width - (int)Math.Round(activeSize.Width)) / 2;
                    top = (this.Height - (int)Math.Round(activeSize.Height)) / 2;
                    activeBounds = new Rectangle(left, top, (int)Math.Round(activeSize.Width), (int)Math.Round(activeSize.Height));
                }
                
                // The frame's width label sits in the control's top text row and its brace in the
                // second row. These meet the frame's top edge only when height limits the scale,
                // where top works out to twice textHeight (24 in the example above).
                Rectangle containerWidthBounds = new Rectangle(containerBounds.Left, 0, containerBounds.Width, textHeight);
                Rectangle containerMeasureWidthBounds = new Rectangle(containerBounds.Left, containerWidthBounds.Bottom, containerBounds.Width, containerWidthBounds.Height);

                Rectangle activeWidthBounds = Rectangle.Empty;
                Rectangle activeMeasureWidthBounds = Rectangle.Empty;

                if (!layout.ActiveRegion.IsEmpty)
                {
                    // The active region's width brace goes just below the frame's bottom edge,
                    // with its number one row lower.
                    activeWidthBounds = new Rectangle(activeBounds.Left, containerBounds.Bottom, activeBounds.Width, textHeight);
                    activeMeasureWidthBounds = new Rectangle(activeBounds.Left, activeWidthBounds.Bottom, activeBounds.Width, textHeight);
                }
                
                // The height label and its brace sit two and one text heights left of the frame's
                // left edge, so they touch the frame whichever ratio was chosen.
                Rectangle containerHeightBounds = new Rectangle(containerBounds.Left - textHeight * 2, containerBounds.Top, textHeight, containerBounds.Height);
                Rectangle containerMeasureHeightBounds = new Rectangle(containerBounds.Left - textHeight, containerBounds.Top, textHeight, containerBounds.Height);

                Rectangle activeHeightBounds = Rectangle.Empty;
                Rectangle activeMeasureHeightBounds = Rectangle.Empty;
                if (!layout.ActiveRegion.IsEmpty)
                {
                    // The active region's height brace starts at the frame's right edge, with its
                    // number to the right of it.
                    activeHeightBounds = new Rectangle(containerBounds.Right, activeBounds.Top, textHeight, activeBounds.Height);
                    activeMeasureHeightBounds = new Rectangle(activeHeightBounds.Right, activeBounds.Top, textHeight, activeBounds.Height);
                }

                if (previewSample == null)
                {
                    // Without a sample, the frame is filled light grey with the active region in
                    // dark grey on top, so both areas show as placeholders.
                    e.Graphics.FillRectangle(Brushes.LightGray, containerBounds);

                    if (!layout.ActiveRegion.IsEmpty)
                    {
                        e.Graphics.FillRectangle(Brushes.DarkGray, activeBounds);
                    }
                }

                StringFormat centered = new StringFormat(StringFormat.GenericDefault);
                centered.Alignment = StringAlignment.Center;
                StringFormat rotated = new StringFormat(StringFormat.GenericDefault);
                // The vertical text direction draws the height numbers sideways in their narrow
                // strips.
                rotated.FormatFlags = StringFormatFlags.DirectionRightToLeft | StringFormatFlags.DirectionVertical;
                rotated.Alignment = StringAlignment.Center;

                // A question mark replaces the number when the size came only from the 640 by 480
                // fallback, since that size does not come from the layout.
                if (previewSample == null && layout.ContainerSize.IsEmpty)
                {
                    e.Graphics.DrawString("?", textFont, Brushes.Black, ConvertRect(containerWidthBounds), centered);
                }
                else
                {
                    // The labels show unscaled sizes, not the scaled drawing size; the active
                    // region labels likewise show the layout's own values.
                    e.Graphics.DrawString(sampleFrameSize.Width.ToString(), textFont, Brushes.Black, ConvertRect(containerWidthBounds), centered);
                }

                RenderSquareBrace(e.Graphics, containerMeasureWidthBounds, ArrowDirection.Up);
                if (!layout.ActiveRegion.IsEmpty)
                {
                    RenderSquareBrace(e.Graphics, activeWidthBounds, ArrowDirection.Down);
                    e.Graphics.DrawString(layout.ActiveRegion.Width.ToString(), textFont, Brushes.Black, ConvertRect(activeMeasureWidthBounds), centered);
                }
                if (previewSample == null && layout.ContainerSize.IsEmpty)
                {
                    e.Graphics.DrawString("?", textFont, Brushes.Black, ConvertRect(containerHeightBounds), rotated);
                }
                else
                {
                    e.Graphics.DrawString(sampleFrameSize.Height.ToString(), textFont, Brushes.Black, ConvertRect(containerHeightBounds), rotated);
                }
                RenderSquareBrace(e.Graphics, containerMeasureHeightBounds, ArrowDirection.Left);
                if (!layout.ActiveRegion.IsEmpty)
                {
                    e.Graphics.DrawString(layout.ActiveRegion.Height.ToString(), textFont, Brushes.Black, ConvertRect(activeMeasureHeightBounds), rotated);
                    RenderSquareBrace(e.Graphics, activeHeightBounds, ArrowDirection.Right);
                }

                if (previewSample != null)
                {
                    // The image is stretched to the scaled frame and drawn after the labels; when
                    // there is a sample, no grey placeholder is drawn beneath it.
                    e.Graphics.DrawImage(previewSample.Image, containerBounds);
                }
                textFont.Dispose();
                centered.Dispose();
                rotated.Dispose();
            }
            catch (Exception)
            {
                // An exception anywhere in the layout queries or drawing fills the whole control
                // light blue instead of leaving the paint handler.
                e.Graphics.FillRectangle(Brushes.LightBlue, this.ClientRectangle);
            }

            // Called after the custom drawing, so handlers of the Paint event draw on top of the
            // diagram.
            base.OnPaint(e);
        }

        /// <summary>
        /// DrawString with a layout rectangle takes a RectangleF, so the label strips are converted
        /// here.
        /// </summary>
        private RectangleF ConvertRect(Rectangle r)
        {
            return new RectangleF(r.X, r.Y, r.Width, r.Height);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates components, which Dispose releases, and sets font-based auto-scaling.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
