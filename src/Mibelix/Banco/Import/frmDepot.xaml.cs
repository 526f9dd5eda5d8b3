using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Interaction logic for frmDepot.xaml
    /// </summary>
    public partial class frmDepot : Window
    {
        #region Private members
        //------------------------------------------------------------------
        /// <summary>
        /// Vorbelegungsoption
        /// </summary>
        //------------------------------------------------------------------
        private int mOption = (int)MibelixOption.elleRa.Save;
        #endregion
        #region Publics
        /// <summary>
        /// The dialog starts with "add and save" preselected, matching both the IsChecked default
        /// in the markup and the initial value of mOption.
        /// </summary>
        public frmDepot()
        {
            InitializeComponent();

            // The serializer supplies the frame color; the toolbar takes the same background so
            // the bottom row blends into the window.
            MibelixSerializer serializer = (MibelixSerializer)MibelixOption.Serializer;
            this.Background = serializer.Colors.Farben.GetColor(BanCoColors.eColors.Rahmen);
            tbUnten.Background = this.Background;
            // The second argument of each button is the key passed to tbUnten_Click, so it must
            // match the case labels "ok" and "cancel".
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abrechen", "cancel");
        }
        /// <summary>
        /// Schreibt Label
        /// </summary>
        public string Label
		{
			set { lbl.Content = value; }
		}
        /// <summary>
        /// Schreibt/liest Option
        /// </summary>
        public int Option
        {
            get { return mOption; }
            set { mOption = value; }
        }
        #endregion
        #region Events
        //------------------------------------------------------------------
        /// <summary>
        /// Click-Event Toolbar
        /// Benutzer hat auf 'OK' oder 'Abbrechen' geklickt
        /// </summary>
        /// <param name="key">Info</param>
        //------------------------------------------------------------------
        private void tbUnten_Click(string key)
        {
            // Only "ok" sets DialogResult to true; "cancel" just closes, so ShowDialog returns
            // false and Option should be ignored by the caller.
            switch (key)
            {
                case "ok":
                    //Daten übernehmen
                    DialogResult = true;
                    break;
                case "cancel":
                    //Eingabemaske schließen
                    Close();
                    break;
            }
        }
        /// <summary>
        /// Erste Radiobutton selektiert
        /// </summary>
        /// <param name="sender">Objekt</param>
        /// <param name="e">Parameter</param>
        private void rbSave_Checked(object sender, RoutedEventArgs e)
        {
            // Checked fires only on selection, so mOption always follows the radio button last
            // chosen.
            mOption = (int)MibelixOption.elleRa.Save;
        }
        /// <summary>
        /// Zweite Radiobutton selektiert
        /// </summary>
        /// <param name="sender">Objekt</param>
        /// <param name="e">Parameter</param>
        private void rbDelSave_Checked(object sender, RoutedEventArgs e)
        {
            mOption = (int)MibelixOption.elleRa.DeleteSave;
        }
        #endregion
    }
}
