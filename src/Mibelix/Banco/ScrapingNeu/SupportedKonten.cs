/*
 * Keeps the list of banks that can be scraped. Each bank is a clsSscKonto holding its bank code,
 * name, GVs, comment, icon and the input fields its login needs. Entries arrive either one by one
 * through clsSupportedKonten.Add, or in a single string that ParseKonten splits on "|" and
 * clsSscKonto.Add splits on "+".
 */
using Mibelix.WebScraping;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Mibelix.Banco.ScrapingNeu
{
    public class clsSscKonto
    {
        public string BLZ;
        public string Bankname;
        public string GVs;
        public string Kommentar;

        public string BankIcon;

        /// <summary>
        /// Ordered list of fields; Field and FieldName read it by index.
        /// </summary>
        List<clsField> mFields = new List<clsField>();

        /// <summary>
        /// Expects "code:rest+name+GVs", optionally followed by "+fields" and "+comment". With
        /// fewer than three "+" parts nothing is set at all. Only the text before the first ":" of
        /// the first part becomes BLZ.
        /// </summary>
        public void Add(string data)
        {
            string[] parts = data.Split('+');
            if (parts.Length > 2)
            {
                // BLZ:Bankname
                string[] daten = parts[0].Split(':');

                BLZ = daten[0];
                Bankname = parts[1];

                GVs = parts[2];

                // 09.08.14: BankIcon können jetzt beim Schritt addDetails mitgeliefert werden
                if (parts.Length > 3) ParseFields(parts[3]);
                if (parts.Length > 4) Kommentar = parts[4];
            }
        }

        public void AddField(string fieldName, string bezeichnung)
        {
            clsField field = new clsField();
            field.Field = fieldName;
            field.Name = bezeichnung;

            mFields.Add(field);
            field = null;
        }

        public int FieldCount
        {
            get
            {
                return mFields.Count;
            }
        }

        /// <summary>
        /// An out-of-range index gives "" instead of throwing, which FieldName does as well.
        /// </summary>
        public string Field(int Index)
        {
            if ((Index >= 0) && (Index < mFields.Count)) return mFields[Index].Field;
            else
                return "";
        }

        public string FieldName(int Index)
        {
            if ((Index >= 0) && (Index < mFields.Count)) return mFields[Index].Name;
            else return "";
        }

        /// <summary>
        /// Splits "key:label#key:label". The key "bankicon" sets BankIcon instead of adding a
        /// field. Every part needs a ":" because arrField[1] is read unconditionally, so a part
        /// without one, including an empty Fld, throws. Only the text up to a second ":" is kept as
        /// the label.
        /// </summary>
        public void ParseFields(string Fld)
        {

            string[] arrParts = Fld.Split('#');

            foreach (string Part in arrParts)
            {
                string[] arrField = Part.Split(':');

                if (arrField[0] == "bankicon")
                {
                    BankIcon = arrField[1];
                }
                else
                {
                    clsField field = new clsField();
                    field.Field = arrField[0];
                    field.Name = arrField[1];
                    mFields.Add(field);
                    field = null;
                }
            }

        }
    }

    /// <summary>
    /// Pairs a field key with its label text.
    /// </summary>
    class clsField
    {
        public string Field;
        public string Name;
    }

    public class clsSupportedKonten
    {
        List<clsSscKonto> mCol = new List<clsSscKonto>();

        public void Add(clsSscKonto konto)
        {
            mCol.Add(konto);
        }

        public void ParseKonten(string sup)
        {
            string[] sscKonten = sup.Split('|');

            for (int i = 0; i < sscKonten.Length; i++)
            {
                // Entries of ten characters or fewer are skipped, including the empty string that
                // an empty input produces.
                if (sscKonten[i].Length > 10)
                {
                    clsSscKonto konto = new clsSscKonto();

                    konto.Add(sscKonten[i]);

                    mCol.Add(konto);
                    konto = null;
                }
            }
        }

        public void Clear()
        {
            mCol.Clear();
        }

        public int Count
        {
            get { return mCol.Count; }
        }

        /// <summary>
        /// Returns the live internal list, so any change made by the caller changes this
        /// collection.
        /// </summary>
        public List<clsSscKonto> Items
        {
            get { return mCol; }
        }
    }
}
