/*
 * Page for topping up a prepaid phone. The public constructor starts a new order. Edit opens a
 * stored one through the private constructor, which loads number, provider, name and amount from
 * the Aufträge row. On save the number is normalized and validated, HKPPD is checked for the
 * account, and SpeichereAuftrag writes the row and navigates to the orders. pageKundenmeldung
 * reuses SpeichereAuftrag.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Prepaid-Handy aufladen (HKPPD): wird als Auftrag gespeichert (EmpfKonto = Rufnummer, EmpfBLZ = Anbieter-Nummer)
    /// und mit den anderen Aufträgen gesendet.
    /// </summary>
    public partial class pageHandy : MibelixPageBase
    {
        /// <summary>
        /// 0 means an order that has not been saved yet. SpeichereAuftrag fills it by ref on the
        /// first save, so a second save updates the same row.
        /// </summary>
        private int mAuftragID;
        /// <summary>
        /// For a new order this follows the active account; a loaded order keeps its own account.
        /// </summary>
        private int mKontoID;

        public pageHandy() : this(0) { }

        private pageHandy(int AuftragID)
        {
            InitializeComponent();
            Title = "Handy aufladen";
            Page = MibelixOption.mibelixPages.HandyLaden;
            mAuftragID = AuftragID;
            mKontoID = User.AktivKontoId;
            // The first entries are preselected here; a loaded order overrides them below.
            cboAnbieter.SelectedIndex = 0;
            cboBetrag.SelectedIndex = 0;
            tbUnten.Add("_Speichern", "save", "speichern", "Aufladung in die Aufträge stellen");
            if (AuftragID > 0)
            {
                RecordSet rs = new RecordSet();
                if (clsDb.sucheAuftrag(AuftragID, rs))
                {
                    mKontoID = rs.GetLong("KontoID");
                    txtNummer.Text = rs.GetValue("EmpfKonto");
                    // EmpfBLZ holds the provider as a 1-based number, so "2" selects index 1. A
                    // value outside the list keeps the first provider.
                    int a = MibelixProcs.StringToInt(rs.GetValue("EmpfBLZ")) - 1;
                    if (a >= 0 && a < cboAnbieter.Items.Count) cboAnbieter.SelectedIndex = a;
                    txtName.Text = rs.GetValue("Name");
                    cboBetrag.Text = rs.GetValue("Betrag");
                }
                // The recordset is closed whether or not the order was found.
                rs.Close();
            }
            KontoChanged();
        }

        /// <summary>Öffnet einen gespeicherten Auftrag zum Ändern.</summary>
        public static void Edit(int ID)
        {
            clsPages.NavigateToPage(new pageHandy(ID));
        }

        public override void KontoChanged()
        {
            // Only an unsaved order follows the active account. After the first save mAuftragID is
            // nonzero, so the account stays fixed.
            if (mAuftragID == 0) mKontoID = User.AktivKontoId;
            var k = User.Konten.ItemByID(mKontoID);
            lblKonto.Text = k == null ? "" : "Konto: " + k.KontoName;
        }

        private void tbUnten_Click(string key)
        {
            // Spaces, slashes and hyphens are removed. For example, "0171 / 123-456" becomes
            // "0171123456", whose 10 digits pass the checks below.
            string nummer = txtNummer.Text.Replace(" ", "").Replace("/", "").Replace("-", "");
            double betrag = MibelixProcs.BetragWert(cboBetrag.Text);
            if (nummer.Length < 6 || !MibelixProcs.IsNumeric(nummer))
            {
                MibelixOption.MsgBox("Bitte geben Sie eine gültige Rufnummer ein.");
                return;
            }
            if (betrag <= 0)
            {
                MibelixOption.MsgBox("Bitte geben Sie einen Betrag ein.");
                return;
            }
            // If HKPPD is not permitted for the account, nothing is saved.
            if (!clsGVs.HbGVErlaubt("HKPPD", true, mKontoID)) return;
            SpeichereAuftrag(ref mAuftragID, "HKPPD", mKontoID, rs =>
            {
                rs.SetValue("EmpfKonto", nummer);
                // Stored 1-based, matching the decrement applied at load time.
                rs.SetValue("EmpfBLZ", (cboAnbieter.SelectedIndex + 1).ToString());
                rs.SetValue("Name", txtName.Text.Trim());
                rs.SetValue("Betrag", MibelixProcs.Betrag2String(betrag));
                rs.SetValue("Währung", "EUR");
            });
        }

        /// <summary>Speichert den Auftrag (neu, wenn AuftragID keinen findet) mit den Werten und zeigt die Aufträge.</summary>
        internal static void SpeichereAuftrag(ref int AuftragID, string GV, int KontoID, System.Action<RecordSet> Werte)
        {
            RecordSet rs = new RecordSet();
            // If the ID is 0 or its row no longer exists, a new row is added.
            if (AuftragID == 0 || !clsDb.sucheAuftrag(AuftragID, rs))
            {
                rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                rs.AddNew();
                // The new ID is the highest existing ID plus one; with 41 as the highest it
                // becomes 42, which is also written back to the caller's variable.
                AuftragID = clsDb.FindLastID("Aufträge") + 1;
                rs.SetLong("ID", AuftragID);
            }
            // Base data are set before the caller's values, so Werte can override any field that
            // SetAuftrBaseData filled.
            clsGVs.SetAuftrBaseData(rs, GV, KontoID);
            Werte(rs);
            rs.Update();
            rs.Close();
            clsPages.NavigateToPage(MibelixOption.mibelixPages.Aufträge);
        }
    }
}
