/*
 * This code creates the bank access record and the account record for PayPal and screen-scraping
 * accounts in the new-account wizard. Each page's Plausi first checks its own fields and then
 * calls Anlegen. Anlegen validates the name and login, inserts a BankDaten row and then a Konten
 * row that points at it. On success the page sets frmKontoNeu.Result; a false return keeps the
 * wizard on the page.
 */
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Exe.Tabs
{
    /// <summary>
    /// Legt für die Seiten PayPal und Screenscraping von frmKontoNeu den Zugang (BankDaten) und das Konto (Konten) an.
    /// </summary>
    internal static class KontoNeuWeb
    {
        /// <summary>
        /// Returns false after a message when the trimmed name is shorter than two characters or
        /// contains '@', or when the login is blank; nothing is written in those cases. Past these
        /// checks both inserts run without further checks.
        /// </summary>
        public static bool Anlegen(string KontoName, string Benutzer, string KontoNummer, string BLZ, string BankName,
                                   HbSecModus Modus, mibelixKontoTyp Typ, string Waehrung, string GVs)
        {
            if (KontoName.Trim().Length < 2 || KontoName.Contains("@"))
            {
                MibelixOption.MsgBox("Bitte geben Sie einen Konto-Namen ohne '@' ein (mindestens 2 Zeichen).");
                return false;
            }
            if (Benutzer.Trim() == "")
            {
                MibelixOption.MsgBox("Bitte geben Sie den Anmeldenamen ein.");
                return false;
            }
            // The new ID is one above the highest existing ID. For example, it is 7 when the
            // largest BankDaten ID is 6. The same value is used below as the account's BankID and
            // as its Medien text.
            int bankID = clsDb.FindLastID("BankDaten") + 1;
            // This query serves only to open BankDaten for AddNew; the new row gets its ID set
            // explicitly.
            RecordSet rs = new RecordSet("SELECT * FROM BankDaten WHERE ID = 0", User.Db);
            rs.AddNew();
            rs.SetLong("ID", bankID);
            rs.SetValue("Bankleitzahl", BLZ);
            rs.SetValue("BankName", BankName);
            rs.SetValue("Benutzerkennung", Benutzer.Trim());
            rs.SetLong("SicherheitsModus", (int)Modus);
            // Both kinds of web account are stored with the PIN/TAN medium type; the security mode
            // passed in tells them apart.
            rs.SetLong("Sicherheitsmedium", (int)HbMedium.PinTan);
            rs.SetValue("MediumName", BankName);
            rs.SetValue("GVs", GVs);
            rs.Update();
            rs.Close();

            // The account row is added after the access row has been written, because it
            // references bankID.
            rs = new RecordSet("SELECT * FROM Konten WHERE ID = 0", User.Db);
            rs.AddNew();
            rs.SetLong("ID", clsDb.FindLastID("Konten") + 1);
            // Nr places the new account in the sort order; the edit tab shows it as a 1-based
            // position.
            rs.SetLong("Nr", clsDb.DbGetNextNr("Konten"));
            rs.SetLong("BankID", bankID);
            // For these accounts Medien carries the bank ID as text. The edit tab shows Medien as
            // the branch only for offline accounts.
            rs.SetValue("Medien", bankID.ToString());
            rs.SetValue("KontoName", KontoName.Trim());
            rs.SetValue("KontoNummer", KontoNummer.Trim());
            rs.SetValue("BLZ_Konto", BLZ);
            rs.SetValue("UnterKonto", "");
            rs.SetLong("KontoTyp", (int)Typ);
            rs.SetValue("KontoWährung", Waehrung);
            // A new account starts with a zero balance in comma-decimal text and with Abruf set to
            // 1.
            rs.SetValue("Saldo", "0,00");
            rs.SetValue("Kontoproduktbezeichnung", BankName);
            rs.SetLong("Abruf", 1);
            rs.Update();
            rs.Close();
            return true;
        }
    }

    /// <summary>Seite "PayPal-Konto" von frmKontoNeu.</summary>
    public partial class KontoNeuPayPal : MibelixWizardPage
    {
        public KontoNeuPayPal()
        {
            InitializeComponent();
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            return true;
        }

        public override bool Plausi()
        {
            // Only an '@' is required. The trimmed address then serves as both login and account
            // number, with no bank code and "PayPal" as the bank name.
            if (!txtEMail.Text.Contains("@"))
            {
                MibelixOption.MsgBox("Bitte geben Sie die E-Mail-Adresse Ihres PayPal-Kontos ein.");
                return false;
            }
            if (!KontoNeuWeb.Anlegen(txtKontoName.Text, txtEMail.Text, txtEMail.Text.Trim(), "", "PayPal", HbSecModus.PayPal,
                                     mibelixKontoTyp.PayPal, txtWaehrung.Text.Trim(), "HKSAL+HKKAZ")) return false;
            frmKontoNeu.Result = frmKontoNeu.eResult.PayPal;
            return true;
        }
    }

    /// <summary>Seite "Screenscraping-Konto" von frmKontoNeu für die auf der Typ-Seite gewählte Bank.</summary>
    public partial class KontoNeuSsc : MibelixWizardPage
    {
        public KontoNeuSsc()
        {
            InitializeComponent();
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            // sscKonto is the bank chosen on the type page. The account name defaults to its bank
            // name only while the box is empty, so a name the user typed survives going back and
            // forth.
            if (frmKontoNeu.sscKonto != null)
            {
                lblBank.Text = frmKontoNeu.sscKonto.Bankname;
                if (txtKontoName.Text == "") txtKontoName.Text = frmKontoNeu.sscKonto.Bankname;
            }
            return true;
        }

        public override bool Plausi()
        {
            var k = frmKontoNeu.sscKonto;
            // Without a chosen bank the page refuses to go on, and no message is shown.
            if (k == null) return false;
            if (txtKontoNummer.Text.Trim() == "")
            {
                MibelixOption.MsgBox("Bitte geben Sie die Kontonummer oder IBAN ein.");
                return false;
            }
            // Screen-scraping accounts are created as Giro accounts in EUR with the chosen bank's
            // code, name and GV list.
            if (!KontoNeuWeb.Anlegen(txtKontoName.Text, txtBenutzer.Text, txtKontoNummer.Text, k.BLZ, k.Bankname, HbSecModus.SSC,
                                     mibelixKontoTyp.Giro, "EUR", k.GVs)) return false;
            frmKontoNeu.Result = frmKontoNeu.eResult.Ssc;
            return true;
        }
    }
}
