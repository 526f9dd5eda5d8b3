/*
 * Order book page listing the DepotOrder rows of the active account: newest date first and, within
 * a date, highest ID first. Buy and Sell navigate to a new pageDepotKauf in the matching mode,
 * with empty DepotParams and this page as the third argument. Edit and double-click open the
 * selected order through EditOrder. KontoChanged simply reloads, so the list follows the account
 * chosen in the main window.
 */
using System.Collections.Generic;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Orderbuch: die Wertpapieraufträge (DepotOrder) des aktiven Depots; neue Käufe/Verkäufe und Ändern über pageDepotKauf.
    /// </summary>
    public partial class pageDepotOrderBuch : MibelixPageBase
    {
        /// <summary>
        /// Row view with display strings. Kauf is kept as a bool so that editing can reopen the
        /// order in buy or sell mode.
        /// </summary>
        public class Order
        {
            public int ID { get; set; }
            public bool Kauf { get; set; }
            public string Datum { get; set; }
            public string Art { get; set; }
            public string WKN { get; set; }
            public string ISIN { get; set; }
            public string Name { get; set; }
            public string Menge { get; set; }
            public string Preis { get; set; }
            public string Boerse { get; set; }
            public string Ordernummer { get; set; }
        }

        public pageDepotOrderBuch()
        {
            InitializeComponent();
            Title = "Orderbuch";
            Page = MibelixOption.mibelixPages.DepotOrderbuch;
            tbUnten.Add("_Kaufen", "kauf", "neu", "Kaufauftrag erfassen");
            tbUnten.Add("_Verkaufen", "verkauf", "neu", "Verkaufsauftrag erfassen");
            tbUnten.Add("Ä_ndern", "edit", "edit", "Markierten Auftrag ändern");
            Aktualisiere();
        }

        public override void KontoChanged()
        {
            Aktualisiere();
        }

        public override void Aktualisiere()
        {
            var liste = new List<Order>();
            // If the active account is not found, the label is left empty, but the query still
            // runs with that ID.
            var k = User.Konten.ItemByID(User.AktivKontoId);
            lblKonto.Text = k == null ? "" : "Depot: " + k.KontoName;
            using (RecordSet rs = new RecordSet("SELECT * FROM DepotOrder WHERE KontoID = @p0 ORDER BY Datum DESC, ID DESC", User.Db, User.AktivKontoId))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // Any nonzero value in Kauf counts as a buy.
                    bool kauf = rs.GetLong("Kauf") != 0;
                    // Every column goes into the grid as a raw string, except Datum, which is
                    // converted from HBCI form. Menge and Einheit are joined with a space; for
                    // example, 10 and Stk show as "10 Stk".
                    liste.Add(new Order
                    {
                        ID = rs.GetLong("ID"),
                        Kauf = kauf,
                        Datum = MibelixProcs.ConvHbci2DateString(rs.GetValue("Datum")),
                        Art = kauf ? "Kauf" : "Verkauf",
                        WKN = rs.GetValue("WKN"),
                        ISIN = rs.GetValue("ISIN"),
                        Name = rs.GetValue("WPName"),
                        Menge = rs.GetValue("Menge") + " " + rs.GetValue("Einheit"),
                        Preis = rs.GetValue("Kaufpreis"),
                        Boerse = rs.GetValue("Boerse"),
                        Ordernummer = rs.GetValue("Ordernummer")
                    });
                    rs.MoveNext();
                }
            }
            grdDaten.ItemsSource = liste;
            // Only Edit depends on rows. Buy and Sell stay available when the list is empty.
            tbUnten.EnableButton("edit", liste.Count > 0);
        }

        private void Bearbeiten()
        {
            var o = grdDaten.SelectedItem as Order;
            // Without a selection nothing happens.
            if (o == null) return;
            var pg = new pageDepotKauf(o.Kauf ? pageDepotKauf.mibelixKaufVerkauf.mibelixDepotKauf : pageDepotKauf.mibelixKaufVerkauf.mibelixDepotVerkauf, new DepotParams(), this);
            // EditOrder is called on the new page before navigating to it.
            pg.EditOrder(o.ID, false);
            clsPages.NavigateToPage(pg);
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "kauf":
                    clsPages.NavigateToPage(new pageDepotKauf(pageDepotKauf.mibelixKaufVerkauf.mibelixDepotKauf, new DepotParams(), this));
                    break;
                case "verkauf":
                    clsPages.NavigateToPage(new pageDepotKauf(pageDepotKauf.mibelixKaufVerkauf.mibelixDepotVerkauf, new DepotParams(), this));
                    break;
                case "edit":
                    Bearbeiten();
                    break;
            }
        }

        private void grdDaten_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Bearbeiten();
        }
    }
}
