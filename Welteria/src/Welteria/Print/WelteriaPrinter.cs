using System.Drawing;
using System.Drawing.Printing;
using Welteria.Export;
using Welteria.Export.Rendering;

namespace Welteria.Print
{
    /// <summary>
    /// Prints every page of a page source on the default printer, each as the picture that
    /// WelteriaImageWriter saves, fitted into the margins: under Mono, text drawn straight into a
    /// printer's Graphics is lost or misplaced.
    /// </summary>
    public class WelteriaPrinter
    {
        public void Print(IPageSource pageSource)
        {
            if (!pageSource.Open())
                return;
            try
            {
                pageSource.Reset();
                using (PrintDocument document = new PrintDocument())
                {
                    document.DocumentName = pageSource.ReportType;
                    document.PrintPage += (sender, e) =>
                    {
                        using (Bitmap page = WelteriaImageWriter.DrawPage(pageSource))
                        {
                            new Renderer().RenderImage(e.Graphics, e.MarginBounds, page, Size.Empty, Renderer.RenderImageCentering.Centered);
                        }
                        e.HasMorePages = pageSource.HasMorePages;
                    };
                    document.Print();
                }
            }
            finally
            {
                pageSource.Close();
            }
        }
    }
}
