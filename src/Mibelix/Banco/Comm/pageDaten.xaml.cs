/*
 * Drives a wizard page where the user enters or checks the data used for licence activation.
 * OnLoad fills the form from the shared UserDaten and picks a layout: registered users see the
 * change and upgrade groups, while others choose between existing and new customer. Plausi, the
 * buttons and the offline link check the form through UserDataValid and copy it into a UserDaten
 * with SetUserData. They then save it via mComm.mLicFile, set mComm.Modus before each mComm.Send,
 * and read Result, Error and User afterwards. Offline activation compares a typed code with a hash
 * built from the stored name, e-mail and requested version.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Interaktionslogik für pageDaten.xaml
    /// </summary>
    public partial class pageDaten : Mibelix.Banco.Wizard.MibelixWizardPage
    {
        /// <summary>
        /// The wizard, user record and communication object are stored as passed in. mUser is both
        /// the source for OnLoad and the target that SetUserData writes before saving.
        /// </summary>
        public Wizard mWiz = null;
        private UserDaten mUser = null;
        /// <summary>
        /// Every server request goes through this object: Modus selects the request and must be set
        /// before Send, and Result, Error and User are read after it.
        /// </summary>
        public GardaRia mComm = null;

        public pageDaten(Wizard wiz, UserDaten user, GardaRia comm)
        {
            InitializeComponent();
            mWiz = wiz;
            mUser = user;
            mComm = comm;
        }

        public Grid GetGrid()
        {
            return grd;
        }

        /// <summary>
        /// Both options are reset to false first, so that setting optKunde to true further down is
        /// a real change and raises optKunde_Checked again when the page is loaded once more.
        /// </summary>
        public override bool OnLoad()
        {
            optKunde.IsChecked = false;
            optNeuKunde.IsChecked = false;
            txtEMail.Text = mUser.EMail;
            txtVorname.Text = mUser.Vorname;
            txtNachname.Text = mUser.Nachname;
            txtStrasse.Text = mUser.Strasse;
            txtPlz.Text = mUser.PLZ;
            txtOrt.Text = mUser.Ort;

            // Each salutation maps to a combo position from 0 to 3. Any other value leaves the
            // current selection unchanged.
            if (mUser.Anrede == "Herr") cboAnrede.SelectedIndex = 0;
            else if (mUser.Anrede == "Frau") cboAnrede.SelectedIndex = 1;
            else if (mUser.Anrede == "Firma") cboAnrede.SelectedIndex = 2;
            else if (mUser.Anrede == "Institut") cboAnrede.SelectedIndex = 3;

            // This is the layout for an already registered user: the customer choice and separator
            // rows are collapsed and the data protection consent is hidden. Hiding the consent
            // also makes UserDataValid skip its check.
            if (mUser.State >= gardaRiaState.NeuBasis)
            {
                rowKunde.Height = new GridLength(0);
                rowSepar.Height = new GridLength(0);
                rowBottom.Height = new GridLength(190);
                tbHeader.Text = "Ihre Freischalt-Daten:";
                chkDatenschutz.Visibility = Visibility.Hidden;
                spDatenschutz.Visibility = Visibility.Hidden;
                grpChange.Visibility = Visibility.Visible;
                grpNeuKunde.Visibility = Visibility.Collapsed;
                grpKunde.Visibility = Visibility.Collapsed;

                // In upgrade mode, a basic registration whose purchased version is at most
                // NeuBasis gets no upgrade offer, and wizard button 1 is disabled. Every other
                // registered case enables that button again.
                if ((mUser.State == gardaRiaState.RegBasis) && (Global.Mode == WizMode.Upgrade) && (mUser.KaufVersion <= gardaRiaState.NeuBasis))
                {
                    grpUpgrade.Visibility = Visibility.Hidden;
                    mWiz.wiz.EnableButton(1, false);
                }
                else
                {
                    grpUpgrade.Visibility = Visibility.Visible;
                    if (mUser.State == gardaRiaState.RegBusiness)
                    {
                        if (mUser.Module > 0)
                        {
                            tbUpgradeHeader.Text = "Weitere Arbeitsplätze";
                            tbUpgrade.Text = "Wenn Sie weitere Arbeitsplätze dazu kaufen möchten, klicken Sie bitte auf 'Weiter'.";
                        }
                        else
                        {
                            tbUpgradeHeader.Text = "Weitere Arbeitsplätze oder EBICS-Modul";
                            tbUpgrade.Text = "Wenn Sie weitere Arbeitsplätze oder das EBICS-Modul dazu kaufen möchten, klicken Sie bitte auf 'Weiter'.";
                        }
                    }
                    else if (mUser.State == gardaRiaState.RegProfi)
                    {
                        // Here only the body text is set, so the header keeps whatever text it
                        // already had.
                        if (mUser.Module > 0)
                        {
                            tbUpgrade.Text = "Wenn Sie von Ihrer Version auf die Business-Version umsteigen oder weitere Arbeitsplätze dazu kaufen möchten, klicken Sie bitte auf 'Weiter'.";
                        }
                        else
                        {
                            tbUpgradeHeader.Text = "Business-Version oder EBICS-Modul";
                            tbUpgrade.Text = "Wenn Sie auf die Business-Version umsteigen oder das EBICS-Modul dazu kaufen möchten, klicken Sie bitte auf 'Weiter'.";
                        }
                    }
                    else
                    {
                        tbUpgrade.Text = $"Um von Ihrer Version auf eine höhere Version umzusteigen, klicken Sie bitte auf 'Weiter'.{Environment.NewLine}Dadurch werden weitere Funktionen freigeschaltet. Ihre Daten bleiben unverändert erhalten.";
                    }
                    mWiz.wiz.EnableButton(1, true);
                }
            }
            else
            {
                // Unregistered users start with every group hidden. If they are known as a
                // customer, or an earlier registration reached NeuBasis, optKunde is checked, and
                // its Checked handler then reveals grpKunde and grpDaten.
                grpChange.Visibility = Visibility.Collapsed;
                grpUpgrade.Visibility = Visibility.Collapsed;
                grpNeuKunde.Visibility = Visibility.Collapsed;
                grpKunde.Visibility = Visibility.Collapsed;
                grpDaten.Visibility = Visibility.Hidden;
                if (mUser.IsKunde || (mUser.OldRegVer >= gardaRiaState.NeuBasis))
                {
                    optKunde.IsChecked = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true to let the wizard move on. On the way it sends a CheckUser request and may
        /// itself jump to another tab.
        /// </summary>
        public override bool Plausi()
        {
            if (UserDataValid)
            {
                if (mUser.State >= gardaRiaState.NeuBasis)
                {
                    // Only a change to the e-mail or a name asks about the server. Declining both
                    // prompts (the second one defaults to No) keeps the user on the page. The flow
                    // then carries on whatever ChangeUserData's result was.
                    if ((txtEMail.Text != mUser.EMail) || (txtVorname.Text != mUser.Vorname) || (txtNachname.Text != mUser.Nachname))
                    {
                        if (MessageBox.Show("Sie haben Ihre Daten geändert. Möchten Sie diese Daten auch online auf dem Freischalt-Server ändern?", "Daten ändern", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            ChangeUserData();
                        }
                        else
                        {
                            if (MessageBox.Show($"Möchten Sie Ihre Daten nur lokal auf diesem PC ändern?{Environment.NewLine}{Environment.NewLine}Falls die Daten dadurch nicht mit den Daten auf dem Freischalt-Server übereinstimmen kann es zu Problemen kommen.", "Daten ändern", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                            {
                                return false;
                            }
                        }
                    }
                }
                
                SetUserData(mUser);
                mComm.mLicFile.SaveUser(true);

                // The state, module and seat count are captured before Send, so that the reply can
                // be checked for a change. For example, RegBasis before and RegProfi after counts
                // as a raise and jumps to the last tab.
                gardaRiaState oldState = mComm.User.State;
                int oldModule = mComm.User.Module;
                int oldArbeitsplatz = mComm.User.AnzLiz;
                mComm.Modus = gardaRiaModus.CheckUser;
                mComm.Send();

                if ((mComm.User.State >= gardaRiaState.NeuBasis) && ((mComm.User.State > oldState) || (oldModule != mComm.User.Module) || (oldArbeitsplatz != mComm.User.AnzLiz)))
                {
                    mWiz.ShowLastTabNext();
                    return true;
                }
                else if (mComm.User.VersionIsKostenlos)
                {
                    mWiz.ShowNextTabKostenlos();
                    return true;
                }
                else if ((mComm.Error.Code == gardaRiaFehler.KundeNichtFreigeschaltet) || (mComm.Error.Code == gardaRiaFehler.KundeNotFound))
                {
                    if (optKunde.IsChecked.Value)
                    {
                        if (mComm.User.OldRegVer >= gardaRiaState.NeuBasis) return true;
                        MibelixOption.MsgBox("Sie wurden als Kunde nicht gefunden. Bitte prüfen Sie Ihre Daten.");
                        return false;
                    }
                    else return true;
                }
                else if (mComm.Result == gardaRiaResult.Success) return true;
            }
            return false;
        }

        public void Close()
        {
            mComm = null;
            ((Window)this).Close();
        }

        /// <summary>
        /// This check has side effects: the first failing rule shows a message box, moves focus to
        /// its field where it has one, and stops.
        /// </summary>
        private bool UserDataValid
        {
            get
            {
                // This compares the combo position with the numeric value of the enum member, the
                // same position OnLoad uses for "Firma".
                bool isFirma = (cboAnrede.SelectedIndex == (int)gardaRiaAnrede.Firma);

                if (chkDatenschutz.Visibility == Visibility.Visible)
                {
                    if(chkDatenschutz.IsChecked == false)
                    {
                        MessageBox.Show("Bitte stimmen Sie der Verwendung Ihrer Daten zu.", "Freischaltung");
                        return false;
                    }
                }

                // The first name field holds the company name for a company, and needs at least 3
                // characters either way. The last name field is only required for people.
                if (string.IsNullOrWhiteSpace(txtVorname.Text) || (txtVorname.Text.Length < 3))
                {
                    if (isFirma)
                    {
                        MessageBox.Show("Bitte geben Sie einen gültigen Firmennamen ein.", "Freischaltung");
                    }
                    else
                    {
                        MessageBox.Show("Bitte geben Sie einen gültigen Vornamen ein.", "Freischaltung");
                    }
                    txtVorname.Focus();
                    return false;
                }

                if (!isFirma)
                {
                    if (string.IsNullOrWhiteSpace(txtNachname.Text) || (txtNachname.Text.Length < 3))
                    {
                        MessageBox.Show("Bitte geben Sie einen gültigen Nachnamen ein.", "Freischaltung");
                        txtNachname.Focus();
                        return false;
                    }
                }

                if (!EMailValid(txtEMail.Text))
                {
                    MessageBox.Show("Bitte geben Sie eine gültige E-Mail-Adresse ein.", "Freischaltung");
                    txtEMail.Focus();
                    return false;
                }
                return true;
            }
        }

        private bool EMailValid(string mail)
        {
            if (string.IsNullOrWhiteSpace(mail))
            {
                return false;
            }
            else if ((mail.Length < 5) || (mail.IndexOf('@') < 1) || (mail.IndexOf('.') < 1)) return false;
            return true;
        }

        private void btnChange_Click(object sender, RoutedEventArgs e)
        {
            if (UserDataValid)
            {
                // Only e-mail, first and last name, street and city are compared. If these are
                // unchanged, the user is asked to edit them first.
                if ((txtEMail.Text == mUser.EMail) && (txtVorname.Text == mUser.Vorname) && (txtNachname.Text == mUser.Nachname)
                    && (txtStrasse.Text == mUser.Strasse) && (txtOrt.Text == mUser.Ort))
                {
                    MessageBox.Show("Bitte ändern Sie die gewünschten Daten und klicken Sie dann auf 'Daten ändern'");
                }
                else
                {
                    ChangeUserData();
                }
            }
        }

        private void btnForgot_Click(object sender, RoutedEventArgs e)
        {
            // Only the e-mail is put into mComm.User before the RegData request. A failed request
            // shows no message here.
            if (EMailValid(txtEMail.Text))
            {
                mComm.User.EMail = txtEMail.Text;
                mComm.Modus = gardaRiaModus.RegData;
                mComm.Send();
                if (mComm.Result == gardaRiaResult.Success)
                {
                    MibelixOption.MsgBox("Sie erhalten eine E-Mail mit Ihren Freischalt-Daten an die angegebene E-Mail-Adresse.", "Freischaltung");
                }
            }
            else
            {
                MessageBox.Show("Bitte geben Sie eine gültige E-Mail-Adresse ein.");
                txtEMail.Focus();
            }
        }

        private void lnkOffline_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (UserDataValid)
            {
                // The form is saved into mUser first, because GetHashOffline builds the expected
                // code from mUser's name and e-mail.
                SetUserData(mUser);
                mComm.mLicFile.SaveUser(true);
                frmOffline frm = new frmOffline(mUser);
                frm.ShowDialog();
                string result = frm.Result.Trim();
                // Input of 10 characters or less is ignored without a message. Longer input is
                // checked for the exact format in CheckOfflineCode.
                if (result.Length > 10)
                {
                    if (CheckOfflineCode(result))
                    {
                        mWiz.wiz.ShowPage("Fertig");
                    }
                }
            }
        }

        /// <summary>
        /// The new data goes into mComm.UserNeu for the request. mUser is only overwritten and
        /// saved when the server reports success.
        /// </summary>
        private void ChangeUserData()
        {
            SetUserData(mComm.UserNeu);
            mComm.Modus = gardaRiaModus.ChangeUser;
            mComm.Send();
            if (mComm.Result == gardaRiaResult.Success)
            {
                SetUserData(mUser);
                mComm.mLicFile.SaveUser(true);
                MibelixOption.MsgBox("Ihre Daten wurden erfolgreich geändert.", "Freischaltung");
            }
        }

        private bool CheckOfflineCode(string code)
        {
            try
            {
                // The expected format is 15 characters: one program character, '-', two version
                // characters, '-', then the 10-character hash. For example, code[0] is the program
                // character, Substring(2, 2) is the version and Substring(5) is the hash.
                if ((code.Length != 15) || (code[1] != '-') || (code[4] != '-'))
                {
                    MessageBox.Show("Bitte geben Sie einen gültigen Offline-Code ein!");
                    return false;
                }
                string compProgram = code.Substring(0, 1);
                if (compProgram != "8")
                {
                    MessageBox.Show("Der Code ist nicht für " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.ProgramName) + " gültig!");
                    return false;
                }
                string regVer = code.Substring(2, 2);

                if (code.Substring(5) == GetHashOffline(regVer))
                {
                    Log.Add("Freischaltung über Offline-Code: " + code);
                    gardaRiaState state = (gardaRiaState)LicFile.GetInt(regVer);
                    // A valid code only raises the state when it is above KostenlosAlles and above
                    // the current state. A valid code that is not applied still returns true, so
                    // the caller goes on to the "Fertig" page.
                    if ((state > gardaRiaState.KostenlosAlles) && (state > mUser.State))
                    {
                        mUser.State = state;
                        mComm.mLicFile.SaveUser(true);
                        MessageBox.Show("Code gültig.\n" + mUser.StatusText, "Freischaltung");
                        return true;
                    }
                    else
                    {
                        MessageBox.Show("Code gültig, wird aber nicht angewendet, da Code gültig für " + mUser.VersionName(state) + ", aber bereits " + mUser.StatusText, "Freischaltung");
                        return true;
                    }
                }
                else
                {
                    // An invalid code is logged and the user record is saved again before
                    // returning false.
                    Log.Add("Offline-Code ungültig: " + code);
                    mComm.mLicFile.SaveUser(true);
                    MessageBox.Show("Code ungültig.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler:\n" + ex.ToString(), "CheckOfflineCode");
                return false;
            }
        }

        /// <summary>
        /// The input is first name, a fixed separator character, last name, version, e-mail and
        /// LicFile's checksum for that e-mail, all joined in that order. Any change to one of them
        /// gives a different code.
        /// </summary>
        internal string GetHashOffline(string regVer)
        {
            const char trenn = '8';

            string hash = mUser.Vorname + trenn + mUser.Nachname;
            hash += regVer;
            hash += mUser.EMail;
            hash += LicFile.GetSysCheckSum(mUser.EMail);

            string id = LicFile.GetHashSha1(hash);
            // A result of 10 or more characters is cut to exactly 10, matching the length of the
            // hash part of a 15-character code.
            if (id.Length > 9) id = id.Substring(0, 10);
            
            // The digits '0' and '1' become 'H' and 'K', so the same replacement has to be applied
            // wherever codes are produced.
            id = id.Replace('0', 'H');
            id = id.Replace('1', 'K');
            return id;
        }

        private void lnkDatenschutzInfo_Click(object sender, RoutedEventArgs e)
        {
            frmDatenschutz frm = new frmDatenschutz();
            frm.ShowDialog();
        }

        private void lnkDatenschutz_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Marking the event handled keeps the Hyperlink from navigating on its own after the
            // URI has been passed to Process.Start.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void optNeuKunde_Checked(object sender, RoutedEventArgs e)
        {
            grpNeuKunde.Visibility = Visibility.Visible;
            grpChange.Visibility = Visibility.Collapsed;
            grpKunde.Visibility = Visibility.Collapsed;
            grpDaten.Visibility = Visibility.Visible;
            tbHeader.Text = "Bitte geben Sie die Daten für Ihre Freischaltung ein.";
            // A new customer sees the street and city rows at star height. An existing customer
            // gets them collapsed to 0 in optKunde_Checked.
            rowOrt.Height = new GridLength(1, GridUnitType.Star);
            rowStrasse.Height = new GridLength(1, GridUnitType.Star);
        }

        private void optKunde_Checked(object sender, RoutedEventArgs e)
        {
            grpKunde.Visibility = Visibility.Visible;
            grpNeuKunde.Visibility = Visibility.Collapsed;
            grpChange.Visibility = Visibility.Collapsed;
            grpDaten.Visibility = Visibility.Visible;
            tbHeader.Text = "Bitte geben Sie die Daten ein mit denen Sie für MIBELIX-BanCo bereits freigeschaltet sind.";
            rowOrt.Height = new GridLength(0);
            rowStrasse.Height = new GridLength(0);
        }

        /// <summary>
        /// All seven fields are copied from the form, with the salutation taken as the combo's
        /// displayed text. Callers choose the target: mUser for saving, mComm.UserNeu for a change
        /// request.
        /// </summary>
        private void SetUserData(UserDaten user)
        {
            user.Anrede = cboAnrede.Text;
            user.Vorname = txtVorname.Text;
            user.Nachname = txtNachname.Text;
            user.EMail = txtEMail.Text;
            user.Strasse = txtStrasse.Text;
            user.PLZ = txtPlz.Text;
            user.Ort = txtOrt.Text;
        }

        private void CboAnrede_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // For a company, the name labels switch to company name and addition, and tbPflicht is
            // hidden. This matches UserDataValid, which then requires no last name.
            if (cboAnrede.SelectedIndex == (int)gardaRiaAnrede.Firma)
            {
                tbVorname.Text = "Firmenname";
                tbNachname.Text = "Zusatz";
                tbPflicht.Visibility = Visibility.Hidden;
            }
            else
            {
                tbVorname.Text = "Vorname";
                tbNachname.Text = "Nachname";
                tbPflicht.Visibility = Visibility.Visible;
            }
        }
    }
}
