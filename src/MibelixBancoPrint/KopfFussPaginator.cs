/*
 * Wraps the paginator of a flow document so that every page it returns has the PrintDirector's
 * header, footer and page number drawn over the page's own visual. Page count, size and source are
 * delegated to the inner paginator, and setting PageSize here sets it on the inner one. The
 * constructor gives the inner paginator the director's A4 size, so pages are laid out at that size
 * before the first GetPage call.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Mibelix.Banco.Print.Objects;

namespace Mibelix.Banco.Print.Classes
{
    /// <summary>Setzt auf jede Seite des FlowDocuments die Kopf- und Fußzeile des PrintDirector und die Seitenzahl.</summary>
    public class KopfFussPaginator : DocumentPaginator
    {
        private readonly DocumentPaginator mInner;
        private readonly PrintDirector mPd;

        public KopfFussPaginator(DocumentPaginator inner, PrintDirector pd)
        {
            mInner = inner;
            mPd = pd;
            // The inner paginator lays out its pages at this size, and GetPage places the header
            // and footer using the same value.
            mInner.PageSize = pd.PageSize;
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            DocumentPage page = mInner.GetPage(pageNumber);
            // The page visual goes in first and the header/footer drawing second, so the drawing
            // renders on top of the page content.
            var v = new ContainerVisual();
            v.Children.Add(page.Visual);
            var dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                double mm = PrintDirector.MM, w = PageSize.Width, h = PageSize.Height;
                // The header uses texts 0-5 in two lines, and the footer uses texts 0-4, with the
                // page number in the middle of its second line. Both arrays must have at least six
                // entries, as Header and Footer create them.
                string[] k = mPd.DefaultHeader.Texte, f = mPd.DefaultFooter.Texte;
                Zeile(dc, w, 10 * mm, k[0], k[1], k[2]);
                Zeile(dc, w, 15 * mm, k[3], k[4], k[5]);
                // Concatenating null strings gives an empty string, so the rule under the header
                // is drawn only when some header text is set. The footer rule is always drawn.
                if (!string.IsNullOrEmpty(k[0] + k[1] + k[2] + k[3] + k[4] + k[5]))
                    dc.DrawLine(new Pen(Brushes.Gray, 0.5), new Point(15 * mm, 20 * mm), new Point(w - 15 * mm, 20 * mm));
                dc.DrawLine(new Pen(Brushes.Gray, 0.5), new Point(15 * mm, h - 18 * mm), new Point(w - 15 * mm, h - 18 * mm));
                Zeile(dc, w, h - 16 * mm, f[0], f[1], f[2]);
                // pageNumber counts from zero, so the first page prints "Seite 1".
                Zeile(dc, w, h - 12 * mm, f[3], "Seite " + (pageNumber + 1), f[4]);
            }
            v.Children.Add(dv);
            return new DocumentPage(v, PageSize, page.BleedBox, page.ContentBox);
        }

        private static void Zeile(DrawingContext dc, double w, double y, string links, string mitte, string rechts)
        {
            double mm = PrintDirector.MM;
            if (!string.IsNullOrEmpty(links)) dc.DrawText(Text(links), new Point(15 * mm, y));
            // Centred text starts at half of the width left over. The right-aligned text in the
            // next line ends 15 mm from the right edge, matching the left margin.
            if (!string.IsNullOrEmpty(mitte)) { var t = Text(mitte); dc.DrawText(t, new Point((w - t.Width) / 2, y)); }
            if (!string.IsNullOrEmpty(rechts)) { var t = Text(rechts); dc.DrawText(t, new Point(w - 15 * mm - t.Width, y)); }
        }

        private static FormattedText Text(string s)
        {
            return new FormattedText(s, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), PrintDirector.FontSize(eFont.FooterAndHeader), Brushes.Black);
        }

        public override bool IsPageCountValid { get { return mInner.IsPageCountValid; } }
        public override int PageCount { get { return mInner.PageCount; } }
        public override Size PageSize { get { return mInner.PageSize; } set { mInner.PageSize = value; } }
        public override IDocumentPaginatorSource Source { get { return mInner.Source; } }
    }
}
