using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Welteria.Export
{
    /// <summary>
    /// Writes the first page of a page source to an image file at the source's native size: JPEG
    /// for a .jpg or .jpeg path, otherwise BMP.
    /// </summary>
    public class WelteriaImageWriter
    {
        public void Write(string path, IPageSource pageSource)
        {
            if (!pageSource.Open())
                return;
            try
            {
                pageSource.Reset();
                using (Bitmap bitmap = DrawPage(pageSource))
                {
                    string extension = Path.GetExtension(path);
                    bool jpeg = string.Equals(extension, ".jpg", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(extension, ".jpeg", StringComparison.OrdinalIgnoreCase);
                    bitmap.Save(path, jpeg ? ImageFormat.Jpeg : ImageFormat.Bmp);
                }
            }
            finally
            {
                pageSource.Close();
            }
        }

        /// <summary>
        /// The page source's next page drawn on white at its native size.
        /// </summary>
        public static Bitmap DrawPage(IPageSource pageSource)
        {
            Size size = pageSource.NativeSize;
            Bitmap bitmap = new Bitmap(size.Width, size.Height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                pageSource.DrawPage(graphics, new RectangleF(0, 0, size.Width, size.Height));
            }
            return bitmap;
        }
    }
}
