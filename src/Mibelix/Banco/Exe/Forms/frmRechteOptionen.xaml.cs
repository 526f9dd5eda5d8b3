/*
 * Dialog for two user-saving options. Loaded ticks the checkboxes from User.SaveBuch and
 * User.SaveSend. Ok writes the checkbox states back to User and stores them as text in the Daten
 * row of Typ 16. Any button closes the form, but only Ok saves.
 */
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmRechteOptionen: MibelixFormBase
    {
        public frmRechteOptionen()
        {
            InitializeComponent();

            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    FlagsSave();
                    break;
            }
            Close();
        }
        private void FlagsSave()
        {
            User.SaveBuch = chkSaveUserBuch.IsChecked.Value;
            User.SaveSend = chkSaveUserSend.IsChecked.Value;

            string tmp = "";

            RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + 16, User.Db);
            // If no Typ 16 row exists, a new one is added with an ID one above the last ID in
            // Daten.
            if (rs.EOF)
            {
                rs.AddNew();
                rs.SetLong("ID", clsDb.FindLastID("Daten") + 1);
                rs.SetLong("Typ", 16);
            }
            // For example, both ticked stores "UserBuch\tUserSend", only SaveSend stores
            // "UserSend", and neither ticked stores "".
            if (User.SaveBuch) tmp = "UserBuch\t";
            if (User.SaveSend) tmp += "UserSend";
            rs.SetValue("Daten", tmp);
            rs.Update();
            rs.Close();
        }

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            // These lines only ever tick a box, so a false flag leaves its checkbox as it was.
            if (User.SaveBuch) chkSaveUserBuch.IsChecked = true;
            if (User.SaveSend) chkSaveUserSend.IsChecked = true;
        }
    }
}
