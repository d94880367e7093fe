// Stands in for iText's iText.Kernel.Pdf PdfWriter and PdfDocument: the PDF is built with PDFsharp
// and written to the writer's path when the document is closed.
using iText.Kernel.Geom;
using PdfSharp.Drawing;

namespace iText.Kernel.Pdf
{
    public class PdfWriter
    {
        internal readonly string path;

        public PdfWriter(string path)
        {
            this.path = path;
        }
    }

    public class PdfDocument
    {
        internal readonly PdfSharp.Pdf.PdfDocument document = new PdfSharp.Pdf.PdfDocument();
        private readonly PdfWriter writer;

        public PdfDocument(PdfWriter writer)
        {
            this.writer = writer;
        }

        /// <summary>
        /// Adds a page of the given size after the last one; what the document adds next goes on it.
        /// </summary>
        public void AddNewPage(PageSize pageSize)
        {
            PdfSharp.Pdf.PdfPage page = document.AddPage();
            page.Width = XUnit.FromPoint(pageSize.width);
            page.Height = XUnit.FromPoint(pageSize.height);
        }

        internal void Close()
        {
            document.Save(writer.path);
        }
    }
}
