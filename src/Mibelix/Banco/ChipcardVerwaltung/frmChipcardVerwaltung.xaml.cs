/*
 * Manages the user slots on a banking chip card. On load it creates a card reader wrapper and
 * checks that the standard reader is installed and connected. It then changes the PIN, unblocks
 * the card or reads it, depending on the global program mode. Reading gets the card version, may
 * ask about the transport PIN, asks for the PIN, fills a five-row grid with the card's users,
 * keeps the filled ones in lUsers and shows the group box that fits the version. Save, change and
 * delete write through the reader and then re-read the card, while grid clicks copy a row into the
 * edit fields. Global.gPIN and Global.gPUK carry the PIN and PUK between prompts and card calls,
 * and key.ini plus a bank-code database back the RDH settings and bank-code autocomplete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Mibelix.Banco.Chipcard;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.ChipcardVerwaltung
{
    public partial class frmChipcardVerwaltung : Window
    {
        /// <summary>
        /// Options serializer, passed by reference to IsInstalled in CheckIsInstalled; its CurUser
        /// option decides, together with the reader's SPE flag, whether AskPIN prompts on screen.
        /// </summary>
        private MibelixSerializer mSerializer;
        /// <summary>
        /// Standard reader settings taken from the serializer in Init; its Reader name is used for
        /// every Connect, and SPE/UseSPE choose between keyboard and pin pad entry for the PUK.
        /// </summary>
        private Serialize.CardReader stdReader;
        /// <summary>
        /// Card version read in ReadCard; it selects the transport PIN question, whether key status
        /// is stored per row, which buttons are enabled and which group box shows.
        /// </summary>
        private eVersion mVersion;
        /// <summary>
        /// Opened in Init on blz.ai8 under the chip card path, queried by the bank-code
        /// autocomplete and closed in Window_Closed.
        /// </summary>
        private Connection dbBLZ;
        /// <summary>
        /// Replaced by a new instance in ResetWindow on every re-read, which carries over only the
        /// pin pad flag.
        /// </summary>
        private MibelixCardReader mReader = null;
        /// <summary>
        /// Stays true until IsInstalled succeeds; Init uses it to choose the setup message and to
        /// decide whether the Read button stays usable.
        /// </summary>
        private bool mbNotInstalled = true;
        /// <summary>
        /// Once the user answers yes to the transport PIN question, later reads in this window skip
        /// it.
        /// </summary>
        private bool mAskTransportPIN = true;
        /// <summary>
        /// Chip card folder from the settings; blz.ai8 is joined with a backslash, while
        /// HbciData.ini is appended directly, so the second form needs a trailing separator.
        /// </summary>
        private string mPathAllUesrs = "";
        private bool mbSaveSerializer = false;
        /// <summary>
        /// Only filled slots in card order, so index i holds the user with UserInd i+1; blank grid
        /// rows have no entry, and a grid row index is valid here only while it is below Count.
        /// </summary>
        private List<MibelixUser> lUsers = new List<MibelixUser>();
        #region Funktionen

        public frmChipcardVerwaltung()
        {
            InitializeComponent();

            // The global mode is read by Init; Normal makes the window read the card on load.
            Global.gPrgModus = ePrgModus.Normal;
        }

        public frmChipcardVerwaltung(bool bSaveSerializer)
        {
            InitializeComponent();

            // Forwarded to IsInstalled in CheckIsInstalled; the other constructors leave it false.
            mbSaveSerializer = bSaveSerializer;
            Global.gPrgModus = ePrgModus.Normal;
        }

        public frmChipcardVerwaltung(ePrgModus modus)
        {
            InitializeComponent();

            // ChangePIN makes Init start with the PIN change, EntsperrenPIN starts the unblock,
            // and any other mode reads the card.
            Global.gPrgModus = modus;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Init();
        }

        private void Init()
        {
            // Reader, serializer and stdReader must be set before CheckIsInstalled, which uses all
            // three.
            mReader = new MibelixCardReader();
            mSerializer = MibelixOption.Serializer;
            stdReader = mSerializer.AllUsers.Reader.StandardReader;
            grdDaten.Init(Grids.MibelixGridBase.eModus.Standard);

            mPathAllUesrs = MibelixOption.GetSetting(MibelixOption.mibelixSettings.Chipkarte);
            dbBLZ = new Connection(mPathAllUesrs + @"\blz.ai8");

            if (CheckIsInstalled())
            {
                // The pin pad flag is copied before any PIN action so the first card call already
                // uses it.
                mReader.Session.UsePinPad = mSerializer.AllUsers.Reader.StandardReader.UseSPE;

                if (Global.gPrgModus == ePrgModus.ChangePIN)
                    ChangePin();
                else if (Global.gPrgModus == ePrgModus.EntsperrenPIN)
                    btnPUK_Click(null, null);
                else
                    ReadCard();
            }
            else
            {
                // A null or empty reader list counts as no reader; the Read button then stays
                // disabled too.
                bool bNotReader = mReader.iCard.ListReaders() == null || mReader.iCard.ListReaders().Length == 0;

                if (bNotReader)
                {
                    lblCard.Content = "Keine Kartenleser gefunden";

                    MessageBox.Show("MIBELIX-BanCo konnte keinen Kartenleser finden.\r\n" +
                        "Bitte stecken Sie einen Kartenleser ein, installieren Sie die neuesten Treiber und führen Sie die Einrichtung in MIBELIX-BanCo über den Menüpunkt\r\n" +
                        "'Verwalten > Chipkarten > Kartenleser einrichten' manuell durch.");
                }
                else
                {
                    // Only when IsInstalled failed; if the reader is installed but the card did
                    // not connect, CheckIsInstalled has already set the label or shown its own
                    // message.
                    if (mbNotInstalled)
                        MessageBox.Show("MIBELIX-BanCo konnten den Kartenleser nicht automatisch einrichten.\r\n" +
                            "Bitte installieren Sie die neuesten Treiber und führen Sie die Einrichtung in MIBELIX-BanCo über den Menüpunkt\r\n" +
                            "'Verwalten > Chipkarten > Kartenleser einrichten' manuell durch.");
                }

                // No card action is possible without a connection; Read stays enabled when a
                // reader exists and is installed, so the user can insert a card and retry.
                btnSave.IsEnabled = false;
                btnChange.IsEnabled = false;
                btnDelete.IsEnabled = false;
                btnRead.IsEnabled = !bNotReader && !mbNotInstalled;
                btnPIN.IsEnabled = false;
                btnPUK.IsEnabled = false;
            }
        }

        private void ReadCard()
        {
            lblCard.Content = "Bitte warten, die Chipkarte wird gelesen";
            // The version is needed first, because it decides whether the transport PIN question
            // appears before the PIN is asked.
            mVersion = mReader.Chipcard.GetCardVersion();

            // Only Sec, Seccos and Seccos7 get the question; PNSeccos does not.
            if (mAskTransportPIN && (mVersion == eVersion.Sec || mVersion == eVersion.Seccos || mVersion == eVersion.Seccos7))
            {
                if (MessageBox.Show("Haben Sie die Transport-PIN Ihrer Chipkarte bereits geändert?", "Chipkarten-Verwaltung", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    // Whatever ChangePin returns, ShowCardData runs afterwards and asks for the
                    // PIN again.
                    ChangePin();
                }
                else
                    mAskTransportPIN = false;
            }

            ShowCardData();
        }

        /// <summary>
        /// Returns true only when the reader is installed and the card connected; every failure
        /// path, including exceptions, returns false.
        /// </summary>
        private bool CheckIsInstalled()
        {
            try
            {
                if (!mReader.IsInstalled(ref mSerializer, mbSaveSerializer))
                    return false;
                // Cleared before connecting, so a later connect failure still counts as installed
                // and Init keeps the Read button enabled.
                mbNotInstalled = false;

                mReader.iCard.Connect(stdReader.Reader, SHARE.SCARD_SHARE_SHARED, PROTOCOL.SCARD_PROTOCOL_Tx);
                if (!mReader.IsConnected())
                {
                    string sError = mReader.GetError();

                    // Fehler 2148534232:  The specified reader name is not recognized.
                    // Kann passieren, wenn stdReader.reader nicht gefuellt ist bzw. der Reader nicht angesteckt wurde
                    if (mReader.Errorcode == -2146435063 ||
                        sError == "SCardConnect Fehler: The specified reader name is not recognized." ||
                        sError.IndexOf("SCardEstablishContext Fehler:") == 0)
                    {
                        lblCard.Content = "";
                    }
                    else
                    {
                        lblCard.Content = mReader.GetError();
                        MessageBox.Show("Ein Fehler ist aufgetreten.\r\n" + lblCard.Content, "DoInstallReader");
                    }

                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // An exception after IsInstalled succeeded leaves mbNotInstalled false.
                MessageBox.Show("Ein Fehler ist aufgetreten\r\n" + ex.Message, "CheckIsInstalled");
                return false;
            }
        }

        /// <summary>
        /// Returns false only when the card rejects the change; a cancelled or mismatched prompt
        /// returns true without changing anything.
        /// </summary>
        private bool ChangePin()
        {
            if (AskPIN(true))
            {
                // On the keyboard path Global.gPIN now holds the new PIN; the old one went into
                // Session.pin only if it had to be asked for here.
                if (!mReader.Chipcard.ChangePIN(Global.gPIN))
                {
                    lblCard.Content = MibelixError.GetErrortext();

                    return false;
                }

                lblCard.Content = "Die PIN der Chipkarte wurde erfolgreich geändert";
            }

            return true;
        }

        private bool AskPIN(bool bNew = false)
        {
            // The screen prompt is used unless both the reader supports a pin pad and the current
            // user's options enable it.
            if (!stdReader.SPE || !mSerializer.CurUser.Option.Flag.UsePinPad)
            {

                if (bNew)
                {
                    string sNeuePIN;
                    string sKontrollPIN;

                    // A PIN kept from an earlier read is reused as the old PIN without asking
                    // again.
                    if (Global.gPIN == "")
                    {
                        Global.gPIN = Global.GetPIN("Bitte geben Sie Ihre (alte) Chipkarte-Pin ein", Window.GetWindow(this));
                        mReader.Session.pin = Global.gPIN;
                        if (string.IsNullOrEmpty(Global.gPIN))
                            return false;
                    }

                    sNeuePIN = Global.GetPIN("Bitte geben Sie Ihre neue Chipkarte-Pin ein", Window.GetWindow(this));
                    // An empty new PIN skips the confirmation and returns true with gPIN
                    // unchanged, so ChangePin then passes the old PIN as the new one.
                    if (sNeuePIN != "")
                    {
                        sKontrollPIN = Global.GetPIN("Bitte geben Sie zur Kontrolle Ihre neue Chipkarte-Pin erneut ein", Window.GetWindow(this));
                        // A mismatch returns false, and gPIN keeps its previous value.
                        if (sNeuePIN == sKontrollPIN)
                        {
                            Global.gPIN = sNeuePIN;
                        }
                        else
                        {
                            MessageBox.Show("Die eingegebenen Chipkarte - PINs waren nicht identisch!");
                            return false;
                        }
                    }
                }
                else
                {
                    Global.gPIN = Global.GetPIN("Bitte geben Sie Ihre Chipkarte-Pin ein", Window.GetWindow(this));
                    // Session.pin is set before the empty check, so a cancelled prompt also leaves
                    // an empty session PIN.
                    mReader.Session.pin = Global.gPIN;
                    if (Global.gPIN == "")
                        return false;
                }

                return true;
            }
            else
            {
                // On the pin pad path nothing is asked here; the hint is refreshed at once so it
                // is visible while the card call that follows waits for pad input.
                lblCard.Content = "Bitte geben Sie Ihre Chipkarte-Pin am Lesergerät ein";
                lblCard.Refresh();

                return true;
            }
        }

        private void ShowCardData()
        {
            // A cancelled PIN prompt leaves the grid and buttons as they were.
            if (!AskPIN())
                return;

            lblCard.Content = mReader.Chipcard.GetCardVersionAsText(mVersion);

            // The grid is emptied and then grown one row per slot in the loops below.
            grdDaten.Rows = 0;
            int iUserCount = mReader.Chipcard.GetUserCount();
            MibelixUser mibelixUser;
            lUsers = new List<MibelixUser>();

            if (iUserCount < 1)
            {
                // Error codes 0 and 9999 are both treated as a card with no users, so only Save
                // becomes available.
                int iError = MibelixError.GetErrorCode();

                if (iError != 0 && iError != 9999)
                {
                    EnableButtons(false);
                    lblCard.Content = MibelixError.GetErrortext();

                    // For these two codes the PUK button is shown, the button row margin moves
                    // left from 66 to 10 to make room, and unblocking starts at once.
                    if (iError == 2002 || iError == 2010)
                    {
                        // Falsche PIN oder gesperrte Chipkarte
                        btnPUK.Visibility = Visibility.Visible;
                        spButtons.Margin = new Thickness(10, 15, 10, 0);

                        btnPUK_Click(null, null);
                    }
                    else
                    {
                        btnPUK.Visibility = Visibility.Hidden;
                        spButtons.Margin = new Thickness(66, 15, 10, 0);
                    }
                }
                else
                {
                    btnSave.IsEnabled = true;
                    btnChange.IsEnabled = false;
                    btnDelete.IsEnabled = false;
                    btnPIN.IsEnabled = false;
                }
            }
            else
            {
                // Anzeige der Nutzer
                for (int i = 1; i < iUserCount + 1; i++)
                {
                    mibelixUser = new MibelixUser();
                    mibelixUser.UserInd = i;
                    // GetUser fills the passed object for the slot given by UserInd.
                    mReader.Chipcard.GetUser(ref mibelixUser);

                    grdDaten.Rows = i;
                    grdDaten.SetText((i - 1), 0, i.ToString());
                    grdDaten.SetText((i - 1), 1, mibelixUser.Benutzerkennung);
                    grdDaten.SetText((i - 1), 2, mibelixUser.BLZ);
                    grdDaten.SetText((i - 1), 3, mibelixUser.BankName);
                    grdDaten.SetText((i - 1), 4, mibelixUser.IPAdresse);

                    switch (mVersion)
                    {
                        case eVersion.RDH:
                        case eVersion.EBICS:
                        case eVersion.EBICS_Light:
                            {
                                // Anzeige der zugehörigen Schlüssel
                                grdDaten.SetRowDataAsObject(i - 1, SetRDHKeyInfo(i));
                                break;
                            }
                    }

                    // Lokale Liste zur späteren Nutzung
                    lUsers.Add(mibelixUser);
                }

                EnableButtons(true);

                // Old_RDH, RDH_Light and EBICS_G2R cards get no PIN change; every other version
                // with users enables it.
                switch (mVersion)
                {
                    case eVersion.Old_RDH:
                    case eVersion.RDH_Light:
                    case eVersion.EBICS_G2R:
                        {
                            btnPIN.IsEnabled = false;
                            break;
                        }
                    default:
                        {
                            btnPIN.IsEnabled = true;
                            break;
                        }
                }
            }

            // Slots after the last user are filled with a blank MibelixUser so that five rows
            // always show; with 2 users, rows 3 to 5 are blank.
            for (int i = iUserCount + 1; i < 6; i++)
            {
                mibelixUser = new MibelixUser();
                mibelixUser.UserInd = i;

                // The row count ends at 5; with five or more users this loop does not run.
                grdDaten.Rows = i;
                grdDaten.SetText((i - 1), 0, i.ToString());
                grdDaten.SetText((i - 1), 1, mibelixUser.Benutzerkennung);
                grdDaten.SetText((i - 1), 2, mibelixUser.BLZ);
                grdDaten.SetText((i - 1), 3, mibelixUser.BankName);
                grdDaten.SetText((i - 1), 4, mibelixUser.IPAdresse);
            }

            grdDaten.SetItemSource(false);

            // Only with two or more users is the first row selected; when Row is already 0 the
            // click handler is called directly so the edit fields are still filled.
            if (iUserCount > 1)
            {
                if (grdDaten.Row != 0)
                    grdDaten.Row = 0;
                else
                    grdDaten_GridClicked(0, 0);
            }

            ShowGroupBox();
        }

        /// <summary>
        /// PIN and PUK buttons are left untouched here.
        /// </summary>
        private void EnableButtons(bool bEnable)
        {
            btnSave.IsEnabled = bEnable;
            btnChange.IsEnabled = bEnable;
            btnDelete.IsEnabled = bEnable;
        }

        private void ShowGroupBox()
        {
            // Versions without a case here, and the four empty cases, leave the group boxes as
            // they are; after a re-read ResetWindow has collapsed all three.
            switch (mVersion)
            {
                case eVersion.Old_RDH:
                case eVersion.RDH_Light:
                    {
                        gbKey.Visibility = Visibility.Collapsed;
                        gbRDH.Visibility = Visibility.Collapsed;
                        gbSeq.Visibility = Visibility.Visible;

                        lblSeq.Visibility = Visibility.Visible;
                        chkDDV.Visibility = Visibility.Collapsed;

                        // The sequence counter is read from the card only for these two versions.
                        long lSequenz = mReader.Chipcard.GetSequenz();

                        lblSeq.Content = (lSequenz).ToString();

                        break;
                    }
                case eVersion.RDH:
                case eVersion.EBICS:
                case eVersion.EBICS_Light:
                    {
                        gbKey.Visibility = Visibility.Visible;
                        gbRDH.Visibility = Visibility.Collapsed;
                        gbSeq.Visibility = Visibility.Collapsed;

                        break;
                    }
                case eVersion.Sec:
                case eVersion.Seccos:
                case eVersion.PNSeccos:
                case eVersion.Seccos7:
                    {
                        gbKey.Visibility = Visibility.Collapsed;
                        gbRDH.Visibility = Visibility.Visible;
                        gbSeq.Visibility = Visibility.Collapsed;

                        break;
                    }
                case eVersion.UserSetting:
                    break;
                case eVersion.DDV:
                    break;
                case eVersion.EBICS_G2:
                    break;
                case eVersion.EBICS_G2R:
                    break;
                case eVersion.DDVNeo:
                case eVersion.DDVNeo2:
                    {
                        CheckIsUseDDV();
                        break;
                    }
            }
        }

        /// <summary>
        /// Looks up the user ID from txtBen as a section of key.ini and maps two values to combo
        /// indexes, such as RDH_Verfahren "RDH-7" giving index 2 and SignNummer "9" giving 3;
        /// missing or other values give -1, and the reset button is enabled when either combo has a
        /// choice.
        /// </summary>
        private void ShowSeccosKeyInfo()
        {
            // Prüft in key.ini auf RDH-Version.
            string sBennutzer = txtBen.Text;
            // The setting is concatenated directly, so it must end with a path separator.
            string sDir = MibelixOption.GetSetting(MibelixOption.mibelixSettings.KeyINI) + @"Key.ini";
            string sAnzahl = clsINIFile.ReadIniValue(sDir, sBennutzer, "RDH_Verfahren");

            switch (sAnzahl)
            {
                case "RDH-3": { cboRDH_Chip.SelectedIndex = 0; break; }
                case "RDH-5": { cboRDH_Chip.SelectedIndex = 1; break; }
                case "RDH-7": { cboRDH_Chip.SelectedIndex = 2; break; }
                case "RDH-9": { cboRDH_Chip.SelectedIndex = 3; break; }
                default: { cboRDH_Chip.SelectedIndex = -1; break; }
            }

            // Prüft in key.ini auf arbeitendes RDH-Verfahren.
            sAnzahl = clsINIFile.ReadIniValue(sDir, sBennutzer, "SignNummer");
            switch (sAnzahl)
            {
                case "3": { cboRDH.SelectedIndex = 0; break; }
                case "5": { cboRDH.SelectedIndex = 1; break; }
                case "7": { cboRDH.SelectedIndex = 2; break; }
                case "9": { cboRDH.SelectedIndex = 3; break; }
                default: { cboRDH.SelectedIndex = -1; break; }
            }

            btnBack.IsEnabled = cboRDH.SelectedIndex > -1 || cboRDH_Chip.SelectedIndex > -1;
        }

        /// <summary>
        /// Takes the 1-based card slot, matching the loop in ShowCardData.
        /// </summary>
        private KeyStatus SetRDHKeyInfo(int UserID)
        {
            KeyStatus keyStatus = new KeyStatus();
            mReader.Chipcard.GetKeyStatus(UserID, ref keyStatus);

            return keyStatus;
        }

        private void GetRDHKeyInfo()
        {
            int i = grdDaten.Row;
            // Returns the object stored for the selected row by ShowCardData.
            KeyStatus keyStatus = (KeyStatus)grdDaten.GetRowDataAsObject(i);
            // A blank row past the last user has no key status.
            if (keyStatus == null) return;

            lblSigKey.Content = keyStatus.SignKeyPresent ? "Signier-Schlüssel vorhanden" : "Signier-Schlüssel nicht vorhanden";
            lblChKey.Content = keyStatus.CryptKeyPresent ? "Chiffrier-Schlüssel vorhanden" : "Chiffrier-Schlüssel nicht vorhanden";
            lblSigKeyStatus.Content = GetKeyStatusAsText(keyStatus.SignKeyStatus);
            lblChKeyStatus.Content = GetKeyStatusAsText(keyStatus.CryptKeyStatus);
        }

        /// <summary>
        /// Status codes without a case, including ones not listed, show as unknown.
        /// </summary>
        private string GetKeyStatusAsText(int status)
        {
            switch (status)
            {
                case 0:
                    return "Ini-Brief fehlt zur Aktivierung";
                case 1:
                    return "Schlüsselnummer oder -version fehlt";
                case 7:
                    return "Muss neu beschrieben werden";
                case 8:
                    return "Deaktiv, soll neu beschrieben werden";
                case 16:
                    return "Aktiv";
                default:
                    return "Unbekannt";
            }
        }

        /// <summary>
        /// Used for DDVNeo cards: the sequence box shows, the checkbox takes the stored DDV flag,
        /// and the sequence controls are visible only while that flag is set.
        /// </summary>
        private void CheckIsUseDDV()
        {
            gbKey.Visibility = Visibility.Collapsed;
            gbRDH.Visibility = Visibility.Collapsed;
            gbSeq.Visibility = Visibility.Visible;

            chkDDV.Visibility = Visibility.Visible;
            chkDDV.IsChecked = MibelixOption.Serializer.AllUsers.Reader.UseDDV;
            bool bUseDDV = (bool)chkDDV.IsChecked;

            if (bUseDDV)
            { 
                lblSeq.Visibility = Visibility.Visible;
                txtSEQ.Visibility = Visibility.Visible;
                btnSEQ.Visibility = Visibility.Visible;
            }
            else
            {
                lblSeq.Visibility = Visibility.Collapsed;
                txtSEQ.Visibility = Visibility.Collapsed;
                btnSEQ.Visibility = Visibility.Collapsed;
            }

            // Writes the value just loaded back to the serializer, so the setting and the checkbox
            // agree.
            chkDDV_Click(null, null);
        }

        #endregion

        #region Controlevents
        /// <summary>
        /// New users take the next free slot, for example slot 3 when the card holds two users and
        /// slot 1 on an empty card; duplicate IDs and a full card are rejected first.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!Plausi())
                return;

            int iUserPos = 0;

            if (lUsers.Count > 0)
            {
                foreach (MibelixUser mibelixUser in lUsers)
                {
                    // Compares against the trimmed input with exact case.
                    if (mibelixUser.Benutzerkennung == txtBen.Text.Trim())
                    {
                        MessageBox.Show("Ein Eintrag mit dieser Benutzerkennung existiert bereits!", "Benutzer anlegen");
                        return;
                    }
                }

                // Five is the number of slots the grid shows.
                if (lUsers.Count == 5)
                {
                    MessageBox.Show("Es gibt keinen freien Benutzer. Bitte löschen Sie zuerst einen Benutzer oder wählen Sie 'Ändern'", "Benutzer anlegen");
                    return;
                }

                iUserPos = lUsers.Count + 1;
            }
            else
            {
                iUserPos++;
            }

            if (MessageBox.Show("Möchten Sie Benutzer Nr. " + iUserPos + " mit diesen Daten wirklich anlegen?\r\n\r\nDieser Vorgang kann je nach Chipkarte bis zu 1 Minute dauern!", "Benutzer anlegen",
                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                CreateUser(iUserPos);
            }
        }

        private void btnChange_Click(object sender, RoutedEventArgs e)
        {
            if (!Plausi())
                return;

            // The grid row is 0-based, so one is added to show the slot number.
            if (MessageBox.Show("Möchten Sie die Daten von Benutzer Nr. " + (grdDaten.Row + 1) + " wirklich ändern?", "Benutzerdaten ändern",
                 MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // For Old_RDH and RDH_Light nothing is written, even after the user confirms.
                switch (mVersion)
                {
                    case eVersion.Old_RDH:
                    case eVersion.RDH_Light:
                        break;
                    default:
                        {
                            ChangeData_RDH();
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Only the last user can be deleted: with three users, row 2 (UserInd 3) passes, while row
        /// 1 (UserInd 2) is rejected.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // grdDaten.Row indexes lUsers directly, which holds only filled slots; a blank row
            // past the end has no entry.
            if (grdDaten.Row >= lUsers.Count)
            {
                MessageBox.Show("Benutzer Nr. " + (grdDaten.Row + 1) + " existiert nicht. Löschen nicht möglich!", "Benutzer löschen");
                return;
            }
            MibelixUser mibelixUser = lUsers[grdDaten.Row];
            if (mibelixUser.UserInd < lUsers.Count)
            {
                MessageBox.Show("Es kann nur jeweils der letzte Benutzer gelöscht werden!", "Benutzer löschen");
                return;
            }

            // A row whose bank-code column is empty also counts as not existing.
            if (grdDaten.GetText((grdDaten.Row), 2) == "")
            {
                MessageBox.Show("Benutzer Nr. " + mibelixUser.UserInd + " existiert nicht. Löschen nicht möglich!", "Benutzer löschen");
                return;
            }

             if (MessageBox.Show("Möchten Sie die Daten von Benutzer Nr. " + mibelixUser.UserInd + " wirklich löschen?", "Benutzer löschen",
                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // Clears the error state first so the message after a failed delete reflects this
                // call.
                mReader.Chipcard.ClearError();

                // RDH_Light cards are given a fresh user carrying only the slot index and a fixed
                // bank code instead of the stored entry.
                if (mVersion == eVersion.RDH_Light)
                {
                    mibelixUser = new MibelixUser();
                    mibelixUser.UserInd = lUsers[grdDaten.Row].UserInd;
                    mibelixUser.BLZ = "20202020";
                }

                if (mReader.Chipcard.DeleteUser(mibelixUser) == Chipcard.Global.OK)
                {
                    // The reader is rebuilt and reconnected, then ReadCard reads the card
                    // again.
                    ResetWindow(true);
                    ReadCard();
                }
                else
                {
                    MessageBox.Show("Ein Fehler ist aufgetreten.\r\n" + MibelixError.GetErrortext(),  "Benutzer löschen");
                }
            }
        }

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds and reconnects the reader before reading, the same sequence used after a
            // delete.
            ResetWindow(true);
            ReadCard();
        }

        private void btnPIN_Click(object sender, RoutedEventArgs e)
        {
            ChangePin();
        }

        private void btnPUK_Click(object sender, RoutedEventArgs e)
        {
            // The screen prompt is used unless the reader has a pin pad and it is enabled;
            // GetPUK's result lands in Global.gPIN, the PUK is then taken from Global.gPUK, and an
            // empty value in either ends the unblock.
            if (!stdReader.SPE || !stdReader.UseSPE)
            {
                Global.gPIN = Global.GetPUK("Bitte geben Sie Ihre (alte) Chipkarte-Pin ein", Window.GetWindow(this));
                if (string.IsNullOrEmpty(Global.gPIN) || string.IsNullOrEmpty(Global.gPUK))
                    return;
            }

            // On the pin pad path the current global PIN and PUK are passed as they are.
            if (mReader.Chipcard.ResetRetryCounter(Global.gPIN, Global.gPUK))
            {
                // On success the PUK button is hidden again and the button row returns to the
                // margin used when it is hidden.
                btnPUK.Visibility = Visibility.Hidden;
                spButtons.Margin = new Thickness(66, 15, 10, 0);
              
                lblCard.Content = "Ihre Chipkarte wurde erfolgreich entsperrt";
                this.Refresh();

                MessageBox.Show("Ihre Chipkarte wurde erfolgreich entsperrt", "Chipkarte entsperren");
            }
            else
            {
                string sError = mReader.GetError();
                
                MessageBox.Show("Ihre Chipkarte konnte nicht entsperrt werden.\r\n" +
                                sError, "Chipkarte entsperren");
            }
        }

        private void btnSEQ_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Passes null key and value for the user's section, then clears both combos to -1, the
        /// same state ShowSeccosKeyInfo shows when key.ini has no entry.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            string sBen = txtBen.Text;
            if (MessageBox.Show("Möchten Sie das RDH-Verfahren für Benutzer <" + sBen + "> wirklich zurücksetzen?", "RDH-Verfahren zurücksetzen",
                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                string sDir = MibelixOption.GetSetting(MibelixOption.mibelixSettings.KeyINI) + @"Key.ini";

                clsINIFile.WriteIniValue(sDir, sBen, null, null);

                btnBack.IsEnabled = false;
                cboRDH.SelectedIndex = -1;
                cboRDH_Chip.SelectedIndex = -1;
                MessageBox.Show("Die Daten wurde erfolgreich zurückgesetzt", "RDH-Verfahren");
            }
        }

        /// <summary>
        /// Nothing is written unless cboRDH has a selection.
        /// </summary>
        private void btnRDHSave_Click(object sender, RoutedEventArgs e)
        {
            string sDir = MibelixOption.GetSetting(MibelixOption.mibelixSettings.KeyINI) + @"Key.ini";

            if (cboRDH.SelectedIndex > -1)
            {
                string sUser = txtBen.Text;
                ComboBoxItem cboItem = (ComboBoxItem)cboRDH.SelectedItem;

                // The chosen item text is stored as the procedure name, for example "RDH-5".
                clsINIFile.WriteIniValue(sDir, sUser, "RDH_Verfahren", cboItem.Content.ToString());

                string sNummer = cboItem.Content.ToString();
                // The last character gives the number, so "RDH-5" yields "5" for the sign,
                // signature and cipher numbers, each with version "1".
                sNummer = sNummer.Substring(sNummer.Length - 1);
                clsINIFile.WriteIniValue(sDir, sUser, "SignNummer", sNummer);
                clsINIFile.WriteIniValue(sDir, sUser, "SignVersion", "1");
                clsINIFile.WriteIniValue(sDir, sUser, "SignaturNummer", sNummer);
                clsINIFile.WriteIniValue(sDir, sUser, "SignaturVersion", "1");
                clsINIFile.WriteIniValue(sDir, sUser, "ChifNummer", sNummer);
                clsINIFile.WriteIniValue(sDir, sUser, "ChifVersion", "1");

                btnBack.IsEnabled = true;
            }
        }

        /// <summary>
        /// Builds the user from the trimmed edit fields with country code 280; on success
        /// ShowCardData re-reads the card and asks for the PIN again.
        /// </summary>
        private void CreateUser(int Pos)
        {
            // Schreiben der Karte
            if (AskPIN(false))
            {
                MibelixUser mibelixUser = new MibelixUser();

                mibelixUser.Benutzerkennung = txtBen.Text.Trim();
                mibelixUser.BankName = txtBank.Text.Trim();
                mibelixUser.IPAdresse = txtURL.Text.Trim();
                mibelixUser.BLZ = tbiBLZ.Text.Trim();
                mibelixUser.Land = "280";

                if (mReader.Chipcard.CreateUser(mibelixUser) == Chipcard.Global.OK)
                    ShowCardData();
                else
                {
                    MessageBox.Show("Ein Fehler ist aufgetreten.\r\n" + MibelixError.GetErrortext(), "Daten ändern");
                }
            }        
        }

        private void ChangeData_RDH()
        {
            // Schreiben der Karte
            if (AskPIN(false))
            {
                // The cached user is changed in place; its previous ID is kept in sUser so the
                // card can locate the entry being updated.
                MibelixUser mibelixUser = lUsers[grdDaten.Row];
                string sUser = mibelixUser.Benutzerkennung;

                mibelixUser.Benutzerkennung = txtBen.Text.Trim();
                mibelixUser.BankName = txtBank.Text.Trim();
                mibelixUser.IPAdresse = txtURL.Text.Trim();
                mibelixUser.BLZ = tbiBLZ.Text.Trim();

                if (mReader.Chipcard.UpdateUser(sUser, mibelixUser) == Chipcard.Global.OK)
                    ShowCardData();
                else
                {
                    MessageBox.Show("Ein Fehler ist aufgetreten.\r\n" + MibelixError.GetErrortext(), "Daten ändern");
                }
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Errors from disconnecting or closing the database are ignored so that closing the
            // window does not fail.
            try
            {
                mReader.Disconnect();
                dbBLZ.Close();
            }
            catch { }
        }

        /// <summary>
        /// Both parameters are ignored; the selected row comes from grdDaten.Row, and columns 1 to
        /// 4 hold ID, bank code, bank name and URL.
        /// </summary>
        private void grdDaten_GridClicked(int Row, int ID)
        {
            int i = grdDaten.Row;

            txtBen.Text = grdDaten.GetText(i, 1);
            tbiBLZ.Text = grdDaten.GetText(i, 2);
            txtBank.Text = grdDaten.GetText(i, 3);
            txtURL.Text = grdDaten.GetText(i, 4);

            // Anzeigen RDH-Key-Info
            switch (mVersion)
            {
                case eVersion.RDH:
                case eVersion.EBICS:
                case eVersion.EBICS_Light:
                    {
                        GetRDHKeyInfo();
                        break;
                    }
                case eVersion.Sec:
                case eVersion.Seccos7:
                case eVersion.PNSeccos:
                case eVersion.Seccos:
                    {
                        ShowSeccosKeyInfo();
                        break;
                    }
            }
        }

        /// <summary>
        /// Disconnects the old reader, builds a new one with the same pin pad flag, clears all grid
        /// rows across five columns, the edit fields and the group boxes, and reconnects to the
        /// standard reader when bConnect is set.
        /// </summary>
        private void ResetWindow(bool bConnect)
        {
            if (this.mReader != null) mReader.Disconnect();

            bool bPINPad = mReader.Session.UsePinPad;

            mReader = new MibelixCardReader();
            mReader.Session.UsePinPad = bPINPad;
            this.lblCard.Content = "Bitte warten, die Chipkarte wird gelesen";

            for (int i = 0; i < grdDaten.Rows; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    grdDaten.SetText(i, j, "");
                }
            }

            txtBen.Text = "";
            txtBank.Text = "";
            tbiBLZ.Text = "";
            txtURL.Text = "";
            txtURL.Refresh();

            gbKey.Visibility = Visibility.Collapsed;
            gbRDH.Visibility = Visibility.Collapsed;
            gbSeq.Visibility = Visibility.Collapsed;

            this.Refresh();

            if (bConnect)
                mReader.iCard.Connect(stdReader.Reader, SHARE.SCARD_SHARE_SHARED, PROTOCOL.SCARD_PROTOCOL_Tx);
        }

        /// <summary>
        /// AutoComplete für die Bankleitzahl
        /// </summary>
        private void tbiBLZ_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (this.tbiBLZ == null) return;

                int piPos = tbiBLZ.SelectionStart;
                int pilen = tbiBLZ.SelectionLength;
                string psBLZ = "";

                if (pilen == 0)
                    psBLZ = tbiBLZ.Text;
                else
                {
                    psBLZ = tbiBLZ.Text.Substring(0, piPos);
                }

                if (psBLZ.Length > 0)
                {
                    // Single quotes are doubled so the prefix stays inside the LIKE literal.
                    using (RecordSet rs = new RecordSet("Select * from banken8 where BLZ like '" + psBLZ.Replace("'", "''") + "%'", dbBLZ))
                    {
                        rs.MoveFirst();

                        if (!rs.EOF)
                        {
                            tbiBLZ.Text = rs.GetValue("BLZ");
                            tbiBLZ.SelectionStart = piPos;
                            // Assumes an 8-character bank code: with 3 characters typed, positions
                            // 3 to 7 are selected.
                            tbiBLZ.SelectionLength = 8 - piPos;
                            txtBank.Text = rs.GetValue("Bezeichnung");
                        }
                        else
                        {
                            // No match clears bank name and URL, but the typed prefix stays.
                            txtBank.Text = "";
                            txtURL.Text = "";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "DoAutoComplete");
            }
        }

        /// <summary>
        /// Scans HbciData.ini for the first line starting with the bank code and puts its second
        /// tab-separated field into txtURL; a line without a tab or a read error ends the search
        /// and returns false.
        /// </summary>
        public bool SucheHbciBlz(string sBLZ)
        {
            string sZeile;
            bool bGefunden = false;

            StreamReader Datei = new StreamReader(mPathAllUesrs + "HbciData.ini");
            try
            {
                while ((sZeile = Datei.ReadLine()) != null)
                {
                    if (sZeile.StartsWith(sBLZ))
                    {
                        string[] splitZeile = sZeile.Split('\t');
                        txtURL.Text = splitZeile[1];
                        bGefunden = true;
                        break;
                    }
                }
            }
            catch
            {
                // do nothing
            }
            Datei.Close();

            return bGefunden;
        }

        /// <summary>
        /// Only ID and bank code are required; the check is on untrimmed text, so input made only
        /// of spaces passes.
        /// </summary>
        private bool Plausi()
        {
            if (string.IsNullOrEmpty(txtBen.Text))
            {
                MessageBox.Show("Die Benutzerkennung darf nicht leer sein");
                txtBen.Focus();
                return false;
            }

            if (string.IsNullOrEmpty(tbiBLZ.Text))
            {
                MessageBox.Show("Die Bankleitzahl darf nicht leer sein");
                tbiBLZ.Focus();
                return false;
            }

            return true;
        }

        private void chkDDV_Click(object sender, RoutedEventArgs e)
        {
            // Stores the checkbox state as the reader's DDV flag; the sequence controls are not
            // updated here, and CheckIsUseDDV sets them from the stored flag.
            bool bUseDDV = (bool)chkDDV.IsChecked;

            MibelixOption.Serializer.AllUsers.Reader.UseDDV = bUseDDV;
        }
        #endregion
    }
}
