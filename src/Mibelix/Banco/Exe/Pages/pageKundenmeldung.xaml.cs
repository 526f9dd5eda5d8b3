/*
 * Page for a free-text message to the bank (HKKDM), stored in Aufträge with the subject in Name
 * and the text in Memo. It mirrors pageHandy: the public constructor starts a new message, and
 * Edit opens a saved one. Saving goes through pageHandy.SpeichereAuftrag, which updates mAuftragID
 * by ref and navigates to the orders.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Freie Nachricht an die Bank (HKKDM): wird als Auftrag gespeichert (Name = Betreff, Memo = Text)
    /// und mit den anderen Aufträgen gesendet.
    /// </summary>
    public partial class pageKundenmeldung : MibelixPageBase
    {
        /// <summary>
        /// 0 until the first save. A later save updates the same row instead of adding another.
        /// </summary>
        private int mAuftragID;
        private int mKontoID;

        public pageKundenmeldung() : this(0) { }

        private pageKundenmeldung(int AuftragID)
        {
            InitializeComponent();
            Title = "Nachricht an die Bank";
            Page = MibelixOption.mibelixPages.Kundenmeldung;
            mAuftragID = AuftragID;
            mKontoID = User.AktivKontoId;
            tbUnten.Add("_Speichern", "save", "speichern", "Nachricht in die Aufträge stellen");
            tbUnten.Add("_Leeren", "clear", "leeren");
            if (AuftragID > 0)
            {
                RecordSet rs = new RecordSet();
                if (clsDb.sucheAuftrag(AuftragID, rs))
                {
                    mKontoID = rs.GetLong("KontoID");
                    txtBetreff.Text = rs.GetValue("Name");
                    txtText.Text = rs.GetValue("Memo");
                }
                // The recordset is closed whether or not the order was found.
                rs.Close();
            }
            KontoChanged();
        }

        /// <summary>Öffnet einen gespeicherten Auftrag zum Ändern.</summary>
        public static void Edit(int ID)
        {
            clsPages.NavigateToPage(new pageKundenmeldung(ID));
        }

        public override void KontoChanged()
        {
            // Only an unsaved message follows the active account; a loaded or saved one keeps its
            // own.
            if (mAuftragID == 0) mKontoID = User.AktivKontoId;
            var k = User.Konten.ItemByID(mKontoID);
            lblKonto.Text = k == null ? "" : "Konto: " + k.KontoName;
        }

        private void tbUnten_Click(string key)
        {
            if (key == "clear")
            {
                // Clearing only empties the fields; an already saved order row is left untouched.
                txtBetreff.Text = txtText.Text = "";
                return;
            }
            // Only the text is required. An empty subject is saved as an empty Name.
            if (txtText.Text.Trim() == "")
            {
                MibelixOption.MsgBox("Bitte geben Sie einen Text ein.");
                return;
            }
            // If HKKDM is not permitted for the account, nothing is saved.
            if (!clsGVs.HbGVErlaubt("HKKDM", true, mKontoID)) return;
            pageHandy.SpeichereAuftrag(ref mAuftragID, "HKKDM", mKontoID, rs =>
            {
                rs.SetValue("Name", txtBetreff.Text.Trim());
                rs.SetValue("Memo", txtText.Text.Trim());
            });
        }
    }
}
