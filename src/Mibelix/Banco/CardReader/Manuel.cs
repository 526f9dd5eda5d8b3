/*
 * Lets the user pick a CT-API driver and port when detection found nothing. On leaving the page,
 * Plausi loads the driver, runs Global.TestCTAPIReader and frees the driver again. A reader that
 * answers is then saved as the HBCI standard reader with the CT-API protocol. A failed test keeps
 * the user on the page with the error text shown.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.CardReader
{
    /// <summary>
    /// Manuelle Einrichtung, wenn die Erkennung keinen Leser fand: CT-API-Treiber und Port wählen und prüfen.
    /// </summary>
    public class Manuel : MibelixWizardPage
    {
        private readonly TextBox txtDriver = new TextBox { Margin = new Thickness(5) };
        private readonly TextBox txtPort = new TextBox { Margin = new Thickness(5), Width = 40, Text = "1", HorizontalAlignment = HorizontalAlignment.Left };

        public Manuel()
        {
            Button btn = new Button { Content = "Treiber wählen...", Margin = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Left };
            btn.Click += (o, e) =>
            {
                // Only files matching ct*.dll are offered.
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog { Filter = "CT-API-Treiber (ct*.dll)|ct*.dll" };
                if (dlg.ShowDialog() == true)
                    txtDriver.Text = dlg.FileName;
            };
            StackPanel sp = new StackPanel();
            sp.Children.Add(new Label { Content = "Bitte wählen Sie den CT-API-Treiber Ihres Kartenlesers und den Port." });
            sp.Children.Add(txtDriver);
            sp.Children.Add(btn);
            sp.Children.Add(new Label { Content = "Port:" });
            sp.Children.Add(txtPort);
            Content = new Grid { Children = { sp } };
        }

        public override bool OnLoad()
        {
            // Prefilled with the driver of the saved standard reader, which the wizard window read
            // at start.
            txtDriver.Text = Global.gDriver;
            return true;
        }

        public override bool Plausi()
        {
            string sDriver = txtDriver.Text.Trim();
            // The test runs only if the driver loaded; either failure gives the same message.
            bool bOK = Alfctapi.LoadCTAPITreiber(sDriver) && Global.TestCTAPIReader();
            // The driver is freed whether or not the test passed.
            Alfctapi.FreeCTAPITreiber();
            Global.WriteLog("Manuel", sDriver, bOK ? "Test OK" : "Test fehlgeschlagen");
            if (!bOK)
            {
                MessageBox.Show("Mit diesem Treiber konnte kein Kartenleser angesprochen werden.\r\n" + MibelixError.GetErrortext(), "Kartenleser einrichten");
                return false;
            }
            // Must precede WriteSerializer, which stores UsePCSC from gProtokoll; here that is
            // false.
            Global.gProtokoll = Global.eProtokoll.ctapi;
            // IsHBCI true makes this reader replace the standard one. The port text is passed raw
            // and becomes 1 if not numeric.
            return Global.WriteSerializer(new clsLeser { Reader = Global.gReader, Driver = sDriver, Port = txtPort.Text.Trim(), IsHBCI = true, isStandard = true });
        }
    }
}
