using System.Collections.Generic;
using System.Linq;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Liste der gespeicherten Empfänger mit ihren Zahlungsvorlagen. Im Suchmodus wird ein Empfänger (EmpfId) und
    /// optional eine seiner Zahlungen (ZahlId) übernommen (Result); sonst können Empfänger gelöscht werden.
    /// </summary>
    public partial class frmEmpfListe : MibelixFormBase
    {
        public class Empf
        {
            public int ID { get; set; }
            public string Name { get; set; }
            public string Konto { get; set; }
            public string BLZ { get; set; }
            public string Bank { get; set; }
        }

        public class Zahl
        {
            public int ID { get; set; }
            public string Betrag { get; set; }
            public string Vwz { get; set; }
            public string Kategorie { get; set; }
        }

        private readonly Connection mDb;
        private readonly MibelixKategorien mKats;
        private readonly bool mbSuche;
        private List<Empf> mAlle = new List<Empf>();

        public bool Result;
        public int EmpfId;
        public int ZahlId;

        public frmEmpfListe(Connection db, MibelixKategorien kats, MibelixKonten konten, bool bSuche, int EmpfID = 0)
        {
            InitializeComponent();
            mDb = db;
            mKats = kats;
            mbSuche = bSuche;
            EmpfId = EmpfID;
            if (bSuche) tbUnten.Add("Übernehmen", "ok");
            tbUnten.Add("Löschen", "delete", "delete", "Markierten Empfänger löschen");
            tbUnten.Add(bSuche ? "Abbrechen" : "Schließen", "cancel");
            Lesen();
            grdEmpf.SelectedItem = mAlle.FirstOrDefault(e => e.ID == EmpfID);
        }

        private void Lesen()
        {
            mAlle.Clear();
            using (RecordSet rs = new RecordSet("SELECT * FROM Empfänger ORDER BY Name", mDb))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // Tabs in the name become spaces for display; the stored name is not changed.
                    mAlle.Add(new Empf { ID = rs.GetLong("ID"), Name = rs.GetValue("Name").Replace('\t', ' '), Konto = rs.GetValue("KontoNummer"), BLZ = rs.GetValue("Bankleitzahl"), Bank = rs.GetValue("BankName") });
                    rs.MoveNext();
                }
            }
            Filtern();
        }

        private void Filtern()
        {
            string s = txtSuche.Text.Trim();
            // Case-insensitive substring search over name and account number together. An empty
            // search shows the full list itself rather than a copy.
            grdEmpf.ItemsSource = s == "" ? mAlle : mAlle.Where(e => (e.Name + " " + e.Konto).IndexOf(s, System.StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }

        private void txtSuche_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Filtern();
        }

        private void grdEmpf_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var em = grdEmpf.SelectedItem as Empf;
            var l = new List<Zahl>();
            // Without a selected recipient the payment list is emptied, for example when the
            // filter hides the selection.
            if (em != null)
                using (RecordSet rs = new RecordSet("SELECT * FROM Zahlungen WHERE EmpfID = @p0 ORDER BY ID DESC", mDb, em.ID))
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        int kat = rs.GetLong("Kategorie");
                        // A category name is looked up only for an ID above 0 and when a category
                        // list was passed; otherwise it stays blank.
                        l.Add(new Zahl { ID = rs.GetLong("ID"), Betrag = rs.GetValue("Betrag"), Vwz = rs.GetValue("Vwz").Replace('\t', ' '), Kategorie = kat > 0 && mKats != null ? mKats.NameByID(kat) : "" });
                        rs.MoveNext();
                    }
                }
            grdZahl.ItemsSource = l;
        }

        private void grdEmpf_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Double-click takes over only in search mode and does nothing otherwise.
            if (mbSuche) tbUnten_Click("ok");
        }

        private void tbUnten_Click(string key)
        {
            var em = grdEmpf.SelectedItem as Empf;
            switch (key)
            {
                case "ok":
                    // OK without a selected recipient keeps the dialog open.
                    if (em == null) return;
                    EmpfId = em.ID;
                    var z = grdZahl.SelectedItem as Zahl;
                    // ZahlId 0 means the recipient is taken without a payment.
                    ZahlId = z == null ? 0 : z.ID;
                    Result = true;
                    Close();
                    break;
                case "delete":
                    if (em != null)
                    {
                        Mibelix.Banco.Exe.clsZahlung.ZahlEmpfDel(em.ID, mDb);
                        // Reloads all recipients and reapplies the current search text.
                        Lesen();
                    }
                    break;
                default:
                    // Cancel and close leave Result false.
                    Close();
                    break;
            }
        }
    }
}
