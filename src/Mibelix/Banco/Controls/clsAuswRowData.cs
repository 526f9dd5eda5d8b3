/*
 * A plain row of settable values, two integers and a string; the two-argument constructor fills ID
 * and BuchungsID and leaves ZusID at 0.
 */
namespace Mibelix.Banco.Controls
{
    public class clsAuswRowData
    {
        public clsAuswRowData() { }
        public clsAuswRowData(int iID, string sBuchungsID)
        {
            ID = iID;
            BuchungsID = sBuchungsID;
        }

        #region "Eigenschaften"

        public int ID { get; set; }
        public string BuchungsID { get; set; }
        public int ZusID { get; set; }

        #endregion
    }
}
