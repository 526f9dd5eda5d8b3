/*
 * Budget planning page. Aktualisiere reloads all Planung rows into the upper grid, enables Edit
 * and Delete only when rows exist, and then calls ZeigeBudget. ZeigeBudget rebuilds two lower
 * grids: Soll values per budget category and month taken from Planung, and Ist values taken from a
 * category comparison evaluation of the current calendar year. New and Edit open frmBudgetNeu and
 * reload when it returns true. Delete removes the row, calls clsBudget.RemoveParentIfNotNeeded and
 * reloads.
 */
using System;
using System.Collections.Generic;
using Mibelix.Banco.Auswertung;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Budgetplanung: die Budget-Einträge (Tabelle Planung) je Kategorie; Neu/Ändern über frmBudgetNeu. Darunter Soll
    /// und Ist je Budget-Kategorie und Monat des laufenden Jahres.
    /// </summary>
    public partial class pageBudget : MibelixPageBase
    {
        /// <summary>
        /// Grid row type with every value preformatted as text. ID is kept so that Edit and Delete
        /// can address the Planung row.
        /// </summary>
        public class Eintrag
        {
            public int ID { get; set; }
            public string Kategorie { get; set; }
            public string Betrag { get; set; }
            public string Turnus { get; set; }
            public string Erstmals { get; set; }
            public string Letztmals { get; set; }
            public string Notiz { get; set; }
        }

        public pageBudget()
        {
            InitializeComponent();
            Title = "Budgetplanung";
            Page = MibelixOption.mibelixPages.Budgetplanung;
            tbUnten.Add("_Neu", "neu", "neu", "Budget-Eintrag anlegen");
            tbUnten.Add("Ä_ndern", "edit", "edit", "Markierten Eintrag ändern");
            tbUnten.Add("_Löschen", "delete", "delete", "Markierten Eintrag löschen");
            // Loads at once, so the page is filled when it is first shown.
            Aktualisiere();
        }

        public override void Aktualisiere()
        {
            var liste = new List<Eintrag>();
            using (RecordSet rs = new RecordSet("SELECT * FROM Planung ORDER BY KatID", User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // A Turnus of 999 marks an individual budget, and then both amount and
                    // interval show "individuell". A Turnus of 0 shows "einmalig". Any other n
                    // shows "alle n Monate"; for example, 3 gives "alle 3 Monate".
                    int turnus = rs.GetLong("Turnus");
                    liste.Add(new Eintrag
                    {
                        ID = rs.GetLong("ID"),
                        Kategorie = clsBudget.GetKategorieName(rs.GetLong("KatID")),
                        Betrag = turnus == 999 ? "individuell" : MibelixProcs.FormatBetragOut(rs.GetValue("Betrag")),
                        Turnus = turnus == 999 ? "individuell" : turnus == 0 ? "einmalig" : "alle " + turnus + " Monate",
                        Erstmals = MibelixProcs.ConvHbci2DateString(rs.GetValue("Erstmals")),
                        Letztmals = MibelixProcs.ConvHbci2DateString(rs.GetValue("Letztmals")),
                        Notiz = rs.GetValue("Notiz")
                    });
                    rs.MoveNext();
                }
            }
            grdDaten.ItemsSource = liste;
            // Edit and Delete need a selected row, so they are disabled while the list is empty.
            // New stays enabled.
            tbUnten.EnableButton("edit", liste.Count > 0);
            tbUnten.EnableButton("delete", liste.Count > 0);
            // The Soll and Ist grids are rebuilt on every reload, so changes to Planung show up
            // there as well.
            ZeigeBudget();
        }

        /// <summary>
        /// Das Soll aus Planung (clsBudget.GetSollWerte), das Ist aus der Kategorien-Auswertung im Budget-Modus
        /// (frmAuswertung → clsLoad.LoadAuswertung); Summe je Zeile und Einnahmen/Ausgaben/Saldo je Monat rechnet clsBudget im Grid.
        /// </summary>
        private void ZeigeBudget()
        {
            // Always covers January 1 of the current year plus 12 months, whatever dates the
            // Planung rows carry.
            DateTime von = new DateTime(DateTime.Today.Year, 1, 1);
            Dictionary<int, double[]> soll = clsBudget.GetSollWerte(von, 12);
            AuswDataTable ist = null;
            // With no budget category the evaluation is skipped, and ist stays null when it is
            // passed to GetIstWert.
            if (soll.Count > 0)
            {
                // The parameters go into the shared Global.gAusw before GetDataFromParameters is
                // called. They cover all accounts (KontoID -1), only the budget categories, and
                // the range January 1 to December 31, because von plus one year minus one day
                // lands there.
                Mibelix.Banco.Auswertung.Global.gAusw = new AuswData { Variante = Mibelix.Banco.Auswertung.Global.eVariante.KategorieVergleich,
                    KontoID = -1, Darstellung = 1, dVon = von, dBis = von.AddYears(1).AddDays(-1), AuswahlIDs = new List<int>(soll.Keys) };
                frmAuswertung ausw = new frmAuswertung(Mibelix.Banco.Auswertung.Global.GetDataFromParameters(false), true, User.Db, User.Konten);
                // Only a Result of "1" is taken as data; in every other case ist stays null.
                if (ausw.Result == "1") ist = ausw.DataTbl;
                ausw.Budget = false;
            }
            // Both grids use the same category keys and 12 months. The lambda supplies each cell:
            // Soll comes from the category's array indexed by month, and Ist comes from the
            // evaluation table.
            Fuelle(grdSoll, clsBudget.GetBudgetTabelle(soll.Keys, von, 12, (k, m) => soll[k][m]));
            Fuelle(grdIst, clsBudget.GetBudgetTabelle(soll.Keys, von, 12, (k, m) => clsBudget.GetIstWert(ist, k, m)));
        }

        /// <summary>
        /// Runs in this order: assign the data, set Budget mode, build the rows, add row sums and
        /// then column sums, and only then bind. This way the bound rows already contain the sums.
        /// </summary>
        private static void Fuelle(MibelixHierarchieGrid grd, AuswData daten)
        {
            grd.AuswertungData = daten;
            grd.Budget = true;
            grd.Init(daten.cData.GetData(1));
            clsBudget.doBudgetSumsHorizontal(grd, 1);
            clsBudget.doBudgetSumsVertical(grd, true);
            grd.SetItemSource();
        }

        private void Bearbeiten(clsBudgetData d)
        {
            var f = new frmBudgetNeu(d);
            f.Owner = Global.MainWin;
            if (f.ShowDialog() == true) Aktualisiere();
        }

        private void tbUnten_Click(string key)
        {
            // The selection is read once for all keys. Neu ignores it, and Edit and Delete do
            // nothing without one.
            var e = grdDaten.SelectedItem as Eintrag;
            switch (key)
            {
                case "neu":
                    Bearbeiten(new clsBudgetData());
                    break;
                case "edit":
                    // Only the ID and the Edit flag are passed to frmBudgetNeu.
                    if (e != null) Bearbeiten(new clsBudgetData { ID = e.ID, Edit = true });
                    break;
                case "delete":
                    if (e != null && MibelixOption.MsgBox("Soll der Budget-Eintrag \"" + e.Kategorie + "\" gelöscht werden?", "Budget", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                    {
                        // The row is deleted at once after a Yes. RemoveParentIfNotNeeded runs
                        // before the reload, so the grids reflect its result.
                        User.Db.Execute("DELETE FROM Planung WHERE ID = @p0", e.ID);
                        clsBudget.RemoveParentIfNotNeeded();
                        Aktualisiere();
                    }
                    break;
            }
        }

        private void grdDaten_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Double-click takes the Edit path, so nothing happens when no row is selected.
            tbUnten_Click("edit");
        }
    }
}
