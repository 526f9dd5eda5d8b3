/*
 * Page-navigation helpers that all forward to Global.MainWin, either with a page enum value or
 * with a newly built page. Pages are first tied to an account or a Bestand row and, for payments
 * and plans, prefilled with the passed data. ZahlungAusIBAN checks which transaction codes the
 * account allows before opening the payment form. PlanungEdit picks mode and area from the stored
 * type. RefreshUebersicht is a shared flag that Refresh sets for the start page.
 */
using System;
using System.Windows.Controls;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Exe.Pages;
using Mibelix.Banco.Option;
using Mibelix.Banco.WpfControls;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using static Mibelix.Banco.WpfControls.MibelixZahlform;

namespace Mibelix.Banco.Exe
{
    internal static class clsPages
    {
        //---------------

        public static MibelixPageBase pgUebersicht = null;

        /// <summary>
        /// Starts true and is only set true in this class, by Refresh for pgStart.
        /// </summary>
        public static bool RefreshUebersicht = true; //nur wenn sinnvoll 

        //---------------

        public static void NavigateToPage(MibelixOption.mibelixPages page) //immer ueber MainWin steuern
        {
            // Both overloads only forward to MainWin.
            Global.MainWin.NavigateToPage(page);
        }

        //---------------

        public static void NavigateToPage(MibelixPageBase page)
        {
            Global.MainWin.NavigateToPage(page);
        }

        //--------------------------------------------------------------------

        public static void ZahlungEdit(int KontoID, int BestandID, int AuftrID)
        {
            // The active account is set before the page for the given Bestand or order row is
            // constructed.
            User.SetzeAktivesKonto(KontoID);
            MibelixPageBase page = new pageZahlung(BestandID, AuftrID);

            Global.MainWin.NavigateToPage(page);
        }

        //--------------------------------------------------------------------

        public static void ZahlungAusDaten(int KontoID, string EmpfKonto, string EmpfBLZ, string Name,
                                              string Betrag, string Vwz, int Kategorie, bool bUmb = false)
        {
            //MibelixZahlModus.ZAHLUNG_ERFASSEN ist der Normalfall
            MibelixZahlModus modus = bUmb ? MibelixZahlModus.UMBUCHUNG_ERFASSEN : MibelixZahlModus.ZAHLUNG_ERFASSEN;

            // The form fields are filled after navigation, on the page's Zahlformular; bUmb
            // switches the mode to UMBUCHUNG_ERFASSEN.
            pageZahlung page = new pageZahlung(KontoID, modus);
            Global.MainWin.NavigateToPage(page);
            MibelixZahlform myFrm = page.MibelixZahlformular1;
            myFrm.EmpfKontoNr = EmpfKonto;
            myFrm.EmpfBLZ = EmpfBLZ;
            myFrm.Betrag = Betrag;
            myFrm.EmpfName = Name;
            myFrm.Vwz = Vwz;
            myFrm.Kategorie = Kategorie;
        }

        //--------------------------------------------------------------------

        public static void ZahlungAusIBAN(int KontoID, string EmpfIBAN, string EmpfBIC, string Name,
                                             string Betrag, string Vwz, int Kategorie)
        {
            KontoDaten KData = User.Konten.ItemByID(KontoID);
            // A null account falls through to the code checks. Offline accounts skip the checks;
            // otherwise the first allowed code wins: HKCCS, then HKCUM, opened in
            // UMBUCHUNG_ERFASSEN mode, then HKAUB, then HKAUP. IBAN and BIC go into the
            // account-number and bank-code fields.
            if (KData != null && KData.KontoTyp == mibelixKontoTyp.Offline)
            {
                ZahlungAusDaten(KontoID, EmpfIBAN, EmpfBIC, Name, Betrag, Vwz, Kategorie);
            }
            else
            {
                if (clsGVs.HbGVErlaubt(clsGVs.mcCodeHKCCS, false, KontoID))
                    ZahlungAusDaten(KontoID, EmpfIBAN, EmpfBIC, Name, Betrag, Vwz, Kategorie);
                else if (clsGVs.HbGVErlaubt(clsGVs.mcCodeHKCUM, false, KontoID))
                    ZahlungAusDaten(KontoID, EmpfIBAN, EmpfBIC, Name, Betrag, Vwz, Kategorie, true);
                else if (clsGVs.HbGVErlaubt(clsGVs.mcCodeHKAUB, false, KontoID))
                    ZahlungAusDaten(KontoID, EmpfIBAN, EmpfBIC, Name, Betrag, Vwz, Kategorie);
                else if (clsGVs.HbGVErlaubt(clsGVs.mcCodeHKAUP, false, KontoID))
                    ZahlungAusDaten(KontoID, EmpfIBAN, EmpfBIC, Name, Betrag, Vwz, Kategorie);
                else
                    MibelixOption.MsgBox("SEPA-Zahlungen oder Auslandsüberweisungen werden für dieses Konto nicht unterstützt", "Zahlung erstellen");
            }
        }

        //--------------------------------------------------------------------

        public static void PlanungAusDaten(int KontoID, string EmpfKonto, string EmpfBLZ, string Name,
                                              string Betrag, string Vwz, string Datum, bool bLast)
        {
            pagePlanung page = new pagePlanung(KontoID, bLast);
            Global.MainWin.NavigateToPage(page);
            page.txtIban.Text = EmpfKonto;
            page.txtBic.Text = EmpfBLZ;
            // Only the magnitude is shown; e.g. "-12,50" becomes "12,50", and bLast is passed to
            // the page constructor.
            if (Betrag.StartsWith("-"))
                page.txtBetrag.Text = Betrag.Substring(1);
            else
                page.txtBetrag.Text = Betrag;
            page.txtName.Text = Name;
            page.txtVwz.Text = Vwz;
            DateTime dtDatum = MibelixProcs.ConvHbci2Date(Datum);
            ((DatePicker)page.dtpTermin).SelectedDate = dtDatum;
        }

        //--------------------------------------------------------------------

        public static void PlanungEdit(int KontoID, int BestandID)
        {
            bool bOnline = false;
            int Bereich = 0;
            RecordSet rsBestand = new RecordSet();

            // If the Bestand row is not found, nothing happens.
            if (clsDb.sucheBestand(BestandID, rsBestand))
            {
                int iBestTyp = rsBestand.GetLong("Typ");
                // Planned SEPA types need the SEPA feature, otherwise the method returns without
                // navigating; they open with Bereich 1 for credit and 0 for debit. Every other
                // type opens in online mode with Bereich 0.
                if (iBestTyp == (int)mibelixBsTyp.btypPlanSepaCredit || iBestTyp == (int)mibelixBsTyp.btypPlanSepaDebit)
                {
                    if (!Option.MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SEPA)) return;
                    if (iBestTyp == (int)mibelixBsTyp.btypPlanSepaCredit) Bereich = 1;
                    else Bereich = 0;
                }
                else
                {
                    bOnline = true;
                    Bereich = 0;
                }
                MibelixPageBase page = new pagePlanung(KontoID, bOnline, BestandID, Bereich);
                Global.MainWin.NavigateToPage(page);
            }
        }

        //--------------------------------------------------------------------

        public static void NavitateToUms(int KontoID)
        {
            // IDs of 0 or below are ignored; otherwise the account is made active first and the
            // page is chosen by its type: securities and depot accounts, savings certificates, or
            // the turnover list for the rest.
            if (KontoID > 0)
            {
                mibelixKontoTyp kt = User.Konten.ItemByID(KontoID).KontoTyp;
                User.SetzeAktivesKonto(KontoID);
                if (kt == mibelixKontoTyp.Wertpapier | kt == mibelixKontoTyp.Depot)
                {
                    NavigateToPage(MibelixOption.mibelixPages.pgUmsWertpapier);
                    
                }
                else if (kt == mibelixKontoTyp.SparBrief)
                {
                    NavigateToPage(MibelixOption.mibelixPages.pgSparbrief);
                }
                else
                {
                    NavigateToPage(MibelixOption.mibelixPages.pgUmsätze);
                }
            }
        }

        //--------------------------------------------------------------------

        public static void NavigateToZahlPage(int KontoID, MibelixZahlModus modus)
        {
            MibelixPageBase page = new pageZahlung(KontoID, modus);
            NavigateToPage(page);
        }

        //--------------------------------------------------------------------
        public static void Zurueck()
        {
            Global.MainWin.Zurueck();
        }

        //--------------------------------------------------------------------
        public static void Refresh(MibelixOption.mibelixPages page)
        {
            // wenn die Übersicht gefordert wird, dann wird sie beim nächsten Mal
            // neu gezeichnet:
            if (page == MibelixOption.mibelixPages.pgStart)
                RefreshUebersicht = true;
        }
    }
}
