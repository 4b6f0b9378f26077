/*
 * Renders one video sample as a single printable page: the image is scaled into the top of the
 * page, then time stamp and camera fields are stacked below it, plus a licensing line when
 * unlicensed. Each field is drawn into an extent that starts at the previous element's bottom, so
 * the steps must run in this order. DrawPage clears hasMorePages, so a page loop stops after one
 * call until Reset sets it again. Open, Close and ReportType do no work.
 */
using System;

using Welteria.CCTVModel;
using Welteria.Export;
using Welteria.Export.Rendering;
using EvmeMex;

namespace Welteria.LandaTor
{
    /// <summary>
    /// One video frame as a single page: the picture, with its time stamp and camera below it.
    /// </summary>
    public class TrackedFrameExporter : Welteria.Export.IPageSource
    {
        private Welteria.CCTVModel.VideoSample sample;
        private Welteria.CCTVModel.VideoStream stream;
        private bool hasMorePages;
        private string trackName;

        public TrackedFrameExporter(Welteria.CCTVModel.VideoSample sample, Welteria.CCTVModel.VideoStream stream, string trackName)
        {
            this.sample = sample;
            this.stream = stream;
            // The placeholder text is stored as null, so a real track name is the only non-null
            // value.
            if (trackName != "No track information available")
                this.trackName = trackName;
            else
                this.trackName = null;
            this.hasMorePages = true;
        }

        public System.Drawing.PointF DrawPage(System.Drawing.Graphics graphics, System.Drawing.RectangleF pageExtent)
        {
            System.Drawing.RectangleF cursorExtent = pageExtent;
            System.Drawing.PointF cursorPt = new System.Drawing.PointF(0, 0);

            // Cleared first so that a single DrawPage call ends the pagination.
            hasMorePages = false;

            Renderer renderer = new Renderer();

            // Reserve eight lines of text at the bottom of the page:
            float charHeight = renderer.MeasureNamedField(graphics, pageExtent, cursorPt, new NamedField("Test", "Test")).Y - pageExtent.Top;
            // charHeight is the height of one rendered field measured from the page top. For
            // example, a 1000-unit page with 15-unit fields gives 1000 - 8*15 = 880 for the image,
            // which leaves room for the fields below it.
            System.Drawing.RectangleF reducedExtent = new System.Drawing.RectangleF(pageExtent.Left, pageExtent.Top, pageExtent.Width, pageExtent.Height - 8f*charHeight);
            // The shape comes from the description's aspect ratio, not the bitmap size. The
            // returned point's Y is the bottom of the drawn image, and the next extent starts from
            // it.
            cursorPt = renderer.RenderImage(graphics, reducedExtent, sample.RawImage, new System.Drawing.Size(sample.Description.AspectRatioW, sample.Description.AspectRatioH), Renderer.RenderImageCentering.Centered);

            // Update the current extent reference:
            cursorExtent = new System.Drawing.RectangleF(pageExtent.Left, cursorPt.Y, pageExtent.Width, pageExtent.Top + pageExtent.Height - cursorPt.Y);

            // Render the fields below the image.
            cursorPt = renderer.RenderNamedField(graphics, cursorExtent, new System.Drawing.PointF(0, 0), new NamedField("Time stamp", sample.TimeStamp.ToString(TimeBasis.DaysAndClockTime)));

            // Again, update the current extent reference:
            cursorExtent = new System.Drawing.RectangleF(pageExtent.Left, cursorPt.Y, pageExtent.Width, pageExtent.Top + pageExtent.Height - cursorPt.Y);

            // The camera value is the stream number, a colon and the stream name.
            cursorPt = renderer.RenderNamedField(graphics, cursorExtent, new System.Drawing.PointF(0, 0), new NamedField("Camera", stream.Number.ToString() + ": " + stream.Name));

            // Again, update the current extent reference:
            cursorExtent = new System.Drawing.RectangleF(pageExtent.Left, cursorPt.Y, pageExtent.Width, pageExtent.Top + pageExtent.Height - cursorPt.Y);

            // If unlicensed we may display an upgrade suggestion in the exported image:
            if (LicenseManager.IsLicensed == false)
            {
                cursorPt = renderer.RenderNamedField(graphics, cursorExtent, new System.Drawing.PointF(0, 0), new NamedField("Licensing ", SyreNoResources.SupportText));

                // Again, update the current extent reference:
                cursorExtent = new System.Drawing.RectangleF(pageExtent.Left, cursorPt.Y, pageExtent.Width, pageExtent.Top + pageExtent.Height - cursorPt.Y);
            }

            // The returned point is where the last rendered field ended.
            return cursorPt;
        }

        public bool Open()
        {
            return true;
        }

        public void Close()
        {
        }

        public string ReportType
        {
            get
            {
                return String.Empty;
            }
        }

        public void Reset()
        {
            // Re-arms the single page so the same frame can be drawn again.
            this.hasMorePages = true;
        }

        public bool HasMorePages
        {
            get
            {
                return this.hasMorePages;
            }
        }

        public System.Drawing.Size NativeSize
        {
            get
            {
                // The pixel size of the raw bitmap, independent of the aspect ratio used in
                // DrawPage.
                return sample.RawImage.Size;
            }
        }
    }
}
