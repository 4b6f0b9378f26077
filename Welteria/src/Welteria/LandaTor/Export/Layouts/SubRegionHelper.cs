/*
 * Draws a video sample onto a black canvas of a fixed master size, scaled to fit a sub-region
 * while keeping its shape, and stamps a white title strip showing the stream number and the local
 * timestamp. Transform builds the canvas and passes it to WriteMetadata. WriteMetadata can also be
 * used on its own, either drawing over the bottom of the existing image or first making the image
 * TitlesHeight pixels taller. One title font is created on first use and shared by all later
 * calls.
 */
using System;
using System.Drawing;
using Welteria.CCTVModel;

namespace Welteria.LandaTor.Export.Layouts
{
    class SubRegionHelper
    {
        /// <summary>
        /// Created on the first WriteMetadata call and reused by every later call.
        /// </summary>
        static Font titleFont;

        private SubRegionHelper()
        {
        }

        public static VideoSample Transform(VideoSample sample,
                                            SvSampleTime timeStamp,
                                            SizeF masterRegion, 
                                            RectangleF subRegion, 
                                            bool aspectRatioCorrection = true, 
                                            bool writeMetadata = true)
        {
            // A sub-region with zero width or height means the whole master region.
            if (subRegion.Width == 0 || subRegion.Height == 0)
                subRegion = new RectangleF(new PointF(0, 0), masterRegion);

            SizeF aspectSampleSize;
            // Chooses whether the image's size or the raw image's size sets the shape that is
            // fitted.
            if (aspectRatioCorrection)
                aspectSampleSize = new SizeF(sample.Image.Width, sample.Image.Height);
            else
                aspectSampleSize = new SizeF(sample.RawImage.Width, sample.RawImage.Height);

            SizeF scaledSampleSize = AspectRatio.ResizeToFitRectangle(aspectSampleSize, subRegion);

            RectangleF rect = AspectRatio.ResizeAndCenterInRectangle(aspectSampleSize, subRegion);

            float horizontalMargin = (masterRegion.Width - subRegion.Width) / 2;
            // Centres the sub-region in the master region. For a 704x576 master and a 640x480
            // sub-region, the margins are 32 and 48, and the title's Y is min(480 + 48, 576 - 29)
            // = 528.
            float verticalMargin = (masterRegion.Height - subRegion.Height) / 2;
            // The title strip is 29 pixels high and sits just below the sub-region, inside the
            // master region's vertical margin; where the margin is too small for it, it covers
            // the bottom of the canvas.
            Rectangle titleRectangle = new Rectangle((int)Math.Round(horizontalMargin), (int)Math.Round(Math.Min(subRegion.Height + verticalMargin, masterRegion.Height - 29)), (int)(Math.Round(subRegion.Width)), 29);

            // Placed at the centred rectangle's position, with the fitted size.
            RectangleF drawArea = new RectangleF(rect.X, rect.Y, scaledSampleSize.Width, scaledSampleSize.Height);
            try
            {
                // The canvas is the master size with the sample's pixel format, cleared to black
                // before the sample is drawn.
                Bitmap scaled = new Bitmap((int)masterRegion.Width, (int)masterRegion.Height, sample.Image.PixelFormat);
                Graphics graphics = Graphics.FromImage(scaled);
                graphics.Clear(Color.Black);
                graphics.DrawImage(sample.Image, drawArea);
                graphics.Dispose();
                VideoSample scaledSample = new VideoSample(null, sample.Parent, new VideoSampleDescription(scaled.Width, scaled.Height, 2, scaled.Width, scaled.Height, VideoFormat.Jpeg), sample.TimeStamp, scaled);
                // The source sample is released once its picture has been drawn onto the canvas.
                sample.Release();
                if (writeMetadata)
                    scaledSample = WriteMetadata(scaledSample, timeStamp, false, titleRectangle);
                
                return scaledSample;
            }
            catch (Exception)
            {
            }
            // Reached only when drawing threw; the input sample is returned instead of a new one.
            return sample;
        }

        /// <summary>
        /// WriteMetadata uses this height for its default strip and for expanded images; Transform
        /// uses its own 29-pixel strip.
        /// </summary>
        public static int TitlesHeight { get { return 32; } }

        public static VideoSample WriteMetadata(VideoSample sample,
                                                SvSampleTime timeStamp,
                                                bool expandImage, 
                                                Rectangle titleRectangle = new Rectangle())
        {
            VideoSample newSample = null;
            // Without expansion, the strip is painted onto the sample's own bitmap, and the same
            // sample object is returned.
            if (!expandImage)
                newSample = sample;
            else
            {
                var image = sample.Image;
                var expanded = new Bitmap(image.Width, image.Height + SubRegionHelper.TitlesHeight);
                var expandedGraphics = Graphics.FromImage(expanded);
                expandedGraphics.DrawImageUnscaled(image, new Point(0, 0));
                expandedGraphics.Dispose();
                // The expanded sample takes the given timeStamp instead of the sample's own
                // timestamp.
                newSample = new VideoSample(null, sample.Parent, new VideoSampleDescription(expanded.Width, expanded.Height, 2, expanded.Width, expanded.Height, sample.Description.Format), timeStamp, expanded);
            }

            // The default strip covers the bottom 32 pixels. For a 640x512 image, this is (0, 480,
            // 640, 32).
            if (titleRectangle == Rectangle.Empty)
                titleRectangle = new Rectangle(0, newSample.Image.Height - SubRegionHelper.TitlesHeight, newSample.Image.Width, SubRegionHelper.TitlesHeight);

            Bitmap canvas = newSample.Image;
            Graphics graphics = Graphics.FromImage(canvas);

            graphics.FillRectangle(Brushes.White, titleRectangle);
            // The text is the stream number of the input sample's parent, followed by the local
            // timestamp, such as "3: " and then the time.
            string title = sample.Parent.Number.ToString() + ": " + timeStamp.ToString(TimeBasis.Local);
            if (titleFont == null)
                titleFont = new Font(FontFamily.GenericSansSerif, 20.0f);
            graphics.DrawString(title, titleFont, Brushes.Black, titleRectangle.X, titleRectangle.Y);
            graphics.Dispose();
            return newSample;
        }
    }
}
