/*
 * Shows a fixed German privacy notice in a window. The constructor applies the configured
 * background colour and fills the text box. The close handler dismisses the window. A left mouse
 * press on the notice text hands a web address to the operating system to open.
 */
using System.Windows.Input;
using System.Windows;
using System.Diagnostics;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmDatenschutz.xaml
    /// </summary>
    public partial class frmDatenschutz : Window
    {
        #region Sonstiges
        public frmDatenschutz()
        {
            InitializeComponent();
            // The colour is read from the shared option serializer, so the window follows the
            // user's configured colour scheme.
            Background = MibelixOption.Serializer.Colors.Farben.GetColor(Mibelix.Banco.Serialize.BanCoColors.eColors.WindowBackground);
            // Paragraphs are joined with blank lines (\r\n\r\n), so the text box shows them as
            // separate blocks.
            txtDaten.Text = "Die MIBELIX AG, Musterweg 1, 12345 Musterstadt, Vorstand Max Beispiel, erhebt Ihre Daten zum Zweck der Vertragsdurchführung, zur Erfüllung ihrer vertraglichen und vorvertraglichen Pflichten.\r\n\r\n"
                 + "Die Datenerhebung und Datenverarbeitung ist für die Durchführung des Vertrags erforderlich, entsprechend DSGVO Artikel 6 Absatz 1 b. Eine Weitergabe der Daten an Dritte findet nicht statt. "
                 + "Die Daten werden gelöscht, sobald sie für den Zweck ihrer Verarbeitung nicht mehr erforderlich sind, unter Beachtung der gesetzlichen Archivierungspflichten.\r\n\r\n"
                 + "Sie haben das Recht, der Verwendung Ihrer Daten jederzeit zu widersprechen. Zudem sind Sie berechtigt, Auskunft der bei uns über Sie gespeicherten Daten zu beantragen sowie bei "
                 + "Unrichtigkeit der Daten die Berichtigung oder bei unzulässiger Datenspeicherung die Löschung der Daten zu fordern. Ihnen steht ein Beschwerderecht bei der Aufsichtsbehörde zu.\r\n\r\n"
                 +"Für mehr Informationen lesen Sie bitte die Datenschutzerklärung der MIBELIX AG.";
        }
        #endregion





        #region eigene Methoden
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Fenster schließen
            Close();
        }
        private void txtDatenschutz_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Preview events tunnel and fire before the control's own handling, so the page opens
            // on the press rather than on the release.
            Process.Start("https://www.anbieter.example/shop/datenschutz-2.html");
        }
        #endregion
    }
}
