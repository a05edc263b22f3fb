// Stand-in for Syncfusion.Pdf (not the real library): images and drawing on a page, done by PdfSharpCore.
using System;
using System.IO;
using PdfSharpCore.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public abstract class PdfImage
    {
        internal abstract XImage ToXImage();

        public static PdfImage FromStream(Stream stream) => new PdfBitmap(stream);
    }

    public class PdfBitmap : PdfImage
    {
        readonly byte[] _data;

        public PdfBitmap(Stream stream)
        {
            if (stream.CanSeek) stream.Position = 0;
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                _data = ms.ToArray();
            }
        }

        internal override XImage ToXImage() => XImage.FromStream(() => new MemoryStream(_data));
    }

    public class PdfGraphics
    {
        readonly PdfSharpCore.Pdf.PdfPage _page;
        readonly float _left, _top;

        internal PdfGraphics(PdfSharpCore.Pdf.PdfPage page, float left, float top) { _page = page; _left = left; _top = top; }

        // the image at its own size (its resolution decides the points), top-left corner at (x, y) inside the margins
        public void DrawImage(PdfImage image, float x, float y)
        {
            using (var g = XGraphics.FromPdfPage(_page, XGraphicsPdfPageOptions.Append))
            using (var img = image.ToXImage())
                g.DrawImage(img, _left + x, _top + y);
        }
    }
}
