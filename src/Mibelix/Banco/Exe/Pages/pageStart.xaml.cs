/*
 * Start page that tags itself as the Start page and loads the configured logo as its background
 * image; closing always returns true and the refresh, print and account-change hooks are empty.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Interaktionslogik für pageStart.xaml
    /// </summary>
    public partial class pageStart : MibelixPageBase
    {
        public pageStart()
        {
            InitializeComponent();
            Page = MibelixOption.mibelixPages.Start;
            try
            {
                // If the logo setting cannot be turned into a Uri or a bitmap, the exception is
                // swallowed and the page opens without a background image.
                imgBack.ImageSource = new BitmapImage(new Uri(MibelixOption.GetSetting(MibelixOption.mibelixSettings.readsettingsLogo)));
            }
            catch (Exception)
            {
            }
        }




        public override bool PageClosing()
        {
            // Returns true with no checks, so this page never vetoes closing.
            return true;
        }

        public override void Aktualisiere()
        {

        }

        public override void Drucken()
        {

        }

        public override void KontoChanged()
        {

        }

        public override void RefreshLayout()
        {

        }


    }
}
