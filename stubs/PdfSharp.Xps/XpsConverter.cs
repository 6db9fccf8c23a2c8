// Stand-in for the PDFsharp XPS-to-PDF converter (PdfSharp.Xps, not served by the package
// registry here): converts one fixed document of an XPS file into a PDF. Where the real converter
// translates the XPS drawing into PDF drawing, this one renders each page to a bitmap with WPF and
// places the bitmaps, one a page, in a PDF written with PDFsharp.
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace PdfSharp.Xps
{
    public static class XpsConverter
    {
        /// <summary>
        /// Resolution the pages are rendered at.
        /// </summary>
        private const double RenderDpi = 300;

        /// <summary>
        /// Writes the pages of fixed document number <paramref name="docIndex"/> (counted from 1)
        /// of the XPS file to a PDF file, replacing any file at that path. Runs on a WPF (STA)
        /// thread, as it lays out and renders the pages.
        /// </summary>
        public static void Convert(string xpsFileName, string pdfFileName, int docIndex)
        {
            using (var xpsDocument = new XpsDocument(xpsFileName, FileAccess.Read))
            {
                var fixedDocument = xpsDocument.GetFixedDocumentSequence().References[docIndex - 1].GetDocument(false);
                var pdfDocument = new PdfDocument();

                foreach (PageContent pageContent in fixedDocument.Pages)
                {
                    FixedPage fixedPage = pageContent.GetPageRoot(false);
                    var size = new Size(fixedPage.Width, fixedPage.Height);
                    fixedPage.Measure(size);
                    fixedPage.Arrange(new Rect(size));
                    fixedPage.UpdateLayout();

                    // XPS sizes are in 1/96 inch and PDF sizes in points (1/72 inch).
                    var pdfPage = pdfDocument.AddPage();
                    pdfPage.Width = XUnit.FromPoint(size.Width * 72 / 96);
                    pdfPage.Height = XUnit.FromPoint(size.Height * 72 / 96);
                    using (var graphics = XGraphics.FromPdfPage(pdfPage))
                    {
                        graphics.DrawImage(XImage.FromStream(RenderPage(fixedPage, size)),
                            0, 0, pdfPage.Width.Point, pdfPage.Height.Point);
                    }
                }

                pdfDocument.Save(pdfFileName);
            }
        }

        /// <summary>
        /// Renders the page over a white sheet and returns it as an opaque PNG.
        /// </summary>
        private static Stream RenderPage(FixedPage page, Size size)
        {
            var scale = RenderDpi / 96;
            var bitmap = new RenderTargetBitmap((int)(size.Width * scale), (int)(size.Height * scale),
                RenderDpi, RenderDpi, PixelFormats.Pbgra32);

            // RenderTargetBitmap draws each Render over what it holds, so the page lands on white.
            var sheet = new DrawingVisual();
            using (var context = sheet.RenderOpen())
            {
                context.DrawRectangle(Brushes.White, null, new Rect(size));
            }
            bitmap.Render(sheet);
            bitmap.Render(page);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(new FormatConvertedBitmap(bitmap, PixelFormats.Bgr24, null, 0)));
            var stream = new MemoryStream();
            encoder.Save(stream);
            stream.Position = 0;
            return stream;
        }
    }
}
