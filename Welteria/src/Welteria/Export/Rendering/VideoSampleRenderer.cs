/*
 * Draws a video frame and then a column of captions under it by passing one cursor down the page:
 * each caption is drawn into the strip left below the previous item, and the next strip starts at
 * the Y that call returns. Every strip keeps the image's width, so captions wrap to the width of
 * the frame rather than that of the whole extent.
 */
using System.Drawing;
using Welteria.CCTVModel;

namespace Welteria.Export.Rendering
{
    /// <summary>
    /// Draws a video frame at its display size with its details below it (time stamp with the hour
    /// correction, camera, and optionally the track name and a reference), for an exported picture.
    /// </summary>
    public static class VideoSampleRenderer
    {
        /// <summary>
        /// Returns the size of the area drawn, from the extent's top-left corner.
        /// </summary>
        public static PointF Render(Graphics graphics, RectangleF extent, VideoSample sample, int hourCorrection,
            IStream stream, string trackName, bool showTrackName, HostEnvironment hostEnvironment,
            bool showTimeStamp, string reference)
        {
            Renderer renderer = new Renderer();
            Size display = sample.Description.DisplaySize;
            // The image area is the display size, clipped to the extent. For example, display
            // 704x576 in an extent 600x800 gives 600x576, and RenderImage then fits the 704:576
            // shape into it (scale min(600/704, 576/576) = 0.852, so 600x491), which shrinks the
            // frame evenly instead of cropping it.
            RectangleF imageExtent = new RectangleF(extent.Left, extent.Top,
                System.Math.Min(extent.Width, display.Width), System.Math.Min(extent.Height, display.Height));
            PointF cursor = renderer.RenderImage(graphics, imageExtent, sample.RawImage, display, Renderer.RenderImageCentering.TopLeft);
            // This strip runs from the bottom of the image to the bottom of the extent. Its top
            // already sits at the cursor, so each caption below is drawn with PointF.Empty as its
            // cursor.
            RectangleF below = new RectangleF(extent.Left, cursor.Y, imageExtent.Width, extent.Bottom - cursor.Y);
            if (showTimeStamp)
            {
                SvSampleTime time = sample.TimeStamp;
                // The correction is in whole hours, turned into ticks and added to both playback
                // and display time. For example, 2 adds 72,000,000,000 ticks. The daylight and
                // time zone fields are copied unchanged.
                long correction = hourCorrection * System.TimeSpan.TicksPerHour;
                time = new SvSampleTime(time.PlaybackTime + correction, time.DisplayTime + correction, time.DaylightOffset,
                    time.HasDaylightOffset, time.TimezoneOffset, time.HasTimeZoneOffset);
                cursor = renderer.RenderNamedField(graphics, below, PointF.Empty, new NamedField("Time stamp", time.ToString(TimeBasis.DaysAndClockTime)));
                below = new RectangleF(extent.Left, cursor.Y, imageExtent.Width, extent.Bottom - cursor.Y);
            }
            cursor = renderer.RenderNamedField(graphics, below, PointF.Empty, new NamedField("Camera", stream.Number + ": " + stream.Name));
            below = new RectangleF(extent.Left, cursor.Y, imageExtent.Width, extent.Bottom - cursor.Y);
            // The track line needs both the flag and a non-empty name, while the reference line
            // needs only a non-empty reference.
            if (showTrackName && !string.IsNullOrEmpty(trackName))
            {
                cursor = renderer.RenderNamedField(graphics, below, PointF.Empty, new NamedField("Track", trackName));
                below = new RectangleF(extent.Left, cursor.Y, imageExtent.Width, extent.Bottom - cursor.Y);
            }
            if (!string.IsNullOrEmpty(reference))
            {
                cursor = renderer.RenderNamedField(graphics, below, PointF.Empty, new NamedField("Reference", reference));
            }
            // RenderNamedField returns a page Y, so extent.Top is subtracted to give the height
            // measured from the extent's top. The width is the image area's width, not the
            // extent's.
            return new PointF(imageExtent.Width, cursor.Y - extent.Top);
        }
    }
}
