/*
 * Plain data holder: two flags with their date strings and a gardaRiaDSG mode, with no logic.
 */
namespace Mibelix.Banco.Comm
{
	public class clsDSG
	{
		public bool Eigene = false;
		public bool Auftrag = false;
		public gardaRiaDSG DSG_Modus;
		public string EigeneDatum;
		public string AuftragDatum;

		public clsDSG()
		{
		}
	}
}
