/*
 * Shows a beta-test notice window with the configured program name, the product version and build
 * date taken from the executing assembly, and whether the beta expiry date has passed. The
 * constructor calls Init, so the user and comm objects must be non-null by then. Init can repair
 * the user's test version and save it through the license file before it fills the combo box of
 * selectable test versions. When the window is opened because a function is missing, the version
 * and hint labels are overwritten to name that function and the version that contains it.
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
    /// Interaction logic for frmBetaHinweis.xaml
    /// </summary>
    public partial class frmBetaHinweis : Window
    {
        //*************************
        //******* Variablen *******
        //*************************

        private Mibelix.Banco.Option.MibelixOption.mibelixFunctions mFunct = 0;

        //*************************
        //******* Variablen *******
        //*************************

        UserDaten mUser = null;
        public GardaRia mComm = null;
        bool mbNotAvail = false;


        //*******************************
        //******* Konstruktoren *********
        //*******************************

        public frmBetaHinweis(UserDaten user, GardaRia comm, bool bNotAvail, Mibelix.Banco.Option.MibelixOption.mibelixFunctions funct)
        {
            InitializeComponent();

            mUser = user;
            mComm = comm;
            mbNotAvail = bNotAvail;
            mFunct = funct;

            // Init reads mUser and mComm, so both fields must be assigned before this call.
            Init();
        }

        public void Init()
        {
            string sName = Mibelix.Banco.Option.MibelixOption.GetSetting(MibelixOption.mibelixSettings.strBetaProgName);

            lblTitel.Text = "Herzlich Willkommen zum Beta-Test für " + sName;
            lblVersion.Text = "Beta-Version " + CommBetaVersion() + ".";


            // Only dates are compared, so the expiry day itself still counts as valid.
            if (Global.BetaAblaufDatum >= DateTime.Today)
            {
                lblHinweis.Text = "Diese Beta-Version ist noch funktionsfähig bis zum " + MibelixProcs.ConvDate2String(Global.BetaAblaufDatum) + ".";
            }
            else
            {
                lblHinweis.Text = "Diese Beta-Version war funktionsfähig bis zum " + MibelixProcs.ConvDate2String(Global.BetaAblaufDatum) + " und ist abgelaufen.";
                // Both labels turn dark red only in the expired branch.
                lblHinweis.Foreground = Brushes.DarkRed as Brush;
                lblVersion.Foreground = Brushes.DarkRed as Brush;
                lblFreischalt.Text = "Bitte wenden Sie sich an den Support, um eine neue Version zu erhalten oder prüfen Sie, ob " + sName + " inzwischen bereits offiziell verfügbar ist.";

            }



            // Test versions are the enum values of 10 and above. A lower value is replaced by the
            // user's old registration version, or by RegSpezial if that is also below 10, and the
            // change is saved at once.
            if ((int)mUser.TestVer < 10)
            {
                mUser.TestVer = mUser.OldRegVer;
                if ((int)mUser.TestVer < 10)
                {
                    mUser.TestVer = gardaRiaState.RegSpezial;
                }
                mComm.mLicFile.SaveUser(true, false);

            }

            // Enum.GetValues returns values in ascending order of their numbers, so the items are
            // added from lowest to highest.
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
            // If TestVer matches no listed value, the last and therefore highest entry is
            // selected. If no enum value is 10 or more, the list is empty, Count - 1 gives -1, and
            // nothing is selected.
            if (cboTestVer.SelectedIndex < 0)
            {
                cboTestVer.SelectedIndex = cboTestVer.Items.Count - 1;
            }

            // This replaces the version and expiry texts set above. FunctionText also returns,
            // through its out parameter, the state that contains the function.
            if (mbNotAvail)
            {
                gardaRiaState as1;
                lblVersion.Text = "Diese Funktion ist in der aktuell getesten Version nicht verfügbar:\n" + Global.FunctionText(mFunct, out as1);
                lblHinweis.Text = "Bitte wählen Sie ggf. eine höhere Test-Version: " + mUser.VersionName(as1);
            }
        }


        /// <summary>
        /// Builds the text as ProductVersion plus " vom " plus the assembly file's last write date.
        /// Any exception is turned into a "Fehler: " text, so Init does not fail here.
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

        /// <summary>
        /// Only closes the window. This window does not store the combo box choice anywhere.
        /// </summary>
        private void CmdOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
