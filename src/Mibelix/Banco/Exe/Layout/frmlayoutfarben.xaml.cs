/*
 * Modal dialog that hosts the tabFarben colour page in a one-page wizard. It remembers the layout
 * that was active when it opened and reports through Result whether the user accepted. Close
 * restores that layout in the serializer. Forward stores the page's colours and writes the
 * serializer. Both paths end in CloseAll, which returns control to the caller's ShowDialog.
 */
using Mibelix.Banco.Wizard;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Layout
{
    /// <summary>
    /// Interaktionslogik für LayoutFarben.xaml
    /// </summary>
    public partial class LayoutFarben : Window
    {
        string mOldLayout;
        tabFarben tabFarben;

        public LayoutFarben()
        {
            InitializeComponent();
            // Read before any page exists, so cancelling can switch back to the layout that was
            // active before editing.
            this.mOldLayout = Option.MibelixOption.Setting.Layout;
            this.tabFarben = new tabFarben();
            this.wiz.AddPage("Farben anpassen", this.tabFarben, ""); 
        }

        /// <summary>
        /// True only after Forward was clicked; the caller checks it after ShowDialog returns.
        /// </summary>
        public bool Result { get; set; }

        private void wiz_BtnCloseClicked(object sender, EventArgs e)
        {
            this.Result = false;
            // Reloads the previous layout, which throws away colour changes already applied to the
            // serializer.
            Option.MibelixOption.Serializer.SetLayout(this.mOldLayout);
            CloseAll();
        }

        private void wiz_BtnForwardClicked(object sender, EventArgs e)
        {
            this.Result = true;
            // The page copies its picker values into the serializer first, so Write stores the
            // edited colours.
            SaveOptions();
            Option.MibelixOption.Serializer.Write();
            CloseAll();
        }

        public void ShowPage(string TabName)
        {

            this.wiz.ShowPage(TabName);

        }

        private void CloseAll()
        {
            this.wiz.CloseAllPages();
            // The page is closed separately after the wizard pages.
            this.tabFarben.Close();
            this.Close();
        }

        private void SaveOptions()
        {
            this.tabFarben.SaveOptions();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

    }
}
