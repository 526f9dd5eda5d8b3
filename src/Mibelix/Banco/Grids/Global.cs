/*
 * Application-wide static state for the grids. It holds shared lookups (images, colours,
 * categories, accounts, bank parameter data), current display modes, running totals, message texts
 * and resource URIs in public static fields, so any code can read or replace them. The converters
 * read gImages, gKat, gKonten and CBItems and treat null as not yet loaded. FindUid is an
 * extension method that searches the visual tree for an element by its Uid.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Documents;

using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Option;
using Mibelix.Banco.Hbci;

namespace Mibelix.Banco.Grids
{
    public static class Global
    {
        public static Window Owner = null;
        public static MibelixImages gImages = null;
        public static clsFarben gFarben = null;
        /// <summary>
        /// Stays null until it is assigned. KategorieConverter then shows raw IDs.
        /// </summary>
        public static MibelixKategorien gKat = null;
        public static MibelixKonten gKonten = null;
        public static mibelixKontoTyp gAktivKontoTyp = mibelixKontoTyp.pkGiro;
        public static MibelixBPD BPD = new MibelixBPD();

        public static int gLfdNummer = 0;
        public static MibelixGridBase.eModus gModus = MibelixGridBase.eModus.Auf_Offen_Alle;
        public static bool gPlanung = false;
        public static MibelixGridBase.eKategorieModus gKatModus = MibelixGridBase.eKategorieModus.Beides;

        public static System.Windows.Media.SolidColorBrush scbRechte;
        public static System.Collections.Generic.List<MibelixKostenstelle> gKostenstelle = null;
        public static double dpi = 1.0;

        public enum eAutoCompleteModus
        {
            None = 0,
            Name = 1,
            BLZ = 2,
            BIC = 3,
            Kat = 4,
            Umbuch = 5,
            UmbOff = 6,
            /// <summary>
            /// An alias: Kategorie and Kat share the value 4.
            /// </summary>
            Kategorie = Kat
        }

        public static clsCustomGrid grdCustom = new clsCustomGrid();

        public static GridTable UmsGT = null;

        public static string BETRAG_NO_SHOW = "XXXX";

        public static string EXIT_SUCHE = "EXIT_SUCHE";

        public static string UMS_HIDE_TEXT = "Umsatz vorhanden, aber in der kostenlosen Basis-Version nicht sichtbar";

        public static string KEINE_DATEN_UMS = "Für dieses Konto und den gewählten Zeitraum sind keine Umsätze vorhanden";

        public static string KEINE_DATEN_UMS_KONTO = "Für dieses Konto sind Umsätze nicht verfügbar. Bitte wählen Sie ein anderes Konto oder eine andere Funktion";

        public static string KEINE_DATEN = "Es sind keine Daten vorhanden";

        public static string KEINE_DATEN_KONTO = "Für dieses Konto sind diese Daten nicht verfügbar. Bitte wählen Sie ein anderes Konto oder eine andere Funktion";

        /// <summary>
        /// Absolute pack URIs. The images are built as resources of this library.
        /// </summary>
        public static System.Uri uriPlus = new System.Uri("pack://application:,,,/Mibelix.Banco;component/src/Mibelix/Banco/Grids/Resources/plus.gif", System.UriKind.Absolute);

        public static System.Uri uriMinus = new System.Uri("pack://application:,,,/Mibelix.Banco;component/src/Mibelix/Banco/Grids/Resources/minus.gif", System.UriKind.Absolute);

        public static System.Uri uriFileDark = new System.Uri("pack://application:,,,/Mibelix.Banco;component/src/Mibelix/Banco/Grids/Resources/paperclip_black16.png", System.UriKind.Absolute);

        public static System.Uri uriFileLight = new System.Uri("pack://application:,,,/Mibelix.Banco;component/src/Mibelix/Banco/Grids/Resources/paperclip_white16.png", System.UriKind.Absolute);

        /// <summary>
        /// Per-row item lists for ComboBox columns, found by ItemsSourceConverter through their Row
        /// value.
        /// </summary>
        public static ObservableCollection<CBColumnItems> CBItems = new ObservableCollection<CBColumnItems>();

        public static double gEinnahmen = 0.0;

        public static double gAusgaben = 0.0;

        public static double gEndSaldo = 0.0;

        public static Boolean gSumme = false;

        public static int gAnzChecks = 0;

        public static Boolean gbExpandGrid = true;

        /// <summary>
        /// Depth-first pre-order search: each child is checked, then its subtree is searched before
        /// the next sibling, so the first match in that order wins. The parent itself is never
        /// compared. Children that are not UIElements are skipped together with their subtrees.
        /// </summary>
        public static UIElement FindUid(this DependencyObject parent, string uid)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            // A node without children ends the recursion.
            if (count == 0)
                return null;

            for (int i = 0; i < count; i++)
            {
                var el = VisualTreeHelper.GetChild(parent, i) as UIElement;

                if (el != null)
                {
                    if (el.Uid == uid)
                        return el;

                    // el is reused for the result of the subtree search, so a null here moves on
                    // to the next sibling.
                    el = el.FindUid(uid);

                    if (el != null)
                        return el;
                }
            }

            return null;
        }

        public static bool NullAnzeigen = true;

        public static double dUmsGridWidth = 0.0;

        public static bool mbPayPalKonto = false;

        public static bool mbPayPalShort = false;

        public static List<string> gCellImages = new List<string>();
    }
}
