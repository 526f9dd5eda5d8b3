/*
 * Lists the TAN media reported in the first request's answers. In the mode flagged by
 * clsHbciAdmin.bTABName, the user picks one medium and its name goes to clsHbciAdmin.sTABName.
 * Loading fills the grid through zeigeDaten; if that mode has exactly one medium, its name is
 * taken at once and the window closes. Row clicks enable the sync button for generator rows and
 * the use button for rows with a name. Sync stores the row's card number and the order code HKTSY
 * in clsHbciAdmin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace Mibelix.Banco.Send
{
	using EvviDex;
	using RenneDor;
    using DrateNia;
	using Db;
	using Option;
	
	public partial class frmTANMedien : Window
	{
		/// <summary>
		/// Written as the class label for class G and tested in grdDaten_GridClicked. zeigeDaten
		/// writes columns by literal indexes 0 to 3, which match the constants below.
		/// </summary>
		private const string TXT_GEN = "Generator";
		private const int COL_KLS = 0;
		private const int COL_KNR = 1;
		private const int COL_STA = 2;
		private const int COL_BEZ = 3;
		
		public frmTANMedien()
		{
            this.InitializeComponent();	// Fenster initialisieren
		} //frmTANMedien
		
		private void cmdClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		} //cmdClose_Click
		
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				zeigeDaten();
				if (clsHbciAdmin.bTABName)
				{
					// zeigeDaten already selected row 0, so UseTabname takes this single medium
					// without any click.
					if (grdDaten.Rows == 1)
					{
						UseTabname();
						Close();
					}
					else
					{
						cmdSync.Visibility = Visibility.Collapsed;
						cmdClose.Visibility = Visibility.Collapsed;
						tbInfo.Text = "Bitte wählen Sie das TAN-Medium, das Sie verwenden möchten und klicken Sie dann auf 'Verwenden'";
					} //if
				} //if
			}
			catch (Exception excl)
			{
				MessageBox.Show(excl.ToString(),"frmTANMedien_Loaded");
			} //try
		} //Window_Loaded
		
		private void cmdSync_Click(object sender, RoutedEventArgs e)
		{
			// TAN-Generator synchrinisieren
			int selrow = grdDaten.Row;

			// Kartennr holen
			clsHbciAdmin.TSYCardNr = grdDaten.GetText(selrow, COL_KNR);
			// An empty card number only shows a message and leaves AdminGV as it was; the window
			// stays open in both cases.
			if (clsHbciAdmin.TSYCardNr == "") MibelixOption.MsgBox("Kartennummer fehlt");
			else
			{
				// alles OK
				clsHbciAdmin.AdminGV = "HKTSY";
			} //if
		} //cmdSync_Click
		
		/// <summary>
		/// Fills one grid row per medium across all answers of Request[1]. The medium class and
		/// the other fields are read from answer dx at index n1.
		/// </summary>
		private void zeigeDaten()
		{
			int row = 0;
			string strTyp, strStatus;
			clsRequestDaten request = Global.Hb.Request[1];
			clsSegment segment;
			int n = 1;

			// Antwortdaten holen
			segment = request.get_Antwort(ref n);

			grdDaten.Init(Mibelix.Banco.Grids.MibelixGridBase.eModus.SendTANMedien); // Grid initialisieren
			
			if (request.AntwortCount > 0)
			{
                // Read from answer 1 only; any value other than 0, 1 or 2 leaves tbInfo unchanged.
                string mLSArt = segment.get_Value("TANEinsatzoption", null);
                switch (mLSArt)
				{
                    case "0":
						tbInfo.Text = "Sie können alle aktiven Medien parallel nutzen";
						break;
			
					case "1":
						tbInfo.Text = "Sie können jeweils nur ein aktives Medium parallel nutzen";
						break;
			
					case "2":
						tbInfo.Text = "Sie können eine TAN-Liste und ein Mobiltelefon oder einen TANGenerator parallel nutzen";
						break;
			
				} //switch
				for (int dx = 1; dx <= request.AntwortCount; dx++)
				{
					int n1 = 0;
					// At most 20 list entries are read per answer, and the first entry with an
					// empty class ends that answer.
					while (n1 < 20)
					{
						// TAN-Medium-Klasse
							n = dx;
							// n is reset to dx before each call because get_Antwort takes it by
							// ref.
							segment = request.get_Antwort(ref n);
							strTyp = segment.get_ValueMulti("TANMediumListe", "TANMediumKlasse", n1, 0);
							if (string.IsNullOrEmpty(strTyp)) break;
							
							// Zeile füllen
							grdDaten.Rows = row + 1;
							
							// Daten aktuelle Antwort
							n = dx;
							segment = request.get_Antwort(ref n);
							
							// Bezeichnung
							switch (strTyp)
							{
								case "G":
									// Kartennummer
									grdDaten.SetText(row, 1, segment.get_ValueMulti("TANMediumListe", 
                                                                                    "Kartennummer", n1, 0).Trim());
									strTyp = TXT_GEN;
									break;
							
								case "L":
									// TANListennr bei TANListe
									grdDaten.SetText(row, 1, segment.get_ValueMulti("TANMediumListe", 
                                                                                    "TANListennr", n1, 0).ToString());
									strTyp = "Liste";
									break;
							
								case "M":
									// verschlüsselte Mobilnr bei Mobile-TAN
									grdDaten.SetText(row, 1, segment.get_ValueMulti("TANMediumListe", 
                                                        "MobiltelefonnummerVerschleiert", n1, 0).Trim());
									strTyp = "mobileTAN";
									break;
                            }
							// Classes G, L and M now hold display text. Any other class code is
							// shown as received, and column 1 is not written for it.
							grdDaten.SetText(row, 0, strTyp);
							
						// Medien-Bezeichnung
							string strMedName = segment.get_ValueMulti("TANMediumListe", "TANMediumBez", n1, 0);
							grdDaten.SetText(row, 3, strMedName);
							
						// Status
							strStatus = segment.get_ValueMulti("TANMediumListe", "Status", n1, 0);
							// Status codes 1 to 4 get labels; any other value is shown unchanged.
							switch (strStatus)
							{
								case "1":
									strStatus = "Aktiv";
									break;
							
								case "2":
									strStatus = "Verfügbar";
									break;
								case "3":
									strStatus = "Aktiv Folgekarte";
									break;
								case "4":
									strStatus = "Verfügbar Folgekarte";
									break;
							} //switch
							grdDaten.SetText(row, 2, strStatus);
						
						n1 = 1 + n1;
						// row keeps counting across answers, so two media in answer 1 and one in
						// answer 2 fill rows 0, 1 and 2.
						row = 1 + row;
					}
				} //for

				grdDaten.SetItemSource(false); // im Grid selektierbar machen
				grdDaten.Row = 0;				// in 1. Zeile gehen
			} //if
		} //zeigeDaten
		
		private void cmdUse_Click(object sender, RoutedEventArgs e)
		{
			UseTabname();
			Close();
		} //cmdUse_Click
		
		private void grdDaten_GridClicked(int Row, int ID)
		{
			if (grdDaten.GetText(Row, COL_KLS) == TXT_GEN) cmdSync.IsEnabled = true;
			else cmdSync.IsEnabled = false;

			if (clsHbciAdmin.bTABName)
			{
				if (grdDaten.GetText(Row, COL_BEZ) != "") cmdUse.IsEnabled = true;
				else cmdUse.IsEnabled = false;
			} //if
		} //grdDaten_GridClicked
		
		/// <summary>
		/// Does nothing outside that mode, when there are no rows, or when the selection is below
		/// 0; sTABName then keeps its previous value.
		/// </summary>
		private void UseTabname()
		{
			if (clsHbciAdmin.bTABName)
			{
				if (grdDaten.Rows > 0)
				{
					int selrow = grdDaten.Row;
					if (!((selrow < 0))) 
					{
						clsHbciAdmin.sTABName = grdDaten.GetText(selrow, COL_BEZ);
					} //if
				} //if
			} //if
		}
	}
}
