/*
 * Lets the user choose whether payment recipients are stored, backed by the persistent EmpfSave
 * flag. On load the flag preselects the always or never option, and SaveThisEmpf answers for the
 * current payment. The close button can write the flag back before it raises PopupClose.
 */
using Mibelix.Banco.Option;
using System.Windows;
using System.Windows.Controls;


namespace Mibelix.Banco.WpfControls
{
    public partial class EmpfSaveOptions : UserControl
    {
        public delegate void PopCloseDelegate();

        /// <summary>
        /// Read only in the Loaded handler, so it must be set before the control loads; when true
        /// it hides both one-time options.
        /// </summary>
        public bool IsVerwaltung = false;

        public event PopCloseDelegate PopupClose;

        public EmpfSaveOptions()
        {
            InitializeComponent();
        }


        public bool SaveOnClose { get; set; }


        /// <summary>
        /// true, falls für diese Zahlung / Ermächtigung die Empfänger gespeichert werden sollen
        /// </summary>
        public bool SaveThisEmpf
        {
            get
            {
                if (optEmpfOnce.IsChecked.Value || optEmpfAlwa.IsChecked.Value)
                    return true;
                else
                    return false;
            }
        }

        public void SaveOptions()
        {
            // The flag is stored as true when either the always option or optEmpfOnceNot is
            // checked, and false for the other two options.
            bool bEmpfSave = optEmpfAlwa.IsChecked.Value || optEmpfOnceNot.IsChecked.Value;

            // mibelixFlags:ID84 - EmpfSave 
            MibelixOption.SetFlag(MibelixOption.mibelixFlags.EmpfSave, bEmpfSave);
        }

        private void cmdPopClose_Click(object sender, RoutedEventArgs e)
        {
            if (SaveOnClose) SaveOptions();

            // PopupClose is raised whether or not the options were saved.
            if (PopupClose != null) PopupClose();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the two permanent options are ever preselected from the flag.
            if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.EmpfSave))
                 optEmpfAlwa.IsChecked = true;
            else
                optEmpfNeve.IsChecked = true;

            if (IsVerwaltung)
            {
                optEmpfOnceNot.Visibility = Visibility.Hidden;
                optEmpfOnce.Visibility = Visibility.Hidden;

                hdrTop.Padding = new Thickness(10, 25, 10, 25);
                optEmpfNeve.Margin = new Thickness(4, 10, 4, 10);
            }
        }
    }
}
