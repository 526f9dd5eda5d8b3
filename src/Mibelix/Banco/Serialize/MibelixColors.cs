/*
 * Holds a color layout as color texts in three sections: general, table and page colors. ToBrush
 * turns a color text into a frozen WPF brush and falls back to a substitute text.
 * BanCoColors.GetColorAsHex maps the many alias names of eColors onto its seven stored texts or
 * onto fixed texts. GridColors.GetColor maps its aliases onto seven stored texts. The data path
 * is: enum name, then stored or fixed text, then ToBrush, then a brush.
 */
using System.Windows.Media;

namespace Mibelix.Banco.Serialize
{
    /// <summary>
    /// Farblayout (&lt;Layout&gt;.ac8): allgemeine Farben, Tabellen- und Seitenfarben als Farbtexte (#RRGGBB).
    /// </summary>
    public class MibelixColors
    {
        public BanCoColors Farben = new BanCoColors();
        public GridColors Tabellen = new GridColors();
        public PageColors Seiten = new PageColors();

        /// <summary>Pinsel zu einem Farbtext; ein leerer oder ungültiger Text gibt den Ersatz.</summary>
        public static SolidColorBrush ToBrush(string farbe, string ersatz = "#FFFFFF")
        {
            Color c;
            // A null or empty farbe goes straight to ersatz. Unreadable text makes
            // ConvertFromString throw, and the catch then converts ersatz instead; for example,
            // ToBrush("xyz") gives the brush of "#FFFFFF". If ersatz itself cannot be read, the
            // second conversion throws out of the method.
            try { c = (Color)ColorConverter.ConvertFromString(string.IsNullOrEmpty(farbe) ? ersatz : farbe); }
            catch { c = (Color)ColorConverter.ConvertFromString(ersatz); }
            SolidColorBrush b = new SolidColorBrush(c);
            // A frozen brush cannot be changed and can be used from other threads. Each call still
            // creates a new brush.
            b.Freeze();
            return b;
        }
    }

    public class BanCoColors
    {
        /// <summary>
        /// Several names share one stored color; GetColorAsHex groups them. Names that appear in no
        /// case fall to Hintergrund.
        /// </summary>
        public enum eColors
        {
            Hintergrund, Background, BackGround, eBackground, App_Hintergrund, StdBackground, WindowBackground, clsWindowBackground, bMainPanel, BanCo,
            Dialog, AuswertungDialog, Param, PingelColor, ChartBkg, DetailUG,
            KontenUndFunktionen, Action, AccoumtCard, clrIcon, Ab_Banner_Background, dk_blau, darkBlue,
            AuswahlKontoUndZahlung, AuswahlFlaeche, AuswahlText, StdCodierung,
            Grafik, Rahmen, RahmenUmrandung, clBlancoShadow, lightGray,
            MenuFarbe, menubackground, cMenuBack, cMenuFore, Ab_Banner_Foreground,
            TextFarbe, FormText, DialogLetter,
            FunktionUngewaehlt, SemiTransparent,
            Einnahmen, EinnahmenOhneKat, Ausgaben, AusgabenOhneKat, Abbuchung, Saldo, Summe, Gesamt, cX1_Brushes
        }

        /// <summary>
        /// These defaults stay in effect when the file lacks the value, because the initializers
        /// run before deserialization fills the properties.
        /// </summary>
        public string KontenUndFunktionen { get; set; } = "#1F4E79";
        public string AuswahlKontoUndZahlung { get; set; } = "#DDEBF7";
        public string Grafik { get; set; } = "#5B9BD5";
        public string Hintergrund { get; set; } = "#F3F6FA";
        public string MenuFarbe { get; set; } = "#E7EEF6";
        public string TextFarbe { get; set; } = "#000000";
        public string FunktionUngewaehlt { get; set; } = "#7F7F7F";

        /// <summary>Farbtext einer Farbe des Layouts</summary>
        public string GetColorAsHex(eColors farbe)
        {
            // Hintergrund, Background, Dialog, Param, PingelColor, ChartBkg, DetailUG and the
            // other names not listed below reach the default branch and get Hintergrund.
            switch (farbe)
            {
                case eColors.KontenUndFunktionen: case eColors.Action: case eColors.AccoumtCard: case eColors.clrIcon:
                case eColors.Ab_Banner_Background: case eColors.dk_blau: case eColors.darkBlue:
                    return KontenUndFunktionen;
                case eColors.AuswahlKontoUndZahlung: case eColors.AuswahlFlaeche: case eColors.AuswahlText: case eColors.StdCodierung:
                    return AuswahlKontoUndZahlung;
                case eColors.Grafik: case eColors.Rahmen: case eColors.RahmenUmrandung: case eColors.clBlancoShadow: case eColors.lightGray:
                    return Grafik;
                case eColors.MenuFarbe: case eColors.menubackground: case eColors.cMenuBack:
                    return MenuFarbe;
                case eColors.TextFarbe: case eColors.FormText: case eColors.DialogLetter: case eColors.cMenuFore:
                    return TextFarbe;
                // From here on, several names return fixed texts instead of stored properties, so
                // editing the layout does not change them. For example, Saldo returns "#1F4E79"
                // even after KontenUndFunktionen has been changed.
                case eColors.Ab_Banner_Foreground:
                    return "#FFFFFF";
                case eColors.FunktionUngewaehlt:
                    return FunktionUngewaehlt;
                case eColors.SemiTransparent:
                    return "#80FFFFFF";
                case eColors.Einnahmen: case eColors.EinnahmenOhneKat:
                    return "#2E7D32";
                case eColors.Ausgaben: case eColors.AusgabenOhneKat: case eColors.Abbuchung:
                    return "#C62828";
                case eColors.Saldo: case eColors.Summe: case eColors.Gesamt: case eColors.cX1_Brushes:
                    return "#1F4E79";
                default:
                    return Hintergrund;
            }
        }

        public Brush GetColor(eColors farbe)
        {
            // Every call builds a new frozen brush, and ToBrush substitutes white for an invalid
            // text.
            return MibelixColors.ToBrush(GetColorAsHex(farbe));
        }
    }

    public class GridColors
    {
        public enum eGridColors
        {
            GridDetail, Tabelle_Details, GridFont, Tabelle_Schrift, GridHeader, Tabellenkopf_Hintergrund,
            GridHeaderLine, Tabellenkopf_Linie, GridHeaderMarked, Tabellenkopf_Hintergrund_markiert,
            GridLineEven, Tabelle_Zeile_Grade, GridLineOdd, Tabelle_Zeile_Ungrade, GridLineMarked,
            GridHorizontal, Tabellen_Lienien_H, GridVertical, Tabellen_Lienien_V
        }

        public string Details { get; set; } = "#F2F2F2";
        public string TextFarbe { get; set; } = "#000000";
        public string Tabellenkopf { get; set; } = "#DDEBF7";
        public string Tabellenkopflinie { get; set; } = "#9BC2E6";
        public string ZeileGerade { get; set; } = "#FFFFFF";
        public string ZeileUngerade { get; set; } = "#F7F9FC";
        public string ZeileMarkiert { get; set; } = "#BDD7EE";

        public Brush GetColor(eGridColors farbe)
        {
            // GridHeaderLine, Tabellenkopf_Linie, GridHorizontal, Tabellen_Lienien_H, GridVertical
            // and Tabellen_Lienien_V are in no case, so they all reach the default branch and get
            // Tabellenkopflinie.
            switch (farbe)
            {
                case eGridColors.GridDetail: case eGridColors.Tabelle_Details: return MibelixColors.ToBrush(Details);
                case eGridColors.GridFont: case eGridColors.Tabelle_Schrift: return MibelixColors.ToBrush(TextFarbe);
                case eGridColors.GridHeader: case eGridColors.Tabellenkopf_Hintergrund: return MibelixColors.ToBrush(Tabellenkopf);
                case eGridColors.GridLineEven: case eGridColors.Tabelle_Zeile_Grade: return MibelixColors.ToBrush(ZeileGerade);
                case eGridColors.GridLineOdd: case eGridColors.Tabelle_Zeile_Ungrade: return MibelixColors.ToBrush(ZeileUngerade);
                // The marked header and the marked row share the single text ZeileMarkiert.
                case eGridColors.GridHeaderMarked: case eGridColors.Tabellenkopf_Hintergrund_markiert:
                case eGridColors.GridLineMarked: return MibelixColors.ToBrush(ZeileMarkiert);
                default: return MibelixColors.ToBrush(Tabellenkopflinie);
            }
        }
    }

    /// <summary>Kopffarben der Seitengruppen</summary>
    public class PageColors
    {
        /// <summary>
        /// Only color texts are kept here; no method in this class turns them into brushes.
        /// </summary>
        public string Uebersicht { get; set; } = "#1F4E79";
        public string Umsaetze { get; set; } = "#2E75B6";
        public string Zahlungsverkehr { get; set; } = "#548235";
        public string Einzelauftraege { get; set; } = "#70AD47";
        public string Auftraege { get; set; } = "#BF8F00";
        public string Sammel { get; set; } = "#C55A11";
        public string Planung { get; set; } = "#7030A0";
        public string Wertpapiere { get; set; } = "#833C0B";
        public string Zusatz { get; set; } = "#595959";
        public string Nachrichten { get; set; } = "#2F5597";
    }
}
