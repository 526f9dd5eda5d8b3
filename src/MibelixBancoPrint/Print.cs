/*
 * Lays out a PrintDirector's document with header and footer, writes all its pages into an
 * in-memory XPS package, and shows that fixed document in a modal viewer window. The package is
 * registered in the PackageStore under a pack URI so the XPS document can resolve it. When the
 * window closes, the document, the registration, the package and the stream are released in that
 * order.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using Mibelix.Banco.Print.Classes;

namespace Mibelix.Banco.Print
{
    /// <summary>Zeigt einen Ausdruck als Seitenvorschau; drucken über den Druckknopf der Vorschau (WPF-Druckdialog).</summary>
    public class Print
    {
        public void ShowPreview(PrintDirector pd)
        {
            FlowDocument doc = pd.CreateDocument();
            var paginator = new KopfFussPaginator(((IDocumentPaginatorSource)doc).DocumentPaginator, pd);

            var ms = new MemoryStream();
            Package pkg = Package.Open(ms, FileMode.Create, FileAccess.ReadWrite);
            // A new GUID on each call keeps the URI unique, because PackageStore.AddPackage
            // rejects a URI that is already registered.
            var uri = new Uri("pack://druck" + Guid.NewGuid().ToString("N") + ".xps");
            PackageStore.AddPackage(uri, pkg);
            var xps = new XpsDocument(pkg, CompressionOption.NotCompressed, uri.AbsoluteUri);
            // Writing requests every page through KopfFussPaginator.GetPage, so each written page
            // carries the header and footer.
            XpsDocument.CreateXpsDocumentWriter(xps).Write(paginator);
            pd.Log("Vorschau mit " + paginator.PageCount + " Seiten");

            var viewer = new DocumentViewer { Document = xps.GetFixedDocumentSequence() };
            var w = new Window { Title = pd.DocumentName + " - Druckvorschau", Content = viewer, Width = 900, Height = 700, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            // The owner is set only when a visible main window exists; otherwise the preview opens
            // without an owner.
            if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible) w.Owner = Application.Current.MainWindow;
            w.Closed += (s, e) => { xps.Close(); PackageStore.RemovePackage(uri); pkg.Close(); ms.Dispose(); };
            w.ShowDialog();
        }
    }
}
