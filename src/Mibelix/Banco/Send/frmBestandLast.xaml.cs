/*
 * Lists every answer segment of the first request in a grid, one row each, with booking date,
 * originator, purpose, amount and a yes/no revoked column. Picking a row marked 'nein' enables the
 * revoke button, which passes that row's answer number to MakeHKDSW, keeps its return value in
 * Result and closes the window.
 */
using System.Windows;
namespace Mibelix.Banco.Send
{
	using EvviDex;
    using DrateNia;
    using Grids;
	
	public partial class frmBestandLast : Window
	{
		/// <summary>
		/// Written for every answer whose Widerrufen value is not exactly 'J' and tested in
		/// grdDaten_GridClicked, so both uses must stay the same text.
		/// </summary>
		private const string TXT_NEIN = "nein";

		public bool Result = false;
		private const int COL_DAT = 0;
		private const int COL_NAM = 1;
		private const int COL_VWZ = 2;
		private const int COL_BET = 3;
		private const int COL_WID = 4;
		
		public frmBestandLast()
		{
            this.InitializeComponent();	// Fenster initialisieren
		} //frmBestandLast
		
        #region "Fensterereignisse"
		private void cmdCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		} //cmdCancel_Click
		
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			zeigeDaten();
		} //Window_Loaded
		
		private void cmdWider_Click(object sender, RoutedEventArgs e)
		{
			// Grid rows count from 0 and answers from 1, so row z holds answer z + 1 and selecting
			// the first row sends answer 1.
			Result = MakeHKDSW(grdDaten.Row + 1);
			Close();
		} //cmdWider_Click
        
		#endregion

		private void zeigeDaten()
		{
			string strTag;
			clsRequestDaten requestGV;
			clsSegment segAntw;

			// Grid initialisieren
			grdDaten.Init(Mibelix.Banco.Grids.MibelixGridBase.eModus.SendBestandLast);
			
			if (Global.Hb.Request[1].AntwortCount > 0)
			{
				for (int x = 1; x <= Global.Hb.Request[1].AntwortCount; x++)
				{
					int z = x - 1;
					grdDaten.Rows = x;

					// Antwortsegment holen
					requestGV = Global.Hb.Request[1];
					
					// A copy is passed because get_Antwort takes the number by ref and could
					// otherwise change the loop counter x.
					int nr = x;
					segAntw = requestGV.get_Antwort(ref nr);

					// Buchungstag
					grdDaten.SetText(z, COL_DAT, segAntw.get_Value("Buchungszeitpunkt", "Datum")); 

					// Auftraggeber
					grdDaten.SetText(z, COL_NAM, segAntw.get_Value("NameAuftraggeberEins", null));

					// Verwendungszweck
					grdDaten.SetText(z, COL_VWZ, segAntw.get_Value("Verwendungszweck", "Zeile"));

					// Buchungsbetrag
					grdDaten.SetText(z, COL_BET, segAntw.get_Value("Betrag", "Wert"));

					// Widerrufen
					if (segAntw.get_Value("Widerrufen", null)  == "J") grdDaten.SetText(z, COL_WID, "ja");
					else grdDaten.SetText(z, COL_WID, TXT_NEIN);
				} //for
			} //if

			grdDaten.SetItemSource(false); // im Grid selektierbar machen
		} //zeigeDaten
		
		private void grdDaten_GridClicked(int Row, int ID)
		{
			if (grdDaten.GetText(Row, COL_WID) == TXT_NEIN) cmdWider.IsEnabled = true;
			else cmdWider.IsEnabled = false;
		} //grdDaten_GridClicked
	}
}
