/*
 * Dialog that creates or renames a cost centre in the Kostenstellen table. The caller sets
 * EditModus, and Kosten when editing, before showing it; Window_Loaded then fills the text box or
 * sets the new-item title. Ok either updates the Name of the row with Kosten.ID, or checks the
 * name against User.Kostenstellen and inserts a row with the next ID and Parent 0. Result becomes
 * true only once the write completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmKostenstelleEdit : Window
    {
        /// <summary>
        /// In edit mode the row to rename is looked up by this object's ID.
        /// </summary>
        public KostenDaten Kosten = null;
        public Boolean EditModus = false;
        public Boolean Result = false;

        public frmKostenstelleEdit()
        {
            InitializeComponent();

            tbUnten.Add("Ok", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok": Ok_Click(); break;
                case "cancel": Close(); break;
            }
        }

        void Ok_Click()
        {
            try
            {
                RecordSet rs;
                if (EditModus)
                {
                    rs = new RecordSet("SELECT * FROM Kostenstellen WHERE ID = " + Kosten.ID.ToString(), User.Db);
                    // If no row has that ID, nothing is written, yet Result still becomes true.
                    if (!rs.EOF)
                    {
                        rs.SetValue("Name", txtKosten.Text);
                        rs.Update();
                    }
                }
                else
                {
                    // A duplicate name shows a message and returns, leaving the dialog open with
                    // Result false.
                    if (KostenstelleExistiert(txtKosten.Text))
                        return;

                    // This query is used only to open the table for AddNew.
                    rs = new RecordSet("SELECT * FROM Kostenstellen WHERE ID = 0", User.Db);
                    rs.AddNew();
                    // The new ID is one above the last one found; for example a last ID of 12
                    // gives 13.
                    Int32 id = clsDb.FindLastID("Kostenstellen") + 1;
                    rs.SetLong("ID", id);
                    rs.SetValue("Name", txtKosten.Text);
                    rs.SetLong("Parent", 0);
                    rs.Update();
                }
                rs.Close();

                Result = true;
                Close();
            }
            catch (Exception err)
            {
                // Any database error is shown in a message box and the dialog stays open.
                MessageBox.Show(err.Message, "KostenEdit Ok");
            }
        }

        private Boolean KostenstelleExistiert(String Name)
        {
            if (User.Kostenstellen.Exists(Name))
            {
                MibelixOption.MsgBox("Eine Kategorie mit diesem Namen existiert schon!");
                return true;
            }
            else
                return false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Makes Kosten non-null after loading, even when the caller set none.
            if (Kosten == null) Kosten = new KostenDaten();
            if (EditModus)
                txtKosten.Text = Kosten.Name;
            else
                Title = "Neue Kostenstelle anlegen";
            txtKosten.Focus();
        }
    }
}
