/*
 * Hosts a two-page wizard window for layout and table options, taking a snapshot of the current
 * layout when it is built so that cancelling can restore it. The close button sets Result to false
 * and reapplies the snapshot. The forward button sets Result to true, lets each page save its
 * options and then writes them out. Both paths end in CloseAll.
 */
namespace Mibelix.Banco.Exe.Layout
{
    using System;
    using System.Windows;
    using Mibelix.Banco.Option;
    using Mibelix.Banco.Wizard;

    /// <summary>
    /// Interaction logic for LayoutWizard.xaml
    /// </summary>
    public partial class LayoutWizard : Window
    {
        /// <summary>
        /// Layout read from MibelixOption.Setting before any page can change it; SetLayout receives
        /// it again on cancel.
        /// </summary>
        string mOldLayout;

        Allgemein tabAll;
        Tabellen tabTab;

        public LayoutWizard()
        {
            this.InitializeComponent();
            this.mOldLayout = MibelixOption.Setting.Layout;
            this.tabAll = new Allgemein();
            this.tabTab = new Tabellen();
            this.wiz.AddPage("Layout", this.tabAll);
            this.wiz.AddPage("Tabellen", this.tabTab);
        }

        public bool Result { get; set; }

        private void wiz_BtnCloseClicked(object sender, EventArgs e)
        {
            this.Result = false;
            MibelixOption.Serializer.SetLayout(this.mOldLayout);
            this.CloseAll();
        }

        private void wiz_BtnForwardClicked(object sender, EventArgs e)
        {
            this.Result = true;
            this.SaveOptions();
            MibelixOption.Serializer.Write();
            this.CloseAll();
        }

        public void ShowPage(string TabName)
        {
            this.wiz.ShowPage(TabName);
        }

        /// <summary>
        /// Closes the wizard pages, then the two page objects, then the window. It nulls both page
        /// fields, so SaveOptions must run before it, as the forward handler does.
        /// </summary>
        private void CloseAll()
        {
            this.wiz.CloseAllPages();
            this.tabAll.Close();
            this.tabAll = null;
            this.tabTab.Close();
            this.tabTab = null;
            this.Close();
        }

        private void SaveOptions()
        {
            this.tabAll.SaveOptions();
            this.tabTab.SaveOptions();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
