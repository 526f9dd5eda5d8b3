/*
 * Dialog where the user either types an offline code, which the caller reads afterwards through
 * Result, or asks for one. If the user picks the request option and confirms the warning, the
 * dialog writes a support mail text with the user's name, e-mail and a checksum from LicFile, then
 * opens that file. OK closes the window in every case.
 */
using Mibelix.Banco;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Diagnostics;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Interaction logic for frmOffline.xaml
    /// </summary>
    public partial class frmOffline : Window
    {
        public string Result
        {
            get
            {
                return txtCode.Text;
            }
        }

        UserDaten mUser = null;

        public frmOffline(UserDaten user)
        {
            mUser = user;
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (optAnfordern.IsChecked.Value)
            {
                // No is the default button, so pressing Enter does not send a request.
                if (MessageBox.Show("Bitte fordern Sie einen Offline-Code nur an, wenn Sie dazu vom Support aufgefordert werden!\nAlle anderen E-Mails mit Offline-Codes werden nicht bearbeitet und gelöscht!\n\nWurden Sie aufgefordert einen Offline-Code an den Support zu schicken?", "Offline-Code anfordern", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    GetOfflineCode();
                }
            }

            // This line is reached for both options and after a declined warning, so OK always
            // closes the window.
            Close();
        }
        private void GetOfflineCode()
        {
            // The setting is joined directly to the file name, so it must end with a directory
            // separator.
            string sMail = Mibelix.Banco.Option.MibelixOption.GetSetting(Mibelix.Banco.Option.MibelixOption.mibelixSettings.strConfigFile) + "BanCoEMail.txt";

            // An earlier mail file is removed first, so only the current user data ends up in the
            // file.
            if (File.Exists(sMail)) File.Delete(sMail);

            using (StreamWriter sw = File.CreateText(sMail))
            {
                sw.WriteLine("AN: support@vendor.example");
                sw.WriteLine("");
                sw.WriteLine("");
                sw.WriteLine("Betreff: Offline-Key");
                sw.WriteLine("");
                sw.WriteLine("Hallo MIBELIX-BanCo-Team,");
                sw.WriteLine("");
                sw.WriteLine("hier meine Daten für den Offline-Key:");
                sw.WriteLine("");
                sw.WriteLine("Anrede  : " + mUser.Anrede);
                sw.WriteLine("Vorname : " + mUser.Vorname);
                sw.WriteLine("Nachname: " + mUser.Nachname);
                sw.WriteLine("E-Mail  : " + mUser.EMail);
                sw.WriteLine("Version : " + 8);
                // The checksum is computed by LicFile from the user's e-mail address.
                sw.WriteLine("Checksum: " + LicFile.GetSysCheckSum(mUser.EMail));
                sw.WriteLine("");
                sw.WriteLine("");
                sw.WriteLine("Anmerkungen für den Support:");
                sw.WriteLine("");
                sw.WriteLine("");
                sw.WriteLine("");
                sw.WriteLine("");

            }
            // The file path is handed to Process.Start so the written text opens for the user to
            // send.
            Process.Start(sMail);

        }

        private void txtCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing a code switches the option to code entry, so OK does not start a request.
            optCode.IsChecked = true;

        }
    }
}
