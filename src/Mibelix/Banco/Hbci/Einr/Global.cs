/*
 * Holds the static state that the entry points and the wizard pages share: the database
 * connection, the owner window, the bank access data, the chosen medium and security mode, and
 * flags for which RDH/RAH procedures can be offered. HoleBPD fetches the bank parameter data (BPD)
 * through MibelixSend. On success it calls GetParameter, which reloads the BPD from the PathBPD
 * folder to set the user-ID labels and the procedure flags. zeigeComboBoxSicherheit then turns
 * those flags into combo box entries. HbciFirstInit writes or reuses a BankDaten record, runs the
 * first initialisation, then moves accounts, extends an account's media list or removes the new
 * record. The methods read these fields rather than parameters, so callers must fill them first.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Send;
using System;
using System.IO;
using System.Windows;

namespace Mibelix.Banco.Hbci.Einr
{
    /// <summary>
    /// Shared state between the entry points in MibelixHbciEinr and the wizard pages.
    /// </summary>
    internal static class Global
    {
        // Enum fuer Sicherheitsverfahren
        public enum einrTyp { PinTan = 0, Chipkarte = 1, NeueDatei = 2, AlteDatei = 3 };

        // *** Globale Variablen

        public static Connection Db = null;
        public static Send.MibelixSend Send = new MibelixSend();
        public static Window Owner = null;
        public static string PathAllUser = "";
        public static string PathFixData = "";
        /// <summary>
        /// Selects the setup kind: only NeueDatei makes HbciFirstInit ask for new keys, only
        /// AlteDatei sends KeyLen in HoleBPD, and NeueDatei builds the key-file combo from the BPD
        /// flags.
        /// </summary>
        public static einrTyp Verfahren;

        /// <summary>
        /// Passed unchanged to MibelixSend.HbciFirstInit.
        /// </summary>
        public static bool bKeysFree = false;
        /// <summary>
        /// Reset to false by pInitGlobalVars, and returned to the caller of Start, MediumChange and
        /// Profilwechsel.
        /// </summary>
        public static bool Result = false;
        public static bool ChangeKeys = false;

        /// <summary>
        /// ID of the BankDaten row being set up. BankDatenInTabelle sets it either from the
        /// matching row or as the highest ID plus one.
        /// </summary>
        public static int BankId;
        public static string BLZ;
        public static int HbciVersion;
        public static HbSecModus Modus;
        public static HbMedium Medium;
        public static int KeyLen;
        public static int Port;

        /// <summary>
        /// When true, HoleBPD leaves the connection data in vrSend.User unfilled, and the key-file
        /// combo is built from the BPD flags as for a new file.
        /// </summary>
        public static bool Profil;
        public static bool ProfilAuto;
        public static string ProfilText;
        public static string ProfilCardNr;

        /// <summary>
        /// These two flags choose the step HbciFirstInit runs after a successful init. The entry
        /// points set at most one of them to true.
        /// </summary>
        public static bool ChangeMedium;
        public static bool AddMedium;
        /// <summary>
        /// Identify the access, and for MediumAdd the account, that a medium change or addition
        /// starts from. Each follow-up step runs only when OldBankId differs from BankId.
        /// </summary>
        public static int OldBankId;
        public static int OldKontoId;
        public static HbSecModus OldModus;
        public static HbMedium OldMedium;

        public static string BankName;
        public static string Benutzer;
        public static string KundenId;
        public static string URL;
        public static string CardNr;
        /// <summary>
        /// For htmKeyFile this is stored as a relative path via GetRelativePath. pSetzeZugangsdaten
        /// fills it with the full path.
        /// </summary>
        public static string MediaFileName;

        /// <summary>
        /// Set by GetParameter and read when the combo entries are built. GetParameter clears only
        /// bRDH1, bRDH2, bRDH10 and bRAH10 at its start, so the card flags keep their values unless
        /// the key-card branch runs.
        /// </summary>
        public static bool bRDH1 = false;
        public static bool bRDH2 = false;
        public static bool bRDH7 = false;
        public static bool bRDH9 = false;
        public static bool bRDH10 = false;
        public static bool bRAH7 = false;
        public static bool bRAH9 = false;
        public static bool bRAH10 = false;

        /// <summary>
        /// Default captions, replaced by GetParameter with the bank's own names for PIN/TAN.
        /// </summary>
        public static string LabelBenKennung = "";
        public static string LabelKundenId = "";

        /// <summary>
        /// Only read in BankDatenInTabelle: when true, a matching row is reused as it is, with no
        /// prompt and no copy.
        /// </summary>
        static private bool mbRetry = false;

        /// <summary>
        /// True when BankDatenInTabelle added a new record rather than overwriting an existing one.
        /// </summary>
        static private bool mbNeu = false;

        /// <summary>
        /// Returns the result of MibelixSend.HoleBPD. The labels and procedure flags are refreshed
        /// only when that call succeeds.
        /// </summary>
        public static bool HoleBPD()
        {
            // Changes the process-wide current directory to the application folder. The change
            // stays in effect after the method returns.
            Directory.SetCurrentDirectory(MibelixOption.GetSetting(MibelixOption.mibelixSettings.pathAppEXE));
            bool bResult = false;
            Send.MibelixSend vrSend = new Send.MibelixSend();
            // With a profile, only KeyLen is set on vrSend.User below. Bank name, address,
            // version, mode, port and medium are not copied.
            if (Profil == false)
            {
                vrSend.User.BLZOnline = BLZ;
                vrSend.User.BankName = BankName;
                vrSend.User.HBCIVersion = HbciVersion;
                vrSend.User.IPAddress = URL;
                vrSend.User.SecModus = (int)Modus;
                vrSend.User.Port = Port;
                vrSend.User.Medium = (int)Medium;
            }
            // Only an existing key file (AlteDatei) sends its known key length. Every other kind
            // sends 0.
            if (Verfahren == Global.einrTyp.AlteDatei) vrSend.User.KeyLen = KeyLen;
            else vrSend.User.KeyLen = 0;
            bResult = vrSend.HoleBPD(Db);
            if (bResult)
            {
                GetParameter();
            }
            return bResult;
        }

        /// <summary>
        /// Loads the BPD for BLZ and HbciVersion. The return value reflects only that Load. The
        /// procedure flags below are taken from vrBPD whether or not it loaded.
        /// </summary>
        public static bool GetParameter()
        {
            bool bResult = false;
            MibelixBPD vrBPD = new MibelixBPD();
            bRDH1 = false;
            bRDH2 = false;
            bRDH10 = false;
            bRAH10 = false;
            // Captions are reset on every call so that names from a previously loaded bank do not
            // remain.
            LabelBenKennung = "Benutzerkennung:";
            LabelKundenId = "Kunden-ID:";
            string XmlPath = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathBPD);
            if (vrBPD.Load(BLZ, HbciVersion, XmlPath, false, false))
            {
                bResult = true;
                // Example: if HIPINS gives "USERID" for the user ID field, the label becomes
                // "Anmeldename:". An empty value keeps the default caption.
                if (Modus == HbSecModus.PinTan) // HBCI=3, PIN/TAN
                {
                    string s = vrBPD.GetValue("HIPINS", Elements.HIPINS, SubElements.HIPINSv1RBKBez);
                    if (s == "USERID") s = "Anmeldename:";
                    if (s != "") LabelBenKennung = s;
                    s = vrBPD.GetValue("HIPINS", Elements.HIPINS, SubElements.HIPINSv1KBN);
                    if (s == "CUSTID") s = "Kunden-ID:";
                    if (s != "") LabelKundenId = s;
                }
            }
            // Key file with HBCI 300 and a non-PIN/TAN mode: only RDH-1, RDH-2, RDH-10 and RAH-10
            // are evaluated here.
            if (Medium == HbMedium.htmKeyFile && HbciVersion == 300 && Modus != HbSecModus.PinTan)
            {
                MibelixSicherheitsverfahren vrSV = vrBPD.SicherheitsVerfahren;
                if (vrSV.VerfahrenString == "")
                {
                    // keine Angaben in den BPD gefunden,
                    // vermutlich ist der Bankserver nicht in der Lage
                    // HBCI Sicherheitsverfahren in den BPD zurückzugeben
                    bRDH1 = true;
                    // Fallback: all four key-file procedures are offered, so the user can still
                    // choose one.
                    bRDH2 = true;
                    bRDH10 = true;
                    bRAH10 = true;
                }
                else
                {
                    bRDH1 = vrSV.IsSupported(HbSecModus.Rdh1);
                    bRDH2 = vrSV.IsSupported(HbSecModus.Rdh2);
                    bRDH10 = vrSV.IsSupported(HbSecModus.Rdh10);
                    bRAH10 = vrSV.IsSupported(HbSecModus.Rah10);
                }
            }
            else if (Medium == HbMedium.htmKeyCard && Modus != HbSecModus.PinTan)
            {
                MibelixSicherheitsverfahren vrSV = vrBPD.SicherheitsVerfahren;
                if (vrSV.VerfahrenString == "")
                {
                    // keine Angaben in den BPD gefunden,
                    // vermutlich ist der Bankserver nicht in der Lage
                    // HBCI Sicherheitsverfahren in den BPD zurückzugeben
                    bRDH1 = true;
                    bRDH7 = true;
                    bRDH9 = true;
                    bRAH7 = true;
                    bRAH9 = true;
                }
                else
                {
                    bRDH1 = vrSV.IsSupported(HbSecModus.Rdh1);
                    bRDH7 = vrSV.IsSupported(HbSecModus.Rdh7);
                    bRDH9 = vrSV.IsSupported(HbSecModus.Rdh9);
                    bRAH7 = vrSV.IsSupported(HbSecModus.Rah7);
                    bRAH9 = vrSV.IsSupported(HbSecModus.Rah9);
                }
            }
            vrBPD = null;
            return bResult;
        }

        /// <summary>
        /// For a key file on disk or USB, a new file or a profile gets a list built from the flags.
        /// An existing file with KeyLen above 0 gets one fixed, disabled entry. An existing file
        /// with KeyLen 0 leaves the combo untouched. A key card gets the card list. Other media
        /// leave the combo as it is.
        /// </summary>
        public static void zeigeComboBoxSicherheit(MibelixComboBox cboSicherheit)
        {
            if (Medium == HbMedium.htmKeyFile || Medium == HbMedium.ntmKeyFileUSB)
            {
                if (Verfahren == Global.einrTyp.NeueDatei || Profil)
                {
                    zeigeSicherheitDatei(cboSicherheit);
                    SetComboSicherheit(cboSicherheit);
                }
                else
                {
                    // The entry is a plain string, not a SicherheitsModus, so later mode matching
                    // does not apply to it. Example: KeyLen 2048 with Modus Rdh10 shows "2048 Bit
                    // (RDH-10)".
                    if (KeyLen > 0)
                    {
                        cboSicherheit.Items.Clear();
                        string zeile = KeyLen.ToString() + " Bit";
                        if (Modus == HbSecModus.Rdh1) zeile += " (RDH-1)";
                        else if (Modus == HbSecModus.Rdh2) zeile += " (RDH-2)";
                        else if (Modus == HbSecModus.Rdh10) zeile += " (RDH-10)";
                        else if (Modus == HbSecModus.Rah10) zeile += " (RAH-10)";
                        cboSicherheit.Items.Add(zeile);
                        cboSicherheit.SelectedIndex = 0;
                        cboSicherheit.IsEnabled = false;
                        cboSicherheit.Visibility = Visibility.Visible;
                    }
                }
            }
            else if (Medium == HbMedium.htmKeyCard)
            {
                zeigeSicherheitChipkarte(cboSicherheit);
                SetComboSicherheit(cboSicherheit);
            }
        }

        /// <summary>
        /// Lists the supported procedures in the order RAH-10, RDH-10, RDH-2. RDH-1 is never
        /// listed. With no flag set the list stays empty, and SetComboSicherheit then hides the
        /// combo.
        /// </summary>
        private static void zeigeSicherheitDatei(MibelixComboBox cboSicherheit)
        {
            cboSicherheit.Items.Clear();
            if (bRDH2 || bRDH10 || bRAH10)
            {
                if (bRAH10)
                {
                    SicherheitsModus s = new SicherheitsModus(HbSecModus.Rah10, "bis 4096 Bit (RAH-10)");
                    cboSicherheit.Items.Add(s);
                }
                if (bRDH10)
                {
                    SicherheitsModus s = new SicherheitsModus(HbSecModus.Rdh10, "bis 4096 Bit (RDH-10)");
                    cboSicherheit.Items.Add(s);
                }
                if (bRDH2)
                {
                    SicherheitsModus s = new SicherheitsModus(HbSecModus.Rdh2, "bis 2048 Bit (RDH-2)");
                    cboSicherheit.Items.Add(s);
                }
            }
        }

        /// <summary>
        /// When Modus is Rdh1 and the bank supports it, the list stays empty and the combo is
        /// hidden. Otherwise the card procedures are listed in the order RDH-7, RDH-9, RAH-7,
        /// RAH-9. The later call from zeigeComboBoxSicherheit reselects the same entry.
        /// </summary>
        private static void zeigeSicherheitChipkarte(MibelixComboBox cboSicherheit)
        {
            cboSicherheit.Items.Clear();
            if (Modus == HbSecModus.Rdh1 && bRDH1)
            {
                // RDH-1 ist fest vorgegeben, wird nicht angezeigt
            }
            else if (bRDH7 || bRDH9 || bRAH7 || bRAH9)
            {
                if (bRDH7)
                {
                    SicherheitsModus s = new SicherheitsModus(HbSecModus.Rdh7, "RDH-7");
                    cboSicherheit.Items.Add(s);
                }
                if (bRDH9)
                {
                    SicherheitsModus s = new SicherheitsModus(HbSecModus.Rdh9, "RDH-9");
                    cboSicherheit.Items.Add(s);
                }
                if (bRAH7)
                {
                    SicherheitsModus s = new SicherheitsModus(HbSecModus.Rah7, "RAH-7");
                    cboSicherheit.Items.Add(s);
                }
                if (bRAH9)
                {
                    SicherheitsModus s = new SicherheitsModus(HbSecModus.Rah9, "RAH-9");
                    cboSicherheit.Items.Add(s);
                }
                SetComboSicherheit(cboSicherheit);
            }
        }

        /// <summary>
        /// Selects the entry whose Modus equals Global.Modus and falls back to the first entry.
        /// Example: with RAH-10, RDH-10, RDH-2 listed and Modus Rdh2, index 2 is selected and the
        /// combo is enabled. With a single entry the combo is shown but disabled. With none it is
        /// hidden.
        /// </summary>
        private static void SetComboSicherheit(MibelixComboBox cboSicherheit)
        {
            if (cboSicherheit.Items.Count > 0)
            {
                for (int i = 0; i < cboSicherheit.Items.Count; i++)
                {
                    // Entries that are not SicherheitsModus, such as the fixed key-length string,
                    // are skipped by this match.
                    SicherheitsModus s = cboSicherheit.Items[i] as SicherheitsModus;
                    if (s != null)
                    {
                        if (Modus == s.Modus)
                        {
                            cboSicherheit.SelectedIndex = i;
                            break;
                        }
                    }
                }
                if (cboSicherheit.SelectedIndex < 0)
                {
                    cboSicherheit.SelectedIndex = 0;
                }
                if (cboSicherheit.Items.Count > 1)
                {
                    cboSicherheit.IsEnabled = true;
                }
                else cboSicherheit.IsEnabled = false;
                cboSicherheit.Visibility = Visibility.Visible;
            }
            else
            {
                cboSicherheit.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Returns false without contacting the bank when BankDatenInTabelle fails or the user
        /// declines to overwrite. FalschElement is changed only on a failed init that reports a
        /// positive error element.
        /// </summary>
        public static bool HbciFirstInit(ref HbElementTyp FalschElement)
        {
            Send.MibelixSend sSend = new MibelixSend();
            int vErrorElement = 0;
            bool bResult = false;
            if (BankDatenInTabelle())
            {
                // New keys are requested only when a new key file is being created.
                bool bNewKeys = (Verfahren == Global.einrTyp.NeueDatei);
                
                bResult = sSend.HbciFirstInit(BankId, Db, Owner, bNewKeys, bKeysFree, out vErrorElement);
                sSend = null;
                if (bResult)
                {
                    if (ChangeMedium)
                    {
                        ConvertKonten();
                    }
                    else if(AddMedium)
                    {
                        MediumNeu(); // Medium dem Konto als alternatives Medium hinzufügen
                    }
                }
                else
                {
                    // Deletes the record with BankId only when it was newly added; an existing
                    // access that the user chose to overwrite is kept.
                    if (mbNeu) Db.Execute("DELETE FROM BankDaten WHERE ID = " + BankId);
                    // An error element of 0 means none was reported, and FalschElement keeps the
                    // caller's value.
                    if (vErrorElement > 0) FalschElement = (HbElementTyp)vErrorElement;
                }
            }
            return bResult;
        }

        /// <summary>
        /// Scans every BankDaten row in turn and compares BLZ and user ID as exact strings. On a
        /// match it returns true with rsBank left on that row, so the caller can read or edit it.
        /// </summary>
        private static bool SucheBank(string Benutzer, string BLZ, RecordSet rsBank)
        {
            try
            {
                rsBank.Open("SELECT * FROM BankDaten", Db);
                rsBank.MoveFirst();
                while (!rsBank.EOF)
                {
                    if (rsBank.GetValue("Bankleitzahl") == BLZ && rsBank.GetValue("Benutzerkennung") == Benutzer)
                    {
                        return true;
                    }
                    rsBank.MoveNext();
                }
            }
            catch (Exception ex)
            {
                // Errors are shown and then reported as "not found".
                MessageBox.Show(ex.Message, "SucheBank");
            }
            return false;
        }

        /// <summary>
        /// On success rsBank stays open on the matching row, and the caller closes it.
        /// </summary>
        public static bool SucheBankByID(int BankId, RecordSet rsBank)
        {
            try
            {
                rsBank.Open("SELECT * FROM BankDaten WHERE ID = " + BankId, Db);
                return (!rsBank.EOF);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SucheBank");
            }
            return false;
        }

        /// <summary>
        /// Returns the largest ID in sTable. Callers add 1 to get a new ID, so a highest ID of 7
        /// gives 8.
        /// </summary>
        private static int FindLastID(string sTable, Connection dB)
        {
            int lMax = 0;
            RecordSet rs = new RecordSet();
            lMax = rs.GetMax("ID", sTable, dB);
            rs = null;
            return lMax;
        }

        /// <summary>
        /// Chooses between inserting a row and editing an existing one, then writes all access
        /// fields. mbNeu records whether a row was inserted. Returns false if the user declines to
        /// overwrite or an exception occurs.
        /// </summary>
        private static bool BankDatenInTabelle()
        {
            try
            {
                RecordSet rsBank = new RecordSet();
                // Reset on every call, so the cleanup in HbciFirstInit deletes only a row that
                // this call inserted.
                mbNeu = false;
                if (SucheBank(Benutzer, BLZ, rsBank))
                {
                    BankId = rsBank.GetLong("ID");
                    if (mbRetry)
                    {
                        // vorhanden, soll abgeglichen werden
                    }
                    else
                    {
                        // A medium change always gets a separate row, so BankId differs from
                        // OldBankId and ConvertKonten can move the accounts across.
                        if (ChangeMedium)
                        {
                            // Neuen Zugang aus der Kopie des Alten erstellen
                            rsBank.AddNew();
                            mbNeu = true;
                            BankId = FindLastID("BankDaten", Db) + 1;
                            rsBank.SetLong("ID", BankId);
                        }
                        else
                        {
                            // HbciEinr
                            if (MibelixOption.MsgBox("Ein Zugang mit diesen Daten ist bereits vorhanden:" + Environment.NewLine +
                                "Bankleitzahl " + BLZ + Environment.NewLine + "Benutzerkennung " + Benutzer + Environment.NewLine +
                                Environment.NewLine + "Möchten Sie diesen Zugang überschreiben?",
                                "Einrichtung", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                return false;
                        }
                    }
                }
                else
                {
                    rsBank.AddNew();
                    mbNeu = true;
                    BankId = FindLastID("BankDaten", Db) + 1;
                    rsBank.SetLong("ID", BankId);
                }
                // Daten reinschreiben
                rsBank.SetValue("Benutzerkennung", Benutzer);
                rsBank.SetValue("Bankleitzahl", BLZ);
                rsBank.SetLong("BankLand", 280);
                rsBank.SetValue("BankName", BankName);
                rsBank.SetValue("MediumName", BankName);
                rsBank.SetValue("Kommunikationsadresse", URL);
                rsBank.SetValue("KundenId", KundenId);
                rsBank.SetLong("Port", Port);
                rsBank.SetLong("Sicherheitsmedium", (int)Medium);
                rsBank.SetLong("HbciVersion", HbciVersion);
                rsBank.SetLong("Sicherheitsmodus", (int)Modus);
                // Only htmKeyFile stores a file path. Every other medium stores CardNr in the same
                // column.
                if (Medium == HbMedium.htmKeyFile) rsBank.SetValue("SicherheitsDatei", MibelixOption.GetRelativePath(MediaFileName));
                else rsBank.SetValue("SicherheitsDatei", CardNr);
                // TAN procedure and PIN are blanked on every write, including an overwrite.
                rsBank.SetValue("TANVerfahren", "");
                rsBank.SetValue("PIN", "");
                rsBank.SetLong("KeyLen", KeyLen);
                // Flags is written only when adding a medium. Otherwise the row keeps its current
                // value.
                if (AddMedium) rsBank.SetLong("Flags", 8);
                rsBank.Update();
                rsBank.Close();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "BankDatenInTabelle");
                return false;
            }
        }

        /// <summary>
        /// Sends the profile change for the old access with the current Modus and ProfilCardNr, and
        /// returns the HbciProfil result.
        /// </summary>
        public static bool SendProfilwechsel()
        {
            string vsMsg;
            Send.MibelixSend sSend = new MibelixSend();
            bool bResult = sSend.HbciProfil("Profil", Modus, OldBankId, Db, ProfilCardNr, 0);
            vsMsg = sSend.GetLog();
            return bResult;
        }

        /// <summary>
        /// Moves every account of the old access to BankId. A customer ID equal to the old user ID
        /// becomes the new Benutzer. If the new access already holds the same account number and
        /// BLZ, its customer ID is kept and that duplicate row is deleted. Example: old user "A",
        /// account customer ID "A", new user "B" gives "B".
        /// </summary>
        private static void ConvertKonten()
        {
            int Anzahl = 0;
            string vsKundenId;
            string sBenKennung;
            RecordSet rsBank = new RecordSet();
            if (OldBankId != BankId)
            {
                if (MibelixOption.MsgBox("Der neue Zugang wurde erfolgreich angelegt." + Environment.NewLine +
                        "Möchten Sie nun die Konten des alten Zugangs auf den neuen Zugang übertragen?",
                        "Konten übertragen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (SucheBankByID(OldBankId, rsBank))
                    {
                        sBenKennung = rsBank.GetValue("Benutzerkennung");
                        RecordSet rsNeu = new RecordSet("SELECT * FROM Konten WHERE BankID = " + BankId, Db);
                        RecordSet rsAlt = new RecordSet("SELECT * FROM Konten WHERE BankID = " + OldBankId, Db);
                        rsAlt.MoveFirst();
                        while (!rsAlt.EOF)
                        {
                            // Konten der alten Bank kopieren, Kundenkennung der neuen Bank kopieren
                            vsKundenId = rsAlt.GetValue("KundenId");
                            if (vsKundenId == sBenKennung) vsKundenId = Benutzer; // neue Benutzerkennung!!
                            if (rsNeu.State() == 1)// geöffnet? = 1
                            {
                                rsNeu.MoveFirst();
                                while (!rsNeu.EOF)
                                {
                                    if (rsNeu.GetValue("KontoNummer") == rsAlt.GetValue("KontoNummer") &&
                                        rsNeu.GetValue("BLZ_Konto") == rsAlt.GetValue("BLZ_Konto"))
                                    {
                                        // wenn Konto schon vorhanden:
                                        vsKundenId = rsNeu.GetValue("KundenId"); // vorhandene nehmen
                                        rsNeu.Delete(true); // altes Kontenduplikat löschen
                                        break;
                                    }
                                    rsNeu.MoveNext();
                                }
                            }
                            // The old rows are re-pointed rather than copied, so afterwards the
                            // old access has no accounts.
                            rsAlt.SetLong("BankID", BankId);
                            rsAlt.SetValue("KundenId", vsKundenId);
                            Anzahl++;
                            rsAlt.MoveNext();
                        }
                        rsAlt.Update();
                        rsNeu.Close();
                        rsAlt.Close();
                    }
                    // Also reached when the old record was not found, in which case the count is
                    // 0.
                    if (MibelixOption.MsgBox("Es wurden " + Anzahl + " Konten auf den neuen Zugang übertragen" +
                        Environment.NewLine + "Möchten Sie den alten Zugang löschen?", "Alten Zugang löschen",
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        Db.Execute("DELETE FROM BankDaten WHERE ID = " + OldBankId);
                    }
                }
            }
        }

        /// <summary>
        /// Medien holds a tab-separated list of BankDaten IDs. The rebuilt list puts OldBankId
        /// first, keeps the other IDs in order, drops empty entries and earlier copies of both IDs,
        /// and adds BankId last. Example: "3\t5\t7" with OldBankId 5 and BankId 9 becomes
        /// "5\t3\t7\t9". An empty value gives "5\t9".
        /// </summary>
        private static void MediumNeu()
        {
            if (OldBankId != BankId)
            {
                string s;
                string[] sArray;
                RecordSet rsKonto = new RecordSet("SELECT * FROM Konten WHERE ID = " + OldKontoId, Db);
                rsKonto.MoveFirst();
                if (!rsKonto.EOF)
                {
                    s = rsKonto.GetValue("Medien");
                    if (s == "")
                    {
                        s = OldBankId.ToString() + "\t" + BankId.ToString();
                    }
                    else
                    {
                        sArray = s.Split('\t');
                        s = "";
                        for (int i = 0; i < sArray.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(sArray[i]))
                            {
                                if ((MibelixProcs.StringToInt(sArray[i]) != BankId) &&
                                    (MibelixProcs.StringToInt(sArray[i]) != OldBankId))
                                {
                                    s = s + '\t' + sArray[i];
                                }
                            }
                        }
                        s = OldBankId.ToString() + s + "\t" + BankId;
                    }
                    rsKonto.SetValue("Medien", s);
                    rsKonto.Update();
                }
                rsKonto.Close();
                MibelixOption.MsgBox("Das Medium wurde dem Konto hinzugefügt.");
            }
        }
    }
}
