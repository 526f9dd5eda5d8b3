/*
 * Holds shared import constants and the mutable record for one imported recipient. Constants gives
 * the tab separator and the display names of the export field groups. Empfaenger carries a
 * recipient's name, address, bank, amount, mandate and purpose text, plus flags for whether IBAN,
 * BIC and mandate passed checking.
 */
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using Mibelix.Banco.WpfControls;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Import
{
    public static class Constants
    {
        /// <summary>
        /// A tab-separated layout lets values that contain commas or semicolons pass through
        /// unchanged.
        /// </summary>
        public const string DB_SPLIT = "\t";
        
        /// <summary>
        /// These fields are static but not readonly, so any code can reassign them at run time.
        /// </summary>
        public static string EXP_FELD_UMS = "Umsätze";
        public static string EXP_FELD_EMP = "Empfänger";
        public static string EXP_FELD_DEP = "Depotdaten";
        public static string EXP_FELD_KAT = "Kategorien";
        public static string EXP_FELD_WKZ = "Multipay";
        public static string EXP_FELD_ZSS = "Zahlungssätze";
        public static string EXP_FELD_OPS = "OPOS";
       
    }

    public class Empfaenger
    {
        public bool bAdd { get; set; }
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string IBAN { get; set; }
        public string BIC { get; set; }
        public string Bankname { get; set; }
        public string Bankort { get; set; }
        public MibelixHbciText VWZ { get; set; }
        public string Strasse { get; set; }
        public string Ort { get; set; }
        public string Telefon { get; set; }
        public string Betrag { get; set; }
        public string Währung { get; set; }
        public string Mandatsref { get; set; }
        public string DtOfSgntr { get; set; }
        public string Sequenz { get; set; }
        public int Typ { get; set; }
        public bool IBANOK { get; set; }
        public bool BICOK { get; set; }
        public bool MandatOK { get; set; }

        /// <summary>
        /// VWZ is created up front, so a new recipient always has a purpose-text object rather than
        /// null.
        /// </summary>
        public Empfaenger()
        {
            VWZ = new MibelixHbciText();
        }
    }
}
