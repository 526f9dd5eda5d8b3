/*
 * Holds one record as public fields with no logic of its own.
 */
using System;

namespace Mibelix.Banco.Exe
{
    public class UmsVorData
    {
        /// <summary>
        /// Until assigned, this field is Auftrag, the enum's zero value.
        /// </summary>
        public etyp Typ;
        public int ID;
        /// <summary>
        /// The numeric and text amounts are separate fields, and nothing here keeps them in step.
        /// </summary>
        public double BetragWert;
        public string Betrag;
        public String Name;
        public String Datum;
        public String Vwz;
        public double Saldo;
        public String Kontonummer;
        public String TypString;
        /// <summary>Kategorie</summary>
        public String Kategorie;
        public String Waehrung;
        public enum etyp
        {
            Auftrag,
            Bestand,
            Sent,
            MT942
        }
    }
}
