/*
 * Wizard-page form of the beta notice. Init, called from the constructor, builds the same labels,
 * expiry check, test-version repair and version combo box. When the wizard validates the page,
 * Plausi stores a changed combo choice as the user's test version, saves it through the license
 * file and then calls MibelixOption.IsAllowed for the Basic function. OnLoad and Plausi both
 * always return true, so this page never blocks the wizard.
 */
using Mibelix.Banco;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Interaction logic for pageBeta.xaml
    /// </summary>
    public partial class pageBeta : Mibelix.Banco.Wizard.MibelixWizardPage
    {
        private Mibelix.Banco.Option.MibelixOption.mibelixFunctions mFunct = 0;

        //*************************
        //******* Variablen *******
        //*************************

        Wizard mWiz = null;
        UserDaten mUser = null;
        public GardaRia mComm = null;
        bool mbNotAvail = false;

        
        //*******************************
        //******* Konstruktoren *********
        //*******************************

        public pageBeta(Wizard wiz, UserDaten user, GardaRia comm, bool bNotAvail, Mibelix.Banco.Option.MibelixOption.mibelixFunctions funct)
        {
            InitializeComponent();

            mWiz = wiz;
            mUser = user;
            mComm = comm;
            mbNotAvail = bNotAvail;
            mFunct = funct;

            // Init uses mUser and mComm, so they are assigned first.
            Init();
        }

        public void Init()
        {
            string sName = Mibelix.Banco.Option.MibelixOption.GetSetting(MibelixOption.mibelixSettings.strBetaProgName);

            lblTitel.Content = "Herzlich Willkommen zum Beta-Test für " + sName;
            lblVersion.Text = "Beta-Version " + CommBetaVersion() + ".";


            // Only dates are compared, so the expiry day itself still counts as valid.
            if (Global.BetaAblaufDatum >= DateTime.Today)
            {
                lblHinweis.Text = "Diese Beta-Version ist noch funktionsfähig bis zum " + MibelixProcs.ConvDate2String(Global.BetaAblaufDatum) + ".";
            }
            else
            {
                lblHinweis.Text = "Diese Beta-Version war funktionsfähig bis zum " + MibelixProcs.ConvDate2String(Global.BetaAblaufDatum) + " und ist abgelaufen.";
                lblHinweis.Foreground = Brushes.DarkRed as Brush;
                lblVersion.Foreground = Brushes.DarkRed as Brush;
                lblFreischalt.Text = "Bitte wenden Sie sich an den Support, um eine neue Version zu erhalten oder prüfen Sie, ob " + sName + " inzwischen bereits offiziell verfügbar ist.";

            }



            // Values below 10 are not test versions. The old registration version is tried first,
            // then RegSpezial, and the repaired value is saved at once.
            if ((int)mUser.TestVer < 10)
            {
                mUser.TestVer = mUser.OldRegVer;
                if ((int)mUser.TestVer < 10)
                {
                    mUser.TestVer = gardaRiaState.RegSpezial;
                }
                mComm.mLicFile.SaveUser(true, false);

            }

            // Enum values come in ascending order, so the last item added is the highest value of
            // 10 or more.
            foreach (gardaRiaState as1 in Enum.GetValues(typeof(gardaRiaState)))
            {
                if ((int)as1 >= 10)
                {
                    clsRegver qwas = new clsRegver();
                    qwas.ver = as1;
                    qwas.name = mUser.VersionName(as1);
                    cboTestVer.Items.Add(qwas);
                    if (as1 == mUser.TestVer)
                    {
                        cboTestVer.SelectedItem = qwas;
                    }
                    qwas = null;
                }
            }
            // If TestVer is not in the list, the highest entry is selected. With an empty list
            // this sets -1 and nothing is selected.
            if (cboTestVer.SelectedIndex < 0)
            {
                cboTestVer.SelectedIndex = cboTestVer.Items.Count - 1;
            }

            // This overwrites the version and expiry texts. The out value from FunctionText names
            // the version that contains mFunct.
            if (mbNotAvail)
            {
                gardaRiaState as1;
                lblVersion.Text = "Diese Funktion ist in der aktuell getesten Version nicht verfügbar:\n" + Global.FunctionText(mFunct, out as1);
                lblHinweis.Text = "Bitte wählen Sie ggf. eine höhere Test-Version: " + mUser.VersionName(as1);
            }
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool Plausi()
        {
            // rv is null when nothing is selected. In that case nothing is saved and IsAllowed is
            // not called.
            clsRegver rv = cboTestVer.SelectedItem as clsRegver;
            if (rv != null)
            {
                // The user data is saved only when the choice differs from the stored test
                // version.
                if (rv.ver != mUser.TestVer)
                {
                    mUser.TestVer = rv.ver;
                    mComm.mLicFile.SaveUser(true, false);

                }

                // The return value of IsAllowed is not used.
                MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Basic);

            }
            return true;
        }

        public override bool OnLoad()
        {
            return true;
        }

        /// <summary>
        /// Returns ProductVersion plus the assembly file's last write date. Exceptions become a
        /// "Fehler: " text, so Init keeps running.
        /// </summary>
        private string CommBetaVersion()
        {
            try
            {
                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);
                string version = fileVersionInfo.ProductVersion + " vom " + MibelixProcs.ConvDate2String(System.IO.File.GetLastWriteTime(assembly.Location));
                return version;
            }
            catch (Exception ex)
            {
                return "Fehler: " + ex.Message;

            }
        }
    }
}
