/*
 * Wizard page that chooses how the archive is protected by password. Three radio buttons set
 * Global.gUsePassword to 1, 2 or 3, and only 3 enables the password fields. Plausi checks the two
 * fields only in that case and then copies the first field into Global.gPassword.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Archiv
{
    /// <summary>
    /// Interaktionslogik für Passwort.xaml
    /// </summary>
    public partial class Passwort : MibelixWizardPage
    {

        public Passwort()
        {
            InitializeComponent();
            
        }
        #region init 
        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }
        #endregion

        #region override methods
        public override bool OnLoad()
        {
            return true;

        }
        public override bool Plausi()
        {
            // Only mode 3 needs a password, and it must be non-empty and typed the same in both
            // fields.
            if (Global.gUsePassword > 2)
            {
                if (Pass1.Password.Length < 1)
                {
                    System.Windows.MessageBox.Show("bitte geben Sie ein Passwort ein!", "Passwort");
                    return false;
                }
                if (Pass1.Password != Pass2.Password)
                {
                    System.Windows.MessageBox.Show("Die beiden Passwörter stimmen nicht überein!", "Passwort");
                    return false;
                }
            }
             // Pass1 is copied in every mode, so in modes 1 and 2 gPassword takes whatever the
             // disabled field holds.
             Global.gPassword = Pass1.Password;
            return true;
        }
        public string GetPassword()
        {
            return Pass1.Password;
        }

        #endregion

        #region private methods
        #endregion

        #region events
        private void rbNoPassword_Checked(object sender, RoutedEventArgs e)
        {
            // Until Global.gfrm is set, the handler changes neither the panel nor the mode.
            if (Global.gfrm == null)
                return;

            spPassword.IsEnabled = false;
            Global.gUsePassword = 1;
        }

        private void rbOldPassword_Checked(object sender, RoutedEventArgs e)
        {
            if (Global.gfrm == null)
                return;
            spPassword.IsEnabled = false;
            Global.gUsePassword = 2;
        }

        private void rbNewPassword_Checked(object sender, RoutedEventArgs e)
        {
            if (Global.gfrm == null)
                return;
            spPassword.IsEnabled = true;
            Global.gUsePassword = 3;
        }

        #endregion

    }
}
