using System;
using System.Drawing;
using Welteria.CCTVModel;

namespace Welteria.LandaTor.Export.Layouts
{
    class SubRegionHelper
    {
        static Font titleFont;

        private SubRegionHelper()
        {
        }

        /// <summary>
        /// Draws the sample into subRegion of a black canvas the size of masterRegion, keeping its
        /// aspect ratio, with an optional title strip below the sub-region.
        /// </summary>
        public static VideoSample Transform(VideoSample sample,
                                            SvSampleTime timeStamp,
                                            SizeF masterRegion, 
                                            RectangleF subRegion, 
                                            bool aspectRatioCorrection = true, 
                                            bool writeMetadata = true)
        {
            // A sub-region with zero width or height means the whole master region is used.
            if (subRegion.Width == 0 || subRegion.Height == 0)
                subRegion = new RectangleF(new PointF(0, 0), masterRegion);

            SizeF aspectSampleSize;
            if (aspectRatioCorrection)
                aspectSampleSize = new SizeF(sample.Image.Width, sample.Image.Height);
            else
                aspectSampleSize = new SizeF(sample.RawImage.Width, sample.RawImage.Height);

            SizeF scaledSampleSize = AspectRatio.ResizeToFitRectangle(aspectSampleSize, subRegion);

            RectangleF rect = AspectRatio.ResizeAndCenterInRectangle(aspectSampleSize, subRegion);

            float hm = (masterRegion.Width - subRegion.Width) / 2;
            float vm = (masterRegion.Height - subRegion.Height) / 2;
            // The title strip is 29 pixels high and sits just below the sub-region, inside the
            // master region's vertical margin; where the margin is too small for it, it covers
            // the bottom of the canvas.
            Rectangle titleRectangle = new Rectangle((int)Math.Round(hm), (int)Math.Round(Math.Min(subRegion.Height + vm, masterRegion.Height - 29)), (int)(Math.Round(subRegion.Width)), 29);

            RectangleF drawArea = new RectangleF(rect.X, rect.Y, scaledSampleSize.Width, scaledSampleSize.Height);
            try
            {
                Bitmap scaled = new Bitmap((int)masterRegion.Width, (int)masterRegion.Height, sample.Image.PixelFormat);
                Graphics gr = Graphics.FromImage(scaled);
                gr.Clear(Color.Black);
                gr.DrawImage(sample.Image, drawArea);
                gr.Dispose();
                VideoSample vidsample = new VideoSample(null, sample.Parent, new VideoSampleDescription(scaled.Width, scaled.Height, 2, scaled.Width, scaled.Height, VideoFormat.Jpeg), sample.TimeStamp, scaled);
                // The input sample is released only when drawing succeeds. If it fails, the
                // untransformed input is returned.
                sample.Release();
                if (writeMetadata)
                    vidsample = WriteMetadata(vidsample, timeStamp, false, titleRectangle);
                
                return vidsample;
            }
            catch (Exception)
            {
            }
            return sample;
        }

        public static int TitlesHeight { get { return 32; } }

        /// <summary>
        /// Stamps "camera number: local time" in black on a white strip. With expandImage, a copy
        /// of the image is made TitlesHeight pixels taller to hold it. Otherwise the text is drawn
        /// over the image itself.
        /// </summary>
        public static VideoSample WriteMetadata(VideoSample sample,
                                                SvSampleTime timeStamp,
                                                bool expandImage, 
                                                Rectangle titleRectangle = new Rectangle())
        {
            VideoSample newSample = null;
            if (!expandImage)
                newSample = sample;
            else
            {
                var img = sample.Image;
                var bmp = new Bitmap(img.Width, img.Height + SubRegionHelper.TitlesHeight);
                var graph = Graphics.FromImage(bmp);
                graph.DrawImageUnscaled(img, new Point(0, 0));
                graph.Dispose();
                newSample = new VideoSample(null, sample.Parent, new VideoSampleDescription(bmp.Width, bmp.Height, 2, bmp.Width, bmp.Height, sample.Description.Format), timeStamp, bmp);
            }

            // An empty rectangle means the strip covers the bottom TitlesHeight rows of the image.
            if (titleRectangle == Rectangle.Empty)
                titleRectangle = new Rectangle(0, newSample.Image.Height - SubRegionHelper.TitlesHeight, newSample.Image.Width, SubRegionHelper.TitlesHeight);

            Bitmap bmpx = newSample.Image;
            Graphics graphx = Graphics.FromImage(bmpx);

            graphx.FillRectangle(Brushes.White, titleRectangle);
            string title = sample.Parent.Number.ToString() + ": " + timeStamp.ToString(TimeBasis.Local);
            // The font is created once and shared by all calls.
            if (titleFont == null)
                titleFont = new Font(FontFamily.GenericSansSerif, 20.0f);
            graphx.DrawString(title, titleFont, Brushes.Black, titleRectangle.X, titleRectangle.Y);
            graphx.Dispose();
            return newSample;
        }
    }
}
