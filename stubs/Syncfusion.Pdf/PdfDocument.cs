// Stand-in for Syncfusion.Pdf (not the real library): the document, its page settings and pages, written with PdfSharpCore.
using System.IO;
using System.Threading.Tasks;
using Syncfusion.Pdf.Graphics;
using Windows.Storage;

namespace Syncfusion.Pdf
{
    public class PdfMargins
    {
        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }
        public float All { set { Left = Top = Right = Bottom = value; } }
    }

    public class PdfPageSettings
    {
        // A4 in points, as Syncfusion's default
        public float Width { get; set; } = 595f;
        public float Height { get; set; } = 842f;
        public PdfMargins Margins { get; } = new PdfMargins { All = 40 };
    }

    public class PdfPage
    {
        /// <summary>
        /// Pages are made only through Pages.Add here; Syncfusion's PdfPage also has a public
        /// constructor.
        /// </summary>
        internal PdfPage(PdfSharpCore.Pdf.PdfPage page, PdfMargins margins) { Graphics = new PdfGraphics(page, margins.Left, margins.Top); }
        public PdfGraphics Graphics { get; }
    }

    /// <summary>
    /// Only Count and Add here; Syncfusion's page collection also has an indexer and Insert.
    /// </summary>
    public class PdfPageCollection
    {
        readonly PdfDocument _document;
        internal PdfPageCollection(PdfDocument document) { _document = document; }
        public int Count => _document.Inner.PageCount;

        public PdfPage Add()
        {
            var settings = _document.PageSettings;
            var page = _document.Inner.AddPage();
            page.Width = PdfSharpCore.Drawing.XUnit.FromPoint(settings.Width);
            page.Height = PdfSharpCore.Drawing.XUnit.FromPoint(settings.Height);
            return new PdfPage(page, settings.Margins);
        }
    }

    public class PdfDocument
    {
        internal readonly PdfSharpCore.Pdf.PdfDocument Inner = new PdfSharpCore.Pdf.PdfDocument();

        public PdfDocument() { Pages = new PdfPageCollection(this); }

        public PdfPageSettings PageSettings { get; } = new PdfPageSettings();
        public PdfPageCollection Pages { get; }

        public void Save(Stream stream) => Inner.Save(stream, false);

        public async Task<bool> SaveAsync(StorageFile file)
        {
            using (var stream = await file.OpenStreamForWriteAsync())
            {
                stream.SetLength(0);
                Save(stream);
            }
            return true;
        }
    }
}
