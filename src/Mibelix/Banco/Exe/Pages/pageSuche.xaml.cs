/*
 * Searches the transactions of every account the user may see for a text and lists the matches in
 * a grid. Suche reads the whole Umsätze table newest first and keeps each row whose account is in
 * User.Konten and whose Name, Vwz, Notiz or Betrag contains the trimmed text, ignoring case. It
 * then binds the resulting Treffer list and shows the count. Aktualisiere, the search button and
 * Enter in the text box all run Suche. A double-click activates the row's account and opens the
 * transactions page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Sucht einen Text in Name, Verwendungszweck, Notiz und Betrag der Umsätze aller Konten, die der Benutzer sehen darf.
    /// Doppelklick öffnet den Umsatz in seinem Konto.
    /// </summary>
    public partial class pageSuche : MibelixPageBase
    {
        /// <summary>
        /// One result row for the grid. KontoID is kept so that a double-click can activate the
        /// right account; the other properties are display text only.
        /// </summary>
        public class Treffer
        {
            public int KontoID { get; set; }
            public string Konto { get; set; }
            public string Datum { get; set; }
            public string Name { get; set; }
            public string Vwz { get; set; }
            public string Betrag { get; set; }
        }

        public pageSuche()
        {
            InitializeComponent();
            Title = "Suche";
            Page = MibelixOption.mibelixPages.Suche;
        }

        public override void Aktualisiere()
        {
            Suche();
        }

        private void Suche()
        {
            // An empty or whitespace-only search skips the query, so the grid is emptied and the
            // label reads "0 Umsätze gefunden".
            string text = txtSuche.Text.Trim();
            var liste = new List<Treffer>();
            if (text != "")
            {
                using (RecordSet rs = new RecordSet("SELECT * FROM Umsätze ORDER BY Buchungsdatum DESC", User.Db))
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        int kto = rs.GetLong("KontoID");
                        // The account check runs first, so rows of accounts not in User.Konten are
                        // never matched, and ItemByID below finds the account of every row that is
                        // added.
                        if (User.Konten.Exists(kto) && Enthaelt(rs, text))
                            liste.Add(new Treffer
                            {
                                KontoID = kto,
                                Konto = User.Konten.ItemByID(kto).KontoName,
                                Datum = MibelixProcs.ConvHbci2DateString(rs.GetValue("Buchungsdatum")),
                                Name = rs.GetValue("Name"),
                                Vwz = rs.GetValue("Vwz"),
                                Betrag = rs.GetValue("Betrag")
                            });
                        rs.MoveNext();
                    }
                }
            }
            grdDaten.ItemsSource = liste;
            lblAnzahl.Text = liste.Count + " Umsätze gefunden";
        }

        /// <summary>
        /// The comparison is ordinal and ignores case. Betrag is matched as its stored text, so a
        /// search for "12,5" finds any amount whose text contains those characters.
        /// </summary>
        private static bool Enthaelt(RecordSet rs, string text)
        {
            foreach (string f in new[] { "Name", "Vwz", "Notiz", "Betrag" })
                if (rs.GetValue(f).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            return false;
        }

        private void cmdSuche_Click(object sender, RoutedEventArgs e)
        {
            Suche();
        }

        private void txtSuche_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) Suche();
        }

        private void grdDaten_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var t = grdDaten.SelectedItem as Treffer;
            if (t == null) return;
            // The account is activated before navigating, so the transactions page opens on the
            // account of the chosen row.
            User.SetzeAktivesKonto(t.KontoID);
            clsPages.NavigateToPage(MibelixOption.mibelixPages.Umsätze);
        }
    }
}
