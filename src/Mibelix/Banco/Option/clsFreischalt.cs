/*
 * Decides whether a program function may be used, based on a state read from GardaRia and cached
 * in static fields. IsFunctionAllowed loads that state on first use through ReadRegState. It then
 * tests the function against tiers ordered by the gardaRiaState values, a separate EBICS module
 * flag, and, for functions outside Gelistet, a minimum state taken from Global.FunctionText. With
 * ShowMsg set it can show a notice through GardaRia and, if that returns true, checks once more
 * without messages.
 */
using Mibelix.Banco.Comm;
using System;
using System.Collections.Generic;

namespace Mibelix.Banco.Option
{
    using mibelixFunctions = MibelixOption.mibelixFunctions;

    //---------------------------------------------------------------------------
    internal static class clsFreischalt
    {
        /// <summary>
        /// ReadRegState sets this to true even after an error, so later calls reuse the cached
        /// state and only DoRefresh forces a new read.
        /// </summary>
        public static bool RegStateLoaded = false;
        /// <summary>
        /// Keeps NichtRegistriert until the first ReadRegState call.
        /// </summary>
        public static gardaRiaState RegState = gardaRiaState.NichtRegistriert;
        public static bool RegModulEbics = false;
        /// <summary>
        /// ReadRegState sets this when a GratisTest state is replaced by the test version's state.
        /// IsFunctionAllowed uses it only for the UserFull notice.
        /// </summary>
        public static bool RegTest = false;

        // die Funktionen, die IsFunctionAllowed selbst einer Version zuordnet
        static readonly HashSet<mibelixFunctions> Gelistet = new HashSet<mibelixFunctions>
        {
            mibelixFunctions.DoRefresh, mibelixFunctions.KontenEasy, mibelixFunctions.Online, mibelixFunctions.DBPath,
            mibelixFunctions.DruckMonat, mibelixFunctions.DruckQuartal, mibelixFunctions.DruckHalb, mibelixFunctions.DruckJahr,
            mibelixFunctions.DruckVorjahr, mibelixFunctions.VormerkSetzen, mibelixFunctions.VormerkView,
            mibelixFunctions.ExportAll, mibelixFunctions.KatEdit, mibelixFunctions.Ausland, mibelixFunctions.Auswertung,
            mibelixFunctions.AutoAbruf, mibelixFunctions.DepotShow, mibelixFunctions.ExpSpezial, mibelixFunctions.Handy,
            mibelixFunctions.KontenFull, mibelixFunctions.Kontoauszug, mibelixFunctions.Kundenmeldung, mibelixFunctions.LastCheck,
            mibelixFunctions.Layout, mibelixFunctions.Planung, mibelixFunctions.RegelEdit, mibelixFunctions.TerminManuel,
            mibelixFunctions.Umbuchung, mibelixFunctions.UmsVorschau, mibelixFunctions.UmsEdit, mibelixFunctions.ZahlPlatzhalter,
            mibelixFunctions.ZahlVorlagen, mibelixFunctions.LBSBauspar,
            mibelixFunctions.Archiv, mibelixFunctions.Baufi, mibelixFunctions.Budget, mibelixFunctions.DepotFull,
            mibelixFunctions.DruckAuszug, mibelixFunctions.EmpfSkonto, mibelixFunctions.ExpAuswCSV, mibelixFunctions.ExpAZV,
            mibelixFunctions.ExpTANListe, mibelixFunctions.ExpQIF_OFX, mibelixFunctions.Farben, mibelixFunctions.Festgeld,
            mibelixFunctions.Freistell, mibelixFunctions.KontoMedien, mibelixFunctions.Lastschrift, mibelixFunctions.LastTermin,
            mibelixFunctions.PayPal, mibelixFunctions.PicIt, mibelixFunctions.PlanZahl, mibelixFunctions.Sammel,
            mibelixFunctions.ShowMT942, mibelixFunctions.Ssc, mibelixFunctions.Ssc_DKB, mibelixFunctions.Tagesgeld,
            mibelixFunctions.Textbausteine, mibelixFunctions.UmsDateiZuor, mibelixFunctions.ZahlOffSplit, mibelixFunctions.ZahlEchtzeit,
            mibelixFunctions.USBVersion, mibelixFunctions.ExpAutoADO, mibelixFunctions.AdrExportCSV, mibelixFunctions.AdrExportXML,
            mibelixFunctions.AdrShowAll, mibelixFunctions.PrintAll, mibelixFunctions.UserViews, mibelixFunctions.UserExport,
            mibelixFunctions.EBICS, mibelixFunctions.UserFull
        };

        //---------------------------------------------------------------------------
        static public bool IsFunctionAllowed(mibelixFunctions Funct, bool ShowMsg = false)
        {

            // --- Status bestimmen
            if (!RegStateLoaded)
                ReadRegState();

            // --- Jede Funktion prüfen
            if (Funct == mibelixFunctions.DoRefresh) { ReadRegState(); return false; }

            // --- Diese Funktionalitäten immer gültig
            if (Funct == mibelixFunctions.KontenEasy && RegState != gardaRiaState.FullKonten) { return true; }
            // The >= comparisons depend on the declared order of gardaRiaState, so reordering
            // that enum changes what each tier unlocks. GratisTest is listed separately because
            // its position does not place it in these tiers.
            if ((RegState >= gardaRiaState.Easy || RegState == gardaRiaState.GratisTest) && (Funct == mibelixFunctions.Online || Funct == mibelixFunctions.DBPath))
            {
                // Online and DBPath are granted from Easy upward or in GratisTest, before any tier
                // for printing or editing.
                return true;
            }

            // --- Easy-Version
            if ((RegState >= gardaRiaState.FullKonten || RegState == gardaRiaState.GratisTest))
            {
                // Example: with RegState FullKonten, DruckJahr returns true here, while KontenEasy
                // was already refused above because its check excludes FullKonten.
                switch (Funct)
                {
                    case mibelixFunctions.DruckMonat:
                    case mibelixFunctions.DruckQuartal:
                    case mibelixFunctions.DruckHalb:
                    case mibelixFunctions.DruckJahr:
                    case mibelixFunctions.DruckVorjahr:
                    case mibelixFunctions.VormerkSetzen:
                    case mibelixFunctions.VormerkView:
                        return true;
                }
            }

            // A GratisTest state remains after ReadRegState only when the test version is below
            // Easy and not Unbekannt, and such a state still gets every function in this tier.
            if ((RegState >= gardaRiaState.Profi || RegState == gardaRiaState.GratisTest))
            {
                switch (Funct)
                {
                    case mibelixFunctions.ExportAll:
                    case mibelixFunctions.KatEdit:
                    case mibelixFunctions.Ausland:
                    case mibelixFunctions.Auswertung:
                    case mibelixFunctions.AutoAbruf:
                    case mibelixFunctions.DepotShow:
                    case mibelixFunctions.ExpSpezial:
                    case mibelixFunctions.Handy:
                    case mibelixFunctions.KontenFull:
                    case mibelixFunctions.Kontoauszug:
                    case mibelixFunctions.Kundenmeldung:
                    case mibelixFunctions.LastCheck:
                    case mibelixFunctions.Layout:
                    case mibelixFunctions.Planung:
                    case mibelixFunctions.RegelEdit:
                    case mibelixFunctions.TerminManuel:
                    case mibelixFunctions.Umbuchung:
                    case mibelixFunctions.UmsVorschau:
                    case mibelixFunctions.UmsEdit:
                    case mibelixFunctions.ZahlPlatzhalter:
                    case mibelixFunctions.ZahlVorlagen:

                    case mibelixFunctions.LBSBauspar:
                        return true;
                }
            }

            // GratisTest is not named here, so this tier depends only on the ordered comparison
            // with Home.
            if (RegState >= gardaRiaState.Home)
            {
                switch (Funct)
                {
                    case mibelixFunctions.Archiv:
                    case mibelixFunctions.Baufi:
                    case mibelixFunctions.Budget:
                    case mibelixFunctions.DepotFull:
                    case mibelixFunctions.DruckAuszug:
                    case mibelixFunctions.EmpfSkonto:
                    case mibelixFunctions.ExpAuswCSV:
                    case mibelixFunctions.ExpAZV:
                    case mibelixFunctions.ExpTANListe:
                    case mibelixFunctions.ExpQIF_OFX:
                    case mibelixFunctions.Farben:
                    case mibelixFunctions.Festgeld:
                    case mibelixFunctions.Freistell:
                    case mibelixFunctions.KontoMedien:
                    case mibelixFunctions.Lastschrift:
                    case mibelixFunctions.LastTermin:
                    case mibelixFunctions.PayPal:
                    case mibelixFunctions.PicIt:
                    case mibelixFunctions.PlanZahl:
                    case mibelixFunctions.Sammel:
                    case mibelixFunctions.ShowMT942:
                    case mibelixFunctions.Ssc:
                    case mibelixFunctions.Ssc_DKB:
                    case mibelixFunctions.Tagesgeld:
                    case mibelixFunctions.Textbausteine:
                    case mibelixFunctions.UmsDateiZuor:
                    case mibelixFunctions.ZahlOffSplit:
                    case mibelixFunctions.ZahlEchtzeit:
                        return true;
                }
            }

            // These are equality tests, not >=, so any state ordered above HomeU does not get
            // USBVersion here. Because USBVersion is in Gelistet, the FunctionText check further
            // down does not grant it either.
            if (RegState == gardaRiaState.Home || RegState == gardaRiaState.GratisTest || RegState == gardaRiaState.HomeU)
            {
                if (Funct == mibelixFunctions.USBVersion) { return true; }
            }

            if (RegState >= gardaRiaState.HomeU)
            {
                switch (Funct)
                {
                    case mibelixFunctions.ExpAutoADO:
                    case mibelixFunctions.AdrExportCSV:
                    case mibelixFunctions.AdrExportXML:
                    case mibelixFunctions.AdrShowAll:
                    case mibelixFunctions.PrintAll:
                    case mibelixFunctions.UserViews:
                    case mibelixFunctions.UserExport:
                        return true;
                }
            }

            // --- BanCo-PRO
            switch (Funct)
            {
                // EBICS depends only on RegModulEbics, not on RegState. When the flag is false the
                // call falls through, and since EBICS is in Gelistet it ends as refused or with
                // the notice.
                case mibelixFunctions.EBICS:
                    if (RegModulEbics) { return true; }
                    break;
            }

            // --- alle weiteren Funktionen (inkl. Gratistest)
            if (Funct == mibelixFunctions.UserFull)
            {
                // UserFull is granted from Profi upward. In test mode with ShowMsg, the notice is
                // shown but the result is still true.
                if (RegState >= gardaRiaState.Profi)
                {
                    if (RegTest)
                    {
                        if (ShowMsg)
                            Meldung(
                                "Bitte beachten Sie: Wenn Sie sich nach der Testphase für die Basis-Version entscheiden, können Sie nur den ersten Benutzer nutzen.",
                                "Neuer Benutzer");
                    }
                    return true;
                   
                }
            }

            // Testseriennummer gets KontenFull and UserFull here whatever its enum position. Its
            // other functions depend on the tiers above.
            if (RegState == gardaRiaState.Testseriennummer)
            {
                if (Funct == mibelixFunctions.KontenFull || Funct == mibelixFunctions.UserFull)
                    return true;
            }

            // --- Funktionen, die diese Liste nicht nennt: ab der Version, die Global.FunctionText (pageNotAvail) nennt
            gardaRiaState abVer;
            // Only the out value, the minimum state, is used; any return value of FunctionText is
            // ignored.
            Comm.Global.FunctionText(Funct, out abVer);
            // Gelistet holds the functions this method maps to tiers itself. A listed function
            // refused above is therefore not let through here, even when its abVer is low.
            // Example: an unlisted function with abVer Profi passes for Profi or any higher state.
            if (!Gelistet.Contains(Funct) && RegState >= abVer)
                return true;

            if (ShowMsg)
            {
                // The repeat call passes no ShowMsg, so at most one notice is shown and the
                // recursion stops after one level. It uses the static state as it stands at that
                // moment.
                if (zeigeRegHinweis(Funct))
                    return IsFunctionAllowed(Funct);
            }
            return false;
        }

        // eigene Methode: IsFunctionAllowed und ReadRegState laden so auch ohne WPF (MessageBoxResult)
        private static void Meldung(string text, string titel)
        {
            // Goes through MibelixOption.MsgBox instead of a WPF type, so IsFunctionAllowed and
            // ReadRegState load without WPF.
            MibelixOption.MsgBox(text, titel);
        }

        //---------------------------------------------------------------------------
        private static bool zeigeRegHinweis(mibelixFunctions Funct)
        {
            GardaRia KA = new GardaRia();
            return KA.ShowNotAvail(Funct);
        }

        //---------------------------------------------------------------------------
        private static void ReadRegState()
        {
            gardaRiaState State;

            // A new GardaRia is created on every read, so each refresh takes the current state.
            GardaRia KA = new GardaRia();

            RegState = gardaRiaState.NichtRegistriert;
            RegState = KA.User.State;
            // The EBICS flag comes from the module check and is set before the error test, so it
            // is kept even when code 999 is reported.
            RegModulEbics = KA.User.ModulAllowed(CommModule.EBICS);

            // On code 999 only the error text is shown. RegState keeps whatever KA.User.State
            // returned, and the test-version substitution below is skipped.
            if ((int)KA.Error.Code == 999)
                Meldung(KA.Error.Text, "MsgBox.ReadRegState");
            else
            {
                // --- wenn Testver., dann wird die vorgelagerte Version temporär genutzt
                if (RegState == gardaRiaState.GratisTest)
                {
                    // Example: a GratisTest state with TestVer Profi becomes Profi with RegTest
                    // true, and TestVer Unbekannt becomes Home. Any other TestVer below Easy
                    // leaves GratisTest and RegTest unchanged.
                    State = KA.User.TestVer;
                    if (State >= gardaRiaState.Easy)
                    {
                        RegState = State;
                        RegTest = true;
                    }
                    else if (State == gardaRiaState.Unbekannt)
                    {
                        RegState = gardaRiaState.Home;
                        RegTest = true;
                    }
                }
            }

            // Set on every path, including after error 999, so a failed read is not repeated until
            // DoRefresh calls ReadRegState again.
            RegStateLoaded = true;
        }
    }
}
