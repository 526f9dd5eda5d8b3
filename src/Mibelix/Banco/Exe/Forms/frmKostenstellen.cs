/*
 * Manages cost centers. Toolbar keys call Neu, Edit, Loesche or Close. New and changed entries are
 * edited in a modal frmKostenstelleEdit owned by this form, and deletions run as SQL on User.Db.
 * After each confirmed change, Refresh reloads User.Kostenstellen from the database and redraws
 * the list. The constructor calls Refresh, which uses User.Kostenstellen without creating it, so
 * that object must exist before the form is opened. LadeKostenstellen creates it when it is
 * missing.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.DockControls;

namespace Mibelix.Banco.Exe.Forms
{
	/// <summary>
	/// Interaction logic for frmKostenstellen.xaml
	/// </summary>
	public partial class frmKostenstellen : MibelixFormBase
    {
        public frmKostenstellen()
        {
            InitializeComponent();
            tbUnten.Add("Neue Kostenstelle", "neu", "kat_neu");
            tbUnten.Add("Ändern", "edit");
            tbUnten.Add("Löschen", "delete");
            tbUnten.Add("Schließen", "close", "cancel");
            Refresh();
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "neu": Neu(); break;
                case "edit": Edit(); break;
                case "delete": Loesche(); break;
                case "close": Close(); break;
            }
        }

        /// <summary>
        /// Creates the shared cost-center collection if needed, then loads it. Refresh relies on it
        /// existing.
        /// </summary>
        public static void LadeKostenstellen()
        {
            if (User.Kostenstellen == null)
                User.Kostenstellen = new MibelixKostenstellen();

            User.Kostenstellen.Load();
        }

        private void Loesche()
        {
            KostenDaten kd;
            string s;

            // Only the single selected item is used. With nothing selected, Loesche, like Edit,
            // does nothing and shows no message.
            kd = lstKosten.SelectedItem as KostenDaten;
            if (kd != null)
            {
                if (MibelixOption.MsgBox("Möchten Sie die markierte Kostenstelle löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    s = "DELETE FROM Kostenstellen WHERE ID = " + kd.ID.ToString();
                    User.Db.Execute(s);

                    Refresh();
                }
            }
        }

        private void Edit()
        {
            KostenDaten kd;
            frmKostenstelleEdit f;

            kd = lstKosten.SelectedItem as KostenDaten;
            if (kd != null)
            {
                f = new frmKostenstelleEdit();
                f.EditModus = true;
                f.Kosten = kd;
                f.Owner = this;
                f.ShowDialog();

                // The list is reloaded only when the dialog reports a result, so cancelling leaves
                // it as it was.
                if (f.Result)
                    Refresh();
            }
        }

        private void Neu()
        {
            frmKostenstelleEdit f;

            f = new frmKostenstelleEdit();
            f.EditModus = false;
            f.Owner = this;
            f.ShowDialog();

            if (f.Result)
                Refresh();
        }

        private void Refresh()
        {
            User.Kostenstellen.Load();
            User.Kostenstellen.ZeigeListBox(lstKosten, false);
        }
    }
}
