/*
 * Window that shows a fixed German data-protection notice in the dialog colour set in the options.
 * A button closes it, and clicking the notice text opens the full privacy statement online.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Forms
{
	public partial class frmDatenschutz : Window
	{
		public frmDatenschutz()
		{
			InitializeComponent();
			// The background comes from the configured Dialog colour, so this window matches the
			// other dialogs.
			Background = MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Dialog);
			// Paragraphs are joined with pairs of CRLF, which leaves a blank line between them.
			txtDaten.Text =
			"Die MIBELIX AG, Musterweg 1, 12345 Musterstadt, Vorstand Max Mustermann, erhebt Ihre Daten zum Zweck der Vertragsdurchführung, zur Erfüllung ihrer vertraglichen und vorvertraglichen Pflichten." + 
			"\r\n\r\n" +
			"Die Datenerhebung und Datenverarbeitung ist für die Durchführung des Vertrags erforderlich, entsprechend DSGVO Artikel 6 Absatz 1 b. Eine Weitergabe der Daten an Dritte findet nicht statt. " +
			"Die Daten werden gelöscht, sobald sie für den Zweck ihrer Verarbeitung nicht mehr erforderlich sind, unter Beachtung der gesetzlichen Archivierungspflichten." + 
			"\r\n\r\n" +
			"Sie haben das Recht, der Verwendung Ihrer Daten jederzeit zu widersprechen. Zudem sind Sie berechtigt, Auskunft der bei uns über Sie gespeicherten Daten zu beantragen sowie bei " +
			"Unrichtigkeit der Daten die Berichtigung oder bei unzulässiger Datenspeicherung die Löschung der Daten zu fordern. Ihnen steht ein Beschwerderecht bei der Aufsichtsbehörde zu." +
			"\r\n\r\n" +
			"Für mehr Informationen lesen Sie bitte die Datenschutzerklärung der MIBELIX AG.";
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// The Preview event fires during tunnelling, before child elements handle the press, and
		/// the address is then passed to Process.Start.
		/// </summary>
		private void txtDatenschutz_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Process.Start("https://www.datenschutz.example/shop/datenschutz-2.html");
		}
	}
}
