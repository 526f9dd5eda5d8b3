/*
 * Dialog for creating or editing a user's name, password and local-login flag. The caller fills
 * BenName, BenPwd and IsLocal before showing it, and the Loaded handler copies them into the
 * controls and fits the title and layout to the mode given to the constructor. On Ok the input is
 * checked and, if valid, written back to those fields. Cancel empties only BenName.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Mibelix.Banco.Controls;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmRechteNeu: MibelixFormBase
    {
        /// <summary>
        /// Neu gives the "new user" title. Edit and EditByUser give the edit title, and EditByUser
        /// also hides the local-login panel and locks the name box.
        /// </summary>
        public enum formModus { Neu, Edit, EditByUser }

        /// <summary>
        /// Set these before the form loads, because Loaded copies them into the controls. After a
        /// valid Ok they hold the entered values.
        /// </summary>
        public string BenName;
        public string BenPwd;
        public bool IsLocal;

        private formModus mModus;

        public frmRechteNeu(formModus modus)
        {
            InitializeComponent();
            mModus = modus;

            // The second argument is the key that tbUnten_Click switches on.
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    // If validation fails, the dialog stays open and the public fields keep their
                    // old values.
                    if (CheckDaten())
                    {
                        BenName = txtName.Text;
                        BenPwd = txtPwd.Password;
                        IsLocal = chkLogin.IsChecked.Value;
                        Close();
                    }
                    break;
                case "cancel":
                    // Only the name is cleared here, so BenPwd and IsLocal still hold whatever the
                    // caller passed in.
                    BenName = "";
                    Close();
                    break;
            }
        }
        private bool CheckDaten()
        {
            // The name is checked before the password, so if both are empty only the name message
            // appears and focus goes to the name box. A name of only spaces is not "" and passes.
            if (txtName.Text == "")
            {
                MibelixOption.MsgBox("Bitte geben Sie einen Namen ein");
                txtName.Focus();
                return false;
            }
            if (txtPwd.Password == "")
            {
                MibelixOption.MsgBox("Bitte geben Sie ein Passwort ein");
                txtPwd.Focus();
                return false;
            }
            return true;
        }

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            txtName.Text = BenName;
            txtPwd.Password = BenPwd;
            chkLogin.IsChecked = IsLocal;
            
            if (mModus == formModus.Neu)
            {
                this.Title = "Neuer Benutzer";
            }
            else
            {
                this.Title = "Benutzer bearbeiten";

                // Hiding spLokal and disabling txtName leaves only the password as editable input
                // in this mode.
                if (mModus == formModus.EditByUser)
                {
                    spLokal.Visibility = Visibility.Collapsed;
                    txtName.IsEnabled = false;
                    tbInfo.Text = "Sie können hier von Ihrem eigenen Benutzer mit eingeschränkten Rechten das Passwort ändern.";
                }
            }
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
             // Help text for the local-user option, shown when its info image is clicked.
             MessageBox.Show("Ist diese Option aktiviert, wird der Benutzer auf diesem PC im Anmelde-Fenster in der Liste der Benutzer angezeigt und kann auf diesem PC verwendet werden" + Environment.NewLine + "Soll die Nutzung auf einem anderen PC erfolgen, fügen Sie bitte den neuen Benutzer auf dem gewünschten PC im Anmeldefenster hinzu (über 'Neuer Benutzer') oder aktivieren Sie an diesem PC in der Rechte-Verwaltung die Option 'Lokaler Benutzer'.", "Lokaler Benutzer");
        }
    }
}
