/*
 * Moves payment data between the payment form and the database: offline bookings go into Umsätze,
 * online orders into Aufträge, and scheduled or direct-debit entries into Bestand.
 * ZahlZeigeAuftrag fills the form back from a stored order. All work uses the active account and
 * connection held in User, and new rows get the highest existing ID plus one.
 * ZahlNeuOfflineBuchung routes recurring entries to ZahlManuellAuftrag and one-off entries to
 * ZahlOfflineBuchung, then recalculates balances; further helpers fill the side tab grid, mark
 * favourite recipients, delete recipients and copy form data.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe
{
    static class clsZahlung
    {
        #region Neu Offline-Buchung
        /// <summary>
        /// Buchung aus Zahlform als Offline-Buchung speichern
        /// </summary>
        /// <param name="Zahl">Zahlform</param>
        public static void ZahlNeuOfflineBuchung(Mibelix.Banco.WpfControls.MibelixZahlform Zahl, int KontoID, bool bSplit)
        {
            // Without write permission, or without split permission when splitting, the call
            // returns without any message.
            if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Schreiben))
                return;

            if (bSplit)
            {
                if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SplitBuch))
                    return;
            }

            // A non-zero interval means a recurring entry: it is stored in Bestand instead of
            // being booked directly, and it cannot be combined with a split booking.
            if (Zahl.Turnus != 0)
            {
                if (bSplit)
                {
                    MibelixOption.MsgBox("Ein splitten der Buchung ist bei vorhandenem Turnus (z.B. monatlich) nicht möglich.");
                    return;
                }
                // Aid is the new Bestand ID; 0 means ZahlManuellAuftrag failed and has already
                // shown the error.
                long Aid = ZahlManuellAuftrag(Zahl, false, 0);
                if (Aid > 0)
                {
                    // Dates are compared as strings, which relies on the format returned by
                    // TodayHbci sorting in date order.
                    if (string.Compare(Zahl.AusfDatum, MibelixProcs.TodayHbci()) < 0)
                    {
                        if (MibelixOption.MsgBox("Das Start-Datum liegt in der Vergangenheit. Möchten Sie die Buchungen ab diesem Datum erzeugen?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            bool bNt;
                            RecordSet rs = new RecordSet();
                            if (clsDb.sucheBestand(Aid, rs))
                            {
                                string ad;
                                // Catch-up loop that re-reads AusfDatum from rs on each pass and
                                // handles every date up to today. It ends at the first later date,
                                // via break before bNt is tested, or when DANextTermin sets bNt.
                                // It therefore depends on DANextTermin moving rs on.
                                do
                                {
                                    ad = rs.GetValue("AusfDatum");
                                    if (!(string.Compare(ad, MibelixProcs.TodayHbci()) > 0))
                                    {
                                        clsManuell.DoOfflineBuchung(rs);
                                        clsManuell.DANextTermin(rs, out bNt);
                                    }
                                    else
                                        break;
                                } while (!bNt);
                            }
                        }
                    }
                }
            }
            else
                if (!ZahlOfflineBuchung(Zahl, bSplit))
                    return;

            // Runs after both paths, also when ZahlManuellAuftrag returned 0, and afterwards
            // reloads User's account data.
            MibelixProcs.UmsBerechneSaldoAb(User.AktivKontoId, User.Db, "");
            User.FillKonten();
        }
        #endregion

        #region Neu Online-Auftrag
        /// <summary>
        /// Daten aus Zahlform in Online-Auftrag speichern
        /// </summary>
        /// <param name="zahlNeu">Zahlform mit Daten</param>
        /// <param name="bSendNow">true, Auftrag sofort übertragen</param>
        public static void ZahlNeuOnlineAuftrag(Mibelix.Banco.WpfControls.MibelixZahlform zahlNeu, bool bSendNow)
        {
            // Writes one new transfer order with code HKCCS for the active account. Any error is
            // shown in a message box and is not passed on to the caller.
            try
            {
                // erstellt einen Auftrag anhand der im Zahlungsformular angegeben Daten
                RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                // The query above is meant to match no row and serves only as the target for
                // AddNew.
                rs.AddNew();
                clsGVs.SetAuftrBaseData(rs, "HKCCS", User.AktivKontoId);
                // The new ID is the highest existing ID plus one, read just before the insert.
                rs.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
                // Status is written only for orders not sent right away; with bSendNow, whatever
                // the row already holds after SetAuftrBaseData stays.
                if (!bSendNow)
                {
                    if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.OfflineAuftrag))
                        rs.SetLong("Status", 1);//angelegt warten auf senden
                    else
                        rs.SetLong("Status", 0);//sichtbar nach senden in Melde löschbar
                }
                rs.SetValue("EmpfKonto", zahlNeu.EmpfKontoNr);
                rs.SetValue("EmpfBLZ", zahlNeu.EmpfBLZ);
                rs.SetValue("Name", zahlNeu.EmpfName);
                rs.SetValue("Betrag", zahlNeu.Betrag);
                rs.SetValue("Währung", zahlNeu.Währung);
                rs.SetValue("Vwz", zahlNeu.Vwz);
                rs.SetLong("KategorieID", zahlNeu.Kategorie);
                rs.SetValue("TextSchl", zahlNeu.TextSchl);
                rs.SetValue("EndToEndId", zahlNeu.EndToEndId);
                rs.SetValue("Notiz", zahlNeu.Notiz);
                // Only the booking user's name is stored: the sender part is passed empty, so
                // AuftrSetSavedUser writes at most one UserBuch pair.
                if (User.SaveBuch)
                {
                    string s = clsUserSave.AuftrSetSavedUser(User.UserName, "", User.SaveBuch, User.SaveSend);
                    rs.SetValue("Signatur", s);
                }

                rs.Update();
                rs.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ZahlNeuOnlineAuftrag");
            }
        }
        #endregion

        #region Zusatz-Tabs
        /// <summary>
        /// Keys stored in the ZahlTabZusatz setting to remember the selected side tab; each one
        /// maps to one grid filler and one tab index in ZahlFillZusatzTab.
        /// </summary>
        public const string Z_FAV = "favs";
        public const string Z_EMP = "empf";
        public const string Z_UGE = "zahl";
        public const string Z_LAG = "last";
        public const string Z_UMS = "ums";


        /// <summary>
        /// Fills the side grid for the remembered tab, selects the tab with the matching index 0 to
        /// 4, and returns its caption. An unknown stored key leaves grid and tab unchanged and
        /// returns an empty string.
        /// </summary>
        public static string ZahlFillZusatzTab(MibelixDataGrid grdZusatz, Mibelix.Banco.DockControls.MibelixTabs tabZusatz, bool bFavRechts = true)
        {
            string s = "";
            RecordSet rs = null;
            string selTab = MibelixOption.Setting.ZahlTabZusatz;
            // With no stored key yet, favourites become the default and are saved back to the
            // setting.
            if (string.IsNullOrEmpty(selTab))
            {
                MibelixOption.Setting.ZahlTabZusatz = Z_FAV;
                selTab = Z_FAV;
            }
            switch (selTab)
            {
                case Z_FAV:
                    clsGrid.GridFillEmpfFav(grdZusatz);
                    s = "Favoriten: häufig verwendete Empfänger";
                    tabZusatz.SelectedIndex = 0;
                    break;
                case Z_EMP:
                    clsGrid.GridFillEmpfZahl(grdZusatz);
                    s = "Alle Empfänger";
                    tabZusatz.SelectedIndex = 1;
                    break;
                case Z_UGE:
                    // Sent transfers and sent direct debits share one filler and differ only in
                    // the order code passed.
                    clsGrid.GridFillZahlAuftr(grdZusatz, "HKCCS");
                    s = "Gesendete Überweisungen";
                    tabZusatz.SelectedIndex = 2;
                    break;
                case Z_LAG:
                    clsGrid.GridFillZahlAuftr(grdZusatz, "HKLAS");
                    s = "Gesendete Lastschriften";
                    tabZusatz.SelectedIndex = 3;
                    break;
                case Z_UMS:
                    clsGrid.GridFillUmsAktZahl(grdZusatz, User.AktivKontoId);
                    s = "Aktuellste Umsätze dieses Kontos";
                    tabZusatz.SelectedIndex = 4;
                    break;
            }
            return s;
        }
        /// <summary>
        /// Marks a recipient by setting its Anzahl counter to 10000; nothing happens if the ID is
        /// not found.
        /// </summary>
        public static void ZahlFavoritAdd(int ID)
        {
            RecordSet rs = new RecordSet();
            if (clsDb.SucheEmpfById(ID, rs))
            {
                rs.SetLong("Anzahl", 10000);
                rs.Update();
                rs.Close();
            }
        }
        /// <summary>
        /// Resets Anzahl to 0 for each listed recipient; a null or empty list does nothing, and IDs
        /// that are not found are skipped. The same RecordSet is refilled by SucheEmpfById for
        /// every ID and closed after each update.
        /// </summary>
        public static void ZahlFavoritDel(List<int> IdList)
        {
            if ((IdList != null) && (IdList.Count > 0))
            {
                RecordSet rs = new RecordSet();
                for (int i = 0; i < IdList.Count; i++)
                {
                    if (clsDb.SucheEmpfById(IdList[i], rs))
                    {
                        rs.SetLong("Anzahl", 0);
                        rs.Update();
                        rs.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then deletes the recipient and every payment that references it
        /// through EmpfID; Db falls back to User.Db when no connection is passed.
        /// </summary>
        public static void ZahlEmpfDel(int ID, Connection Db = null)
        {
            if (MibelixOption.MsgBox("Möchten Sie diesen Empfänger löschen?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                (Db ?? User.Db).Execute("DELETE FROM Empfänger WHERE ID = " + ID.ToString());
                (Db ?? User.Db).Execute("DELETE FROM Zahlungen WHERE EmpfID = @p0", ID);    // seine Zahlungen mit ihm
            }
        }
        #endregion

        #region auftragFelder
        /// <summary>
        /// Loads order ID into the form and returns its account ID, or 0 when ID is 0 or no row
        /// exists; KennungAuftrag and AuftrStatus change only when a row is found. The mode is set
        /// from the order code before the form is cleared and filled. The execution date starts as
        /// today and is replaced by the stored date only for the scheduled and direct-debit codes.
        /// </summary>
        public static int ZahlZeigeAuftrag(int ID, Mibelix.Banco.WpfControls.MibelixZahlform MibelixZahlFormular1, ref string KennungAuftrag, ref int AuftrStatus)
        {
            int iKontoID = 0;
            if (ID != 0)
            {
                RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = " + ID.ToString(), User.Db);
                if (!rs.EOF)
                {
                    iKontoID = rs.GetLong("KontoID");
                    KennungAuftrag = rs.GetValue("Kennung");
                    ZahlModusByKennung(MibelixZahlFormular1, KennungAuftrag);
                    MibelixZahlFormular1.Clear(true);
                    AuftrStatus = rs.GetLong("Status");
                    MibelixZahlFormular1.EmpfName = rs.GetValue("Name");
                    MibelixZahlFormular1.EmpfKontoNr = rs.GetValue("EmpfKonto");
                    MibelixZahlFormular1.EmpfBLZ = rs.GetValue("EmpfBLZ");
                    MibelixZahlFormular1.Währung = rs.GetValue("Währung");
                    // Orders without a stored currency are shown as EUR.
                    if (MibelixZahlFormular1.Währung == "")
                        MibelixZahlFormular1.Währung = "EUR";
                    MibelixZahlFormular1.Betrag = rs.GetValue("Betrag");
                    MibelixZahlFormular1.Vwz = rs.GetValue("Vwz");
                    MibelixZahlFormular1.TextSchl = rs.GetValue("TextSchl");
                    MibelixZahlFormular1.Kategorie = rs.GetLong("KategorieID");
                    MibelixZahlFormular1.MandatsRef = rs.GetValue("MandatsRef");
                    MibelixZahlFormular1.GlaeubigerId = rs.GetValue("GläubigerID");
                    MibelixZahlFormular1.EndToEndId = rs.GetValue("EndToEndId");
                    MibelixZahlFormular1.Notiz = rs.GetValue("Notiz");
                    MibelixZahlFormular1.AusfDatum = MibelixProcs.TodayHbci();


                    switch (KennungAuftrag)
                    {
                        // These codes carry first date, last date, unit and interval, which
                        // ZahlZeigeTerminDaten maps onto the form.
                        case "HKCDE"://überw. Änderung
                        case "HKDAE"://lastsch. Änderung
                        case "HKDAN":
                        case "HKCDN":
                            ZahlZeigeTerminDaten(MibelixZahlFormular1, rs.GetValue("DatumVon"), rs.GetValue("DatumBis"), rs.GetValue("ZeitEinheit"), rs.GetLong("Turnus"), true, KennungAuftrag);
                            break;
                        case "HKTUE"://überw. Einzeln//überw. Termin
                        case "HKTUA"://überw. Termin Änderung
                        case "HKCSE": //überw. Termin Löschung
                            MibelixZahlFormular1.AusfDatum = rs.GetValue("AusfDatum");
                            break;
                        case "HKDSE":
                        case "HKBSE":
                        case "HKDSC":
                            MibelixZahlFormular1.AusfDatum = rs.GetValue("AusfDatum");
                            break;
                        // For these codes Memo is copied into the DTAZV field, and only HKAUP sets
                        // AuslandAUP.
                        case "HKAUB":
                        case "HKAOM":
                        case "HKSTP":
                        case "HKAUP":
                            MibelixZahlFormular1.DTAZV = rs.GetValue("Memo");
                            if (KennungAuftrag == "HKAUP")
                            {
                                MibelixZahlFormular1.AuslandAUP = true;
                            }
                            else
                            {
                                MibelixZahlFormular1.AuslandAUP = false;
                            }
                            break;
                    }
                }
                rs.Close();
            }
            return iKontoID;
        }
        /// <summary>
        /// Sets the form mode from an order code; the three direct-debit codes also set the SEPA
        /// type. Unknown codes leave mode and type unchanged.
        /// </summary>
        public static void ZahlModusByKennung(Mibelix.Banco.WpfControls.MibelixZahlform MibelixZahlFormular1, string Kennung)
        {
            switch (Kennung)
            {
                case "HKCDE":
                case "HKCDN":
                    MibelixZahlFormular1.Modus = Mibelix.Banco.WpfControls.MibelixZahlform.MibelixZahlModus.Terminueberweisung;
                    break;
                case "HKCSE":
                case "HKCSA":
                    MibelixZahlFormular1.Modus = Mibelix.Banco.WpfControls.MibelixZahlform.MibelixZahlModus.Termingeldanlage;
                    break;
                case "HKUEB":
                case "HKCCS":
                    MibelixZahlFormular1.Modus = Mibelix.Banco.WpfControls.MibelixZahlform.MibelixZahlModus.Ueberweisung;
                    break;
                case "HKIPZ":
                    MibelixZahlFormular1.Modus = Mibelix.Banco.WpfControls.MibelixZahlform.MibelixZahlModus.Echtzeit;
                    break;
                case "HKUMB":
                case "HKCUM":
                    MibelixZahlFormular1.Modus = Mibelix.Banco.WpfControls.MibelixZahlform.MibelixZahlModus.Umbuchung;
                    break;
                case "HKLAS":
                case "HKDSE":
                    MibelixZahlFormular1.Modus = Mibelix.Banco.WpfControls.MibelixZahlform.MibelixZahlModus.Lastschrift;
                    MibelixZahlFormular1.Typ = Mibelix.Banco.WpfControls.MibelixZahlform.MibelixZahlTyp.SEPA;
                    break;
                case "HKBSE":
                    MibelixZahlFormular1.Modus = Mibelix.Banco.WpfControls.MibelixZahlform.MibelixZahlModus.Lastschrift;
                    MibelixZahlFormular1.Typ = Mibelix.Banco.WpfControls.MibelixZahlform.MibelixZahlTyp.SEPAB2B;
                    break;
                case "HKDSC":
                    MibelixZahlFormular1.Modus = Mibelix.Banco.WpfControls.MibelixZahlform.MibelixZahlModus.Lastschrift;
                    MibelixZahlFormular1.Typ = Mibelix.Banco.WpfControls.MibelixZahlform.MibelixZahlTyp.SEPAKopf;
                    break;
                case "HKAUB":
                case "HKAOM":
                case "HKSTP":
                case "HKAUP":
                    MibelixZahlFormular1.Modus = Mibelix.Banco.WpfControls.MibelixZahlform.MibelixZahlModus.Auslandsueberw;
                    // AuslandAUP is true only for HKAUP and false for the other three codes.
                    MibelixZahlFormular1.AuslandAUP = Kennung == "HKAUP";
                    break;
            }
        }
        /// <summary>
        /// The interval sign encodes the unit: weekly ("W") intervals become negative, and every
        /// other unit stays positive. Example: ZeitEinheit "W" with Turnus 2 gives -2, which
        /// ZahlManuellAuftrag turns back into unit "W" and Turnus 2.
        /// </summary>
        public static void ZahlZeigeTerminDaten(Mibelix.Banco.WpfControls.MibelixZahlform MibelixZahlFormular1, string Erstmals, string Letztmals, string ZeitEinheit, int Turnus, bool EditAuftrag = false, string KennungAuftrag = "")
        {
            MibelixZahlFormular1.AusfDatum = Erstmals;
            MibelixZahlFormular1.EndDatum = Letztmals;
            if (ZeitEinheit == "W")
                MibelixZahlFormular1.Turnus = -Turnus;
            else
                MibelixZahlFormular1.Turnus = Turnus;
        }
        #endregion
        /// <summary>
        /// The IBAN goes into the account number field and the BIC into the bank code field.
        /// </summary>
        public static void ZahlformSetIBANorKonto(Mibelix.Banco.WpfControls.MibelixZahlform MibelixZahlFormular1, string IBAN, string BIC)
        {
            MibelixZahlFormular1.EmpfKontoNr = IBAN;
            MibelixZahlFormular1.EmpfBLZ = BIC;
        }
        /// <summary>
        /// Copies recipient, IBAN, BIC, amount and purpose as five labelled lines to the clipboard
        /// and always returns true.
        /// </summary>
        public static bool ZahlCopyToClipboard(Mibelix.Banco.WpfControls.MibelixZahlform Zahl)
        {
            string sR;
            sR = "Empfänger: " + Zahl.EmpfName + Environment.NewLine;
            sR = sR + "IBAN: " + Zahl.EmpfKontoNr + Environment.NewLine;
            sR = sR + "BIC: " + Zahl.EmpfBLZ + Environment.NewLine;
            sR = sR + "Betrag: " + Zahl.Betrag + Environment.NewLine;
            sR = sR + "VWZ: " + Zahl.Vwz + Environment.NewLine;
            MibelixProcs.SetClipboardText(sR);
            return true;
        }

        #region Manuelle Aufträge anlegen
        /// <summary>
        /// erstellt manuellen Auftrag, wenn Feld aktuiert zugleich cmb-Feld Vormerkung
        /// </summary>
        ///<param name="Zahl">Zugriff auf das Zahlenfeld</param>
        ///<param name="Edit">Ändert Auftrag</param>
        /// <returns>Bestands-Id</returns>
        public static int ZahlManuellAuftrag(Mibelix.Banco.WpfControls.MibelixZahlform Zahl, bool Edit, int BestandID)
        {
            // Writes the form into Bestand, as a new row or over row BestandID when Edit is set.
            // Returns the new ID for inserts, but 0 for edits and on any error, which is shown in
            // a message box. Typ, dates, interval and Kennung are set per form mode; modes without
            // a case get only the common fields.
            string sZe, sDatum;
            int BestId = 0;
            try
            {
                RecordSet rs = new RecordSet();
                if (Edit)
                    rs.Open("SELECT * FROM Bestand WHERE ID = " + BestandID.ToString(), User.Db);
                else
                {
                    //es sind alle ok wir können einen Mandats bzw. manuellen Auftrag im Bestand anlegen
                    rs.Open("SELECT * FROM Bestand WHERE ID = 0", User.Db);
                    BestId = clsDb.FindLastID("Bestand") + 1;
                    rs.AddNew();
                    rs.SetLong("ID", BestId);
                }
                // Every row written here gets Status 8 and the active account, also when editing.
                rs.SetLong("Status", 8);
                rs.SetLong("KontoID", User.AktivKontoId);
                rs.SetValue("EmpfKonto", Zahl.EmpfKontoNr);
                rs.SetValue("EmpfBLZ", Zahl.EmpfBLZ);
                rs.SetValue("Name", Zahl.EmpfName.Trim());
                // Debit entries in manual fixed-term mode store the amount negated by prefixing a
                // minus sign to its text; for example, "12,50" becomes "-12,50".
                if (Zahl.Modus == Mibelix.Banco.WpfControls.MibelixZahlform.MibelixZahlModus.ManuelleTermingeldanlage && Zahl.Typ == Mibelix.Banco.WpfControls.MibelixZahlform.MibelixZahlTyp.Abbuchung)
                    rs.SetValue("Betrag", "-" + Zahl.Betrag);
                else
                    rs.SetValue("Betrag", Zahl.Betrag);
                rs.SetValue("Währung", Zahl.Währung);
                rs.SetValue("Vwz", Zahl.Vwz.Trim());
                rs.SetLong("Kategorie", Zahl.Kategorie);
                rs.SetValue("TextSchl", Zahl.TextSchl);
                rs.SetValue("EndToEndId", Zahl.EndToEndId);
                rs.SetValue("Notiz", Zahl.Notiz);
                switch (Zahl.Modus)
                {
                    case Mibelix.Banco.WpfControls.MibelixZahlform.MibelixZahlModus.Terminueberweisung:
                    case Mibelix.Banco.WpfControls.MibelixZahlform.MibelixZahlModus.ManuelleTermingeldanlage:
                        rs.SetLong("Typ", 12);
                        sDatum = Zahl.AusfDatum;
                        rs.SetValue("Erstmals", sDatum);
                        rs.SetValue("AusfDatum", sDatum);
                        rs.SetValue("Letztmals", Zahl.EndDatum);
                        // Interval encoding: 0 means one-off with an empty unit, positive values
                        // are months ("M"), and negative values are weeks ("W") stored as their
                        // absolute value, so -2 becomes Turnus 2 with unit "W".
                        if (Zahl.Turnus == 0)
                        {
                            rs.SetLong("Turnus", 0);
                            rs.SetValue("ZeitEinheit", "");
                        }
                        else if (Zahl.Turnus > 0)
                        {
                            rs.SetValue("ZeitEinheit", "M");
                            rs.SetLong("Turnus", Zahl.Turnus);
                        }
                        else
                        {
                            rs.SetValue("ZeitEinheit", "W");
                            rs.SetLong("Turnus", Math.Abs(Zahl.Turnus));
                        }
                        break;

                    case Mibelix.Banco.WpfControls.MibelixZahlform.MibelixZahlModus.Termingeldanlage:
                        rs.SetLong("Typ", 13);
                        sDatum = Zahl.AusfDatum;
                        rs.SetValue("AusfDatum", sDatum);
                        break;

                    case Mibelix.Banco.WpfControls.MibelixZahlform.MibelixZahlModus.Lastschrift:
                        //GlaeubigerId und MandatsRef sind in Bestmmitglied
                        //dort wird sie auch für die Datenaufbereitung verwendet
                        rs.SetValue("Memo", Zahl.GlaeubigerId + "\t" + Zahl.MandatsRef);

                        // Memo above holds creditor ID and mandate reference separated by a tab. A
                        // one-off debit gets Typ 15 and empty first, last and unit fields, while a
                        // recurring one gets Typ 14 with the same interval encoding as above.
                        if (Zahl.Turnus == 0)
                        {
                            rs.SetLong("Typ", 15);
                            sDatum = Zahl.AusfDatum;
                            rs.SetValue("AusfDatum", sDatum);
                            rs.SetValue("Erstmals", "");
                            rs.SetValue("Letztmals", "");
                            rs.SetValue("ZeitEinheit", "");
                        }
                        else
                        {
                            rs.SetLong("Typ", 14);
                            sDatum = Zahl.AusfDatum;
                            rs.SetValue("Erstmals", sDatum);
                            rs.SetValue("AusfDatum", sDatum);
                            rs.SetValue("Letztmals", Zahl.EndDatum);
                            if (Zahl.Turnus == 0)
                            {
                                rs.SetLong("Turnus", 0);
                                rs.SetValue("ZeitEinheit", "");
                            }
                            else if (Zahl.Turnus > 0)
                            {
                                rs.SetValue("ZeitEinheit", "M");
                                rs.SetLong("Turnus", Zahl.Turnus);
                            }
                            else
                            {
                                rs.SetValue("ZeitEinheit", "W");
                                rs.SetLong("Turnus", Math.Abs(Zahl.Turnus));
                            }
                        }
                        //Gläubiger gleich anlegen, kommt sonst bei der Datenaufbereitung
                        User.GID.Add(Zahl.GlaeubigerId, User.AktivKontoId, User.Db);

                        // The creditor is added before rs.Update, so it is registered even if
                        // saving fails. Kennung then follows the SEPA type: B2B and Kopf get their
                        // own codes and any other type gets HKDSE, matching what
                        // ZahlModusByKennung maps back.
                        if (Zahl.Typ == Mibelix.Banco.WpfControls.MibelixZahlform.MibelixZahlTyp.SEPAB2B)
                            rs.SetValue("Kennung", "HKBSE");
                        else
                            if (Zahl.Typ == Mibelix.Banco.WpfControls.MibelixZahlform.MibelixZahlTyp.SEPAKopf)
                                rs.SetValue("Kennung", "HKDSC");
                            else
                                rs.SetValue("Kennung", "HKDSE");
                        break;
                }

                rs.Update();
                clsManuell.WriteRemindDatei();
                User.DataChanged = true;
                // In edit mode BestId keeps its initial 0 even on success.
                return BestId;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Zahlung: ManuellAuftrag");
                return 0;
            }
        }
        #endregion

        #region Offline-Buchung anlegen
        /// <summary>
        /// erstellt Offline-Buchung im Umsatz
        /// </summary>
        /// <param name="Zahl">Zugriff Zahlenfelder</param>
        /// <param name="bSplit">true ermöglicht den Aufruf der Splitbuchung</param>
        public static bool ZahlOfflineBuchung(Mibelix.Banco.WpfControls.MibelixZahlform Zahl, bool bSplit)
        {
            // Adds one offline booking for the active account to Umsätze. For a transfer between
            // own accounts it also adds a counter-booking in the target account and links both
            // rows through UmbID. Returns false when the starting balance cannot be fetched or an
            // exception occurs, and true otherwise, including when the target account is rejected.
            string Letztes, SaldoAlt = "";
            int KontoIdNeu, BuchungsId, DestBuchID;
            string TextUmb, LastDatum;

            try
            {
                // SaldoVor is filled only for an account's first booking: with no earlier turnover
                // the current balance is requested online, and a failed request returns before
                // anything is written.
                LastDatum = MibelixProcs.GetLastUmsDatum(User.AktivKontoId, User.Db, User.IsSqlServer);
                //wenn sich kein Umsatz im Konto befindet, den Saldo online abfragen
                if (LastDatum == "")
                {
                    //online abfragen
                    if (clsUms.UmsOfflineSaldo(User.AktivKontoId, true))
                        SaldoAlt = User.AktivKonto.Saldo;
                    else
                        return false;
                }

                //Ausführungsdatum holen
                Letztes = Zahl.AusfDatum;

                //Offline-Umsatz speichern
                RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE ID = 0", User.Db);
                rs.AddNew();
                DestBuchID = clsDb.FindLastID("Umsätze") + 1;

                rs.SetLong("ID", DestBuchID);
                rs.SetLong("KontoID", User.AktivKontoId);
                rs.SetValue("BLZ_Konto", Zahl.EmpfBLZ);
                rs.SetValue("KontoNummer", Zahl.EmpfKontoNr);
                rs.SetValue("KontoWährung", User.AktivKonto.KontoWährung);
                rs.SetValue("Name", Zahl.EmpfName);
                rs.SetValue("Währung", Zahl.Währung);
                rs.SetValue("Vwz", Zahl.Vwz);
                // Booking, value and evaluation dates all take the execution date from the form.
                rs.SetValue("Buchungsdatum", Letztes);
                rs.SetValue("WertstellungsDatum", Letztes);
                rs.SetValue("AuswDatum", Letztes);

                rs.SetValue("Buchungstext", "Offline-Buchung");
                rs.SetValue("BuchungsID", clsDb.GetNextBuchungsID(User.AktivKontoId, Letztes));
                rs.SetLong("Status", 4);
                rs.SetLong("Kategorie", Zahl.Kategorie);
                // Sign rule: transfers between own accounts and debits store the amount with a
                // leading minus, and a transfer takes the target account's holder as name.
                if (Zahl.Typ == Mibelix.Banco.WpfControls.MibelixZahlform.MibelixZahlTyp.Umbuchung)
                {
                    rs.SetValue("Name", User.Konten.ItemByID(Zahl.UmbID).Inhaber);
                    rs.SetValue("Betrag", "-" + Zahl.Betrag);
                }
                else
                    if (Zahl.Typ == Mibelix.Banco.WpfControls.MibelixZahlform.MibelixZahlTyp.Abbuchung)
                        rs.SetValue("Betrag", "-" + Zahl.Betrag);
                    else
                        rs.SetValue("Betrag", Zahl.Betrag);

                rs.SetValue("SaldoVor", SaldoAlt);
                rs.SetValue("Notiz", Zahl.Notiz);
                rs.Update();
                rs.Close();

                //wenn Splitbuchung, den Aktuellen Umsätze anzeigen
                rs.Open("SELECT * FROM Umsätze WHERE ID = " + DestBuchID.ToString(), User.Db);
                // The row reopened above by its ID is the stored record that split editing and the
                // counter-booking work on.
                User.DataChanged = true;
                if (bSplit)
                {
                    clsUms.UmsSplitEdit(rs);
                }
                //Umbuchung in entsprechendem Konto zusätzlich durchführen
                if (Zahl.Typ == Mibelix.Banco.WpfControls.MibelixZahlform.MibelixZahlTyp.Umbuchung)
                {
                    KontoIdNeu = Zahl.UmbID;

                    KontoDaten kda = User.Konten.ItemByID(KontoIdNeu);
                    if (kda != null)
                    {
                        // Only a target account of type BankCash receives a counter-booking; for
                        // any other type a message is shown and the method still returns true.
                        if (kda.KontoTyp == mibelixKontoTyp.BankCash)
                        {
                            rs.AddNew();
                            // The counter-booking carries the positive amount, the source
                            // account's details, and UmbID pointing to the source row.
                            rs.SetLong("ID", clsDb.FindLastID("Umsätze") + 1);
                            rs.SetLong("KontoID", KontoIdNeu);
                            rs.SetValue("BLZ_Konto", User.AktivKonto.BLZ_Konto);
                            rs.SetValue("KontoNummer", User.AktivKonto.KontoNummer);
                            rs.SetValue("Name", User.AktivKonto.Inhaber);
                            rs.SetValue("Betrag", Zahl.Betrag);
                            rs.SetValue("Währung", Zahl.Währung);
                            rs.SetValue("Vwz", Zahl.Vwz);
                            rs.SetValue("Buchungsdatum", Letztes);
                            rs.SetValue("WertstellungsDatum", Letztes);
                            rs.SetValue("AuswDatum", Letztes);
                            rs.SetValue("Buchungstext", "Offline-Buchung");
                            rs.SetValue("BuchungsID", clsDb.GetNextBuchungsID(KontoIdNeu, Letztes));
                            rs.SetLong("Status", 4);
                            rs.SetLong("Kategorie", Zahl.Kategorie);
                            rs.SetValue("Notiz", Zahl.Notiz);
                            rs.SetLong("UmbID", DestBuchID);

                            // Its ID is read before Update so that the source row can be linked
                            // back to it afterwards.
                            BuchungsId = rs.GetLong("ID");
                            rs.Update();

                            //Saldo berechnen
                            MibelixProcs.UmsBerechneSaldoAb(KontoIdNeu, User.Db, Letztes);

                            //Feldname schließen/öffnen, damit berechneter Saldo nachgelesen wird
                            rs.Close();
                            // Reopening the source row lets it receive the counter-booking's ID in
                            // UmbID, completing the two-way link.
                            rs.Open("SELECT * FROM Umsätze WHERE ID = " + DestBuchID.ToString(), User.Db);

                            if (!rs.EOF)
                            {
                                rs.SetLong("UmbID", BuchungsId);
                                rs.Update();
                                rs.Close();
                            }

                            // The success message appears only while the UmbuckMessage flag is
                            // set, and the flag is also passed to MsgBox.
                            if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.UmbuckMessage))
                                MibelixOption.MsgBox("Die Umbuchung wurde erfolgreich angelegt.", "Umbuchung", MessageBoxButton.OK, MibelixOption.mibelixFlags.UmbuckMessage);
                        }
                        else
                            MibelixOption.MsgBox("Gegenkonto ist kein Offline-Konto", "OfflineBuchung");
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Errors show the full exception text, including the stack trace, and make the
                // method return false.
                MessageBox.Show(ex.ToString(), "Zahlung: OfflineBuchung");
                return false;
            }
        }
        #endregion
    }
}
