/*
 * Parses one entry of the scraper's bank list into fields. Add splits the entry at '+' into BLZ,
 * bank name, GVs, an optional field list and an optional comment, and hands the field list to
 * ParseFields. ParseFields fills mFields and BankIcon, and Field and FieldName then read mFields
 * by index.
 */
namespace Mibelix.Banco.Scraping
{
    /// <summary>
    /// Ein von Screenscraping unterstütztes Konto
    /// </summary>
    public class clsSscKonto
    {
        #region Fields

        public string BLZ;
        public string Bankname;
        public string GVs;
        public string Kommentar;
        public string BankIcon;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Entries with fewer than three '+' parts are ignored and leave every field null;
        /// "12345678:1+Testbank+GV1" gives BLZ "12345678", Bankname "Testbank" and GVs "GV1".
        /// </summary>
        public void Add(string data)
        {
            string[] flds = data.Split('+');

            if (flds.Length > 2)
            {
                // Only the text before the first ':' of the first part is kept as BLZ.
                string[] flds2 = flds[0].Split(':');
                this.BLZ = flds2[0];
                this.Bankname = flds[1];
                this.GVs = flds[2];
                if (flds.Length > 3)
                    this.ParseFields(flds[3]);
                if (flds.Length > 4)
                    this.Kommentar = flds[4];
            }
        }

        #endregion Methods

        #region Properties

        public int FieldCount
        {
            get
            {
                return this.mFields.Count;
            }
        }

        #endregion Properties

        #region Methods

        public string Field(int Index)
        {
            // An index outside 0..FieldCount-1 returns "" instead of throwing; with two fields,
            // Field(2) is "".
            if (Index >= 0 & Index < this.mFields.Count)
                return this.mFields[Index].Field;
            return "";
        }

        public string FieldName(int Index)
        {
            if (Index >= 0 & Index < this.mFields.Count)
                return this.mFields[Index].Name;
            else
                return "";
        }

        /// <summary>
        /// Appends to mFields, so calling it twice adds the fields twice. Each '#' piece needs a
        /// ':' because field[1] is read without a check, and a "bankicon" piece sets BankIcon
        /// instead of adding a field.
        /// </summary>
        public void ParseFields(string Fld)
        {
            string[] strSup = Fld.Split('#');

            for (int i = 0; i < strSup.Length; i++)
            {
                string[] field = strSup[i].Split(':');
                if (field[0] == "bankicon")
                {
                    this.BankIcon = field[1];
                }
                else
                {
                    clsField fld = new clsField()
                    {
                        Field = field[0],
                        Name = field[1]
                    };
                    this.mFields.Add(fld);
                    fld = null;
                }
            }
        }

        #endregion Methods

        #region MyProperty

        private System.Collections.Generic.List<clsField> mFields = new System.Collections.Generic.List<clsField>();

        #endregion
    }

    internal class clsField
    {
        #region Fields

        public string Field;
        public string Name;

        #endregion Fields
    }
}
