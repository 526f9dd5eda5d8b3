/*
 * Plain data classes that are written to and read from XML settings files. AllUsers bundles the
 * window position, the general settings, the reader settings and the conversion rates. Each of
 * these sections starts as a new instance, so a new AllUsers holds none that are null. DockPage
 * finds a saved dock bar by page key and bar key. MibelixGrid finds a saved table layout by name
 * and remembers where it found it. Export keeps field mappings and recent exports as key/value
 * pairs.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mibelix.Banco.Serialize
{
    /// <summary>
    /// Einstellungen für alle Benutzer (AllUsers.au8): Fensterlage, allgemeine Einstellungen, Kartenleser, Umrechnungskurse.
    /// </summary>
    public class AllUsers
    {
        /// <summary>
        /// These field initializers run on construction, so a section missing from the file keeps
        /// its default instance.
        /// </summary>
        public AllPos Pos = new AllPos();
        public AllSettings Setting = new AllSettings();
        public ReaderSettings Reader = new ReaderSettings();
        public MibelixUmKurse UmrechnungKurse = new MibelixUmKurse();
    }

    /// <summary>Lage des Hauptfensters</summary>
    public class AllPos
    {
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool IsMaximised { get; set; }
    }

    public class AllSettings
    {
        public bool ChipcardLog { get; set; }
        /// <summary>
        /// The VAT rate is kept as text and defaults to "19" until it is set.
        /// </summary>
        public string MwSt { get; set; } = "19";
        public string PathUserData { get; set; }
        public string UpdateInterval { get; set; }
        public int ShowUpgrade { get; set; }
    }

    public class ReaderSettings
    {
        public bool UseDDV { get; set; }
        /// <summary>
        /// StandardReader is a public field rather than a property; XmlSerializer writes public
        /// fields as well.
        /// </summary>
        public CardReader StandardReader = new CardReader();
    }

    /// <summary>Der Standard-Kartenleser (abgeglichen mit der INI-Sektion CT-StandardReader)</summary>
    public class CardReader
    {
        public string Driver { get; set; }
        public int Port { get; set; }
        public bool SPE { get; set; }
        public bool PCSCSPE { get; set; }
        public bool UseSPE { get; set; }
        public bool UsePCSC { get; set; }
        public string Reader { get; set; }
        public int Timeout1 { get; set; }
        public int Timeout2 { get; set; }
        public string Manufacturer { get; set; }
        public bool IsSecoder { get; set; }
    }

    /// <summary>Ein frei benannter Wert der Benutzer-Einstellungen (Settings und Flags ohne eigenes Feld)</summary>
    public class OptionWert
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    //---------------------------------------------------------------------------
    public class DockPage
    {
        public string Key { get; set; }
        public List<DockBar> PageDockBars = new List<DockBar>();

        /// <summary>
        /// Both keys must match. A page whose Key differs from sDockBarPage returns null at once.
        /// Otherwise the first bar whose Key equals sDockBar is returned, or null if there is none.
        /// For example, ("Start", "Saldo") on page "Start" gives the bar "Saldo".
        /// </summary>
        public DockBar GetDockBar(string sDockBarPage, string sDockBar)
        {
            if (Key != sDockBarPage) return null;
            foreach (DockBar e in PageDockBars)
                if (e.Key == sDockBar) return e;
            return null;
        }
    }

    /// <summary>Ein Dock-Element einer Seite: Lage (Align, Pos), Höhe und Zustand</summary>
    public class DockBar
    {
        public string Key { get; set; }
        public int Align { get; set; }
        public int Pos { get; set; }
        public double Height { get; set; }
        public int State { get; set; }
    }

    /// <summary>Grenzen (ausschließlich) für DockBar.Pos der sechs Elemente der Startseite</summary>
    public enum ePos { xUeber = 0, xPers = 7 }

    //---------------------------------------------------------------------------
    /// <summary>Gespeicherte Tabellen (Spalten, Sortierung)</summary>
    public class MibelixGrid
    {
        public List<GridTable> Tables = new List<GridTable>();

        /// <summary>Index der zuletzt mit Table gefundenen Tabelle (-1: keine)</summary>
        [XmlIgnore]
        public int TableIndex { get; private set; }
        /// <summary>
        /// Count is read-only, so XmlSerializer does not write it to the file.
        /// </summary>
        public int Count { get { return Tables.Count; } }

        public GridTable Table(string sGrid)
        {
            // FindIndex gives the first table with this name, or -1. TableIndex is set on every
            // call, misses included, so it always reflects the latest lookup.
            TableIndex = Tables.FindIndex(t => t.Name == sGrid);
            return TableIndex < 0 ? null : Tables[TableIndex];
        }
    }

    //---------------------------------------------------------------------------
    /// <summary>Export-Einstellungen: Feldzuordnungen und zuletzt genutzte Exporte</summary>
    public class Export
    {
        /// <summary>
        /// Both lists start empty, and entries are plain key/value text pairs.
        /// </summary>
        public List<Felder> Fields = new List<Felder>();
        public List<LastExport> LastExports = new List<LastExport>();
    }

    public class Felder
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class LastExport
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
