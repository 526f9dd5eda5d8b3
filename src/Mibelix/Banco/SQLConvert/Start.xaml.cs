/*
 * First wizard page with no input to check. Plausi and OnLoad both return true, and its hyperlinks
 * open their target URI through Process.Start.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Db;
using System.Diagnostics;
using System.Windows.Navigation;

namespace Mibelix.Banco.SQLConvert
{
    /// <summary>
    /// Interaktionslogik für Start.xaml
    /// </summary>
    public partial class Start : MibelixWizardPage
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
            return true;
        }
        public override bool OnLoad()
        {
            return true;
        }

        /// <summary>
        /// Hands the link's URI to the operating system to open, for example in the default
        /// browser.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }

        private void CryptHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }
    }
}
