/*
 * Shows a header bar whose background colour and title come from MibelixOption for the assigned
 * page. Titel reads or overrides the displayed text directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Option;
using System.Windows.Navigation;

namespace Mibelix.Banco.DockControls
{
    public partial class MibelixMainHeader : UserControl
    {
        /// <summary>
        /// The colour and title are applied only when Page is assigned, not for this default.
        /// </summary>
        MibelixOption.mibelixPages mPage = MibelixOption.mibelixPages.aABGL;
        public MibelixMainHeader()
        {
            InitializeComponent();
        }

        public MibelixOption.mibelixPages Page
        {
            get { return mPage; }
            set
            {
                mPage = value;
                // Both the colour and the title are looked up from the new page value.
                bdMain.Background = MibelixOption.GetPageColor(value);
                tbTitel.Text = MibelixOption.GetPageTitle(value);
            }
        }
        public String Titel
        {
            get { return tbTitel.Text; }
            // Setting Titel after Page replaces the page's title text, and assigning Page again
            // restores it.
            set { tbTitel.Text = value; }
        }

        private void lnkUebersicht_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
        }
    }
}
