namespace Mibelix.Banco.Grids
{
   using System.ComponentModel;
   using System.Collections.Generic;

   /// <summary>
   /// MibelixUmsatz-Klasse. Speicher für die Umsatzdaten
   /// </summary>
   public class MibelixUmsatz : INotifyPropertyChanged
   {
      /// <summary>
      /// ShallowCopy einer Umsatzklasse
      /// </summary>
      /// <returns>neuer Umsatz</returns>
      public MibelixUmsatz ShallowCopy()
      {
         // MemberwiseClone copies every field, so the copy shares the SplitBuchungen list and the
         // PropertyChanged handlers with the original. Handlers subscribed to the original are
         // also called for changes on the copy.
         return (MibelixUmsatz)MemberwiseClone();
      }
      /// <summary>
      /// ID des Umsatzes
      /// </summary>
      public int ID { get; set; }
      /// <summary>
      /// Veweis auf Konto, an Stelle von Db-VerNr.
      /// </summary>
      public int KontoID { get; set; }
      /// <summary>
      /// Verweis auf den Basisdatensatz (Umsatzbasis)
      /// </summary>
      public int UmbID { get; set; }
      /// <summary>
      /// Buchungskategorie (Aerzte, Medikamente)
      /// </summary>
      int  _Flags = 0;
      /// <summary>
      /// Raises PropertyChanged on every set, even when the value is unchanged. Only properties
      /// that raise this event refresh bound controls; plain auto-properties such as Name or Saldo
      /// do not.
      /// </summary>
      public int Flags 
      { 
         get { return _Flags; } 
         set 
         { 
            _Flags = value; 
            if (PropertyChanged != null) 
               PropertyChanged(this, new PropertyChangedEventArgs("Flags")); 
         } 
      }
      /// <summary>
      /// Text für das Markierungsfeld
      /// </summary>
      public string _FlagToolTip = "";
      public string FlagToolTip
      {
         get { return _FlagToolTip; }
         set
         {
            _FlagToolTip = value;
            if (PropertyChanged != null)
               PropertyChanged(this, new PropertyChangedEventArgs("FlagToolTip"));
         }
      }
      /// <summary>
      /// ID des Umsatzes von der Bank 
      /// </summary>
      public string BuchungsID { get; set; }
      /// <summary>
      /// Buchungsdatum
      /// </summary>
      public string Buchungsdatum { get; set; }
      /// <summary>
      /// Wertstellung
      /// </summary>
      public string Wertstellungsdatum { get; set; }
      /// <summary>
      /// Eine Kategorie-ID (Kategorie)
      /// </summary>
      int _Kategorie = 0;
      public int Kategorie 
      {
         get { return _Kategorie; }
         set
         {
            _Kategorie = value;
            // KatName and KatFullName are separate properties and are not updated when Kategorie
            // changes.
            if (PropertyChanged != null) 
               PropertyChanged(this, new PropertyChangedEventArgs("Kategorie"));
         }
      }
      /// <summary>
      /// Vergangene Transaktion (MT942, tka, tkc,...), Auszahlung, Einzahlung
      /// </summary>
      public string BasisUmsText { get; set; }
      string _KatName = "";
      public string KatName 
      { 
         get { return _KatName; } 
         set 
         {  
            _KatName = value; 
            if (PropertyChanged != null) 
               PropertyChanged( this, new PropertyChangedEventArgs("KatName"));
         }
      }
      string _KatFullName = "";
      public string KatFullName
      {
         get { return _KatFullName; }
         set
         {
            _KatFullName = value;
            if (PropertyChanged != null)
               PropertyChanged(this, new PropertyChangedEventArgs("KatFullName"));
         }
      }
      /// <summary>
      /// Buchungsname des Vertragspartners (Lohn, Miete, Aktienverkauf, Lotterie-Gewinn)
      /// </summary>
      public string Name { get; set; }
      /// <summary>
      /// Vollständiger Buchungsname mit Artikelbezeichnung
      /// </summary>
      public string FullName { get; set; }
      /// <summary>
      /// Veruendungszweck
      /// </summary>
      public string Verwendungszweck { get; set; }
      /// <summary>
      /// VWZ Tooltip
      /// </summary>
      public string VWZToolTip { get; set; }
      /// <summary>
      /// Individuelle Notiz
      /// </summary>
      public string Notiz { get; set; }
      /// <summary>
      /// Betrag
      /// </summary>
      public double Soll { get; set; }
      /// <summary>
      /// Betrag
      /// </summary>
      public double Haben { get; set; }
      /// <summary>
      /// Frei verfuegbare Betragseingabe
      /// </summary>
      public double Betrag { get; set; }
      /// <summary>
      /// Frei verfuegbare Betragseingabe
      /// </summary>
      public string BetragAsString { get; set; }
      /// <summary>
      /// Evt Gebühreneintrag
      /// </summary>
      public double Gebuehr { get; set; }
      /// <summary>
      /// Saldo
      /// </summary>
      public double Saldo { get; set; }
      /// <summary>
      /// Saldotext Show
      /// </summary>
      public string SaldoShow { get; set; }
      /// <summary>
      /// Saldo vor dieser Buchung
      /// </summary>
      public double SaldoVor { get; set; }
      /// <summary>
      /// Buchungswährung
      /// </summary>
      public string Währung { get; set; }
      /// <summary>
      /// Buchungstext z.B. DAUERAUFTRAG
      /// </summary>
      public string Buchungstext { get; set; }
      /// <summary>
      /// Buchungsbankkonto des Gegners
      /// </summary>
      public string Kontonummer { get; set; }
      /// <summary>
      /// BLZ des Gegners
      /// </summary>
      public string BLZ_Konto { get; set; }
      /// <summary>
      /// Laufende Primanota vom Kontoauszug
      /// </summary>
      public string Primanota { get; set; }
      /// <summary>
      /// Aus SEPA enthalten
      /// </summary>
      public string EndToEndID { get; set; }
      /// <summary>
      /// 4-stelliger Geschäftsvorfallcode (Buchungscode ISO 20022)
      /// </summary>
      public string GVCode { get; set; }
      /// <summary>
      /// Datei des Imports
      /// </summary>
      public string Datei { get; set; }
      /// <summary>
      /// Wenn dieser Wert != 0 ist, wird eine
      /// Folgebuchung der gleichen UmsBasis 
      /// erzeugt, mit der Umsatzsteuer.
      /// </summary>
      public int Steuer { get; set; }
      /// <summary>
      /// Wenn dieser Wert != 0 ist, zeigt er
      /// auf die Kostenstelle 
      /// </summary>
      int _Kostenstelle = 0;
      public int Kostenstelle 
      { 
         get { return _Kostenstelle; } 
         set 
         {  
            _Kostenstelle = value; 
            if (PropertyChanged!=null) 
               PropertyChanged(this,new PropertyChangedEventArgs("Kostenstelle"));
         }
      }
      /// <summary>
      /// 'E' : Bearbeitung bei Erfassung initiiert,
      /// 'O' : Bearbeitungsmodus hat 'O'ffline - Änderungen
      /// 'W' : Bearbeitungsmodus hat 'W'eiter - KEINE Änderungen 
      /// </summary>
      public int EditStatus { get; set; }
      /// <summary>
      /// Buchung ist eine Buchung/Buchungen mit Splitbuchung.
      /// Wenn IsSplit = TRUE ist, gibt es für diese Buchung
      /// weitere Nachfolgebuchungen mit einem Vrweis auf die 
      /// UmbID dieser Buchung
      /// </summary>
      public bool _IsSplit { get; set; }
      /// <summary>
      /// Only the IsSplit setter raises the change event; writing _IsSplit directly skips it. The
      /// same holds for _IsRead, _IsExpanded and _IsSelected against their public properties.
      /// </summary>
      public bool IsSplit
      {
         get { return _IsSplit; }
         set { _IsSplit = value; OnChanged("IsSplit"); }
      }
      /// <summary>
      /// Buchung ist eine Buchung im Konstrukt von Split-Buchungen
      /// Buchung hat UmbID / SplitID. Ist IsSplit == TRUE, ist diese
      /// Buchung eine Buchung mit möglichen Split-Buchungen
      /// </summary>
      public bool IsZusatz { get; set; }
      /// <summary>
      /// Detail-Unterbuchungen anzeigen. Wird für Buchungen benötigt, die
      /// mehrere Sub-Buchungen haben. Diese Buchungen behalten die UmbID/SPLITID bei
      /// </summary>
      public bool ShowDetails { get; set; }
      /// <summary>
      /// Mehrere Buchungen, die unter einer SPLITID stehen werden
      /// zu einer Buchung zusammengefasst und als Merged angezeigt.
      /// </summary>
      public bool IsMerged { get; set; }
      /// <summary>
      /// Buchung ist gelesen (und geprüft von dem Benutzer)
      /// </summary>
      public int _IsRead { get; set; }
      public int IsRead
      {
         get { return _IsRead; }
         set { _IsRead = value; OnChanged("IsRead"); }
      }
      /// <summary>
      /// Buchung hat aufgeklappte Detailbuchungen
      /// </summary>
      public bool _IsExpanded { get; set; }
      public bool IsExpanded
      {
         get { return _IsExpanded; }
         set { _IsExpanded = value; OnChanged("IsExpanded"); }
      }
      /// <summary>
      /// Buchung ok, ist leer
      /// </summary>
      public bool IsEmpty { get; set; }
      /// <summary>
      /// Not derived from IsEmpty; each flag is set on its own, so both can be true or both false.
      /// </summary>
      public bool IsNotEmpty { get; set; }
      /// <summary>
      /// Buchung in der Liste markiert
      /// </summary>
      public bool _IsSelected { get; set; }
      public bool IsSelected
      {
         get { return _IsSelected; }
         set { _IsSelected = value; OnChanged("IsSelected"); }
      }
      /// <summary>
      /// Problembehandlung Secure
      /// 20190926 Separate Nummernkreise je Auszug/Seite, dann kann eine Zeilennummer reellistisch sein
      /// </summary>
      public string KeineDaten { get; set; }
      public int AuszugNummer { get; set; }
      public int SeitenNummer { get; set; }
      public int RowNumber { get; set; }
      public bool IsAuswertung { get; set; }
      /// <summary>
      /// Änderungslogging
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged;
      /// <summary>
      /// The name passed must match the property name exactly, or bindings on that property are not
      /// refreshed. With no subscribers no event is raised.
      /// </summary>
      private void OnChanged(string prop)
      {
         if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(prop));
      }

      /// <summary>
      /// Has no initializer and stays null until assigned.
      /// </summary>
      public List<MibelixSplitBuchung> SplitBuchungen { get; set; }
      /// <summary>
      /// Falls eine Buchung geteilt werden soll, wird für die TempLink-Umsatzliste
      /// die SplitID gesetzt
      /// </summary>
      public int SplitID { get; set; }
   }

   /// <summary>
   /// Liste
   /// </summary>
   public class Umsaetze : System.Collections.ObjectModel.ObservableCollection<MibelixUmsatz>
   {
   }
}
