using System;
using System.Drawing;
using Welteria.LandaTor.Export;

namespace Welteria.Export.Rendering
{
    /// <summary>
    /// Lays out an exported page from the top down: each call draws into an extent starting at a
    /// cursor given relative to the extent's top-left corner, and returns the page point just below
    /// what it drew, where the next item starts.
    /// </summary>
    public class Renderer
    {
        public enum RenderImageCentering
        {
            Centered,
            TopLeft
        }

        private static readonly Font fieldFont = new Font(FontFamily.GenericSansSerif, 10f);

        /// <summary>
        /// Draws the image as large as fits the extent with the aspect ratio given (the image's own
        /// when aspect is empty).
        /// </summary>
        public PointF RenderImage(Graphics graphics, RectangleF extent, Image image, Size aspect, RenderImageCentering centering)
        {
            SizeF shape = aspect.Width > 0 && aspect.Height > 0 ? (SizeF)aspect : (SizeF)image.Size;
            SizeF size = AspectRatio.ResizeToFitRectangle(shape, extent);
            float x = extent.Left;
            if (centering == RenderImageCentering.Centered)
            {
                x += (extent.Width - size.Width) / 2;
            }
            graphics.DrawImage(image, x, extent.Top, size.Width, size.Height);
            return new PointF(extent.Left, extent.Top + size.Height);
        }

        public PointF RenderNamedField(Graphics graphics, RectangleF extent, PointF cursor, NamedField field)
        {
            PointF below = MeasureNamedField(graphics, extent, cursor, field);
            graphics.DrawString(Text(field), fieldFont, Brushes.Black,
                new RectangleF(extent.Left + cursor.X, extent.Top + cursor.Y, extent.Width - cursor.X, below.Y - extent.Top - cursor.Y));
            return below;
        }

        public PointF MeasureNamedField(Graphics graphics, RectangleF extent, PointF cursor, NamedField field)
        {
            SizeF size = graphics.MeasureString(Text(field), fieldFont, (int)Math.Max(1, extent.Width - cursor.X));
            return new PointF(extent.Left, extent.Top + cursor.Y + size.Height);
        }

        private static string Text(NamedField field)
        {
            return field.Name + ": " + field.Value;
        }
    }
}
