/*
 * First wizard page of the licence dialog. It reads the shared UserDaten and shows the licence
 * status, the remaining trial days and the extension options, or asks whether the user is already
 * a customer. Init must run before the page is used, because Plausi depends on the spKunde
 * visibility that Init sets. Plausi validates the page when it is left and may ask the server
 * whether the user is registered. The restart link extends a trial or ends a higher-tier test
 * through the licence file.
 */
using System;
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;
using System.Windows;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Comm
{
	public partial class pageStart : MibelixWizardPage
	{
		UserDaten mUser = null;
		public Wizard mWiz = null;
		public GardaRia mComm = null;

		public pageStart(Wizard wiz, UserDaten user, GardaRia comm)
		{
			InitializeComponent();
			mWiz = wiz;
			mUser = user;
			mComm = comm;
		}

		public void Init()
		{
			string prg = MibelixOption.GetSetting(MibelixOption.mibelixSettings.ProgramName);

			// The panel is hidden by default. Only the unregistered branch with no trial running
			// shows it again, and Plausi uses that visibility to decide whether the customer
			// question must be answered.
			spKunde.Visibility = Visibility.Collapsed;

            if (Global.Mode == WizMode.PrgStart || Global.Mode == WizMode.BetaTest)
            {
                lblTitel.Text = "Herzlich Willkommen bei " + prg;
            }

            // Cases are checked in priority order: blocked, trial over, changed hardware (a
            // non-blank SysInfoChgDatum), registered, then trial or unregistered. A blocked user
            // whose SysInfoChgDatum is set therefore still sees the blocking reason.
            if (mUser.State == gardaRiaState.Blocked)
            {
                tbStatus.Text = "Ihre Version ist gesperrt\nGrund für die Sperrung:\n" + mUser.SperrInfo;
                tbStatus.Foreground = System.Windows.Media.Brushes.DarkRed;
            }
            else if (mUser.State == gardaRiaState.TestOver)
            {
                tbStatus.Text = "Der Testzeitraum ist abgelaufen.\r\n\r\nBitte schalten Sie " + prg + " frei, um das Programm weiter nutzen zu können.\nDer Testzeitraum beginnt mit dem ersten Start von " + prg;
                tbStatus.Foreground = System.Windows.Media.Brushes.DarkRed;

                tbRestart.Visibility = Visibility.Visible;
                tbRestartLink.Visibility = Visibility.Visible;
                // An empty RestartDatum means the extension has never been used. The page then
                // offers the one-time 14-day extension, and the link applies it directly;
                // otherwise a support code is required.
                if (mUser.RestartDatum == "")
                {
                    tbRestart.Text = "Sie können den Testzeitraum einmalig um 14 Tage verlängern.\nFalls Sie weitere Verlängerungen benötigen kontaktieren Sie bitte den Support.";
                }
                else
                {
                    tbRestart.Text = "Bei Bedarf kann der Testzeitraum durch einen Code verlängert werden." + Environment.NewLine +
                                     "Diesen Code erhalten Sie vom Support. Nutzen Sie dafür das Kontaktformular auf unserer Homepage.";
                    tbRestartLinkText.Text = "Klicken Sie hier, um den Code einzugeben.";
                }
            }
            else if (!string.IsNullOrWhiteSpace(mUser.SysInfoChgDatum))
            {
                tbStatus.Text = "Sie haben " + prg + " auf einem neuen PC oder einer neuen Festplatte / einem neuen Datenträger installiert.\r\n" +
                    "Deshalb muss die Freischaltung erneuert werden.\n\nBitte schalten Sie " + prg + " innerhalb der nächsten " + mUser.RestTage.ToString() + " Tage erneut frei, indem Sie auf 'Weiter' klicken.";
                tbStatus.Foreground = System.Windows.Media.Brushes.DarkRed;
            }
            else if (mUser.State >= gardaRiaState.RegBasis)
            {
                // This branch covers RegBasis (10) and every higher tier; Testseriennummer and
                // KostenlosAlles fall through to the last branch.
                tbStatus.Text = mUser.StatusText;
                tbStatus.Foreground = System.Windows.Media.Brushes.DarkGreen;

                // The number shown is AnzLiz minus one, e.g. AnzLiz 3 shows 2; with an AnzLiz of 1
                // or less the text is left unchanged.
                if (mUser.AnzLiz > 1) { tbPlaetze.Text = "Anzahl zusätzlicher Arbeitsplätze im Netzwerk: " + (mUser.AnzLiz - 1).ToString(); }
                if (mUser.Module == 1) { tbModul.Text = "Zusätzlich freigeschaltet: EBICS-Modul"; }
                if (mUser.IsModulTest) { tbModulTest.Text = "Sie können das EBICS-Modul noch " + mUser.RestTage.ToString() + " Tage testen."; }
                if (mUser.State == gardaRiaState.RegBasis)
                {
                    tbBasis.Text = "Sie können nur mit einem Konto" + Environment.NewLine;

                    if (mUser.BasisKonto != "") tbBasis.Text += "(Konto: " + mUser.BasisKonto + ")" + Environment.NewLine;
                    tbBasis.Text += "online arbeiten und nur Überweisungen, Saldenabfrage und Umsatzabfrage online abschicken.";
                    tbUpgrade.Text = "Klicken Sie auf Weiter, um die Basis-Version weiterzunutzen oder eine höhere Version zu testen oder zu kaufen.";
                    tbBasis.Visibility = Visibility.Visible;
                }
                else
                {
                    // With IsRestartTest set, a registered user is testing a higher tier
                    // (RestartVer), so the text offers to keep testing or to upgrade.
                    if (mUser.IsRestartTest)
                    {
                        tbUpgrade.Text = "Klicken Sie auf Weiter, um die Version weiter zu testen oder günstig freizuschalten.";
                    }
                    else
                    {
                        if (mUser.State == gardaRiaState.RegBusiness)
                        {
                            tbUpgrade.Text = "Klicken Sie auf Weiter, um weitere Arbeitsplätze zu kaufen oder Ihre Freischalt-Daten anzuzeigen oder zu ändern.";
                        }
                        else
                        {
                            tbUpgrade.Text = "Klicken Sie auf Weiter, um kostengünstig auf eine höhere Version umzusteigen oder Ihre Freischalt-Daten anzuzeigen oder zu ändern.";
                        }
                    }
                }
            }
            else
            {
                if (mUser.TestVer == gardaRiaState.NotStarted)
                {
                    // A TestVer of NotStarted means no trial is running. A previous registration
                    // of RegBasis or higher is named; otherwise the customer question is shown.
                    if (mUser.OldRegVer >= gardaRiaState.RegBasis)
                    {
                        tbTestVersion.Text = "Sie hatten zuletzt die " + mUser.VersionName(mUser.OldRegVer) + " freigeschaltet.";
                        tbUpgrade.Text = "Bitte klicken Sie 'Weiter', um die neue Version zu testen oder freizuschalten.";
                    }
                    else spKunde.Visibility = Visibility.Visible;
                }
                else
                {
                    // More than 8 remaining days show in green and 8 or fewer in orange, e.g. 9
                    // days is green and 8 is orange.
                    if (mUser.RestTage > 8) tbStatus.Foreground = System.Windows.Media.Brushes.DarkGreen; else tbStatus.Foreground = System.Windows.Media.Brushes.DarkOrange;
                    if (mUser.IsRestartTest)
                    {
                        tbStatus.Text = "Sie haben die " + mUser.VersionName(mUser.RegVer) + " freigeschaltet";

                        tbRestart.Visibility = Visibility.Visible;
                        tbRestart.Text = "Sie können die " + mUser.VersionName(mUser.RestartVer) + " noch " + mUser.RestTage.ToString() + " Tage testen.";
                        tbRestartLink.Visibility = Visibility.Visible;
                        tbRestartLinkText.Text = "Um diesen Test vorzeitig zu beenden, klicken Sie bitte hier";
                    }
                    else
                    {
                        tbStatus.Text = "Sie können " + prg + " noch " + mUser.RestTage.ToString() + " Tage testen.";
                        tbTestVersion.Text = "Sie testen den Funktionsumfang der " + mUser.VersionName(mUser.TestVer);
                    }
                }
            }
        }

        public Grid GetGrid()
        {
            return grd;
        }

        /// <summary>
        /// Returning false keeps the user on this page. That happens only when the customer
        /// question is visible and neither radio button is checked.
        /// </summary>
        public override bool Plausi()
        {
            if (spKunde.Visibility == Visibility.Visible)
            {
                if (!rbKundeJa.IsChecked.Value && !rbKundeNein.IsChecked.Value)
                {
                    MibelixOption.MsgBox("Bitte wählen Sie, ob Sie bereits Kunde von MIBELIX-BanCo sind.");
                    return false;
                }

                mUser.IsKunde = rbKundeJa.IsChecked.Value;
                // The answer is stored on UserDaten and also passed to the wizard through
                // IsKundeSetTabs.
                mWiz.IsKundeSetTabs(rbKundeJa.IsChecked.Value);
            }
            else if (!string.IsNullOrWhiteSpace(mUser.SysInfoChgDatum))
            {
                // After a hardware change the server is asked for the user's status, and
                // ShowLastTabNext is called if it reports a registration. The page is left in both
                // cases.
                if (CheckIfReg(mComm)) mWiz.ShowLastTabNext();
            }
            return true;
        }

        public override bool OnLoad()
        {
            return true;
        }

        /// <summary>
        /// Returns the ProductVersion from the file version resource of the running assembly.
        /// </summary>
        private string CommBetaVersion()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location);
            return fileVersion.ProductVersion;
        }

        /// <summary>
        /// Without both an e-mail address and a first name, no request is sent and the method
        /// returns false. Modus has to be set before Send, and the state is read from comm.User
        /// only after Send returns.
        /// </summary>
        private bool CheckIfReg(GardaRia comm)
        {
            if (string.IsNullOrEmpty(comm.User.EMail) || string.IsNullOrEmpty(comm.User.Vorname)) return false;
            comm.Modus = gardaRiaModus.CheckUser;
            comm.Send();
            if (comm.User.State >= gardaRiaState.RegBasis)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// There are three cases. An unused free extension is applied at once; during a higher-tier
        /// test the user is offered to end it; otherwise a support code is requested.
        /// </summary>
        private void lnkRestart_Click(object sender, RoutedEventArgs e)
        {
            if (mUser.RestartDatum == "")
            {
                CodeOk();
            }
            else
            {
                if (mUser.IsRestartTest)
                {
                    if (MessageBox.Show("Möchten Sie den Test der höheren Version jetzt bereits beenden und Ihre freigeschaltete Version weiternutzen?", "Test beenden", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // Resetting RestartVer to NotStarted ends the higher-tier test, and
                        // SaveUser on the licence file stores that change.
                        mUser.RestartVer = gardaRiaState.NotStarted;
                        mComm.mLicFile.SaveUser(true, false);
                    }
                    return;
                }

                frmCode frm = new frmCode();
                frm.ShowDialog();
                // A blank result, such as from a closed dialog, does nothing. A code must be
                // exactly 6 characters long before RestartCode checks it.
                if (!string.IsNullOrWhiteSpace(frm.Result))
                {
                    if (frm.Result.Length == 6)
                    {
                        if (mComm.mLicFile.RestartCode(frm.Result))
                        {
                            CodeOk();
                        }
                        else
                        {
                            MessageBox.Show("Der eingegebene Code ist nicht gültig.", "Code ungültig");
                        }
                    }
                    else
                    {
                        MessageBox.Show("Die Länge des eingegebenen Codes ist nicht gültig. Dieser muss 6-stellig sein.", "Code ungültig");
                    }
                }
            }
        }

        /// <summary>
        /// Writing today's date into RestartDatum marks the extension as used, so later Init calls
        /// and clicks take the code path instead of the free one.
        /// </summary>
        private void CodeOk()
        {
            mUser.RestartDatum = MibelixProcs.TodayHbci();
            mComm.mLicFile.SaveUser(true, false);

            MibelixOption.MsgBox("Der Testzeitraum wurde verlängert.", "Freischaltung");
            // The restart controls are hidden afterwards, so the extension cannot be triggered a
            // second time from this page.
            tbStatus.Text = "Sie können " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.ProgramName) + " noch " + mUser.RestTage.ToString() + " Tage testen.";

            tbRestart.Visibility = Visibility.Collapsed;
            tbRestartLink.Visibility = Visibility.Collapsed;
        }
    }
}
