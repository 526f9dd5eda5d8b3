/*
 * Dialog that either adds a medium (a BankDaten row) to a bank access or changes the medium of one
 * account. The caller passes the access to the constructor and sets Edit and AlleKonten before the
 * dialog is shown. The Loaded handler reads both flags to set the title and the available options,
 * then FillInstitute lists the other media. Ok_Click branches on Edit and the checked option
 * button. It can assign an existing medium, create a new HBCI or EBICS medium, or copy a chipTAN
 * access into a new TAN medium. When it finishes, ResultBankID holds Zugang.BankID. Cancel sets 0,
 * and a validation message leaves the dialog open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Exe.Tabs.KontoEdit;
using Mibelix.Banco.Hbci.Einr;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Send;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmKontoMedien.xaml
    /// </summary>
    public partial class frmKontoMedien : MibelixFormBase
    {
        /// <summary>
        /// The access being edited. Its BankID, KontoID, Medien and Modus decide what is listed and
        /// which rows are written.
        /// </summary>
        public clsZugangsDaten Zugang;
        /// <summary>
        /// True changes the medium of the single account Zugang.KontoID. False adds a medium. It
        /// must be set before Loaded runs, because Loaded reads it.
        /// </summary>
        public bool Edit = false;
        /// <summary>
        /// In add mode, applies an existing medium to every account with Zugang.BankID instead of
        /// only Zugang.KontoID. Loaded then allows only the existing-medium option.
        /// </summary>
        public bool AlleKonten = false;
        /// <summary>
        /// Die BankID des Zugangs, wird beim Bestätigen mit Ok gesetzt, beim Abbrechen 0.
        /// </summary>
        public int ResultBankID = 0; 

        public frmKontoMedien(clsZugangsDaten zugang)
		{
			InitializeComponent();
			Zugang = zugang;
			tbUnten.Add("_Ok", "ok");
			tbUnten.Add("_Abbrechen", "cancel");
		}

		private void tbUnten_Click(string key)
		{
			switch (key)
			{
				case "cancel": ResultBankID = 0;Close(); break;
                case "ok": Ok_Click(); break;
			}
		}

        /// <summary>
        /// Runs the HBCI medium change for BankId. On success it reloads the account list and, if
        /// the list grew, starts the query for new accounts, then refreshes the current page. For
        /// example, 3 accounts before and 4 after triggers the query. On failure it returns false
        /// and refreshes nothing.
        /// </summary>
        public bool ChangeMedium(int BankId)
        {
            long oldKonto;
            int KontoId;
            MibelixHbciEinr f;

            // The count is taken before the change so it can be compared after FillKonten.
            oldKonto = User.Konten.Count;
            KontoId = Zugang.KontoID;
            f = new MibelixHbciEinr();
            if (f.MediumChange(User.Db, Global.MainWin, BankId))
            {
                User.FillKonten();
                if (User.Konten.Count > oldKonto)
                    clsHbSubs.KontoAbfrageNeueKonten();

                Global.CurrentPage.Aktualisiere();

                return true;
            }
            else
                return false;
        }

        private void Ok_Click()
        {
            if (this.Edit)
            {
                /*
                 * hier soll das Medium des Kontos geändert werden
                 */
                int OldBankID = Zugang.BankID;

                // The account row first gets the selected medium as its BankID. AddMedium is then
                // called with the new ID and the previous BankID.
                if (optAlt.IsChecked.Value)
                // vorhandenes Medium zuordnen, bzw. bisheriges Medium ändern
                {
                    if (cboMedien.SelectedIndex > -1)
                    {
                        var m = cboMedien.SelectedItem as clsMedium;
                        // If the placeholder string is selected, the cast yields null and nothing
                        // is written, but the dialog still closes below.
                        if (m != null)
                        {
                            var r = new RecordSet();
                            // erst die Medium-ID in der Konten-Datei ändern;
                            if (clsDb.SucheKontoByID(Zugang.KontoID, r) == true)
                            {
                                r.SetLong("BankID", m.ID);
                                r.Update();
                            }

                            clsDb.AddMedium(r, m.ID, Zugang.BankID);
                            r.Close();
                        }
                    }
                    else
                    {
                        MibelixOption.MsgBox("Bitte wählen Sie ein Institut oder einen Zugang aus.");
                        cboMedien.Focus();
                        return;
                    }
                }
                else if (optNeuEbics.IsChecked.Value)
                {
                    // NewEbicsMedium may close the form itself. Execution still returns here and
                    // sets ResultBankID.
                    this.NewEbicsMedium();
                }
                else
                {
                    // The result of ChangeMedium is ignored. The account is then read again, and
                    // whatever BankID its row now holds is added as a medium next to
                    // Zugang.BankID.
                    this.ChangeMedium(Zugang.BankID);

                    var rs = new RecordSet();
                    if (clsDb.SucheKontoByID(Zugang.KontoID, rs) == true)
                    {
                        clsDb.AddMedium(rs, rs.GetLong("BankID"), Zugang.BankID);
                        rs.Close();
                    }
                }
            }
            
            else if (optNeuHbci.IsChecked.Value)
            {
                this.NewHbciMedium();
            }
            else if (optNeuTan.IsChecked.Value)
            {
                this.pAddTanMedium();
            }
            else if (optAlt.IsChecked.Value)
            {
                if (cboMedien.SelectedIndex > -1)
                {
                    var m = cboMedien.SelectedItem as clsMedium;
                    if (m != null)
                    {
                        // With AlleKonten, every account of Zugang.BankID gets the medium.
                        // Otherwise only the current account does.
                        if (this.AlleKonten)
                            this.pAddMediumToBank(Zugang.BankID, m.ID);
                        else
                        {
                            var r = new RecordSet();
                            if (clsDb.SucheKontoByID(Zugang.KontoID, r) == true)
                                clsDb.AddMedium(r, m.ID, Zugang.BankID);
                        }
                    }
                }
                else
                {
                    MibelixOption.MsgBox("Bitte wählen Sie ein Institut oder einen Zugang aus, den Sie hinzufügen möchten.");
                    cboMedien.Focus();
                    return;
                }
            }
            else if (optNeuEbics.IsChecked.Value)
            {
                this.NewEbicsMedium();
            }
            else
            {
                MibelixOption.MsgBox("Bitte wählen Sie eine Option.");
                return;
            }
            // Reached only when no validation message returned early. The caller receives the
            // access's BankID, not the ID of the chosen medium.
            this.ResultBankID = Zugang.BankID;
            this.Close();
        }

        /// <summary>
        /// Lists every BankDaten row except the current BankID and the IDs already in
        /// Zugang.Medien, each shown as Bankleitzahl / MediumName / BankName.
        /// </summary>
        private void FillInstitute()
		{
			RecordSet r;
			long BankID;
			string s;

			r = new RecordSet("SELECT * FROM BankDaten", User.Db);
			cboMedien.Items.Clear();

			BankID = Zugang.BankID;
			if (r.State() == 1)
			{
				while (!r.EOF)
				{
                    int id = r.GetLong("ID");
                    if (BankID != id && !this.MediumExists(id))
					{
						s = r.GetValue("MediumName");
                        clsMedium m = new clsMedium();
                        m.Text = r.GetValue("Bankleitzahl") + " / " + s + " / " + r.GetValue("BankName");
                        m.ID = r.GetLong("ID");
						cboMedien.Items.Add(m);
					}
					r.MoveNext();
				}
				r.Close();
			}
			// When nothing is left, a disabled placeholder is selected and the existing-medium
			// option is switched off.
			if (cboMedien.Items.Count == 0)
			{
				cboMedien.IsEnabled = false;
				cboMedien.Items.Add("(keine weiteren Medien vorhanden)");
				cboMedien.SelectedIndex = 0;
				optAlt.IsEnabled = false;
			}
		}

        /// <summary>
        /// Es wird ein neues Medium für ein vorhandenes Konto angelegt
        /// </summary>
        private void NewHbciMedium()
        {
            int k;
            MibelixHbciEinr f;

            k = 0;
            f = new MibelixHbciEinr();
            // With AlleKonten, the account ID stays 0 for MediumAdd. Otherwise the current account
            // is passed.
            if (!this.AlleKonten)
            {
                k = Zugang.KontoID; 
            }
            if (f.MediumAdd(User.Db, Global.MainWin, k, this.Zugang.BankID))
            {
            }
            f = null;
        }

        private void NewEbicsMedium()
        {
            // The EBICS setup runs only if the efEbicsNew function is allowed, and the account
            // list is reloaded only when EbicsAdmin reports success.
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.efEbicsNew, true))
            {
                if (clsEbics.EbicsAdmin(EbicsAdm.ebInis, Zugang.BankID))
                {
                    User.FillKonten();
                }
                this.Close();
            }
        }
        
        /// <summary>
        /// If the current access uses chipGenTAN, its connection and TAN fields are copied into a
        /// new BankDaten row. The old TANMedien value moves into TANMediumBez, TANMedien is
        /// cleared, and the row is named as a new TAN procedure. The new row is then added as a
        /// medium to every account of Zugang.BankID. The closing message and the true result come
        /// whether or not a row was added.
        /// </summary>
        private bool pAddTanMedium()
        {
            RecordSet rb2;

            // A query on ID 0 serves as the target record set for AddNew.
            rb2 = new RecordSet("SELECT * FROM BankDaten WHERE ID = " + 0, User.Db);
            RecordSet r = new RecordSet("SELECT * FROM BankDaten WHERE " + "ID = " + this.Zugang.BankID, User.Db);
            if (r.GetLong("SicherheitsModus") == (int)HbSecModus.chipGenTAN)
            {
                rb2.AddNew();
                rb2.SetValue("Benutzerkennung", r.GetValue("Benutzerkennung"));
                rb2.SetValue("KundenID", r.GetValue("KundenID"));
                rb2.SetLong("UPDVersion", r.GetLong("UPDVersion"));
                rb2.SetLong("HBCIVersion", r.GetLong("HBCIVersion"));
                rb2.SetLong("BankLand", r.GetLong("BankLand"));
                rb2.SetValue("Bankleitzahl", r.GetValue("Bankleitzahl"));
                rb2.SetValue("BankName", r.GetValue("BankName"));
                rb2.SetValue("Kommunikationsadresse", r.GetValue("Kommunikationsadresse"));
                rb2.SetLong("Port", r.GetLong("Port"));
                rb2.SetLong("Flags", r.GetLong("Flags"));
                rb2.SetLong("Sicherheitsmedium", r.GetLong("Sicherheitsmedium"));
                rb2.SetLong("SicherheitsModus", r.GetLong("SicherheitsModus"));
                rb2.SetValue("GVs", r.GetValue("GVs"));
                rb2.SetValue("TANVerfErlaubt", r.GetValue("TANVerfErlaubt"));
                rb2.SetValue("TANVerfahren", r.GetValue("TANVerfahren"));
                // The new ID is one more than clsDb.FindLastID("BankDaten").
                rb2.SetLong("ID", clsDb.FindLastID("BankDaten") + 1);
                rb2.SetValue("TANMediumBez", r.GetValue("TANMedien"));
                rb2.SetValue("TANMedien", "");
                rb2.SetValue("MediumName", "(neues TAN-Verfahren)");
                rb2.Update();
                var rs = new RecordSet("SELECT * FROM Konten WHERE "
                    + "BankID = " + this.Zugang.BankID, User.Db);
                if (rs.State() == 1)
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        // Each account gets the new row's ID as a medium, with the current BankID
                        // passed as the old one.
                        clsDb.AddMedium(rs, rb2.GetLong("ID"), Zugang.BankID);
                        rs.MoveNext();
                    }
                    rs.Close();
                    rs = null;
                }
            }
            rb2.Close();
            MibelixOption.MsgBox("Das neue TAN-Medium wurde allen Konten hinzugefügt, "
                    + "die bisher das alte TAN-Verfahren genutzt haben. Sie können nun "
                    + "das TAN-Verfahren dieses neuen Mediums wählen.");
            return true;
        }

        /// <summary>
        /// Das Medium eines vorhandenen Kontos wird geändert
        /// </summary>
        /// <param name="oldBankID">BankID die ersetzt werden soll</param>
        /// <param name="NewBankID">BankID des hinzuzufügenden Mediums</param>
        private void pAddMediumToBank(int oldBankID, int NewBankID)
        {
            int i = 0;
            var r = new RecordSet("SELECT * FROM " + "Konten WHERE BankID = " + oldBankID, User.Db);
            if (r.State() == 1)
            {
                r.MoveFirst();
                while (!r.EOF)
                {
                    if (clsDb.AddMedium(r, NewBankID, oldBankID)) 
                        i++;
                    r.MoveNext();
                }
                r.Close();
            }
            if (i > 0)
                MibelixOption.MsgBox("Dieser Zugang / dieses Medium wurde " + i.ToString() + " Konten hinzugefügt.");
        }

        /// <summary>
        /// Bei einem Zugang mit mehreren Medien, wird so geprüft, ob ein Medium schon in der Liste ist.
        /// </summary>
        /// <param name="ID">zu prüfende BankID</param>
        /// <returns></returns>
        private bool MediumExists(int ID)
        {
            if (!string.IsNullOrEmpty(this.Zugang.Medien))
            {
                string[] arr = this.Zugang.Medien.Split('\t');
                foreach (string a in arr)
                {
                    int id = MibelixProcs.StringToInt(a);
                    if (id == ID)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// FillInstitute runs last, so an empty list can still disable optAlt after the settings
        /// here. In AlleKonten mode, optAlt then stays checked but disabled.
        /// </summary>
        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.Edit)
            {
                tbTitel.Text = "Bitte wählen Sie das Medium, das Sie dem "
                    + "Konto zuordnen möchten. Falls Sie z. B. eine neue Chipkarte für Ihren Zugang "
                    + "erhalten haben, wählen Sie 'Neues Medium'.";
                this.Title = "Medium ändern";
                this.optNeuTan.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.Title = "Medium hinzufügen";
                tbTitel.Text = "Bitte wählen Sie, ob Sie ein vorhandenes Medium (Institut) hinzufügen oder ein neues Medium anlegen möchten";
                // The new-TAN option is offered only for chipGenTAN accesses.
                if (!(Zugang.Modus == HbSecModus.chipGenTAN))
                    optNeuTan.Visibility = Visibility.Collapsed;
                if (this.AlleKonten)
                {
                    this.optNeuHbci.IsEnabled = false;
                    this.optNeuEbics.IsEnabled = false;
                    this.optNeuTan.Visibility = Visibility.Collapsed;
                    this.optAlt.IsChecked = true;
                }
            }
            this.FillInstitute();
        }
        
        /// <summary>
        /// Choosing a real medium checks the existing-medium option. The placeholder string does
        /// not.
        /// </summary>
        private void CboMedien_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboMedien.SelectedItem is clsMedium)
                this.optAlt.IsChecked = true;
        }
    }
}
