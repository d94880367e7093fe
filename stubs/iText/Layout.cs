// Stands in for iText's iText.Layout.Document: adds images to the PDF document's pages (drawn with
// PDFsharp) and closes the document.
using System.IO;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Layout.Element;
using PdfSharp.Drawing;

namespace iText.Layout
{
    public class Document
    {
        private readonly PdfDocument pdf;
        private float topMargin;
        private float leftMargin;

        /// <summary>
        /// The page size is that of pages the layout would add itself; here pages come only from
        /// PdfDocument.AddNewPage.
        /// </summary>
        public Document(PdfDocument pdf, PageSize pageSize)
        {
            this.pdf = pdf;
        }

        public void SetMargins(float topMargin, float rightMargin, float bottomMargin, float leftMargin)
        {
            this.topMargin = topMargin;
            this.leftMargin = leftMargin;
        }

        /// <summary>
        /// Draws the image on the last page at the top-left margin, one point per pixel.
        /// </summary>
        public void Add(Image image)
        {
            PdfSharp.Pdf.PdfDocument document = pdf.document;
            using (XImage picture = XImage.FromStream(new MemoryStream(image.data.bytes)))
            using (XGraphics graphics = XGraphics.FromPdfPage(document.Pages[document.PageCount - 1]))
            {
                graphics.DrawImage(picture, leftMargin, topMargin, picture.PixelWidth, picture.PixelHeight);
            }
        }

        /// <summary>
        /// Writes the PDF to the writer's path.
        /// </summary>
        public void Close()
        {
            pdf.Close();
        }
    }
}
