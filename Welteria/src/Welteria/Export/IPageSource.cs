using System.Drawing;

namespace Welteria.Export
{
    /// <summary>
    /// Something that draws itself as one or more pages, for the printer or an image file. Open
    /// before the first page and Close after the last; Reset starts again from the first page.
    /// </summary>
    public interface IPageSource
    {
        bool Open();
        void Close();
        void Reset();
        /// <summary>
        /// Draws the next page into pageExtent and returns the point below what it drew.
        /// </summary>
        PointF DrawPage(Graphics graphics, RectangleF pageExtent);
        bool HasMorePages { get; }
        string ReportType { get; }
        /// <summary>
        /// The size in pixels at which the page shows its content unscaled.
        /// </summary>
        Size NativeSize { get; }
    }
}
