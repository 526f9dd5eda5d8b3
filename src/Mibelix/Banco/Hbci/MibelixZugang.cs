using System;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Die für einen Bankzugang nötigen Logindaten.
    /// </summary>
    public partial class MibelixZugang
    {
        /// <summary>
        /// Die Bankleitzahl der gewünschten Bank.
        /// </summary>
        public string BLZ { get; set; }
        /// <summary>
        /// Bankname
        /// </summary>
        public string BankName { get; set; }
        /// <summary>
        /// URL einer HBCI/FinTS-Adresse
        /// </summary>
        public string URL { get; set; }
        /// <summary>
        /// Port of the bank server next to URL.
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// Die Benutzerkennung desjenigenen, der die Transaktion durchführen will.
        /// </summary>
        public string Benutzerkennung { get; set; }
        /// <summary>
        /// Chipartennummer
        /// </summary>
        public string ChipkartenNummer { get; set; }
        /// <summary>
        /// Die Kundenkennung.
        /// </summary>
        public string KundenID { get; set; }
        /// <summary>
        /// Falls eine Datei mit öffentlichen Bankschlüsseln genutzt wird, ist
        /// das hier der Dateiname der Datei, mit der die nachfolgenden Tranaktio
        /// durchgeführt werden soll. Ansonsten ist null einzutragen
        /// </summary>
        public string Sicherheitsdatei { get; set; }
        /// <summary>
        /// Die Version der verwendeten Bankparameterdaten. Diese wird von der Bank
        /// bei der ersten Kontaktaufnahme mit Hilfe einer bestehenden BLZ mitgeteilt
        /// Sinnvollerweise beginnt der Wert mit 0
        /// </summary>
        public int BPDVersion { set; get; }
        /// <summary>
        /// Die Version der angewendeten Anwendererweiterung (UPD). Wie bei den
        /// BPD wird diese bei der ersten Kontaktaufnahme mit Hilfe einer existierenden
        /// BLZ mitgeteilt. Bei der ersten Kontaktaufnahme sollte hier 0 eingetragen
        /// werden.
        /// </summary>
        public int UPDVersion { set; get; }
        public bool TANUse2Schritt { get; set; }
        /// <summary>
        /// Filled from a 3920 reply only while it is still empty, so a method set beforehand is
        /// kept.
        /// </summary>
        public string TANVerfahren{ get; set; }
        /// <summary>
        /// Falls eine Bank in einer Antwortnachricht die TAN anfordert, wird hier das TAN-Verfahrenen
        /// hinterlegt, welches zu diesem Zeitpunkt verwendet wird. Diese wird folglich nicht im Vorfeld
        /// neu überschrieben. Für ein Zurücksetzen muss die Eigenschaft TanVerfErlaubt verwendet werden.
        /// </summary>
        public string TanVerfErlaubt { get; set; }
        /// <summary>
        /// Nur intern benutzt. Version des HBCI-Standards, den die Bank benutzt.
        /// </summary>
        public int HbciVersion { set; get; }
        /// <summary>
        /// Die vom Kunden im HBCI-Standard benutzte System-ID. Diese wird von der Bank
        /// durch einen speziellen Dialog mit Hilfe der BLZ bestimmt und im Client gespeichert
        /// Der Parameter wird von der Bibliothek auch selbst verwaltet und automatisch gesetzt
        /// </summary>
        /// <remarks>
        /// Alle weiteren, die UpdateUsage- und GetSysID-Funktionalität inkludierenden Erklärungen
        /// sind somit nicht relevant.
        /// </remarks>
        public string KundenSystemID { set; get; }
        /// <summary>
        /// Nur intern benutzt. Die Signaturnummer für spezielle Signaturverfahren. Die mit der
        /// Bank synchronisierte Signaturnummer wird im jeweiligen Client hinterlegt
        /// </summary>
        public int SignaturID { set; get; }
        /// <summary>
        /// Der Descriptor der SEPA-Dateien, abweichende Version im übergeordneten MibelixJob Objekt
        /// </summary>
        public string SepaPainDescriptor { get; set; }
        /// <summary>
        /// Bezeichnugn des TAN-Verfahrens kann null sein
        /// </summary>
        public string NameTANVerfahren { get; set; }
        /// <summary>
        /// Bezeichnung des TAN-Mediums, Achtung: diese gilt NUR bis zur Abfrage der Tan, da die Bezeichnugn spezifisch
        /// für das gewählte TAN-Verfahren ist.
        /// </summary>
        public string TanMediumBezeichnung { get; set; }
        /// <summary>
        /// Optional, liefert Kontonamen aus HISAL Und HIUPD
        /// </summary>
        /// <remarks>
        /// default 20150924 nur nach HIUPD und HISALSegment
        /// </remarks>
        public string KontoNameAktuell { get; set; }
        /// <summary>
        /// Optional: Liefert Kontonummern aus HISPA 
        /// </summary>
        /// <remarks>
        /// default 20150924 nur HISPASegment
        /// </remarks>
        public string Konten { get; set; }

    
    }
}
