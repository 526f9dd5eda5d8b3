/*
 * Holds the settings and the result table of one evaluation. The settings are the account list,
 * the date range, the variant, the display flags and the naming strings. cData holds the computed
 * rows, and Data and Value read one cell of it as text or as an amount. The loader in clsLoad
 * fills the shared instance Global.gAusw, and clsAuswColor reads row names and row data from that
 * instance to pick series colours.
 */
using Mibelix.Banco.Option;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mibelix.Banco.Auswertung
{
    /// <summary>
    /// The constructor gives the lists, the table and the strings empty values, so they are not
    /// null after construction. AuswahlIDs, OutlineLevel, AuswahlEmpf and AuswahlEmpfUpper are not
    /// assigned here and stay null until something sets them.
    /// </summary>
    public class AuswData
    {
        /// <summary>RowKey of the rows that are no data rows (Global.ROWKEY_*), as the grids colour them.</summary>
        public enum eRowTypes { Ueberschrift = -1, Leerzeile = Global.ROWKEY_EMPTY, Gesamtsumme = Global.ROWKEY_SUMME, Zwischensumme = Global.ROWKEY_ZWISCH_SALDO }

        public int AuswID { get; set; } //LastAuswahl/Spalte "ID" 
        public Global.eVariante Variante { get; set; }
        public int KontoID { get; set; }
        /// <summary>
        /// Public list that KontoSet appends to. Nothing checks for duplicates, so adding the same
        /// account twice counts it twice in KontoCount.
        /// </summary>
        public List<clsKonto> Konten;
        public string Kontonamen { get; set; }
        public string[] AuswKonto { get; set; }// { eName, Type, Ident }
        public string Bereich { get; set; }
        public string DarstellungString { get; set; }//extra string of Darstellung
        public DateTime dVon { get; set; }
        public DateTime dBis { get; set; }
        public bool AnzeigeUms { get; set; }//RadioButton Umsätze/Kontostand auf Darstellung Umsatz umstellen
        public bool AktMonth { get; set; }//Aktuellen Monats berücksichtigen
        public bool Umbuchung { get; set; }//Interne Umbuchungen mit anzeigen
        public bool HauptKatSumme { get;  set; }//Summen der Hauptkategorie
        public bool NullAnzeigen { get;  set; }//Buchungen mit Null anzeigen
        public bool NurSumme { get;  set; }//Nur Spalte "Summe" anzeigen
        public bool NurHauptKat { get;  set; }//Nur die Hauptkategorie anzeigen
        public bool NoSaldo { get;  set; }//Kein Saldo anzeigen
        public bool EinzelKto { get; set; }//Auswahl für einzelnes Konto
        public bool Notizen { get; set; }//Notizen anzeigen
        public int Darstellung { get;  set; }//Darstellungs Jahr/Monat/Woche/Zum Datum
        public AuswDataTable cData { get; set; }
        public string Titel { get; set; }//ausgewählter Titel
        public string Waehrung { get; set; }//Währung
        public int iAnzAuswahl { get; set; }//Anzahl [Spalten-1]
        public string BisString { get; set; }
        public List<int> AuswahlIDs;
        public List<int> OutlineLevel;//Kategorien Zeile + level         
        public string GraphSettings { get; set; }
        public string Name { get; set; }
        public string Einstellung { get; set; }
        public int Kostenstelle { get; set; }
        public List<string> AuswahlEmpf;
        public List<string> AuswahlEmpfUpper;
        public string VariantenString { get; set; }
        public string VariantenInfoString { get; set; }
        public bool IsDirty { get; set; }
        public bool IsLoaded { get; set; }

        public AuswData()
        {
            Konten = new List<clsKonto>();
            cData = new AuswDataTable();
            AuswID = 0;
            // KontoID starts at -1, not 0, so an unset account stays distinct from a real ID of 0.
            KontoID = -1;
            Bereich = "";
            AnzeigeUms = false;
            AktMonth = false;
            Umbuchung = false;
            HauptKatSumme = false;
            NullAnzeigen = false;
            NurSumme = false;
            EinzelKto = false;
            Notizen = false;
            Darstellung = 0;
            Titel = "";
            Waehrung = "";
            iAnzAuswahl = 0;
            BisString = "";
            GraphSettings = "";
            Name = "";
            Einstellung = "";
            Kostenstelle = 0;
            VariantenString = "";
            VariantenInfoString = "";
        }

        /// <summary>
        /// Second name for AuswID: reading or writing ID changes the same value.
        /// </summary>
        public int ID
        {
            get { return AuswID; }
            set { AuswID = value; }
        }

        public void KontenClear()
        {
            Konten.Clear();
        }
        public void KontoSet(clsKonto c)
        {
            Konten.Add(c);
        }
        /// <summary>
        /// An index at or past the end returns null instead of throwing. A negative index still
        /// reaches the list indexer and throws. For example, with two accounts KontoGet(2) gives
        /// null, while KontoGet(-1) throws ArgumentOutOfRangeException.
        /// </summary>
        public clsKonto KontoGet(int ind)
        {
            if (ind < Konten.Count()) return Konten[ind];
            else return null;
        }
        /// <summary>
        /// clsLoad stops before any calculation when this count is below 1.
        /// </summary>
        public int KontoCount { get { return Konten.Count(); } }
        
        /// <summary>
        /// Gives the text of cell (iRow, iCol) with no bounds check of its own. clsAuswColor reads
        /// column 0 as the row label.
        /// </summary>
        public string Data(int iRow, int iCol)
        {
            return cData.Rows[iRow].Data(iCol).Data;
        }
        /// <summary>
        /// Same lookup as Data, but returns the cell's numeric amount (Betrag) instead of its text.
        /// </summary>
        public double Value(int iRow, int iCol)
        {
            return cData.Rows[iRow].Data(iCol).Betrag;
        }
    }
}
