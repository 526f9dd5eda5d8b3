using System.Collections.Generic;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Budgetplanung: die Budget-Einträge (Tabelle Planung) je Kategorie; Neu/Ändern über frmBudgetNeu.
    /// </summary>
    public partial class pageBudget : MibelixPageBase
    {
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
            tbUnten.EnableButton("edit", liste.Count > 0);
            tbUnten.EnableButton("delete", liste.Count > 0);
        }

        private void Bearbeiten(clsBudgetData d)
        {
            var f = new frmBudgetNeu(d);
            f.Owner = Global.MainWin;
            if (f.ShowDialog() == true) Aktualisiere();
        }

        private void tbUnten_Click(string key)
        {
            var e = grdDaten.SelectedItem as Eintrag;
            switch (key)
            {
                case "neu":
                    Bearbeiten(new clsBudgetData());
                    break;
                case "edit":
                    if (e != null) Bearbeiten(new clsBudgetData { ID = e.ID, Edit = true });
                    break;
                case "delete":
                    if (e != null && MibelixOption.MsgBox("Soll der Budget-Eintrag \"" + e.Kategorie + "\" gelöscht werden?", "Budget", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                    {
                        User.Db.Execute("DELETE FROM Planung WHERE ID = @p0", e.ID);
                        clsBudget.RemoveParentIfNotNeeded();
                        Aktualisiere();
                    }
                    break;
            }
        }

        private void grdDaten_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            tbUnten_Click("edit");
        }
    }
}
