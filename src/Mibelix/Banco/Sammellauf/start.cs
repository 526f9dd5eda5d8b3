/*
 * Is the first wizard page, where the user names the run, picks a group and a date, and sets the
 * repeat flag. In modSammel the name comes from the caller and is locked. Because the Option page
 * is not added in that mode, this page's Plausi starts clsLauf.DoSammellauf itself.
 */
using System;
using System.Linq;
using Mibelix.Banco.Db;
using Mibelix.Banco.Wizard;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Controls;
namespace Mibelix.Banco.Sammellauf
{
    public partial class Start : Mibelix.Banco.Wizard.MibelixWizardPage
    {
        public Start()
        {
            InitializeComponent();
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool Plausi()
        {
            if(Global.gModus == Global.eModus.modSammel)
            {
                return(clsLauf.DoSammellauf());
            }
            else
            {
                // Outside modSammel the only check is a non-blank name.
                if (txtName.Text.Trim() == "")
                {
                    System.Windows.MessageBox.Show("Bitte geben Sie den Namen des Sammelauftrags ein", "Sammelauftrag erstellen");
                    return (false);
                }
                else
                {
                    return (true);
                }
            }
        }

        public override bool OnLoad()
        {
            return true;
        }

        /// <summary>
        /// The entry "alle Gruppen" with Tag -1 comes first and is preselected. It is followed by
        /// one entry per row of Gruppen with Typ -1, each tagged with its ID.
        /// </summary>
        public void FillGroups()
        {
            ComboBoxItem cbItem = new ComboBoxItem();
            cbItem.Tag = -1;
            cbItem.Content = "alle Gruppen";

            cboGroup.Items.Add(cbItem);

            RecordSet rs = new RecordSet("Select * from Gruppen where Typ = -1", Global.gDB);

            rs.MoveFirst();
            while (!rs.EOF)
            {
                cbItem = new ComboBoxItem();
                cbItem.Tag = rs.GetLong("ID");
                cbItem.Content = rs.GetValue("Name");
                cboGroup.Items.Add(cbItem);
                rs.MoveNext();
            }
            rs.Close();

            cboGroup.SelectedIndex = 0;
        }

        public void SetDate()
        {
            // Preselects the date the calendar is currently showing.
            dt.SelectedDate = dt.DisplayDate;
        }

        public void SetSammelName()
        {
            if (Global.gModus == Global.eModus.modSammel)
            {
                txtName.Text = Global.gSammelName;
                txtName.IsEnabled = false;
            }
            else
            {
                // A new run gets a default name from the current date, "Sammellauf_" followed by
                // the ConvDate2Hbci form of now.
                txtName.Text = "Sammellauf_" + MibelixProcs.ConvDate2Hbci(DateTime.Now);
            }
        }

        private void chkRepeat_Click(object sender, RoutedEventArgs e)
        {
            // The repeat choice is kept in Global.bWiederholen.
            Global.bWiederholen = chkRepeat.IsChecked.Value;
        }



    }
}
