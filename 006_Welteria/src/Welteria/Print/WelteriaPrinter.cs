using System.Drawing.Printing;
using Welteria.Export;

namespace Welteria.Print
{
    /// <summary>
    /// Prints every page of a page source on the default printer.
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
                        pageSource.DrawPage(e.Graphics, e.MarginBounds);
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
