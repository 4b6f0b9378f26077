using System;
using System.Drawing;

namespace Welteria.LandaTor.Export
{
    /// <summary>
    /// Fits a picture into a rectangle keeping its aspect ratio.
    /// </summary>
    public static class AspectRatio
    {
        /// <summary>
        /// The largest size with the picture's aspect ratio that fits inside the rectangle.
        /// </summary>
        public static SizeF ResizeToFitRectangle(SizeF size, RectangleF rectangle)
        {
            if (size.Width <= 0 || size.Height <= 0)
            {
                return SizeF.Empty;
            }
            float scale = Math.Min(rectangle.Width / size.Width, rectangle.Height / size.Height);
            return new SizeF(size.Width * scale, size.Height * scale);
        }

        /// <summary>
        /// That size, centred in the rectangle.
        /// </summary>
        public static RectangleF ResizeAndCenterInRectangle(SizeF size, RectangleF rectangle)
        {
            SizeF fitted = ResizeToFitRectangle(size, rectangle);
            return new RectangleF(rectangle.X + (rectangle.Width - fitted.Width) / 2,
                rectangle.Y + (rectangle.Height - fitted.Height) / 2, fitted.Width, fitted.Height);
        }

        /// <summary>
        /// The same in whole pixels.
        /// </summary>
        public static Rectangle ResizeAndCenterInRectangle(Size size, Rectangle rectangle)
        {
            return Rectangle.Round(ResizeAndCenterInRectangle((SizeF)size, (RectangleF)rectangle));
        }
    }
}
