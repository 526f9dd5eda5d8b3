using System;
using System.Collections.Generic;
using System.Linq;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Exe.Pages;
using System.Windows;
using Mibelix.Banco.Controls;
using System.Windows.Controls;
using System.Windows.Media;
using Mibelix.Banco.Grids;
using System.Windows.Forms;
using System.IO;
using Mibelix.Banco.Print;
using Mibelix.Banco.Option;
using Mibelix.Banco.Print.Objects;
using Mibelix.Banco.Print.Drawing;
using Mibelix.Banco.Sepa;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Sammellauf;

namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Static helper for collective SEPA orders (tables Sammelaufträge and SammelEinzel). It keeps
    /// UI and print state in static fields, so calls are not reentrant and assume a single UI
    /// thread.
    /// </summary>
    public static class clsSammel
    {
        /// <summary>Status, mit dem AuftragEinfügen einen Sammelauftrag in die Aufträge stellt (5 = noch nicht gesendet).</summary>
        public static class AuftragsModus { public const int Sammel1 = 5; }
        /// <summary>
        /// SQL fragment that matches the credit-transfer job codes. It is also used with IndexOf to
        /// classify a Kennung, so an empty Kennung (IndexOf returns 0) counts as a transfer.
        /// </summary>
        public const string sKennSU = "(Kennung = 'HKSUB' OR Kennung = 'HKTSE' OR Kennung = 'HKCME' OR Kennung = 'HKCCM' OR Kennung = 'HKIPM') ";
        /// <summary>
        /// SQL fragment that matches the direct-debit job codes. Like sKennSU, it is also used as a
        /// substring lookup for Kennung.
        /// </summary>
        public const string sKennSL = "(Kennung = 'HKSLA' OR Kennung = 'HKSLE' OR Kennung = 'HKDME' OR Kennung = 'HKBME' OR Kennung = 'HKDMC') ";

        public const string TURNUS_EINMALIG = "einmalig";
        public const string TURNUS_M1 = "jeden Monat";
        public const string TURNUS_M2 = "jeden 2. Monat";
        public const string TURNUS_M3 = "jedes Quartal";
        public const string TURNUS_M4 = "jeden 4. Monat";
        public const string TURNUS_M5 = "jeden 5. Monat";
        public const string TURNUS_M6 = "jedes Halbjahr";
        public const string TURNUS_M9 = "jeden 9. Monat";
        public const string TURNUS_M12 = "jedes Jahr";
        public const string TURNUS_M24 = "alle 2 Jahren";
        public const string TURNUS_W1 = "jede Woche";
        public const string TURNUS_W2 = "jede 2. Woche";
        public const string TURNUS_W4 = "jede 4. Woche";
        /// <summary>
        /// Stored Turnus value for a blank schedule. SelectTurnusCombvo and GetTurnusAsText treat
        /// it like one-time (0).
        /// </summary>
        public const int TURNUS_LEER = -2;
        public const string TURNUS_INDIVIDUELL = "Individuell";
        /// <summary>
        /// Zahlungen.Flags value that marks a MultiPay payment as done or expired.
        /// IsMultiPayFaellig skips rows with this flag.
        /// </summary>
        public const int FLAG_MP_OLD = 2;
        /// <summary>
        /// Zahlungen.Flags value for deleted MultiPay payments. IsMultiPayFaellig also skips rows
        /// with this flag.
        /// </summary>
        public const int FLAG_MP_DEL = 3;

        public const string SEPA_LAST_TYP_BASIS = "SEPA-Basis Sammellastschrift";
        public const string SEPA_LAST_TYP_FIRMA = "SEPA-Firmen Sammellastschrift";
        public const string SEPA_LAST_TYP_CORE1 = "SEPA-COR1 Sammellastschrift";
        public const string SEPA_LAST_TYP_MULTI = "Multi";

        public const string F_SAMMEL_UEB = "Sammelüberweisung";
        public const string F_SAMMEL_LAS = "Sammellastschrift";
        public const string SEPA_MANDAT_FEHLT = "(fehlt)";
        public const int MODE_RUECKZAHLUNG = 1;
        public const int MODE_NEUSAMMEL = 2;
        public const int MOD_SAMMELLAUF_SAMMEL = 1;
        public const int MOD_SAMMELLAUF_MULTIPAY = 2;
        public const int MOD_SAMMELLAUF_CHECKSTART = 3;
        public const string COL_NUM = "Nr";
        public const string COL_NAM = "Name";
        public const string COL_IBN = "IBAN";
        public const string COL_BIC = "BIC";
        public const string COL_KAT = "Kategorie";
        public const string COL_BET = "Betrag";
        public const string COL_NTZ = "Notiz";
        public const string COL_VWZ = "Verwendungszweck";
        public const string COL_MDT = "Mandatsreferenz";

        private static object mGridObj;
        private static MibelixDataGrid mGrid { get { return (MibelixDataGrid)mGridObj; } set { mGridObj = value; } }

        public enum eSammelChangeModus
        {
            Sammel = 1,
            MultiPay = 2
        }
        /// <summary>
        /// Id of the collective order currently being edited. SaveNewSammel sets it, and
        /// Einzel2Sammel reads it after the frmSammelNeu dialog closes.
        /// </summary>
        public static int gAktSammelID = 0;
        public static int gAktKontoID = 0;
        public static bool SortAscending = true;
        public static string SortColName = "";
        public static int SortColIndex = 0;
        public enum eSammelSentModus
        {
            Nothing = 1,
            Einzel = 2,
            Termin = 3,
            Datei = 4,
            Open = 5,
            Sent = 6,
            Auftrag = 7,
            MultiPay = 8
        }
        /// <summary>
        /// Running totals for DruckSammelListe. Only SammelZahlungsbelegDruck resets them, so other
        /// list prints add onto values left from earlier prints.
        /// </summary>
        private static double gesEinnahmen = 0.0;
        private static double gesAusgaben = 0.0;
        public static bool bDateOK = false;
        public static bool mSammelDeleted = false;
        private static List<string> VisCols = new List<string>();
        private static List<int> VisColIndex = new List<int>();
        public static CBItem[] mcbItems;
        public static List<SammelVergleich> lstSammel = new List<SammelVergleich>();
        private static List<int> lstSammelRows = new List<int>();
        public static List<int> EinzelIDs = new List<int>();
        public static bool gbChangeAll = false;
        public static bool bFromSent = false;
        public static bool bGutschrift = false;
        /// <summary>
        /// Row counter for printed tables. Each print entry point resets it to 1 before adding
        /// rows.
        /// </summary>
        private static int Nr = 0;
        /// <summary>
        /// Typ of the first due MultiPay payment, set as a side effect of IsMultiPayFaellig.
        /// </summary>
        private static int mModus = 0;
        private static DateTime mDate = DateTime.Now;
        public static string MB_FEHLER = "Ein fehler ist aufgetreten!\r\n";
        /// <summary>
        /// Item order must match the index mapping in GetSequenzTyp.
        /// </summary>
        public static void FillSequenzCombo(MibelixComboBox cbo)
        {
            cbo.Items.Clear();
            cbo.Items.Add("Erstmalig (FRST)");
            cbo.Items.Add("Wiederkehrend (RCUR)");
            cbo.Items.Add("Einmalig (OOFF)");
            cbo.Items.Add("Letztmalig (FNAL)");
            cbo.SelectedIndex = 0;
        }
        /// <summary>
        /// Maps a combo index from FillSequenzCombo to the SEPA sequence code. Out-of-range indexes
        /// give FRST.
        /// </summary>
        public static string GetSequenzTyp(int index)
        {
            switch (index)
            {
                case 0:
                    return "FRST";
                case 1:
                    return "RCUR";
                case 2:
                    return "OOFF";
                case 3:
                    return "FNAL";
                default:
                    return "FRST";
            }
        }
        /// <summary>
        /// Item order defines the combo indexes that SelectTurnusCombvo and
        /// GetTurnusAsLong(bAlle=true) translate.
        /// </summary>
        public static void FillTurnusCombo(MibelixComboBox cbo)
        {
            cbo.Items.Clear();
            cbo.Items.Add(TURNUS_EINMALIG);
            cbo.Items.Add(TURNUS_M1);
            cbo.Items.Add(TURNUS_M2);
            cbo.Items.Add(TURNUS_M3);
            cbo.Items.Add(TURNUS_M4);
            cbo.Items.Add(TURNUS_M5);
            cbo.Items.Add(TURNUS_M6);
            cbo.Items.Add(TURNUS_M9);
            cbo.Items.Add(TURNUS_M12);
            cbo.Items.Add(TURNUS_W1);
            cbo.Items.Add(TURNUS_W2);
            cbo.Items.Add(TURNUS_W4);
            cbo.SelectedIndex = 0;
        }
        /// <summary>
        /// Maps a stored Turnus value to its index in FillTurnusCombo. Weekly values are periods
        /// per year (52, 26, 13), while monthly values are the month step. Unknown values select
        /// index 0.
        /// </summary>
        public static int SelectTurnusCombvo(int turnus)
        {
            switch (turnus)
            {
                case TURNUS_LEER:
                case -1:
                case 0: //einmalig
                    return 0;
                case 1: //jeden Monat
                    return 1;
                case 2: //jeder 2. Mon
                    return 2;
                case 3: //quartal
                    return 3;
                case 4: //jeden 4. Mon
                    return 4;
                case 5: //jeden 5. Mon
                    return 5;
                case 6: //halbjahr
                    return 6;
                case 9: //jeden 9. Mon
                    return 7;
                case 12: //jedes Jahr
                    return 8;
                case 52: //jede Woche
                    return 9;
                case 26: //alle 2 Wochen
                    return 10;
                case 13: //alle 4 Wochen
                    return 11;
            }
            return 0;
        }
        /// <summary>
        /// Returns executions per year rather than the stored Turnus value. For example, monthly
        /// gives 12 and quarterly gives 4. Both one-time and yearly give 1, and Individuell gives
        /// 999. TURNUS_M5 and TURNUS_M9 have no case and fall to the default of 1.
        /// </summary>
        public static int GetTurnusFromText(string Turnus)
        {
            switch (Turnus)
            {
                case TURNUS_EINMALIG:
                    return 1;
                case TURNUS_M1:
                    return 12;
                case TURNUS_M2:
                    return 6;
                case TURNUS_M3:
                    return 4;
                case TURNUS_M4:
                    return 3;
                case TURNUS_M6:
                    return 2;
                case TURNUS_M12:
                    return 1;
                case TURNUS_W1:
                    return 52;
                case TURNUS_W2:
                    return 26;
                case TURNUS_W4:
                    return 13;
                case TURNUS_INDIVIDUELL:
                    return 999;
                default:
                    return 1;
            }
        }
        /// <summary>
        /// Inverse display mapping for stored Turnus values. Values 5 and 9 have no case here and
        /// come out as einmalig.
        /// </summary>
        public static string GetTurnusAsText(int Turnus)
        {
            switch (Turnus)
            {
                case TURNUS_LEER:
                case -1:
                case 0:
                    return TURNUS_EINMALIG;
                case 1:
                    return TURNUS_M1;
                case 2:
                    return TURNUS_M2;
                case 3:
                    return TURNUS_M3;
                case 4:
                    return TURNUS_M4;
                case 6:
                    return TURNUS_M6;
                case 12:
                    return TURNUS_M12;
                case 13:
                    return TURNUS_W4;
                case 26:
                    return TURNUS_W2;
                case 52:
                    return TURNUS_W1;
                case 999:
                    return TURNUS_INDIVIDUELL;
            }
            return TURNUS_EINMALIG;
        }
        /// <summary>
        /// With bAlle, this inverts SelectTurnusCombvo (index 7 gives 9, index 9 gives 52). Without
        /// it, the index refers to a shorter list: once, monthly, quarterly, half-year, yearly,
        /// individual (999). Other indexes are returned unchanged.
        /// </summary>
        public static int GetTurnusAsLong(int index, bool bAlle)
        {
            if (bAlle)
            {
                switch (index)
                {
                    case 0: //einmalig
                        return 0;
                    case 1: //jeden Monat
                        return 1;
                    case 2: //jeden 2. Monat
                        return 2;
                    case 3: //quartal
                        return 3;
                    case 4: //jeden 4. Mon
                        return 4;
                    case 5: //jeden 5. Mon
                        return 5;
                    case 6: //halbjahr
                        return 6;
                    case 7: //jeden 9. Mon
                        return 9;
                    case 8: //jedes Jahr
                        return 12;
                    case 9: //jede Woche
                        return 52;
                    case 10: //alle 2 Wochen
                        return 26;
                    case 11: //alle 4 Wochen
                        return 13;
                }
                return 0;
            }
            else
            {
                switch (index)
                {
                    case 0: //einmalig
                        return 0;
                    case 1: //jeden Monat
                        return 1;
                    case 2: //quartal
                        return 3;
                    case 3: //halbjahr
                        return 6;
                    case 4: //jedes Jahr
                        return 12;
                    case 5:
                        return 999;
                }
                return index;
            }
        }
        /// <summary>
        /// Maps a stored Turnus value to the index of the short list used by GetTurnusAsLong(index,
        /// false). Unmapped values give 0.
        /// </summary>
        public static int GetTurnusAsLong_Budget(int index)
        {
            switch (index)
            {
                case 0: //einmalig
                    return 0;
                case 1: //jeden Monat
                    return 1;
                case 3: //quartal
                    return 2;
                case 6: //halbjahr
                    return 3;
                case 12: //jedes Jahr
                    return 4;
                case 999: //individuell
                    return 5;
            }
            return 0;
        }
        /// <summary>
        /// Fills the combo box and rebuilds mcbItems in the same loop. mcbItems[0] is a placeholder
        /// (-1, ""), and group n sits at slot n. The combo box gets a matching "alle Gruppen" entry
        /// only when bAlle is set. Only groups with typ = -1 are loaded.
        /// </summary>
        public static void FillGruppenCombo(MibelixComboBox cbo, bool bAlle = true)
        {
            cboMultiPayGruppe item = new cboMultiPayGruppe();
            if (bAlle)
            {
                item.Gruppe = "alle Gruppen";
                item.ID = -1;
                item.Nr = 0;
                cbo.Items.Add(item);
            }
            using (RecordSet rsG = new RecordSet("select * from Gruppen where typ = -1 order by ID", User.Db))
            {
                int nr = 1;
                // Sized RecordCount + 1 to make room for the placeholder at index 0.
                mcbItems = new CBItem[rsG.RecordCount + 1];
                CBItem cb = new CBItem(-1, "");
                mcbItems.SetValue(cb, 0);

                rsG.MoveFirst();
                while (!rsG.EOF)
                {
                    item = new cboMultiPayGruppe();
                    item.Gruppe = rsG.GetValue(COL_NAM);
                    item.ID = rsG.GetLong("ID");
                    item.Nr = nr;
                    cb = new CBItem(item.ID, item.Gruppe);
                    cbo.Items.Add(item);
                    mcbItems.SetValue(cb, nr++);
                    rsG.MoveNext();
                }
            }
            // Without bAlle and with no groups, the combo box is empty, and setting SelectedIndex
            // to 0 is out of range.
            cbo.SelectedIndex = 0;
        }
        /// <summary>
        /// Lists only the debit types the account's bank allows. If none is allowed, setting
        /// SelectedIndex to 0 on an empty combo box is out of range.
        /// </summary>
        public static void FillSammelTypCombo(MibelixComboBox cbo, int KontoID)
        {
            cbo.Items.Clear();
            if (clsGVs.HbGVErlaubt("HKDME", false, KontoID))
                cbo.Items.Add(SEPA_LAST_TYP_BASIS);
            if (clsGVs.HbGVErlaubt("HKBME", false, KontoID))
                cbo.Items.Add(SEPA_LAST_TYP_FIRMA);
            if (clsGVs.HbGVErlaubt("HKDMC", false, KontoID))
                cbo.Items.Add(SEPA_LAST_TYP_CORE1);
            cbo.SelectedIndex = 0;
        }
        /// <summary>
        /// Picks the first job code allowed for any account (KontoID 0), in the order HKDME, HKDMC,
        /// HKBME for collective orders and HKDSE, HKDSC, HKBSE for single ones. If none is allowed
        /// it still returns HKDME or HKDSE, so callers must check again with HbGVErlaubt.
        /// </summary>
        public static string GetSammelKennung(bool bGutschrift, bool bSammel = true)
        {
            if (bGutschrift)
                return clsJobs.HKCCM;
            else
            {
                if (bSammel)
                {
                    if (clsGVs.HbGVErlaubt("HKDME", false, 0))
                        return "HKDME";
                    else
                        if (clsGVs.HbGVErlaubt("HKDMC", false, 0))
                            return "HKDMC";
                        else
                            if (clsGVs.HbGVErlaubt("HKBME", false, 0))
                                return "HKBME";
                            else
                                return "HKDME";
                }
                else
                {
                    if (clsGVs.HbGVErlaubt("HKDSE", false, 0))
                        return "HKDSE";
                    else
                        if (clsGVs.HbGVErlaubt("HKDSC", false, 0))
                            return "HKDSC";
                        else
                            if (clsGVs.HbGVErlaubt("HKBSE", false, 0))
                                return "HKBSE";
                            else
                                return "HKDSE";
                }
            }
        }
        // Check SammelKennung
        public static string CheckSammelKennung(bool bGut, string Typ, string sKenn, bool bManual, bool bSofort, bool bEchtzeit)
        {
            string result = "";
            string s1 = "";
            if (bGut)
            {
                if (bSofort)
                {
                    if (bEchtzeit)
                        result = clsJobs.HKIPM;
                    else
                        result = clsJobs.HKCCM;
                }
                else
                {
                    if (bManual)
                        result = clsJobs.HKCCM;
                    else
                    {
                        // Both branches test the same permission, so the sKenn check does not
                        // change the result.
                        if (sKenn == clsJobs.HKCCM && clsGVs.HbGVErlaubt(clsJobs.HKCME, false, 0))
                            result = clsJobs.HKCME;
                        else
                            if (clsGVs.HbGVErlaubt(clsJobs.HKCME, false, 0))
                            result = clsJobs.HKCME;
                        else
                            s1 = "SEPA-Sammelüberweisungen";
                    }
                }
            }
            else
            {
                switch (Typ)
                {
                    case SEPA_LAST_TYP_BASIS:
                        result = "HKDME";
                        break;
                    case SEPA_LAST_TYP_FIRMA:
                        result = "HKBME";
                        break;
                    case SEPA_LAST_TYP_CORE1:
                        result = "HKDMC";
                        break;
                    // Multi keeps the caller's existing code unchanged.
                    case SEPA_LAST_TYP_MULTI:
                        result = sKenn;
                        break;
                    default:
                        result = "HKDME";
                        break;
                }
            }
            if (s1 != "")
            {
                string s = "Bitte beachten Sie dass, für die gewählte Konto " + s1 + " nicht unterstützt sind.\r\nBitte ändern Sie den Auftrag.";
                System.Windows.MessageBox.Show(s, "Sammelauftrag speichern", System.Windows.MessageBoxButton.OK);
                return string.Empty;
            }
            else
                return result;
        }

        /// <summary>
        /// Sammelauftrag updaten (Anzahl Einzelaufträge, Gesamtbetrag
        /// </summary>
        /// <param name="ID">unique Id des Sammelauftrags</param>
        public static void UpdateSammelDetails(int ID)
        {
            double iBetrag = 0.0;
            int iAnz = 0;
            string Name=""; ;
            try
            {
                RecordSet rs = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + ID.ToString(), User.Db);
                if (rs.State() == 1)
                {
                    if (!rs.EOF)
                    {
                        // MoveLast followed by MoveFirst is kept before reading the current row.
                        rs.MoveLast();
                        rs.MoveFirst();
                        iBetrag = GetSammelBetrag(ID, out iAnz);
                        // Rounded to cents so that summing doubles (for example 0.1 + 0.2 =
                        // 0.30000000000000004) is stored as 0.3.
                        iBetrag = Math.Round(iBetrag, 2);
                        Name = rs.GetValue(COL_NAM);
                        rs.SetValue(COL_BET, iBetrag.ToString());
                        rs.SetValue("Anzahl", iAnz.ToString());
                        rs.Update();
                        // Aufträge stores the item count in its Turnus column, as UpdateAuftrag
                        // shows.
                        if (DoesAuftragExist(ID))
                        {
                            UpdateAuftrag(ID, iAnz, iBetrag);
                        }
                    }
                }
                rs.Close();
                // If the Sammelaufträge row was not found, iAnz is still 0 and the delete prompt
                // also appears, using an empty name.
                if (iAnz == 0)
                {
                    if (System.Windows.MessageBox.Show("Der Sammelauftrag '" + Name + "' enthält keine EInzelaufträge. Möchten Sie dies löschen?", "Sammelauftrag aktualisieren", System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        User.Db.Execute("Delete from Sammelaufträge where ID = " + ID.ToString());
                        User.Db.Execute("Delete from Aufträge where Typ = " + (int)MibelixOption.mibelixJobsTyp.Sammelauftrag + " and SammelID = " + ID.ToString());
                        mSammelDeleted = true;
                    }
                }
            }
            catch
            { //FillSammelList wird ständig aufgerufen
            }
        }
        /// <summary>
        /// Betrag und Anzahl eines Sammelauftrags berechnen
        /// </summary>
        /// <param name="ID">unique Id des Sammelauftrags</param>
        /// <param name="Anzahl">ref Anzahl der Sammelaufträge</param>
        /// <returns>Gesamtbetrag der Sammelauftrags</returns>
        public static double GetSammelBetrag(int ID, out int Anzahl)
        {
            double erg = 0.0;
            Anzahl = 0;
            using (RecordSet rs = new RecordSet("Select * from SammelEinzel where SammelID = " + ID.ToString(), User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    erg += MibelixProcs.BetragWert(rs.GetValue(COL_BET));
                    Anzahl++;
                    rs.MoveNext();
                }
                rs.Close();
            }
            return erg;
        }
        /// <summary>
        /// neue Sammelauftrag ID ermitteln ( für die neue Seite: SammelmodusNeu )
        /// </summary>
        /// <returns></returns>
        public static int GetNewSammelID()
        {
            bool bAgain = true;
            string kenn = "";
            int cntr = 0;
            int sammelID = clsDb.FindLastID("Sammelaufträge") + 1;
            while (bAgain)
            {
                bAgain = IstEinzelAuftragVorhanden(sammelID, ref kenn);
                if (bAgain)
                {
                    using (RecordSet rs = new RecordSet("Select * from Sammelaufträge where ID = 0", User.Db))
                    {
                        rs.AddNew();
                        rs.SetLong("ID", sammelID);
                        rs.SetLong("KontoID", User.AktivKontoId);
                        rs.SetValue("Kennung", kenn);
                        rs.SetValue(COL_NAM, "Sammelauftrag_" + sammelID.ToString());
                        rs.SetValue(COL_BET, "0");
                        rs.SetValue("Währung", User.AktivKonto.KontoWährung);
                        // 0x10 is the same Flags value SaveNewSammel writes for a new header.
                        rs.SetLong("Flags", 0x10);
                        rs.SetValue("RefNr", "");
                        rs.SetLong("Turnus", TURNUS_LEER);
                        rs.SetValue("Datum", MibelixProcs.TodayHbci());
                        rs.SetValue("Zeit", MibelixProcs.NowHbci());
                        if (User.Is4AugenPrinzip)
                        {
                            if (User.SaveBuch)
                            {
                                rs.SetValue("Signatur", clsUserSave.AuftrSetSavedUser(User.UserName, "", User.SaveBuch, User.SaveSend));
                            }
                        }
                        rs.Update();
                    }

                    sammelID++;
                    if (cntr++ > 10)
                        return 0;
                }
            }
            return sammelID;
        }
        /// <summary> Stimmt die Sammelauftrag Kennung mit Einzelauftrag überien?
        /// </summary>
        /// <param name="SammelID">Sammelauftrag ID</param>
        /// <param name="Kennung">Vergleichskennung</param>
        /// <returns>true false</returns>
        private static bool IstEinzelAuftragVorhanden(int SammelID, ref string Kennung)
        {
            using (RecordSet rs = new RecordSet("Select * from SammelEinzel where SammelID = " + SammelID.ToString(), User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    Kennung = rs.GetValue("Kennung");
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// neue SammelId ermitteln
        /// es wird geprüft ob der Sammelauftrag leer ist, ggf. wird nicht das save aufgerufen
        /// </summary>
        /// <param name="bGutschrift">einnhame, ausgabe</param>
        /// <returns>true OK</returns>
        public static bool SaveNewSammel(bool bGutschrift)
        {
            bool bNewRecord = true;
            // If several unnamed drafts exist, only the first is looked at.
            RecordSet rs = new RecordSet("select * from Sammelaufträge where Name = ''", User.Db);
            rs.MoveFirst();
            if (!rs.EOF)
            {
                if (rs.GetLong("Anzahl") > 0 || rs.GetLong("Status") == 1)
                {
                    rs.SetValue(COL_NAM, GetNewSammelName(bGutschrift));
                    rs.Update();
                }
                else
                    bNewRecord = false;
            }
            string sKenn = GetSammelKennung(bGutschrift);
            // Only debits get a preset execution date. Transfers leave it empty.
            string sAusDate = bGutschrift ? "" : GetAusfDatum(sKenn);
            if (clsGVs.HbGVErlaubt(sKenn, false, 0))
            {
                int sammelId = 0;
                if (bNewRecord)
                {
                    rs.Close();
                    rs.Open("select * from Sammelaufträge", User.Db);
                    rs.AddNew();
                    // The id is taken after AddNew. Two instances saving at the same moment could
                    // compute the same max + 1.
                    sammelId = clsDb.FindLastID("Sammelaufträge") + 1;
                    rs.SetLong("ID", sammelId);
                }
                else
                {
                    rs.MoveFirst();
                    sammelId = rs.GetLong("ID");
                }

                rs.SetLong("KontoID", User.AktivKonto.KontoID);
                rs.SetValue("Kennung", sKenn);
                rs.SetValue(COL_NAM, "");
                rs.SetValue("GläubigerID", User.GID.GetIDByKonto(User.AktivKonto.KontoID));
                rs.SetValue(COL_BET, "");
                rs.SetValue("Währung", User.AktivKonto.KontoWährung);
                rs.SetLong("Flags", 0x10);
                rs.SetValue("RefNr", "");
                rs.SetLong("Turnus", 0);
                rs.SetValue("Sequenz", "FRST");
                rs.SetValue("AusfDatum", sAusDate);
                rs.SetValue("Datum", MibelixProcs.TodayHbci());
                rs.SetValue("Zeit", MibelixProcs.NowHbci());
                if (User.Is4AugenPrinzip)
                {
                    if (User.SaveBuch)
                    {
                        rs.SetValue("Signatur", clsUserSave.AuftrSetSavedUser(User.UserName, "", User.SaveBuch, User.SaveSend));
                    }
                }
                rs.Update();
                gAktSammelID = sammelId;
            }
            else
            {
                sKenn += bGutschrift ? " : Sammelüberweisungen" : " : Sammellastschriften";
                System.Windows.MessageBox.Show(sKenn + " werden für dieses Konto nicht unterstützt.", "Sammelauftrag erstellen");
                return false;
            }
            return true;
        }
        // bestehende leere Sammelaufträge löschen
        public static void DeleteLeerSammelauftraege()
        {
            User.Db.Execute("DELETE from Sammelaufträge where Anzahl = 0 and status = 0");
        }
        /// <summary>
        /// Deletes unnamed open drafts that have both zero items and a zero amount. Named empty
        /// orders are kept.
        /// </summary>
        public static void DeleteSammelWithoutName()
        {
            RecordSet rs = new RecordSet("select * from Sammelaufträge where Name = '' and status = 0", User.Db);
            rs.MoveFirst();
            int anz = 0;
            int ID = 0;
            double betrag = 0.0;
            while (!rs.EOF)
            {
                anz = rs.GetLong("Anzahl");
                betrag = MibelixProcs.BetragWert(rs.GetValue(COL_BET));
                if (anz == 0 && betrag == 0.0)
                {
                    ID = rs.GetLong("ID");
                    User.Db.Execute("DELETE FROM Sammelaufträge WHERE ID = " + ID.ToString());
                }
                rs.MoveNext();
            }
        }
        // neue Sammel den Namen geben
        public static void UpdateNewSammel(bool bGutschrift)
        {
            string sNew = GetNewSammelName(bGutschrift);
            RecordSet rs = new RecordSet("select * from Sammelaufträge where Name = ''", User.Db);
            rs.MoveFirst();
            if (!rs.EOF)
            {
                rs.SetValue(COL_NAM, sNew);
                rs.Update();
            }
            rs.Close();
        }
        /// <summary>
        /// Ausführungsdatum ermitteln (heute + SEPA-Vorlauftage)
        /// </summary>
        /// <param name="Kennung">Jobkennung</param>
        /// <returns>Datum HBCI</returns>
        public static string GetAusfDatum(string Kennung)
        {
            long iTage = 2;
            if (iTage < 1)
            {
                iTage = Kennung == clsJobs.HKDMC ? 2 : 6;
            }
            return MibelixProcs.ConvDate2Hbci(clsSepa.SEPAVorlaufDatum(DateTime.Now, iTage));
        }
        /// <summary> Name des Sammelauftrags ermitteln: Typ_ID, bei Konflikt wird die ID hochgezählt
        /// </summary>
        /// <param name="bGutschrift">einnahme, ausgabe</param>
        /// <returns>new name</returns>
        public static string GetNewSammelName(bool bGutschrift)
        {
            int iC = User.Db.GetMax("ID", "Sammelaufträge") + 1;
            int i = 0;
            string s1 = "";
            while (i < 50)
            {
                s1 = bGutschrift ? F_SAMMEL_UEB : F_SAMMEL_LAS;
                s1 = s1 + "_" + iC.ToString();
                if (CheckSammelName(s1, 0))
                {
                    iC++;
                    i++;
                }
                else
                {
                    break;
                }
            }
            return s1;
        }
        /// <summary>
        ///  Sammelauftrag mit seinen Einzelaufträgen abgleichen (Anzahl und Betrag)
        /// </summary>
        /// <param name="ID">Sammelauftrag ID</param>
        /// <param name="Anz">Anzahl</param>
        /// <param name="Betrag">Betrag</param>
        /// <returns>true ob ok</returns>
        public static bool CheckSammel(int ID, int Anz = 0, string Betrag = "")
        {
            int iAnz = 0;
            int iAnzEinzel = 0;
            double iBetrag = 0.0;
            double iBetragEinzel = 0.0;
            string Name = "";
            using (RecordSet rs = new RecordSet("SELECT * FROM SammelAufträge WHERE Id = " + ID.ToString(), User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    iAnz = rs.GetLong("Anzahl");
                    iBetrag = MibelixProcs.BetragWert(rs.GetValue(COL_BET));
                    Name = rs.GetValue(COL_NAM);
                    if (Anz != 0)
                    {
                        if (Anz != iAnz || Betrag != rs.GetValue(COL_BET))
                        {
                            System.Windows.MessageBox.Show("Die Daten in der Auftragsliste entsprechen nicht den Daten des Sammelauftrags '" + Name + "'", "Sammelauftrag prüfen");
                            return false;
                        }
                    }
                }
            }
            using (RecordSet rs1 = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID = " + ID.ToString(), User.Db))
            {
                rs1.MoveFirst();
                while (!rs1.EOF)
                {
                    iAnzEinzel++;
                    iBetragEinzel += MibelixProcs.BetragWert(rs1.GetValue(COL_BET));
                    rs1.MoveNext();
                }
            }
            // The count check and the rounded amount check decide the result. The message text
            // below compares unrounded amounts, so it can leave out the amount line for a
            // difference below one cent.
            if (iAnz != iAnzEinzel || Math.Round(iBetrag, 2) != Math.Round(iBetragEinzel, 2))
            {
                string s1 = "Bitte beachten Sie: ";
                if (iAnz != iAnzEinzel) s1 += "\r\n- die Anzahl der Einzelaufträge stimmt nicht mit der Anzahl im Sammelauftrag überein";
                if (iBetrag != iBetragEinzel) s1 += "\r\n- der Gesamtbetrag aller Einzelaufträge stimmt nicht mit der Summierung im Sammelauftrag überein";
                s1 += "\r\n\r\nBitte prüfen sie den Sammelauftrag mit Name '" + Name + "'.";
                System.Windows.MessageBox.Show(s1, "Sammelauftrag prüfen");
                return false;
            }
            else
                return true;
        }
        // Sammelauftrag name prüfen
        public static bool CheckSammelName(string Name, int ID)
        {
            string sSQl = "SELECT * FROM SammelAufträge WHERE [Typ] = " + (long)MibelixOption.mibelixJobsTyp.Sammelauftrag;
            if (ID > 0)
                sSQl += " and ID = " + ID.ToString();
            RecordSet rs = new RecordSet(sSQl, User.Db);
            bool bAgain = !SucheSammelByName(Name, rs);
            rs.Close();

            return bAgain;
        }
        /// <summary> vorhandener Sammelauftrag suchen
        /// es wird nach Name des Sammelauftrags gesucht
        /// </summary>
        /// <param name="Name"> Name </param>
        /// <param name="rs"> RecordSet </param>
        /// <returns>true ob ok</returns>
        public static bool SucheSammelByName(string Name, RecordSet rs)
        {
            // Quotes are doubled so that a name containing ' stays one literal in the filter. A
            // null name searches for an empty name.
            rs.Filter("Name = '" + (Name ?? "").Replace("'", "''") + "'");
            return rs.EOF;
        }
        /// <summary> Anzahl der Einzelaufträge ermitteln, deren Mandat-Ausstellungsdatum in der Zukunft liegt, und ggf. melden
        /// </summary>
        /// <param name="grd">MibelixDataGrid mit Einzelaufträgen</param>
        /// <param name="ID">Sammelauftrag ID</param>
        /// <param name="col">betreffende Spalte</param>
        public static int CheckMandatDate(MibelixDataGrid grd, int ID, int col = 0)
        {
            RecordSet rs = new RecordSet("select * from SammelEinzel where SammelID = " + ID, User.Db);
            rs.MoveFirst();
            string sMandat = "";
            string[] sDate = sMandat.Split('\t');
            int ziel = 0;
            int vorgang;
            int anz = 0;
            int.TryParse(MibelixProcs.TodayHbci(), out ziel);
            if (ziel < 1) return 0;
            while (!rs.EOF)
            {
                sMandat = rs.GetValue("MandatsRef");
                if (!string.IsNullOrEmpty(sMandat))
                {
                    sDate = sMandat.Split('\t');
                    if (sDate.Count() > 1)
                    {
                        if (int.TryParse(sDate[1], out vorgang))
                        {
                            if (vorgang > ziel)
                            {
                                anz++;
                            }
                        }
                    }
                }
                rs.MoveNext();
            }
            if (anz > 0)
            {
                string s;
                if (anz == 1)
                    s = "Bei einem Einzelauftrag ist das Ausstellungsdatum der Mandatsreferenz in der Zukunft.\r\nDieser Einzelauftrag ist rot markiert.";
                else
                    s = anz.ToString() + " Einzelaufträge haben Mandatsreferenzen mit Ausstellungsdatum in der Zukunft.\r\nDie Einzelaufträge sind rot markiert.";
                System.Windows.MessageBox.Show(s, "Prüfe Mandat Ausstellungsdatum");
            }
            return anz;
        }
        //Mandatsref muss bei allen Einzelaufträgen eingetragen sein
        public static bool CheckMandatsRef(int ID, bool bVerbose = true)
        {
            RecordSet rsEinzel = new RecordSet("select * from SammelEinzel where SammelID = " + ID, User.Db);
            rsEinzel.MoveFirst();
            string s1 = "";
            int cnt = 0;
            string sMandat = "";
            string[] sMandate = sMandat.Split('\t');
            while (!rsEinzel.EOF)
            {
                cnt++;
                sMandat = rsEinzel.GetValue("MandatsRef");
                if (!string.IsNullOrEmpty(sMandat))
                {
                    sMandate = sMandat.Split('\t');
                    if (sMandate.Count() > 0)
                    {
                        if (sMandate[0] == "")
                        {
                            if (bVerbose) 
                            {
                               s1 = "Sie haben Mandatsreferenzen nicht für alle Empfänger eingetragen (Pos. "
                                     + cnt + ").\r\nSie können die Mandatsreferenzen direkt im Zahlungsformular eingeben.";
                               System.Windows.MessageBox.Show(s1, "Auftrag senden");
                            }
                            return false;
                        }
                    }
                }
                else
                {
                    if (bVerbose)
                    {
                        s1 = "Sie haben Mandatsreferenzen nicht für alle Empfänger eingetragen (Pos. "
                              + cnt + ").\r\nSie können die Mandatsreferenzen direkt im Zahlungsformular eingeben.";
                        System.Windows.MessageBox.Show(s1, "Auftrag senden");
                    }
                    return false;
                }
                rsEinzel.MoveNext();
            }
            return true;
        }
        //Sequenz im SammelAuftrag eingetragen?
        public static bool CheckSequenz(int ID, bool bVerbose = true)
        {
            RecordSet rsEinzel = new RecordSet("select * from SammelAufträge where ID = " + ID, User.Db);
            rsEinzel.MoveFirst();
            if (!rsEinzel.EOF)
            {
                string sSequenz = rsEinzel.GetValue("Sequenz");
                if (string.IsNullOrEmpty(sSequenz))
                {
                    if (bVerbose)
                    {
                        string s1 = "Für die auszuführende Sammellastschrift wurde keine Sequenz eingetragen.\r\nSie können diese eingeben, indem Sie auf 'Ändern' klicken.";
                        System.Windows.MessageBox.Show(s1, "Auftrag senden");
                    }
                    return false;
                }
            }
            return true;
        }
        // Ist ein Auftrag für Sammelauftrag angelegt
        public static bool DoesAuftragExist(int ID)
        {
            RecordSet rs = new RecordSet("Select * from Aufträge where Typ = " + (int)MibelixOption.mibelixJobsTyp.Sammelauftrag + " and SammelID = " + ID, User.Db);
            rs.MoveFirst();
            bool b1 = !rs.EOF;
            rs.Close();
            return b1;
        }
        /// <summary>
        /// Aufträge aktualisieren
        /// </summary>
        /// <param name="SammelID"></param>
        /// <param name="Anzahl"></param>
        /// <param name="Betrag"></param>
        private static void UpdateAuftrag(int SammelID, int Anzahl, double Betrag)
        {
            using (RecordSet rs = new RecordSet("Select * from Aufträge where Typ = " + (int)MibelixOption.mibelixJobsTyp.Sammelauftrag + " and SammelID = " + SammelID, User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    rs.SetLong("Turnus", Anzahl);
                    rs.SetValue(COL_BET, Betrag.ToString());
                    rs.Update();
                }
            }
        }
        /// <summary>
        /// einzelnen Auftrag einfügen
        /// </summary>
        /// <param name="rs">RecordSet</param>
        /// <param name="status">Status</param>
        /// <returns>true ob ok</returns>
        public static bool AuftragEinfügen(RecordSet rs, int status)
        {
            try
            {
                using (RecordSet rs1 = new RecordSet("Select * from Aufträge where SammelID = " + rs.GetLong("ID"), User.Db))
                {
                    rs1.MoveFirst();
                    if (!rs1.EOF) return false; //exisitert schon
                }
                using (RecordSet rs1 = new RecordSet("Select * from Aufträge where ID = 0", User.Db))
                {
                    rs1.AddNew();
                    // Uses the highest Aufträge id + 1. This is not atomic across instances.
                    int iC = User.Db.GetMax("ID", "Aufträge") + 1;
                    rs1.SetLong("ID", iC);
                    rs1.SetLong("Typ", (int)MibelixOption.mibelixJobsTyp.Sammelauftrag);
                    rs1.SetLong("Status", status);
                    rs1.SetLong("KontoID", rs.GetLong("KontoID"));
                    rs1.SetValue(COL_BET, rs.GetValue(COL_BET));
                    rs1.SetValue("Währung", rs.GetValue("Währung"
));
                    if (!string.IsNullOrEmpty(rs.GetValue("AusfDatum")))
                    {
                        string sKenn = rs.GetValue("Kennung");
                        if (sKenn == clsJobs.HKCCM && clsGVs.HbGVErlaubt(clsJobs.HKCME, false, 0))
                        {
                            if ((rs.GetLong("Flags") & 0x100) == 0x100)
                                rs1.SetValue("Kennung", rs.GetValue("Kennung"));
                            else
                            {
                                DateTime dAus = MibelixProcs.ConvHbci2Date(rs.GetValue("AusfDatum"));
                                if (dAus > DateTime.Now)
                                {
                                    rs.SetValue("Kennung", clsJobs.HKCME);
                                    rs.Update();
                                    rs1.SetValue("Kennung", clsJobs.HKCME);
                                }
                                else
                                    rs1.SetValue("Kennung", rs.GetValue("Kennung"));
                            }
                        }
                        else if (sKenn == clsJobs.HKCME)
                            rs1.SetValue("Kennung", rs.GetValue("Kennung"));
                        else if (sKenn == clsJobs.HKDME || sKenn == clsJobs.HKBME)
                            rs1.SetValue("Kennung", rs.GetValue("Kennung"));
                        else
                            rs1.SetValue("Kennung", rs.GetValue("Kennung"));
                        rs1.SetValue("AusfDatum", rs.GetValue("AusfDatum"));
                    }
                    else
                        rs1.SetValue("Kennung", rs.GetValue("Kennung"));
                    rs1.SetValue(COL_NAM, rs.GetValue(COL_NAM));
                    // Aufträge.Turnus holds the number of items of the collective order.
                    rs1.SetLong("Turnus", rs.GetLong("Anzahl"));
                    rs1.SetLong("sammelID", rs.GetLong("ID"));
                    rs1.SetValue("GläubigerID", rs.GetValue("GläubigerID"));
                    rs1.SetValue("Datum", MibelixProcs.TodayHbci());
                    rs1.SetValue("Zeit", MibelixProcs.NowHbci());
                    if (User.Is4AugenPrinzip) rs1.SetValue("Signatur", rs.GetValue("Signatur"));
                    rs1.Update();
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary> Einzel-Überweisungen bzw Lastschriften in einen Sammelauftrag wandeln, Einzelaufträge können in einen neuen Sammelauftrag am bestehen angehängt werden
        /// </summary>
        /// <param name="IDs">IDs der markiertn Überweisungen und Lastschriften</param>
        /// <returns></returns>
        public static bool Einzel2Sammel(string IDs)
        {

            // One list per entry of sKenn, which gives the same group index k.
            List<int>[] AufIDs = { new List<int>(), new List<int>(), new List<int>(), new List<int>() };
            int iDat = 0;
            int iMax = 0;
            string sD = "";
            bool bSel = false;
            bool bOk;
            string sMsg = "";
            int i = -1;
            int sID = 0;
            string[] sGlaub = new string[4];
            string[] sKenn = { clsJobs.HKCCS, clsJobs.HKDSE, clsJobs.HKBSE, clsJobs.HKDSC };
            try
            {

                // IDs is placed into the SQL unescaped, so it must be a trusted list of integers
                // with no trailing comma.
                RecordSet rs = new RecordSet("Select * from Aufträge where id in (" + IDs + ")", User.Db);
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    bOk = true;
                    switch (rs.GetValue("Kennung"))
                    {
                        case clsJobs.HKCCS:
                            AufIDs[0].Add(rs.GetLong("ID"));
                            bSel = true;
                            sGlaub[0] = "";
                            // Transfers are left out of the latest-execution-date calculation.
                            // Only debit dates feed iMax.
                            bOk = false;
                            break;
                        case clsJobs.HKDSE:
                            AufIDs[1].Add(rs.GetLong("ID"));
                            bSel = true;
                            sGlaub[1] = rs.GetValue("GläubigerID");
                            break;
                        case clsJobs.HKBSE:
                            AufIDs[2].Add(rs.GetLong("ID"));
                            bSel = true;
                            sGlaub[2] = rs.GetValue("GläubigerID");
                            break;
                        case clsJobs.HKDSC:
                            AufIDs[3].Add(rs.GetLong("ID"));
                            bSel = true;
                            sGlaub[3] = rs.GetValue("GläubigerID");
                            break;
                    }
                    if (bOk)
                    {
                        sD = rs.GetValue("AusfDatum");
                        if (!string.IsNullOrEmpty(sD))
                        {
                            if (int.TryParse(sD, out iDat))
                            {
                                // Execution dates are yyyymmdd, so the numerical maximum is the
                                // latest date. For example, 20240315 > 20240301.
                                if (iDat > iMax)
                                    iMax = iDat;
                            }
                        }
                    }
                    rs.MoveNext();
                }
                if (!bSel)
                {
                    System.Windows.MessageBox.Show("Es wurde keine Einzelüberweisungen bzw. Einzellastschriften markiert", "Einzelauftrag zu Sammelauftrag hinzufügen");
                    return false;
                }
                int k;
                for (k = 0; k < 4; k++)
                {
                    if (AufIDs[k].Count == 0) continue;
                    // The Count == 0 case was skipped above, so the plural wording is always
                    // chosen.
                    if (AufIDs[k].Count > 0)
                        sMsg = k > 0 ? "Möchten Sie die markierte Einzellastschriften:" : "Möchten Sie die markierte Einzelüberweisungen:";
                    else
                        sMsg = k > 0 ? "Möchten Sie den markierten Einzellastschrift:" : "Möchten Sie den markierten Einzelüberweisung:";

                    
                    if (i < 0)
                    {
                        gAktSammelID = 0;
                        frmSammelEinzelVerschieben f = new frmSammelEinzelVerschieben(sMsg, k == 0);
                        f.ShowDialog();
                        if (f.DialogResult.Value)
                        {
                            i = f.Option;
                            sID = f.SammelID;
                        }
                        else
                            return false;
                    }
                    if (i == 0)
                    {
                        frmSammelNeu f1 = new frmSammelNeu(k == 0, 2, sGlaub[k], sKenn[k], iMax);
                        f1.ShowDialog();
                        if (f1.DialogResult.Value)
                            sID = gAktSammelID;
                        else
                            return false;
                    }
                    // sID stays 0 when the dialog gave no target, and then this group is skipped
                    // without a message.
                    if (sID > 0)
                    {
                        // The single orders are removed inside Auftrag2Sammel, before the totals
                        // and the job-list entry are updated.
                        Auftrag2Sammel(AufIDs[k], sID);
                        UpdateSammelDetails(sID);
                        using (RecordSet rs2 = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + sID.ToString(), User.Db))
                        {
                            // Status 5 is passed for the new job-list row. If an entry for this
                            // order already exists, AuftragEinfügen does nothing.
                            AuftragEinfügen(rs2, 5);
                        }
                        clsAnzeige.ZeigeAnzahlAufträge(); 
                        clsAnzeige.ZeigeAnzahlSammelAuftr();
                    }
                }

            }

            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Einzel2Sammel");
                return false;
            }

            return true;
        }
        /// <summary>
        /// eine oder mehrere Überweisungen in einen Sammelauftrag wandeln
        /// </summary>
        /// <param name="auftIDs">IDs der markierten Überweisungen bzw Lastschriften</param>
        /// <param name="sammelID">ID des Sammelauftrags</param>
        public static void Auftrag2Sammel(List<int> auftIDs, int sammelID)
        {

            string strIDs = "";
            int iDat = 0;

            try
            {
                foreach (int i in auftIDs)
                {
                    strIDs = strIDs + i.ToString() + ",";
                }
                strIDs = strIDs.Substring(0, strIDs.Length - 1);
                RecordSet rsEinzel = new RecordSet("Select * from SammelEinzel", User.Db);
                RecordSet rs = new RecordSet("select * from Aufträge where id in (" + strIDs + ")", User.Db);

                rs.MoveFirst();
                // New item ids continue after the current maximum. This is not atomic across
                // instances.
                iDat = clsDb.FindLastID("SammelEinzel") + 1;
                while (!rs.EOF)
                {
                    rsEinzel.AddNew();
                    rsEinzel.SetLong("ID", iDat++);
                    rsEinzel.SetLong("sammelID", sammelID);
                    rsEinzel.SetValue("Kennung", rs.GetValue("Kennung"));
                    rsEinzel.SetValue("BLZ_Empf", rs.GetValue("EmpfBLZ"));
                    rsEinzel.SetValue("Konto_Empf", rs.GetValue("EmpfKonto"));
                    rsEinzel.SetValue(COL_NAM, rs.GetValue(COL_NAM));
                    rsEinzel.SetValue(COL_BET, rs.GetValue(COL_BET));
                    rsEinzel.SetValue("Währung", rs.GetValue("Währung"));
                    rsEinzel.SetValue("Vwz", rs.GetValue("Vwz"));
                    rsEinzel.SetValue("TextSchl", rs.GetValue("TextSchl"));
                    rsEinzel.SetLong(COL_KAT, rs.GetLong("KategorieID"));
                    rsEinzel.SetValue("MandatsRef", rs.GetValue("MandatsRef"));
                    rsEinzel.SetValue("EndToEndId", rs.GetValue("EndToEndId"));
                    rsEinzel.SetLong("Kostenstelle", rs.GetLong("Kostenstelle"));
                    rsEinzel.Update();
                    rs.MoveNext();
                }
                rsEinzel.Close();
                rs.Close();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "Auftrag2Sammel");
                return;
            }
            User.Db.Execute("delete from Aufträge where id in (" + strIDs + ")");
        }
        /// <summary>
        /// einen Einzelauftrag zur Überweisung bzw Lastschrift machen
        /// </summary>
        /// <param name="rs">RecordSet mit dem Einzelauftrag</param>
        /// <param name="KontoID">banco Konto IId</param>
        /// <returns>true wenn ok</returns>
        public static bool Einzel2Auftrag(RecordSet rs, int KontoID, string sDate)
        {

            try
            {
                using (RecordSet rs1 = new RecordSet("Select * from Aufträge where ID = 0", User.Db))
                {
                    rs1.AddNew();
                    int iC = User.Db.GetMax("ID", "Aufträge") + 1;
                    rs1.SetLong("ID", iC);
                    rs1.SetLong("Typ", 0);
                    rs1.SetLong("Status", (int)MibelixOption.mibelixJobsStatus.offen);
                    switch (rs.GetValue("Kennung"))
                    {
                        case clsJobs.HKDMC:
                        case clsJobs.HKDSC:
                            rs1.SetValue("Kennung", clsJobs.HKDSC);
                            break;
                        case clsJobs.HKBME:
                        case clsJobs.HKBSE:
                            rs1.SetValue("Kennung", clsJobs.HKBSE);
                            break;
                        case clsJobs.HKDME:
                        case clsJobs.HKDSE:
                            rs1.SetValue("Kennung", clsJobs.HKDSE);
                            break;
                        default:
                            rs1.SetValue("Kennung", clsJobs.HKCCS);
                            break;
                    }
                    rs1.SetLong("KontoID", KontoID);
                    rs1.SetValue("EmpfKonto", rs.GetValue("Konto_Empf"));
                    rs1.SetValue("EmpfBLZ", rs.GetValue("BLZ_Empf"));
                    rs1.SetValue(COL_NAM, rs.GetValue(COL_NAM));
                    rs1.SetValue(COL_BET, rs.GetValue(COL_BET));
                    rs1.SetValue("Währung", User.Konten.ItemByID(KontoID).KontoWährung);
                    rs1.SetValue("KategorieID", rs.GetValue(COL_KAT));
                    rs1.SetValue("MandatsRef", rs.GetValue("MandatsRef"));
                    rs1.SetValue("Vwz", rs.GetValue("Vwz"));
                    rs1.SetValue("GläubigerID", GetSammelGlaeubigerID(rs.GetLong("SammelID")));
                    if (string.IsNullOrEmpty(sDate))
                        rs1.SetValue("AusfDatum", "");
                    else
                        rs1.SetValue("AusfDatum", sDate);
                    rs1.SetValue("Datum", MibelixProcs.TodayHbci());
                    rs1.SetValue("Zeit", MibelixProcs.NowHbci());
                    if (User.Is4AugenPrinzip)
                    {
                        if (User.SaveBuch)
                        {
                            rs1.SetValue("Signatur", clsUserSave.AuftrSetSavedUser(User.UserName, "", User.SaveBuch, User.SaveSend));
                        }
                    }
                    rs1.Update();
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        // fülle Sammelauftraglist-Box mit infos
        public static void FillSammelCbo(MibelixComboBox cbo, bool bGutschrift, int ID = 0)
        {
            String sSQl = "";
            int SammelId = ID == 0 ? gAktSammelID : ID;
            string sTyp = "[Typ] = " + (long)MibelixOption.mibelixJobsTyp.Sammelauftrag + " or [Typ] = " + (long)MibelixOption.mibelixJobsTyp.Sepa;
            if (bGutschrift)
                sSQl = "select * from Sammelaufträge WHERE (" + sTyp + ") AND status = 0 and id <> " + SammelId.ToString() + " and (Kennung = 'HKCME' or Kennung = 'HKCCM' or Kennung = 'HKIPM')";
            else
                sSQl = "select * from Sammelaufträge WHERE (" + sTyp + ") AND status = 0 and id <> " + SammelId.ToString() + " and (Kennung = 'HKBME' or Kennung = 'HKDME' OR Kennung = 'HKDMC')";

            using (RecordSet rscbo = new RecordSet(sSQl, User.Db))
            {
                rscbo.MoveFirst();
                cbo.Items.Clear();
                while (!rscbo.EOF)
                {
                    ComboBoxItem cboitem = new ComboBoxItem();
                    cboitem.Content = rscbo.GetValue(COL_NAM);
                    cboitem.Tag = rscbo.GetLong("ID");
                    cbo.Items.Add(cboitem);
                    rscbo.MoveNext();
                }
            }
        }
        //ermittle die Gläubiger-ID
        public static string GetSammelGlaeubigerID(int ID)
        {
            string erg = "";
            try
            {
                using (RecordSet rs = new RecordSet("Select GläubigerID from SammelAufträge WHERE Id = " + ID, User.Db))
                {
                    rs.MoveFirst();
                    if (!rs.EOF) erg = rs.GetValue("GläubigerID");
                }
            }
            catch { }
            return erg;
        }
        /// <summary>
        /// Einzelsätze eines bestimmten Sammelauftrags in einer grid anzeigen
        /// </summary>
        /// <param name="grd">vorhandene grid (kein underlay)</param>
        /// <param name="ID">SammelID</param>
        /// <param name="bGutschrift">Einzahlung, Auszahlung</param>
        public static void ZeigeEinzelDaten(MibelixDataGrid grd, int ID, bool bGutschrift = true)
        {
            try
            {
                clsRowData cRow = new clsRowData();
                string[] sMandat;
                int cntr = 0;
                grd.Init(MibelixGridBase.eModus.SammelEinzel);
                grd.InitKategorieGrid(User.Kategorien, false);
                grd.SetColumnVisibility(COL_MDT, bGutschrift ? Visibility.Hidden : Visibility.Visible);
                grd.RowVirtualization = false;
                grd.SummeSpalteName = COL_BET;
                grd.Page = MibelixOption.mibelixPages.grdSammel;
                EinzelIDs = new List<int>();
                string Nummer = "";
                string Blz = "";
                string Betrag = "";
                string Vwz = "";
                string Mandat = "";
                string Empfaenger = "";
                string SQL = "Select * from SammelEinzel where SammelID = " + ID + " order by ID";
                using (RecordSet sammRS = new RecordSet(SQL, User.Db))
                {
                    sammRS.MoveFirst();
                    lstSammel = new List<SammelVergleich>();
                    grd.Rows = sammRS.RecordCount;
                    while (!sammRS.EOF)
                    {
                        cRow = new clsRowData();
                        Nummer = sammRS.GetValue("Konto_Empf");
                        Blz = sammRS.GetValue("BLZ_Empf");
                        Betrag = sammRS.GetValue(COL_BET);
                        // Line breaks and tabs are turned into spaces, so each purpose fits on one
                        // grid line and compares the same way in SammelVergleich.
                        Vwz = sammRS.GetValue("Vwz").Replace("\n", " ").Replace("\t", " ");
                        Empfaenger = sammRS.GetValue(COL_NAM);

                        grd.SetText(cntr, COL_NUM, (cntr + 1).ToString().PadLeft(4, ' '));
                        grd.SetText(cntr, COL_NAM, Empfaenger);
                        grd.SetText(cntr, COL_IBN, Nummer);
                        grd.SetText(cntr, COL_BIC, Blz);
                        grd.SetText(cntr, COL_KAT, sammRS.GetValue(COL_KAT));
                        grd.SetText(cntr, COL_BET, Betrag);
                        grd.SetText(cntr, COL_NTZ, sammRS.GetValue("Zusatz"));
                        grd.SetText(cntr, COL_VWZ, Vwz);

                        if (!string.IsNullOrEmpty(sammRS.GetValue("Mandatsref")) && !bGutschrift)
                        {
                            // Only the reference part before the first tab is shown. The signature
                            // date and sequence are hidden.
                            sMandat = sammRS.GetValue("Mandatsref").Split('\t');
                            Mandat = sMandat[0];
                            grd.SetText(cntr, COL_MDT, Mandat);
                        }
                        else
                        {
                            grd.SetText(cntr, COL_MDT, "");
                            Mandat = "";
                        }
                        cRow.ID = sammRS.GetLong("ID");
                        cRow.Row = cntr;
                        EinzelIDs.Add(sammRS.GetLong("ID"));
                        grd.SetRowData(cntr, sammRS.GetLong("ID"));
                        lstSammel.Add(new SammelVergleich(cRow.ID, Nummer, Blz, Betrag, Vwz, Empfaenger, Mandat));
                        cntr++;
                        sammRS.MoveNext();
                    }
                }
                // Virtualization is enabled only after filling, for more than 1000 rows. Rows are
                // set by index while it is off.
                if (cntr > 1000)
                    grd.RowVirtualization = true;
                grd.SetItemSource(false);
            }
            catch { }

        }
        //Ermittle gesetztes Ausführungsdatum
        public static int GetSammelDate(int ID)
        {
            int result = 0;
            try
            {
                RecordSet rs = new RecordSet("Select AusfDatum from SammelAufträge WHERE Id = " + ID, User.Db);
                rs.MoveFirst();
                if (!rs.EOF) result = rs.GetValue("AusfDatum").StringToInt();
            }
            catch { }
            return result;
        }
        //Ermittle gesetzte Kennung
        public static string GetSammelKennung(int ID)
        {
            try
            {
                using (RecordSet rs = new RecordSet("Select Kennung from SammelAufträge WHERE Id = " + ID, User.Db))
                {
                    rs.MoveFirst();
                    if (!rs.EOF) return rs.GetValue("Kennung");
                }
            }
            catch { }
            return "";
        }
        //Ermittle gesetzte Signatur
        public static string GetSignatur(int ID)
        {
            try
            {
                using (RecordSet rs = new RecordSet("Select Signatur from SammelAufträge WHERE Id = " + ID, User.Db))
                {

                    rs.MoveFirst();
                    if (!rs.EOF) return  rs.GetValue("Signatur");
                }
            }
            catch { }
            return "";
        }
        /// <summary>
        /// Editing is governed by the signature stored on the order (four-eyes principle), not by
        /// its status.
        /// </summary>
        public static bool CanUserEdit(int ID)
        {
            string sSign = GetSignatur(ID);
            if (!User.UserCanEdit(sSign, true))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Summe Spalte ausgeben
        /// </summary>
        /// <param name="grdDaten">Auftragsgrid</param>
        /// <param name="grdDetails">enthält die Summe der Spalte</param>
        /// <param name="SAV">Sammelauftrag</param>
        public static void ZeigeSammelDetails(MibelixDataGrid grdDaten, MibelixDataGrid grdDetails, bool SAV = true, int Typ = 0)
        {
            int iSa1 = 0;
            int iSa2 = 0;
            int iZ1 = 0;
            int iZ2 = 0;
            double dBT = 0.0;
            double dZahlA = 0.0;
            double dZahlE = 0.0;
            string Kennung = "";
            int Index = grdDaten.GetColumnFromItems("Typ");
            // Both branches read the same column.
            int IndexAnz = SAV ? grdDaten.GetColumnFromItems("Aufträge") : grdDaten.GetColumnFromItems("Aufträge");
            int IndexBT = grdDaten.GetColumnFromItems(COL_BET);
            int cntr = 0;
            System.Collections.IList lstSel = grdDaten.Grid.SelectedItems;
            foreach (System.Data.DataRowView rw in lstSel)
            {
                if (SAV)
                    Kennung = rw.Row.ItemArray[Index].ToString();
                else
                    Kennung = Typ == 0 ? clsJobs.HKCCM : clsJobs.HKBME;// nur Einzelüberweisungen, -lastschriften
                if (Kennung == clsJobs.HKSUB || Kennung == clsJobs.HKTSE || Kennung == clsJobs.HKCME || Kennung == clsJobs.HKCCM)
                {
                    iSa1++;
                    iZ1 += rw.Row.ItemArray[IndexAnz].ToString().StringToInt();
                    if (double.TryParse(rw.Row.ItemArray[IndexBT].ToString(), out dBT))
                        dZahlA += dBT;
                }
                else
                {
                    iSa2++;
                    iZ2 += rw.Row.ItemArray[IndexAnz].ToString().StringToInt();
                    if (double.TryParse(rw.Row.ItemArray[IndexBT].ToString(), out dBT))
                        dZahlE += dBT;
                }
            }
            grdDetails.Init(MibelixGridBase.eModus.Sammel_Summe);
            if (iSa1 > 0)
            {
                grdDetails.Rows += 1;
                grdDetails.SetText(cntr, 0, F_SAMMEL_UEB);
                grdDetails.SetText(cntr, 1, iSa1.ToString());
                grdDetails.SetText(cntr, 2, iZ1.ToString());
                grdDetails.SetText(cntr, 3, MibelixProcs.FormatBetragOut(dZahlA));
                cntr++;
            }
            if (iSa2 > 0)
            {
                grdDetails.Rows += 1;
                grdDetails.SetText(cntr, 0, F_SAMMEL_LAS);
                grdDetails.SetText(cntr, 1, iSa2.ToString());
                grdDetails.SetText(cntr, 2, iZ2.ToString());
                grdDetails.SetText(cntr, 3, MibelixProcs.FormatBetragOut(dZahlE));
            }
            grdDetails.SetItemSource(false);
        }
        /// <summary> Sammelauftrag kopieren incl. EInzelsätze
        /// </summary>
        /// <param name="ID">ID des Sammelaufrags</param>
        /// <param name="Name">neues name des zu kopierenden Sammelauftrags</param>
        /// <param name="RefNr"> RufNr des Sammelauftrags</param>
        /// <returns>true wenn ok</returns>
        public static int CopySammel(int ID, string Name = "", string RefNr = "")
        {
            int SammelID = 0;
            try
            {
                RecordSet rsSammel = new RecordSet("Select * from Sammelaufträge where ID = " + ID, User.Db);
                RecordSet rsSammelNeu = new RecordSet("Select * from Sammelaufträge", User.Db);
                rsSammel.MoveFirst();
                if (!rsSammel.EOF)
                {
                    rsSammelNeu.AddNew();
                    // New ids are max + 1 for both tables. This is not atomic across instances.
                    SammelID = User.Db.GetMax("ID", "Sammelaufträge") + 1;
                    rsSammelNeu.SetLong("ID", SammelID);
                    rsSammelNeu.SetLong("KontoID", rsSammel.GetLong("KontoID"));
                    rsSammelNeu.SetLong("Status", 0);
                    rsSammelNeu.SetValue("Kennung", rsSammel.GetValue("Kennung"));
                    if (string.IsNullOrEmpty(rsSammel.GetValue("NextTermin")))
                        rsSammelNeu.SetValue("NextTermin", MibelixProcs.TodayHbci());
                    else
                        rsSammelNeu.SetValue("NextTermin", rsSammel.GetValue("NextTermin"));
                    rsSammelNeu.SetLong("Turnus", rsSammel.GetLong("Turnus"));
                    if (Name != "")
                        rsSammelNeu.SetValue(COL_NAM, Name + "_Kopie");
                    else
                        rsSammelNeu.SetValue(COL_NAM, rsSammel.GetValue(COL_NAM));
                    rsSammelNeu.SetLong("Anzahl", rsSammel.GetLong("Anzahl"));
                    rsSammelNeu.SetValue("Währung", rsSammel.GetValue("Währung"));
                    rsSammelNeu.SetValue(COL_BET, rsSammel.GetValue(COL_BET));
                    if (string.IsNullOrEmpty(rsSammel.GetValue("AusfDatum")))
                        rsSammelNeu.SetValue("AusfDatum", "");
                    else
                        rsSammelNeu.SetValue("AusfDatum", rsSammel.GetValue("AusfDatum"));
                    if (RefNr != "")
                        rsSammelNeu.SetValue("RefNr", rsSammel.GetValue("RefNr"));
                    rsSammelNeu.SetValue("GläubigerID", rsSammel.GetValue("GläubigerID"));
                    rsSammelNeu.SetValue("Sequenz", rsSammel.GetValue("Sequenz"));
                    rsSammelNeu.SetLong("Flags", rsSammel.GetLong("Flags"));
                    rsSammelNeu.SetValue("Datum", MibelixProcs.TodayHbci());
                    rsSammelNeu.SetValue("Zeit", MibelixProcs.NowHbci());
                    if (User.Is4AugenPrinzip)
                    {
                        if (User.SaveBuch)
                        {
                            rsSammelNeu.SetValue("Signatur", clsUserSave.AuftrSetSavedUser(User.UserName, "", User.SaveBuch, User.SaveSend));
                        }
                    }
                    rsSammelNeu.Update();
                    rsSammelNeu.Close();
                    rsSammel.Close();
                    rsSammel.Open("select * from SammelEinzel where SammelID =" + ID, User.Db);
                    rsSammelNeu.Open("select * from SammelEinzel", User.Db);
                    rsSammel.MoveFirst();
                    int i = User.Db.GetMax("ID", "SammelEinzel") + 1;
                    while (!rsSammel.EOF)
                    {
                        rsSammelNeu.AddNew();
                        rsSammelNeu.SetLong("ID", i);
                        rsSammelNeu.SetValue("Konto_Empf", rsSammel.GetValue("Konto_Empf"));
                        rsSammelNeu.SetLong("SammelID", SammelID);
                        rsSammelNeu.SetValue("Kennung", rsSammel.GetValue("Kennung"));
                        rsSammelNeu.SetValue("BLZ_Empf", rsSammel.GetValue("BLZ_Empf"));
                        rsSammelNeu.SetValue(COL_NAM, rsSammel.GetValue(COL_NAM));
                        rsSammelNeu.SetValue(COL_BET, rsSammel.GetValue(COL_BET));
                        rsSammelNeu.SetValue("Währung", rsSammel.GetValue("Währung"));
                        rsSammelNeu.SetValue("TextSchl", rsSammel.GetValue("TextSchl"));
                        rsSammelNeu.SetLong(COL_KAT, rsSammel.GetLong(COL_KAT));
                        rsSammelNeu.SetValue("EndToEndId", rsSammel.GetValue("EndToEndId"));
                        rsSammelNeu.SetValue("MandatsRef", rsSammel.GetValue("MandatsRef"));
                        rsSammelNeu.SetValue("Vwz", rsSammel.GetValue("Vwz"));
                        i++;
                        rsSammel.MoveNext();
                    }
                    // Update is called once after the loop. Whether each AddNew commits the row
                    // before it depends on RecordSet.
                    rsSammelNeu.Update();
                    rsSammelNeu.Close();
                    rsSammel.Close();
                }
                else
                {
                    System.Windows.MessageBox.Show("Der Sammelauftrag konnte nicht gefunden werden", "CopySammel");
                    return 0;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(MB_FEHLER + ex.Message, "CopySammel");
                return 0;
            }
            return SammelID;
        }
        /// <summary>
        /// Auftrag aktualisieren
        /// </summary>
        /// <param name="SammelID">SammelID</param>
        /// <returns>true ob ok</returns>
        public static bool AuftragAktualisieren(int SammelID)
        {
            using (RecordSet rs = new RecordSet("Select * from Sammelaufträge where ID = " + SammelID, User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    string Betrag = rs.GetValue(COL_BET);
                    string Anzahl = rs.GetValue("Anzahl");
                    User.Db.Execute("Update Aufträge set Betrag = '" + Betrag + "' where SammelID = " + SammelID);
                    User.Db.Execute("Update Aufträge set Turnus = " + Anzahl + " where SammelID = " + SammelID);
                }
            }
            return true;
        }
        /// <summary> manuelle Einzelauftragsgridüberprüften (IBAN und BIC d.h. müssen passen sowie Mandatsref. bei Lastschrift)
        /// </summary>
        /// <param name="grd">Grid</param>
        /// <param name="colIBAN">Spaltenname IBAN</param>
        /// <param name="colBIC">Spaltenname BIC</param>
        /// <param name="colMandat">Spaltenname Mandatref.</param>
        /// <param name="colBetrag">Spaltenname Betrag</param>
        /// <param name="colVWZ">Spaltenname VWZ</param>
        /// <param name="bLas">Lastschrift</param>
        /// <param name="bVerbose">Meldung einblenden</param>
        /// <param name="bDoppel">vorhandene doppelte Einträge suchen</param>
        /// <param name="bSammel">Sammelauftrag</param>
        /// <returns>Anzahl</returns>
        public static int PruefeEinzelAuftraege(MibelixDataGrid grd, string colIBAN, string colBIC, string colMandat, string colBetrag, string colVWZ, bool bLas, bool bVerbose = true, bool bDoppel = true, bool bSammel = false)
        {
            int anz = 0;
            int ibancnt = 0, biccnt = 0, mancnt = 0, doppelcnt = 0;  
            string s1 = "";
            string IBAN = "";
            string bic1 = "";
            string bic2="";
            string Mandat = "";
            bool bIstDE = true;
            string sText = "";
            bool bErrRow = false;
            int indIBAN = grd.GetColIndexByName(colIBAN);
            int indBIC = grd.GetColIndexByName(colBIC);
            int indMandat = grd.GetColIndexByName(colMandat);
            int row = 0;
            foreach (SammelVergleich s in lstSammel)
            {
                IBAN = s.IBAN;
                bic1 = s.BIC;
                bic2 = bic1;
                Mandat = s.Mandat;
                bErrRow = false;
                // CheckIBANBIC can replace bic1 with the BIC derived from the IBAN. bic2 keeps the
                // entered value for the comparison below.
                if (!SepaCheck.CheckIBANBIC(IBAN, ref bic1))
                {
                    ibancnt++;
                    bErrRow = true;
                    grd.SetForegroundColor(row, indIBAN, Brushes.Red);
                    grd.SetToolTip(row, indIBAN, SepaCheck.GetErrorText());
                }
                else
                {
                    // bIstDE keeps its value from the previous row when an IBAN has 2 characters
                    // or fewer.
                    if (IBAN.Length > 2) bIstDE = (IBAN.Substring(0, 2) == "DE");
                    // German IBANs are 22 characters long, not counting spaces.
                    if (bIstDE && !(IBAN.Replace(" ", "").Length == 22))
                    {
                        ibancnt++;
                        bErrRow = true;
                        grd.SetForegroundColor(row, indIBAN, Brushes.Red);
                        grd.SetToolTip(row, indIBAN, "Die IBAN muss 22 Zeichen lang sein");
                     }
                }
                // The BIC is only checked when one was entered. An empty BIC is accepted.
                if (bic2.Length > 0)
                {
                    switch (bic1.Length)
                    {
                        case 0:
                        case 8:
                        case 11:
                            break;
                        default:
                            biccnt++;
                            bErrRow = true;
                            grd.SetForegroundColor(row, indBIC, Brushes.Red);
                            grd.SetToolTip(row, indBIC, "Die BIC muss entweder 8 oder 11 Zeichen lang sein");
                            break;
                    }
                    if ((bic1 != "" && bic1 != bic2) && bic2 != "")
                    {
                        biccnt++;
                        bErrRow = true;
                        grd.SetForegroundColor(row, indBIC, Brushes.Red);
                        grd.SetToolTip(row, indBIC, "Die BIC passt nicht zur IBAN. Die richtige BIC lautet " + bic1);
                    }
                }
                if (bLas && Mandat == "")
                {
                    mancnt++;
                    bErrRow = true;
                    grd.SetText(row, indMandat, SEPA_MANDAT_FEHLT);
                    grd.SetForegroundColor(row, indMandat, Brushes.Red);
                    grd.SetToolTip(row, indMandat, SEPA_MANDAT_FEHLT);
                }
                // For non-collective grids the row object must be a grdMultiPayDaten. Any other
                // type makes the cast null and throws here.
                if (bErrRow && !bSammel)
                {
                    grdMultiPayDaten menu = grd.GetRowDataAsObject(row) as grdMultiPayDaten;
                        menu.Error = bErrRow;
                        grd.SetRowDataAsObject(row, menu);
                }

                row++;
            }
            if (bDoppel)
            {
                doppelcnt = GetDoubleAuftraege(grd, colIBAN, colBIC, colBetrag, colVWZ);
                if (doppelcnt > 0)
                {
                    foreach (int i in lstSammelRows)
                    {
                        grd.SetRowForegroundColorAndToolTip(i, Brushes.Red, "Doppelter Auftrag");
                    }
                }
            }
            anz = biccnt + ibancnt + mancnt + doppelcnt;
            if (anz > 0)
            {
                sText = "Bitte beachten Sie, dass:\r\n";
                if (mancnt > 0) sText += "- nicht alle Einzelaufträge Mandatsreferenz enthalten.\r\n";
                if (ibancnt > 0) sText += "- nicht alle IBANs gültig sind.\r\n";
                if (biccnt > 0) sText += "- nicht alle BICs gültig sind.\r\n";
                if (doppelcnt > 0) sText += "- doppelte Aufträge vorhanden sind.\r\n";
                sText += "\r\nDie betreffenden Einzelaufträge sind rot markiert.\r\n";
            }
            if (bVerbose && sText != "")
            {
                System.Windows.MessageBox.Show(sText, "Prüfe Einträge");
            }
            return anz;
        }
        /// <summary> manuelle Einzelauftragsgridüberprüften auf doppelte Einträge (IBAN und BIC d.h. müssen passen sowie Mandatsref. bei Lastschrift)
        /// </summary>
        /// <param name="grd">Grid</param>
        /// <param name="colIBAN">Spaltenname IBAN</param>
        /// <param name="colBIC">Spaltenname BIC</param>
        /// <param name="colBetrag">Spaltenname Betrag</param>
        /// <param name="colVWZ">Spaltenname VWZ</param>
        /// <returns>Anzahl</returns>
        public static int GetDoubleAuftraege(MibelixDataGrid grd, string colIBAN, string colBIC, string colBetrag, string colVWZ)
        {
            int anz = 0;
            int nxt = 1;
            int ord = 0;
            lstSammelRows = new List<int>();
            SammelVergleich sv = new SammelVergleich();
            foreach (SammelVergleich s in lstSammel)
            {
                for (int j = nxt; j < lstSammel.Count; j++)
                {
                    if (lstSammelRows.IndexOf(j) < 0)
                    {
                        if (s.Compare(lstSammel[j]))
                        {
                            if (lstSammelRows.IndexOf(ord) < 0)
                                lstSammelRows.Add(ord);
                            if (lstSammelRows.IndexOf(j) < 0)
                                lstSammelRows.Add(j);
                            anz++;
                        }
                    }
                }
                nxt++;
                ord++;
            }
            return anz;
        }
        /// <summary> Sammelauftrag splitten in mehrere Sammelaufträge wenn der Maximalwert der Sammelaufträge überschritten ist (Maximalwert ist in Einstellungen festlegbar)
        /// </summary>
        /// <param name="maxAnzahl">Maximalwert</param>
        /// <param name="IDSammel">ID des Sammelaufrags</param>
        public static bool DoSammelAufteilen(int maxAnzahl, int IDSammel)
        {
            int i, j, k, l, m;
            RecordSet rsS = new RecordSet("Select * from Sammelaufträge where ID = " + IDSammel, User.Db);
            RecordSet rsSE = new RecordSet("Select * from SammelEinzel where SammelID = " + IDSammel, User.Db);
            RecordSet rsSNeu = new RecordSet();
            rsSE.MoveFirst();
            if (!rsSE.EOF)
            {
                m = rsSE.RecordCount;
                k = 1;
                // Moves the cursor onto the last item that stays in the original order, so that
                // each MoveNext below starts on the first item to move.
                while (k <= maxAnzahl - 1)
                {
                    rsSE.MoveNext();
                    k++;
                }
                l = m / maxAnzahl;
                // Rounds the number of orders up. For example, 250 / 100 = 2 with a remainder,
                // which gives 3.
                if ((m % maxAnzahl) != 0) l++;
                if (!rsS.EOF)
                {
                    rsS.MoveFirst();
                    i = 2;
                    while (i <= l)
                    {
                        rsSNeu = new RecordSet("Select * from Sammelaufträge where ID = 0", User.Db);
                        // GetNewSammelID returns 0 after too many clashes, which would then be
                        // written as the id of the new header.
                        j = GetNewSammelID();
                        rsSNeu.AddNew();
                        rsSNeu.SetLong("ID", j);
                        rsSNeu.SetLong("KontoID", rsS.GetLong("KontoID"));
                        rsSNeu.SetValue("Kennung", rsS.GetValue("Kennung"));
                        rsSNeu.SetValue(COL_NAM, rsS.GetValue(COL_NAM) + "_" + i.ToString());
                        rsSNeu.SetValue(COL_BET, "0");
                        rsSNeu.SetValue("Währung", rsS.GetValue("Währung"));
                        rsSNeu.SetLong("Flags", rsS.GetLong("Flags"));
                        rsSNeu.SetValue("RefNr", rsS.GetValue("RefNr"));
                        rsSNeu.SetLong("Turnus", rsS.GetLong("Turnus"));
                        rsSNeu.SetValue("AusfDatum", rsS.GetValue("AusfDatum"));
                        rsSNeu.SetValue("Sequenz", rsS.GetValue("Sequenz"));
                        rsSNeu.SetValue("GläubigerID", rsS.GetValue("GläubigerID"));
                        rsSNeu.SetValue("Datum", MibelixProcs.TodayHbci());
                        rsSNeu.SetValue("Zeit", MibelixProcs.NowHbci());
                        if (User.Is4AugenPrinzip) rsSNeu.SetValue("Signatur", rsS.GetValue("Signatur"));
                        rsSNeu.Update();
                        rsSNeu.Close();
                        k = 1;
                        while (k <= maxAnzahl)
                        {
                            rsSE.MoveNext();
                            if (rsSE.EOF)
                            {
                                break;
                            }
                            // Only the rows the loop reaches are reassigned. Update is called once
                            // per block after the loop.
                            rsSE.SetLong("SammelID", j);
                            k++;
                        }
                        rsSE.Update();
                        UpdateSammelDetails(j);
                        i++;
                    }
                    UpdateSammelDetails(IDSammel);
                    return true;
                }
                else
                {
                    System.Windows.MessageBox.Show("Der Sammelauftrag konnte nicht gesplittet werden", "Sammelauftrag suchen");
                    return false;
                }
            }
            else
            {
                System.Windows.MessageBox.Show("Die Einzelaufträge konnte nicht gefunden werden", "Einzelaufträge suchen");
                rsS.Close();
                rsSE.Close();
                return false;
            }
        }
        /// <summary>
        /// SEPA xml-Datei generieren
        /// </summary>
        /// <param name="ID">Sammelauftrag ID</param>
        /// <param name="bGutschrift">Gutschrift, Lastschrift</param>
        /// <param name="sFilename">Dateiname</param>
        /// <param name="bClipboard">Clipboard text set</param>
        /// <returns>true ob ok</returns>
        public static bool WriteXML(int ID, bool bGutschrift, string sFilename, bool bClipboard = false)
        {
            try
            {
                MibelixSepa xml = new MibelixSepa();
                //Header
                RecordSet rs = new RecordSet("Select * from Sammelaufträge where ID = " + ID, User.Db);
                rs.MoveFirst();
                string sKenn = rs.GetValue("Kennung");
                if (sKenn == "")
                {
                    rs.Close(); return false;
                }
                if (sFilename != "")
                {
                    if (System.IO.File.Exists(sFilename))
                    {
                        if (System.Windows.MessageBox.Show("Diese Datei existiert bereits. Möchten Sie sie überschreiben?", "Überschreiben?"
                            , System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                        {
                            rs.Close(); return false;
                        }
                    }
                }
                int iKontoID = rs.GetLong("KontoID");
                string[] sGlaub;
                mibelixXMLVersion eXML = mibelixXMLVersion.ATSEPAV31;
                // xKenn is a fixed string, so the first branch of each chain below always matches
                // and the version is always ATSEPAV31.
                string xKenn = "sepade.pain.001.001.03.xsd:sepade.pain.001.001.03.xsd:sepade.pain.001.001.03.xsd:urn?:iso?:std?:iso?:20022?:tech?:xsd?:001.001.03:urn?:iso?:std?:iso?:20022?:tech?:xsd?:001.001.03'";
                if (bGutschrift)
                {
                    xml.eGutLast = mibelixGutLastKennung.Gutschrift;
                    if (xKenn.IndexOf("pain.001.001.03") > -1) eXML = mibelixXMLVersion.ATSEPAV31;
                    else if (xKenn.IndexOf("pain.001.003.03") > -1) eXML = mibelixXMLVersion.ATSEPAV30;
                    else if (xKenn.IndexOf("pain.001.002.03") > -1) xml.xmlVersion = mibelixXMLVersion.ATSEPAV26;
                    else if (xKenn.IndexOf("pain.001.002.02") > -1) eXML = mibelixXMLVersion.ATSEPAV25;
                    else if (xKenn.IndexOf("pain.001.001.02") > -1) eXML = mibelixXMLVersion.ATSEPAV20;
                }
                else
                {
                    xml.eGutLast = mibelixGutLastKennung.Lastschrift;
                    if (xKenn.IndexOf("pain.008.001.02") > -1) eXML = mibelixXMLVersion.ATSEPAV31;
                    else if (xKenn.IndexOf("pain.008.003.02") > -1) eXML = mibelixXMLVersion.ATSEPAV27;
                    else if (xKenn.IndexOf("pain.008.002.02") > -1) eXML = mibelixXMLVersion.ATSEPAV26;
                    else if (xKenn.IndexOf("pain.008.002.01") > -1) eXML = mibelixXMLVersion.ATSEPAV25;
                    else if (xKenn.IndexOf("pain.008.001.02") > -1) eXML = mibelixXMLVersion.ATSEPAV20;
                }
                using (RecordSet rsEinzel = new RecordSet("SELECT * FROM SammelEinzel where SammelID = " + ID + " ORDER BY ID", User.Db))
                {
                    rsEinzel.MoveFirst();
                    while (!rsEinzel.EOF)
                    {
                        MibelixAuftrag Dat = new MibelixAuftrag(); //EInzelsatz
                        Dat.RefNr = rs.GetValue("RefNr");
                        FillAuftragsKonto(iKontoID, Dat);
                        Dat.Kennung = sKenn;
                        Dat.GegenKonto.IBAN = rsEinzel.GetValue("Konto_Empf");
                        Dat.GegenKonto.BIC = rsEinzel.GetValue("BLZ_Empf");
                        Dat.GläubigerID = rs.GetValue("GläubigerID");
                        Dat.AusfDatum = rs.GetValue("AusfDatum");
                        // MandatsRef parts: [0] is the mandate reference and [1] is the signature
                        // date.
                        sGlaub = rsEinzel.GetValue("MandatsRef").Split('\t');
                        if (sGlaub.Count() > 0) Dat.Mandatsref = sGlaub[0];
                        if (sGlaub.Count() > 1) Dat.DtOfSgntr = sGlaub[1];
                        Dat.SequenceTyp = rs.GetValue("Sequenz");
                        Dat.Betrag.Wert = rsEinzel.GetValue(COL_BET);
                        Dat.Betrag.Waehrung = rsEinzel.GetValue("Währung");
                        Dat.Empfaenger = rsEinzel.GetValue(COL_NAM);
                        Dat.Verwendungszweck = AutoText.Get(rsEinzel.GetValue("Vwz"));
                        Dat.TextSchl = rsEinzel.GetValue("TextSchl");
                        Dat.PurposeCode = rsEinzel.GetValue("TextSchl");
                        Dat.EndToEndID = rsEinzel.GetValue("EndToEndId");
                        xml.Add(Dat);
                        
                        rsEinzel.MoveNext();
                    }
                }
                rs.Close();
                string xmlsg = xml.GenerateXMLSammel(mibelixXMLFormat.Sammel, eXML, false);
                if (string.IsNullOrEmpty(xmlsg)) return false;
                if (bClipboard)
                {
                    MibelixProcs.SetClipboardText(xmlsg);
                    return true;
                }
                else
                {
                    System.IO.StreamWriter sw = new StreamWriter(sFilename, false);
                    sw.Write(xmlsg);
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "WriteXML");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Falls back to reading the account from the database when it is not loaded in
        /// User.Konten. That fallback never returns null.
        /// </summary>
        public static void FillAuftragsKonto(int KontoID, MibelixAuftrag mDaten)
        {
            KontoDaten konto = User.Konten.ItemByID(KontoID);
            if (konto == null) konto = GetKontoDatenFromKontoID(KontoID);

            mDaten.AuftragGeber = konto.Inhaber;
            mDaten.Konto.Nummer = konto.KontoNummer;
            mDaten.Konto.BLZ = konto.BLZ_Bank;
            mDaten.Konto.Unterkonto = konto.UnterKonto;
            mDaten.Konto.Waehrung = konto.KontoWährung;
            mDaten.Konto.IBAN = konto.IBAN;
            mDaten.Konto.BIC = konto.BIC;
        }
        /// <summary>
        /// alle Kontoinformationen im Datenobjekt ermitteln
        /// </summary>
        /// <param name="ID">unique KontoId</param>
        /// <returns>KontoDaten Objekt</returns>
        public static KontoDaten GetKontoDatenFromKontoID(int ID)
        {
            KontoDaten Konto = new KontoDaten();
            using (RecordSet rs = new RecordSet("Select * from Konten where ID = " + ID, User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    Konto.Inhaber = rs.GetValue(COL_NAM);
                    Konto.KontoName = rs.GetValue("KontoName");
                    Konto.KontoWährung = rs.GetValue("Kontowährung");
                    Konto.IBAN = rs.GetValue(COL_IBN);
                    Konto.BIC = rs.GetValue(COL_BIC);
                    Konto.KontoNummer = rs.GetValue("KontoNummer");
                    Konto.BLZ_Konto = rs.GetValue("BLZ_Konto");
                    Konto.UnterKonto = rs.GetValue("UnterKonto");
                    Konto.KontoWährung = rs.GetValue("Kontowährung");
                    Konto.IBAN = rs.GetValue(COL_IBN);
                    Konto.BIC = rs.GetValue(COL_BIC);
                }
                else
                {
                    Konto.Inhaber = "";
                    Konto.KontoName = "";
                    Konto.KontoWährung = "";
                    Konto.IBAN = "";
                    Konto.BIC = "";
                    Konto.KontoNummer = "";
                    Konto.BLZ_Konto = "";
                    Konto.UnterKonto = "";
                    Konto.KontoWährung = "";
                    Konto.IBAN = "";
                    Konto.BIC = "";
                }
            }
            return Konto;
        }
        /// <summary> Umsatz in SammelTransaktionen umwandeln wobei ein Umsatz einer Bankbuchung entspricht
        /// </summary>
        /// <param name="KontoID">Konto Id</param>
        /// <param name="BuchungsID">Buchungsid (bezieht sich auf das Feld "Uml in der Tabelle Umsätze) </param>
        /// <param name="Buchungsdatum">Buchungsdatum</param>
        /// <param name="Betrag">Kontobuchungsbetrag</param>
        /// <returns>true ob ok</returns>
        public static bool SammelUmsSplitten(int KontoID, string BuchungsID, DateTime Buchungsdatum, double Betrag)
        {
            string EinzelIDs = "";
            int SammelID = 0;
            int sZahlungID = 0;
            try
            {
                frmSammelSplitten frm = new frmSammelSplitten(Betrag, Buchungsdatum);
                frm.ShowDialog();
                if (frm.DialogResult == true)
                {
                    EinzelIDs = frm.EinzelIDs;
                    SammelID = frm.SammelID;
                }
                else
                    return false;

                // frm.EinzelIDs is inserted as is after "in", so it must already include its
                // parentheses.
                using (RecordSet rsSE = new RecordSet("Select * from SammelEinzel where SammelID = " + SammelID + " and id in " + EinzelIDs, User.Db))
                {
                    rsSE.MoveFirst();
                    using (RecordSet rs = new RecordSet("Select * from UmsZusatz", User.Db))
                    {
                        sZahlungID = clsDb.FindLastID("UmsZusatz") + 1;
                        while (!rsSE.EOF)
                        {
                            rs.AddNew();
                            rs.SetLong("ID", sZahlungID);
                            rs.SetValue("BuchungsID", BuchungsID);
                            rs.SetLong("KontoID", KontoID);
                            rs.SetLong("Typ", 1); // Sammelauftrag, Multipay
                            if (Betrag < 0)
                                rs.SetValue(COL_BET, "-" + rsSE.GetValue(COL_BET));
                            else
                                rs.SetValue(COL_BET, rsSE.GetValue(COL_BET));
                            rs.SetValue(COL_NAM, rsSE.GetValue(COL_NAM));
                            rs.SetValue("Vwz", rsSE.GetValue("Vwz"));
                            rs.SetLong(COL_KAT, rsSE.GetLong(COL_KAT));
                            rs.SetValue("Buchungsdatum", MibelixProcs.ConvDate2Hbci(Buchungsdatum));
                            rs.SetValue("AuswDatum", MibelixProcs.ConvDate2Hbci(Buchungsdatum));
                            rs.SetValue(COL_NTZ, rsSE.GetValue("zusatz"));
                            rs.Update();
                            rsSE.MoveNext();
                            sZahlungID++;
                        }
                    }
                }
                User.Db.Execute("Update SammelAufträge set Flags = 9 where ID = " + SammelID);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "SammelUmsSplitten");
                return false;
            }
            return true;
        }
        /// <summary>
        /// PDF-Druck eines Sammelauftrags oder mehrerer Sammelaufträge
        /// </summary>
        /// <param name="grid">MibelixDataGrid mit Sammelaufträgen</param>
        /// <param name="opt">Drucklayout</param>
        /// <param name="rs">Massagebox-RecordSet mit den Sammelaufträgen</param>
        /// <param name="IDArray">unique Ids der betroffenen Sammelaufträge</param>
        public static void DruckSammel(MibelixDataGrid grid, DruckOptionen opt, RecordSet rs, List<int> IDArray)
        {
            Mibelix.Banco.Print.Print PD = new Mibelix.Banco.Print.Print();
            PrintDirector Director = new PrintDirector();
            VisCols = new List<string>();
            VisColIndex = new List<int>();

            clsDruck.PrintInit(out PD, out Director);

            Block block1 = Director.NewBlock("Tabelle", "1");
            Table table = new Table();
            Director.Landscape = opt.Querformat;
            rs.MoveFirst();
            rs.Find("ID", IDArray[0].ToString());

            int iKontoId = User.AktivKontoId;
            if (!rs.EOF)
                iKontoId = rs.GetLong("KontoID");
            int iKontoTest = 0;
            bool bMehrere = false;
            // Stops at the first order whose account differs from the one before it.
            if (IDArray.Count > 1)
            {
                foreach (int i in IDArray)
                {
                    rs.MoveFirst();
                    rs.Find("ID", i.ToString());
                    if (!rs.EOF)
                    {
                        iKontoId = rs.GetLong("KontoID");
                        if (iKontoTest != iKontoId && iKontoTest > 0)
                        {
                            bMehrere = true;
                            break;
                        }
                    }
                    iKontoTest = iKontoId;
                }
            }
            if (bMehrere)
                clsDruck.PrintHeader(Director, "Ausgabe:  Sammelaufträge", "", "", "");
            else
                clsDruck.PrintHeaderKonto(Director, "Ausgabe:  Sammelaufträge", iKontoId);
            clsDruck.PrintFooter(Director, "MIBELIX-BanCo 8", "");
            string name = "";
            bool bFirst = true;
            bool bMandat = false;
            string SortFilter = GetSortSQL();
            foreach (int i in IDArray)
            {
                if (i < 1) continue;
                rs.MoveFirst();
                rs.Find("ID", i.ToString());
                if (!rs.EOF)
                {
                    // Sets the static bGutschrift, which InitColumns reads to leave out the
                    // mandate column for transfers.
                    bGutschrift = sKennSU.IndexOf(rs.GetValue("Kennung")) > -1;
                    name = rs.GetValue(COL_NAM);
                    iKontoId = rs.GetLong("KontoID");
                    if (!bFirst)
                    {
                        block1.AddPageBreak();
                    }
                    if (bMehrere)
                        block1.AddHeader(1, name, PrintHeaderKonto(iKontoId));
                    else
                        block1.AddHeader(1, name, "");
                    bFirst = false;
                    table = Director.CreateTable(1);
                    table.AutoRowHeight = true;
                    Nr = 1;
                    if (IDArray.Count > 1)
                        bMandat = InitColumnsMulti(grid, ref table, opt.Querformat);
                    else
                        bMandat = InitColumns(grid, ref table, opt.Querformat);
                    DruckEinzelDetails(table, i, opt.Querformat, bMandat, SortFilter);
                    DruckAbschlussDetails(table, i, opt.Querformat);
                    block1.AddTable(table);
                }
            }
            PD.ShowPreview(Director);
        }
        /// <summary>
        /// PDF-Ausdruck einer Auswahl von Sammelsätzen
        /// </summary>
        /// <param name="grid">MibelixDataGrid mit Sammelaufträgen</param>
        /// <param name="opt">Druckoptionen</param>
        /// <param name="rs">Massagebox-RecordSet mit den Sammelaufträgen</param>
        /// <param name="IDArray">unique Ids der betroffenen Sammelaufträge</param>
        /// <param name="Gutschrift">Gutschrift,Lastscrhrift</param>
        public static void DruckSammelListe(MibelixDataGrid grid, DruckOptionen opt, RecordSet rs, List<int> IDArray, bool Gutschrift)
        {
            bFromSent = true;
            bGutschrift = Gutschrift;
            DruckSammelListe(grid, opt, rs, IDArray);
        }
        /// <summary>
        /// PDF-Ausdruck einer Auswahl von Sammelsätzen
        /// </summary>
        /// <param name="grid">MibelixDataGrid mit Sammelaufträgen</param>
        /// <param name="opt">Druckoptionen</param>
        /// <param name="rs">Massagebox-RecordSet mit den Sammelaufträgen</param>
        /// <param name="IDArray">unique Ids der betroffenen Sammelaufträge</param>
        public static void DruckSammelListe(MibelixDataGrid grid, DruckOptionen opt, RecordSet rs, List<int> IDArray)
        {
            Mibelix.Banco.Print.Print PD = new Mibelix.Banco.Print.Print();
            PrintDirector Director = new PrintDirector();
            mGrid = grid;
            VisCols = new List<string>();
            VisColIndex = new List<int>();
            clsDruck.PrintInit(out PD, out Director);  //Gemeinsame Druckoptionen

            Block block1 = Director.NewBlock("Tabelle", "1");
            Table table = new Table();
            Director.Landscape = opt.Querformat;
            rs.MoveFirst();
            rs.Find("ID", IDArray[0].ToString());

            int iKontoId = User.AktivKontoId;
            if (!rs.EOF)
                iKontoId = rs.GetLong("KontoID");
            clsDruck.PrintHeaderKonto(Director, "Ausgabe:  Sammelaufträge", iKontoId);
            clsDruck.PrintFooter(Director, "MIBELIX-BanCo 8", "");
            string name = "";
            bool bMandat = false;
            string SortFilter = GetSortSQL();
            block1.AddHeader(1, name, "");
            table = Director.CreateTable(1);
            table.AutoRowHeight = true;
            bMandat = InitColumns(grid, ref table, opt.Querformat);
            Nr = 1;
            foreach (int i in IDArray)
            {
                if (i < 1) continue;
                rs.MoveFirst();
                rs.Find("ID", i.ToString());
                if (!rs.EOF)
                {
                    AddSammelListTableRow(table, rs);
                    
                }
            }
            DruckAbschlussListe(table, opt.Querformat);
            block1.AddTable(table);
            PD.ShowPreview(Director);
        }
        /// <summary> PDF-Ausdruck für von Einzelsätzen
        /// </summary>
        /// <param name="grid">MibelixDataGrid mit SammelEinzelaufträgen</param>
        /// <param name="opt">DruckOptionen</param>
        /// <param name="IDArray">unique Ids der betroffenen Einzelaufträge</param>
        public static void DruckEinzel(MibelixDataGrid grid, DruckOptionen opt, List<int> IDArray)
        {
            Mibelix.Banco.Print.Print PD = new Mibelix.Banco.Print.Print();
            PrintDirector Director = new PrintDirector();
            mGrid = grid;
            VisCols = new List<string>();
            VisColIndex = new List<int>();
            clsDruck.PrintInit(out PD, out Director);  //Gemeinsame Druckoptionen

            Block block1 = Director.NewBlock("Tabelle", "1");
            Table table = new Table();
            Director.Landscape = opt.Querformat;
            string name = "";
            int iKontoId = 0;
            using (RecordSet rs = new RecordSet("Select * from Sammelaufträge where ID = " + gAktSammelID, User.Db))
            {
                rs.MoveFirst();
                name = "Name: " + rs.GetValue(COL_NAM);
                iKontoId = rs.GetLong("KontoID");
                bGutschrift = sKennSU.IndexOf(rs.GetValue("Kennung")) > -1;
            }
            clsDruck.PrintHeaderKonto(Director, name, iKontoId);
            clsDruck.PrintFooter(Director, "MIBELIX-BanCo 8", "");
            table = Director.CreateTable(1);
            table.AutoRowHeight = true;
            bool bMandat = InitColumns(grid, ref table, opt.Querformat);
            block1.AddHeader(1, name, "");
            Nr = 1;
            using (RecordSet rs = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID =" + gAktSammelID, User.Db))
            {
                foreach (int i in IDArray)
                {
                    rs.MoveFirst();
                    rs.Find("ID", i.ToString());
                    if (!rs.EOF)
                    {
                        AddSammelListTableRow(table, rs);

                    }
                }
            }
            DruckAbschlussDetails(table, gAktSammelID, opt.Querformat);
            block1.AddTable(table);
            PD.ShowPreview(Director);
        }
        // Tabelle initialisieren
        private static bool InitColumns(MibelixDataGrid grid, ref Table tb, bool Landscape)
        {
            double gesWidth = 0;
            double iFakt = 0.0;
            int iAnz = Landscape ? 2700 : 1800;
            bool bMan = false;
            int cnt = 0;
            List<System.Windows.Controls.DataGridColumn> lstCol1 = grid.Grid.Columns.OrderBy(si => si.DisplayIndex).ToList();
            foreach (DataGridColumn c in lstCol1)
            {
                if (c.Visibility == Visibility.Visible)
                {
                    if (bGutschrift && c.Header.ToString() == clsSammel.COL_MDT)
                    {
                        continue;
                    }
                    gesWidth += c.ActualWidth;
                        
                }
            }
            // If no column is visible, gesWidth is 0 and the factor becomes infinity.
            iFakt = (double)iAnz / gesWidth;
            foreach (DataGridColumn c in lstCol1)
            {
                if (c.Visibility == Visibility.Visible)
                {
                    if (bGutschrift && c.Header.ToString() == clsSammel.COL_MDT)
                    {
                        continue;
                    }
                    tb.Columns.Add(
                        c.Header.ToString(),
                        c.Header.ToString(),
                        (int)(c.ActualWidth * iFakt),
                        GetAlignment(c.Header.ToString()),
                        eVerticalAlignment.top);
                    VisCols.Add(c.Header.ToString());
                    VisColIndex.Add(cnt++);
                }
            }
            return bMan;
        }
        // Tabelle initialeisieren Multipay
        private static bool InitColumnsMulti(MibelixDataGrid grid, ref Table tb, bool Landscape)
        {
            double gesWidth = 0;
            double iFakt = 0.0;
            int iAnz = Landscape ? 2700 : 1800;
            bool bMan = false;
            int cnt = 0;
            List<System.Windows.Controls.DataGridColumn> lstCol = grid.Grid.Columns.OrderBy(si => si.DisplayIndex).ToList();
            MibelixSerializer ser = MibelixOption.Serializer;
            GridTable gt = ser.Grid("SammelEinzel");
            ColumnFlags fl = new ColumnFlags();
            foreach (GridColumn gs in gt.Columns)
            {
                fl = new ColumnFlags(gs.Flag);
                if (fl.Visible)
                {
                    if (bGutschrift && gs.Name == clsSammel.COL_MDT)
                    {
                        continue;
                    }
                    if (!double.IsNaN(gs.Width))
                        gesWidth += gs.Width;
                    else
                        gesWidth += 100.0;
                }
            }
            iFakt = (double)iAnz / gesWidth;
            foreach (GridColumn gs in gt.Columns)
            {
                fl = new ColumnFlags(gs.Flag);
                if (fl.Visible)
                {
                    if (bGutschrift && gs.Name == clsSammel.COL_MDT)
                    {
                        continue;
                    }
                    tb.Columns.Add(
                        gs.Name,
                        gs.Name,
                        (int)(gs.Width * iFakt),
                        GetAlignment(gs.Name),
                        eVerticalAlignment.top);
                    VisCols.Add(gs.Name);
                    VisColIndex.Add(cnt++);
                }
            }
            return bMan;
        }
        // Zahlungsbeleg- Tabelle initialisieren
        private static bool InitColumnsZahlungsbeleg(ref Table tb)
        {
            string[] name = { "Empfänger", clsSammel.COL_IBN, clsSammel.COL_BIC, clsSammel.COL_VWZ, clsSammel.COL_BET };
            int[] anz = { 330, 400, 240, 630, 200 };
            eHorizontalAlignment[] align = { eHorizontalAlignment.left, eHorizontalAlignment.left, eHorizontalAlignment.left, eHorizontalAlignment.left, eHorizontalAlignment.right };
            bool bMan = false;
            TableColumn TB;
            int indNr = 0;
            for (int i = 0; i < name.Length; i++)
            {
                TB = tb.Columns.Add(
                    name[i],
                    name[i],
                    anz[i],
                    align[i],
                    eVerticalAlignment.top);
                VisCols.Add(name[i]);
                VisColIndex.Add(indNr++);
            }
            return bMan;
        }
        //Alignment des Spaltindex ermitteln
        private static eHorizontalAlignment GetAlignment(int align)
        {
            switch (align)
            {
                case 2:
                    return eHorizontalAlignment.center;
                case 1:
                    return eHorizontalAlignment.right;
                default:
                    return eHorizontalAlignment.left;
            }
        }
        //Alignment der Spalte ermitteln
        private static eHorizontalAlignment GetAlignment(string Header)
        {
            return mGrid != null ? (eHorizontalAlignment)mGrid.Alignment(Header) : eHorizontalAlignment.left;
        }

        //fehlend mit Mandat bei Überweisung
        private static void DruckEinzelDetails(Table tb, int ID, bool bLandscape, bool bMandat, string SortFilter)
        {
            using (RecordSet rs = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID =" + ID + SortFilter, User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    AddTableRow(tb, rs);
                    rs.MoveNext();
                }
            }
        }
        // Tabellenzeile hinzufügen
        private static void AddTableRow(Table tb, RecordSet rs)
        {
            int ind = 0;
            TableRow tr = tb.Rows.Add();
            try
            {
                string[] sMand;
                KategorieDaten kat=null;
                // The counter advances only when the Nr column is printed.
                if ((ind = VisCols.IndexOf(clsSammel.COL_NUM)) > -1) if (ind < tr.Cells.Count) { TableCell c = tr[ind]; int tmp = Nr++; c.Text = tmp.ToString(); }
                if ((ind = VisCols.IndexOf(clsSammel.COL_NAM)) > -1) if (ind < tr.Cells.Count) tr[ind].Text = rs.GetValue(clsSammel.COL_NAM);
                if ((ind = VisCols.IndexOf("Empfänger")) > -1) if (ind < tr.Cells.Count) tr[ind].Text = rs.GetValue(clsSammel.COL_NAM);
                if ((ind = VisCols.IndexOf(clsSammel.COL_IBN)) > -1) if (ind < tr.Cells.Count) tr[ind].Text = rs.GetValue("Konto_Empf");
                if ((ind = VisCols.IndexOf(clsSammel.COL_BIC)) > -1) if (ind < tr.Cells.Count) tr[ind].Text = rs.GetValue("BLZ_Empf");
                kat = User.Kategorien.ItemById( rs.GetLong(clsSammel.COL_KAT));
                if ((ind = VisCols.IndexOf(clsSammel.COL_KAT)) > -1) if (ind < tr.Cells.Count) tr[ind].Text = (kat == null ? "" : kat.Name);
                if ((ind = VisCols.IndexOf(clsSammel.COL_BET)) > -1) if (ind < tr.Cells.Count) tr[ind].Text = rs.GetValue(clsSammel.COL_BET).FormatBetragOut();
                if ((ind = VisCols.IndexOf("Notizen")) > -1) if (ind < tr.Cells.Count) tr[ind].Text = rs.GetValue("Zusatz");
                if ((ind = VisCols.IndexOf(clsSammel.COL_VWZ)) > -1) if (ind < tr.Cells.Count) tr[ind].Text = rs.GetValue("vwz");
                if ((ind = VisCols.IndexOf(clsSammel.COL_MDT)) > -1)
                {
                    sMand = rs.GetValue("Mandatsref").Split('\t');
                    if (ind < tr.Cells.Count) tr[ind].Text = sMand[0];
                }
            }
            catch (Exception cx)
            {
                System.Windows.MessageBox.Show(clsSammel.MB_FEHLER + "Spalte = " + ind + " von " + tr.Cells.Count + "\r\n" + cx.ToString(), "clsSammel.AddTableRow");
            }
        }
        // Tabellenzeile hinzufügen
        private static void AddSammelListTableRow(Table tb, RecordSet rs)
        {
            int ind = 0;
            string sTest="";
            bool bGutschrift = sKennSU.IndexOf(rs.GetValue("Kennung")) > -1;
            TableRow tr = tb.Rows.Add();
            if ((ind = VisCols.IndexOf("Konto")) > -1)
            {
                // Assumes the account is loaded in User.Konten. Otherwise this throws.
                if (User.Konten.ItemByID(rs.GetLong("KontoID")).KontoName != "")
                    tr[ind].Text = User.Konten.ItemByID(rs.GetLong("KontoID")).KontoName;
                else
                    tr[ind].Text = User.Konten.ItemByID(rs.GetLong("KontoID")).KontoNummer;
            }
            if ((ind = VisCols.IndexOf("Typ")) > -1)
            {
                if (bGutschrift)
                {
                    tr[ind].Text = F_SAMMEL_UEB; //"Sammelüberweising"
                    gesEinnahmen += MibelixProcs.BetragWert(rs.GetValue(clsSammel.COL_BET));
                }
                else
                {
                    tr[ind].Text = F_SAMMEL_LAS; // "Sammellastschrift"
                    gesAusgaben += MibelixProcs.BetragWert(rs.GetValue(clsSammel.COL_BET));
                }
            }else
                gesEinnahmen += MibelixProcs.BetragWert(rs.GetValue(clsSammel.COL_BET));

            if ((ind = VisCols.IndexOf(clsSammel.COL_NUM)) > -1) tr[ind].Text = Nr.ToString();
            if ((ind = VisCols.IndexOf(clsSammel.COL_NAM)) > -1) tr[ind].Text = rs.GetValue(clsSammel.COL_NAM);
            if ((ind = VisCols.IndexOf("Aufträge")) > -1) tr[ind].Text = rs.GetLong("Anzahl").ToString();
            if ((ind = VisCols.IndexOf(clsSammel.COL_BET)) > -1) tr[ind].Text = rs.GetValue(clsSammel.COL_BET).FormatBetragOut();
            if ((ind = VisCols.IndexOf("Ausführungs-Datum")) > -1) tr[ind].Text = rs.GetValue("AusfDatum").ConvHbci2DateString();
            if ((ind = VisCols.IndexOf("Turnus")) > -1) tr[ind].Text = clsSammel.GetTurnusAsText(rs.GetLong("Turnus"));
            if ((ind = VisCols.IndexOf("Gläubiger-ID")) > -1) tr[ind].Text = rs.GetValue("GläubigerID");
            if ((ind = VisCols.IndexOf("Sequenz")) > -1) tr[ind].Text = rs.GetValue("Sequenz");
            if ((ind = VisCols.IndexOf(clsSammel.COL_IBN)) > -1) tr[ind].Text = rs.GetValue("Konto_Empf");
            if ((ind = VisCols.IndexOf(clsSammel.COL_BIC)) > -1) tr[ind].Text = rs.GetValue("BLZ_Empf");
            if ((ind = VisCols.IndexOf(clsSammel.COL_VWZ)) > -1) tr[ind].Text = rs.GetValue("VWZ");
            if ((ind = VisCols.IndexOf(clsSammel.COL_MDT)) > -1) {
                // This checks the static flag set by the caller, not the local one for this row.
                if (!clsSammel.bGutschrift)
                {
                    sTest = rs.GetValue("Mandatsref");
                    if (!string.IsNullOrEmpty(sTest))
                    {
                        tr[ind].Text = sTest.Split('\t')[0];
                    }
                }
            }
            Nr++;
        }
        // Tabellenzeile für Überweisungen / Einnahmen und Lastschriften / Ausgaben hinzufügen
        private static void DruckAbschlussListe(Table tb, bool bLandscape)
        {
            int ind = VisCols.IndexOf(clsSammel.COL_BET);
            if (ind < 0) return;
            int cind = (ind == 0 ? 1 : ind - 1);
            TableRow tr = tb.Rows.Add();
            tr[cind].Font = eFont.Bold;
            tr[ind].Font = eFont.Bold;
            if (bFromSent)
            {
                tr[cind].Text = bGutschrift ? "Einnahmen" : "Ausgaben";
                tr[ind].Text = gesEinnahmen.FormatBetragOut();
            }
            else
            {
                tr[cind].Text = "Einnahmen:\r\nAusgaben:";
                tr[ind].Text = gesEinnahmen.FormatBetragOut() + "\r\n" + gesAusgaben.FormatBetragOut();
            }
        }
        // Tabellenzeile für Abschlussdetails hinzufügen
        private static void DruckAbschlussDetails(Table tb, int ID, bool bLandscape, string Kennung = "")
        {

            int ind = VisCols.IndexOf(clsSammel.COL_BET);
            if (ind < 0) return;
            int cind = (ind == 0 ? 1 : ind - 1);
            string sUeb = "";
            if (!string.IsNullOrEmpty(Kennung))
            {
                if (clsSammel.sKennSL.IndexOf(Kennung) > -1) sUeb = clsSammel.F_SAMMEL_LAS;
                else if(clsSammel.sKennSU.IndexOf(Kennung) > -1) sUeb = clsSammel.F_SAMMEL_UEB;
            }
            using (RecordSet rs = new RecordSet("SELECT * FROM SammelAufträge WHERE ID =" + ID, User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    string sStatus = "";
                    string sAus = rs.GetValue("AusfDatum");
                    if (!string.IsNullOrEmpty(sAus)) sAus = sAus.ConvHbci2DateString();
                    else sAus = rs.GetValue("Datum").ConvHbci2DateString();
                    switch (rs.GetLong("Status"))
                    {
                        case (int)MibelixOption.mibelixJobsStatus.gesendet:
                            sStatus = "übermittelt\r\n" + sAus;
                            break;
                        case (int)MibelixOption.mibelixJobsStatus.DTAUS:
                            sStatus = "DTAUS\r\n" + sAus;
                            break;
                        default:
                            sStatus = "offen\r\n" + sAus;
                            break;
                    }
                    TableRow tr = tb.Rows.Add();
                    tr[cind].Font = eFont.Bold;
                    if (string.IsNullOrEmpty(sUeb))
                        tr[cind].Text = "Gesamtsumme (" + rs.GetValue("Währung") + ") \r\n Anzahl Aufträge \r\nStatus des Auftrags \r\nDatum";
                    else
                        tr[cind].Text = "Gesamtsumme (" + rs.GetValue("Währung") + ") \r\n Anzahl Aufträge \r\nStatus des Auftrags \r\nDatum\r\nTyp";
                    tr[ind].Font = eFont.Bold;

                    if (string.IsNullOrEmpty(sUeb))
                        tr[ind].Text = rs.GetValue(clsSammel.COL_BET).FormatBetragOut() + "\r\n" + rs.GetLong("Anzahl") + "\r\n" + sStatus;
                    else
                        tr[ind].Text = rs.GetValue(clsSammel.COL_BET).FormatBetragOut() + "\r\n" + rs.GetLong("Anzahl") + "\r\n" + sStatus + "\r\n" + sUeb;
                }
            }
        }
        /// <summary>
        /// Zahlungseleg Druck für Sammelauftrag
        /// </summary>
        /// <param name="grid">MibelixDataGrid</param>
        /// <param name="idArray">Liste der Sammelaufrags-IDs</param>
        /// <param name="KontoID">Konto Id </param>
        public static void SammelZahlungsbelegDruck(MibelixDataGrid grid, List<int> idArray, int KontoID = 0)
        {
            if (KontoID < 1) KontoID = User.AktivKontoId;
            Mibelix.Banco.Print.Print PD = new Mibelix.Banco.Print.Print();
            PrintDirector Director = new PrintDirector();
            clsDruck.PrintInit(out PD, out Director);  //Gemeinsame Druckoptionen

            Block block1 = Director.NewBlock("Tabelle", "1");
            Table table = new Table();
            Director.Landscape = false;

            using (RecordSet rs = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + idArray[0], User.Db))
            {
                // Reads the current row without MoveFirst. That relies on RecordSet opening
                // positioned on the first row.
                KontoID = rs.GetLong("KontoID");
            }
            int iKontoTest = 0;
            bool bMehrere = false;
            if (idArray.Count > 1)
            {
                string IDs = " (";
                foreach (int i in idArray)
                {
                    IDs += i + ",";
                }
                IDs = IDs.Substring(0, IDs.Length - 1) + ")";
                using (RecordSet rs = new RecordSet("SELECT * FROM Sammelaufträge where ID in " + IDs, User.Db))
                {
                    foreach (int i in idArray)
                    {
                        rs.MoveFirst();
                        rs.Find("ID", i.ToString());
                        if (!rs.EOF)
                        {
                            KontoID = rs.GetLong("KontoID");
                            if (iKontoTest != KontoID && iKontoTest > 0)
                            {
                                bMehrere = true;
                                break;
                            }
                        }
                        iKontoTest = KontoID;
                    }
                }
            }
            if (bMehrere)
                clsDruck.PrintHeader(Director, "Zahlungsbeleg", "", "", "");
            else
                clsDruck.PrintHeaderKonto(Director, "Zahlungsbeleg", KontoID);
            clsDruck.PrintFooter(Director, Global.ProgrammName, "");
            gesAusgaben  = 0.0;
            gesEinnahmen  = 0.0;
            string name = "";
            foreach (int i in idArray)
            {
                using (RecordSet rs = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + i, User.Db))
                {
                    // Unlike most readers here, this skips MoveFirst before testing EOF.
                    if (!rs.EOF)
                    {
                        KontoID = rs.GetLong("KontoID");
                        name = rs.GetValue(clsSammel.COL_NAM);
                        KontoDaten kd = User.Konten.ItemByID(KontoID);
                        if (kd == null) kd = clsSammel.GetKontoDatenFromKontoID(KontoID);
                        block1.AddPageBreak();
                        if (bMehrere)
                            block1.AddHeader(1, name, PrintHeaderKonto(KontoID));
                        else
                            block1.AddHeader(1, name, "");
                        table = Director.CreateTable(1);
                        table.AutoRowHeight = true;
                        clsSammel.SammelZahlungsbelegPageDruck(grid, table, i, null);
                        block1.AddTable(table);
                    }
                }
            }
            PD.ShowPreview(Director);
        }
        /// <summary>
        /// Zahlungsbeleg für Sammellauf
        /// </summary>
        /// <param name="grid">underlay grid</param>
        /// <param name="tb">PDF-Tabelle</param>
        /// <param name="ID">Sammelauftrag ID</param>
        /// <param name="block1">PDF-Block</param>
        public static void SammelZahlungsbelegPageDruck(MibelixDataGrid grid, Table tb, int ID, Block block1)
        {
            using (RecordSet rs = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + ID, User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    VisCols = new List<string>();
                    string sKennung = rs.GetValue("Kennung");
                    if (block1 != null)
                    {
                        int iK = rs.GetLong("KontoID");
                        string name = rs.GetValue(clsSammel.COL_NAM);
                        KontoDaten kd = User.Konten.ItemByID(iK);
                        if (kd == null) kd = clsSammel.GetKontoDatenFromKontoID(iK);
                        block1.AddPageBreak();
                        if (!string.IsNullOrEmpty(kd.KontoName))
                            block1.AddHeader(1, name, "Konto:" + kd.KontoName + " / " + kd.BLZ_Konto);
                        else
                            block1.AddHeader(1, name, "Konto: " + kd.KontoNummer + " / " + kd.BLZ_Konto);

                    }
                    clsSammel.InitColumnsZahlungsbeleg(ref tb);
                    DruckEinzelDetailsZahlungebeleg(tb, ID);
                    DruckAbschlussDetails(tb, ID, false, sKennung);
                }
            }
        }
        //Zahlungsbelege Einzelauftrag
        private static void  DruckEinzelDetailsZahlungebeleg(Table tb, int ID)
        {
            using (RecordSet rs = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID =" + ID + " order by ID", User.Db))
            {
                Nr = 1;
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    AddTableRow(tb, rs);
                    rs.MoveNext();
                }
            }
        }
        /// <summary>
        /// SEPA-Begleitzettel einrichten
        /// </summary>
        /// <param name="selRows">Liste IDs der Datensätze</param>
        public static void DruckBegleitzettel(List<int> selRows)
        {
            try
            {
                bool bFirst = true;
                KontoDaten kd;
                Mibelix.Banco.Print.Print PD = new Mibelix.Banco.Print.Print();
                PrintDirector Director = new PrintDirector();
                clsDruck.PrintInit(out PD, out Director);  //Gemeinsame Druckoptionen

                Block block1 = Director.NewBlock("Tabelle", "1");
                Table table = new Table();
                Director.Landscape = false;
                clsDruck.PrintHeader(Director, "SEPA Begleitzettel", "", "", "");
                clsDruck.PrintFooter(Director, "MIBELIX-BanCo 8", "");
                foreach (int i in selRows)
                {
                    using (RecordSet rs = new RecordSet("Select * from Sammelaufträge where ID = " + i, User.Db))
                    {
                        rs.MoveFirst();
                        rs.Find("ID", i.ToString());
                        if (!rs.EOF)
                        {
                            kd = User.Konten.ItemByID(rs.GetLong("KontoID"));
                            if (kd == null) kd = clsSammel.GetKontoDatenFromKontoID(rs.GetLong("KontoID"));
                            if (!bFirst)
                                block1.AddPageBreak();
                            table = Director.CreateTable(10);
                            table.Columns.Add("", "", 600, eHorizontalAlignment.left, eVerticalAlignment.top);
                            table.Columns.Add("", "", 1200, eHorizontalAlignment.left, eVerticalAlignment.top);
                            if (sKennSU.IndexOf(rs.GetValue("Kennung")) > -1)
                                AddBegleitzettelRow(table, "Typ", "Gutschriften");
                            else
                                AddBegleitzettelRow(table, "Typ", "Lastschriften");
                            AddBegleitzettelRow(table, "Erstellungsdatum", rs.GetValue("Datum").ConvHbci2DateString());
                            if (!string.IsNullOrEmpty(rs.GetValue("AusfDatum")))
                                AddBegleitzettelRow(table, "Ausführungsdatum", rs.GetValue("AusfDatum").ConvHbci2DateString());
                            AddBegleitzettelRow(table, "Anzahl Sätze", rs.GetLong("Anzahl").ToString());
                            // The currency is appended before formatting, so FormatBetragOut is
                            // given text such as "123,45 EUR".
                            AddBegleitzettelRow(table, "Gesamtsumme", (rs.GetValue(clsSammel.COL_BET) + " " + kd.KontoWährung).FormatBetragOut());
                            AddBegleitzettelRow(table, "", "");
                            AddBegleitzettelRow(table, "Beauftragtes Kreditinstitut", "");
                            AddBegleitzettelRow(table, clsSammel.COL_BIC, kd.BIC);
                            AddBegleitzettelRow(table, clsSammel.COL_IBN, kd.IBAN);
                            AddBegleitzettelRow(table, "Kundenname", kd.Inhaber);
                            AddBegleitzettelRow(table, "", "");
                            AddBegleitzettelRow(table, "", "");
                            AddBegleitzettelRow(table, "", "");
                            AddBegleitzettelRow(table, "", "");
                            AddBegleitzettelRow(table, "Ort / Datum", "_____________________________");
                            AddBegleitzettelRow(table, "Unterschrift", "_____________________________");
                            block1.AddTable(table);
                            bFirst = false;
                        }
                    }
                }
                PD.ShowPreview(Director);
            }
            catch (Exception cx)
            {
                System.Windows.MessageBox.Show(clsSammel.MB_FEHLER + cx.Message, "DruckBegleitzettel");
            }
        }
        /// <summary>
        /// Zeile des Begleitzettels initialisieren
        /// </summary>
        /// <param name="tb">Tabelle</param>
        /// <param name="sCol1">Spalte 1</param>
        /// <param name="sCol2">Spalte 2</param>
        public static void AddBegleitzettelRow(Table tb, string sCol1, string sCol2)
        {
            TableRow tr = tb.Rows.Add();
            tr[0].Text = sCol1;
            tr[1].Text = sCol2;
            tr.Height = 70;
        }
        // Zahlungsbelege MultiPayPage
        public static void SammelZahlungsbelegPageDruckModMain(PrintDirector pd, int ID, int Index, Block Block = null, bool bPageBreak = true)
        {
            Table tb = new Table();
            tb = pd.CreateTable(1);
            tb.AutoRowHeight = true;
            Block = pd.NewBlock(Index.ToString(), Index.ToString());
            SammelZahlungsbelegPageDruck(null, tb, ID, Block);
            Block.StartRegion();
            Block.AddTable(tb);
            Block.AddSpacer(1);
            Block.AddText(1, "  ");
            Block.EndRegion();
        }

        //für Header "Konto:" + IBAN + " / " + Name sonst bei fehlender IBAN "Konto: " + Kontonummer + " / " + Name
        private static string PrintHeaderKonto(int KontoID = 0)
        {
            if (KontoID == 0)
                KontoID = User.AktivKontoId;
            string sKonto;
            string s1;
            KontoDaten kd = User.Konten.ItemByID(KontoID);
            s1 = kd.IBAN;
            if (s1 != "")
                sKonto = "Konto: " + clsSepa.FormatIBAN(s1) + " / " + kd.KontoName;
            else
                sKonto = "Konto: " + kd.KontoNummer + " / " + kd.KontoName;
            return sKonto;
        }
        /// <summary>
        /// Sortierung für den PDF-Druck ermitteln
        /// </summary>
        /// <returns></returns>
        private static string GetSortSQL()
        {
            string sort = "";
            switch (SortColName)
            {
                case clsSammel.COL_NUM:
                    sort = " order by ID ";
                    break;
                case clsSammel.COL_NAM:
                    sort = " order by Name ";
                    break;
                case clsSammel.COL_IBN:
                    sort = " order by Konto_Empf ";
                    break;
                case clsSammel.COL_BIC:
                    sort = " order by BLZ_Empf ";
                    break;
                case clsSammel.COL_KAT:
                    sort = " order by Kategorie ";
                    break;
                case clsSammel.COL_BET:
                    sort = " order by Betrag ";
                    break;
                case "Notizen":
                    sort = " order by Zusatz ";
                    break;
                case clsSammel.COL_VWZ:
                    sort = " order by Vwz ";
                    break;
                case clsSammel.COL_MDT:
                    sort = " order by Mandatsref ";
                    break;
                case "Konto":
                    sort = " order by Mandatsref ";
                    break;
                case "Typ":
                    sort = " order by Kennung ";
                    break;
                case "Aufträge":
                    sort = " order by Anzahl ";
                    break;
                case "Ausführungs-Datum":
                    sort = " order by AusfDatum ";
                    break;
                case "Turnus":
                    sort = " order by Turnus ";
                    break;
                case "Gläubiger-ID":
                    sort = " order by GläubigerID ";
                    break;
                case "Sequenz":
                    sort = " order by Sequenz ";
                    break;
                default:
                    sort = " order by ID ";
                    break;
            }
            sort += SortAscending ? " asc " : " desc ";
            return sort;
        }
        /// <summary>
        /// xml-Datei eines wiederkehrenden Sammelauftrags erzeugen
        /// </summary>
        /// <param name="IDs">Liste der zu exportierenden Sammelaufträge</param>
        /// <param name="bAsk">nachfragen</param>
        public static void ExportXML(List<int> IDs, bool bAsk = true)
        {
            string Path = MibelixOption.Serializer.CurUser.Option.Setting.ExXMLPath;
            if (Path == "") Path = MibelixOption.Serializer.AllUsers.Setting.PathUserData + "\\";
            int i = 1;
            string sFile = "";
            int iWr = 0;
            MessageBoxResult mr = bAsk ? System.Windows.MessageBox.Show("Möchten Sie die Datei\r\n" + Path + "SEPA.xml erstellen?", "SEPA(XML)-Datei erstellen", MessageBoxButton.YesNo) : MessageBoxResult.Yes;
            if (mr == System.Windows.MessageBoxResult.Yes)
            {
                foreach (int x in IDs)
                {
                    if (IDs.Count > 1) sFile = Path + "SEPA_" + i.ToString() + ".xml";
                    else sFile = Path + "SEPA.xml";
                    if (clsSammel.WriteXML(x, true, sFile, false))
                        iWr++;
                    i++;
                }
                if (IDs.Count == 1 && iWr == 0)
                    return;
                string s = "Die Datei '" + sFile + "' wurde erfolgreich erstellt";
                if (IDs.Count > 1) s = "Es wurde " + iWr.ToString() + " von " + IDs.Count + " Dateien erfolgreich erstellt";
                System.Windows.MessageBox.Show(s, "Sammelauftrag exportieren");
            }
        }

        /// <summary> nächster Termin bei wiederkehrendem Auftrag ermitteln
        /// </summary>
        /// <param name="dAkt">aktellees Datum</param>
        /// <param name="iTurnus">Turnus</param>
        /// <param name="dVon">Objektfeld "Termin" - kann bereits in der Vergangenheit liegen</param>
        /// <returns></returns>
        public static DateTime GetNextTermin(DateTime dAkt, int iTurnus, DateTime dVon)
        {
            bool bAgain = true;
            bDateOK = false;
            DateTime retDate = dAkt;
            if (retDate > dVon)
                return retDate;
            DateTime dDate = DateTime.Now;
            while (bAgain)
            {
                switch (iTurnus)
                {
                    case -1:
                    case 0:
                        break;
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 9:
                    case 12:
                        retDate = retDate.AddMonths(iTurnus);
                        break;
                    case 13:
                        retDate = retDate.AddDays(28);
                        break;
                    case 26:
                        retDate = retDate.AddDays(14);
                        break;
                    case 52:
                        retDate = retDate.AddDays(7);
                        break;
                    // Unknown values (for example 999) end at once with the current time.
                    default:
                        return dDate;
                }
                if (iTurnus > 0)
                {
                    if (retDate <= dVon)
                        bAgain = true;
                    else
                    {
                        bAgain = false;
                        bDateOK = true;
                        dDate = retDate;
                    }
                }
                else
                    bAgain = false;
            }
            return dDate;
        }
        /// <summary>
        /// Next due date after dErst, starting from the later of dNext and dErst. For one-time
        /// orders it returns dNext, or DateTime.MinValue when dErst lies after dLast (finished).
        /// Unlike GetNextTermin, it always steps at least once. For example, dNext 10 Jan, monthly,
        /// dErst 1 Jan gives 10 Feb.
        /// </summary>
        public static DateTime GetNextTermin2(DateTime dErst, DateTime dNext, DateTime dLast, int Turnus)
        {
            bool bAgain = true;
            if (Turnus == 0 || Turnus == -1 )
            {
                if (dErst > dLast)
                    return DateTime.MinValue;
                else
                    return dNext;
            }
            DateTime retDate =  dNext < dErst ? dErst : dNext;
            DateTime dDate = DateTime.Now;
            while (bAgain)
            {
                switch (Turnus)
                {
                    case -1:
                    case 0:
                        break;
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 9:
                    case 12:
                        retDate = retDate.AddMonths(Turnus);
                        break;
                    case 13:
                        retDate = retDate.AddDays(28);
                        break;
                    case 26:
                        retDate = retDate.AddDays(14);
                        break;
                    case 52:
                        retDate = retDate.AddDays(7);
                        break;
                    // Unknown positive values never leave the loop, as in GetNextTermin.
                    default:
                        retDate = dNext;
                        break;
                }
                if (Turnus > 0)
                {
                    if (retDate <= dErst)
                        bAgain = true;
                    else
                    {
                        bAgain = false;
                        dDate = retDate;
                    }
                }
                else
                    bAgain = false;
            }
            return dDate;
        }
        /// <summary> nächster Termin bei wiederkehrendem Auftrag ermitteln
        /// für Multipay, wenn Datum > Letztmals setzte Flags auf [gelöscht]
        /// </summary>
        /// <param name="SammelID"></param>
        public static void MultiPayNachSend(int SammelID)
        {
            using (RecordSet rs = new RecordSet("Select * from Zahlungen where SammelID = " + SammelID, User.Db))
            {
                DateTime bDate = DateTime.Now;
                rs.MoveFirst();
                if (!rs.EOF)
                    bDate = MibelixProcs.ConvHbci2Date(rs.GetValue("Zuletzt"));
                while (!rs.EOF)
                {
                    rs.SetLong("SammelID", 0);
                    if (rs.GetLong("Turnus") != 0)
                    {
                        DateTime ret = clsSammel.GetNextTermin(MibelixProcs.ConvHbci2Date(rs.GetValue("NextTermin")), rs.GetLong("Turnus"), bDate);
                        DateTime bLetzt = MibelixProcs.ConvHbci2Date(rs.GetValue("Letztmals"));

                        rs.SetValue("NextTermin", MibelixProcs.ConvDate2Hbci(ret));
                        if (ret > bLetzt && bLetzt > DateTime.MinValue)
                            rs.SetLong("Flags", clsSammel.FLAG_MP_OLD);
                    }
                    else
                        rs.SetLong("Flags", clsSammel.FLAG_MP_OLD);
                    rs.MoveNext();
                }
                rs.Update();
            }
        }
        // ermittle Feld aus RecordSet
        public static string GetFieldValue(string Tabelle, string Spalte, string Key, string value)
        {
            using (RecordSet rs = new RecordSet("Select " + Spalte + " from " + Tabelle + " where " + Key + " = " + value, User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    return rs.GetValue(Spalte);
                }
            }
            return "";
        }
        /// <summary>
        /// abfragen ob bei MultiPayliste der Button Wiederkehrend gefüllt sein müsste
        /// </summary>
        public static void CheckMultipayFaelligkeit()
        {
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.pgeSammelauftraege_Wiederkehrend, false))
            {
                if (IsMultiPayFaellig())
                {
                    if (MibelixOption.MsgBox("Es sind wiederkehrende Zahlungen fällig. Möchten Sie den Sammellauf jetzt starten?",
                        "MIBELIX-BanCo 8", MessageBoxButton.YesNo, MibelixOption.mibelixFlags.NeinButtonActivated_MBX) == MessageBoxResult.Yes)
                    {
                        frmSammellauf f = new frmSammellauf(User.Db, 1, (int)clsSammel.MOD_SAMMELLAUF_CHECKSTART, 0, "", 0);
                        f.ShowDialog();

                        if (f.Result == "OK")
                        {
                            pageSammelauftraege.SammelEdit(User.AktivKontoId, clsSammel.gAktSammelID, mModus);
                        }
                    }
                }
            }
        }
        /// <summary> ermittle ob IS Multipay-Termin bzw im definierbaren Zeitraum fällig ist, 
        /// dabei wird der mModus ( Einzel-Überweisung, Lastschrift) nebenbei gefüllt        
        /// </summary>
        /// <returns>die Info ob MultiPayTermin fällig ist</returns>
        private static bool IsMultiPayFaellig()
        {
            bool ist = false;
            string[] sMand;
            int gruppe = 2;
            DateTime dErst = DateTime.Now;
            DateTime dCompare = DateTime.Now;
            if (!MibelixOption.Serializer.CurUser.Option.Flag.SammelWiederkFaellig) return false;
            string SQL = "select * from Empfänger, Zahlungen where Zahlungen.EmpfID = Empfänger.ID and  (Zahlungen.Typ = " + ((int)frmUmsatzSend.Emuss.Einzel) +
            " or Zahlungen.Typ = " + ((int)frmUmsatzSend.Emuss.Lasten) + ") and Zahlungen.Flags <> " + clsSammel.FLAG_MP_OLD + " and Zahlungen.Flags <> " + clsSammel.FLAG_MP_DEL;

            using (RecordSet rs = new RecordSet(SQL, User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // Rows with other flags keep dErst from the previous row, so the row order
                    // affects the result.
                    if (rs.GetLong("Flags") == 0)
                    {
                        if (rs.GetLong("Typ") == (int)frmUmsatzSend.Emuss.Lasten)
                        {
                            using (RecordSet rs1 = new RecordSet("Select Mandatsref from Empfänger where ID = " + rs.GetLong("EmpfID"), User.Db))
                            {
                                rs1.MoveFirst();
                                if (!rs1.EOF)
                                {
                                    sMand = rs1.GetValue("Mandatsref").Split('\t');
                                    // The third tab-separated part of the mandate is the sequence
                                    // type.
                                    if (sMand.Length > 2)
                                    {
                                        if (sMand[2] == "OOFF" || sMand[2] == "FRST") gruppe = 6; else gruppe = 3;
                                    }
                                    else gruppe = 6;
                                }
                                else gruppe = 6;
                            }
                            dErst = MibelixProcs.ConvHbci2Date(MibelixProcs.ConvDateString2Hbci(SepaCheck.SEPAVorlaufDatum(DateTime.Now, gruppe)));
                        }
                        else
                            dErst = DateTime.Now;
                    }
                    dCompare = GetNextTermin2(dErst, rs.GetValue("NextTermin").ConvHbci2Date(), rs.GetValue("Letztmals").ConvHbci2Date(), rs.GetLong("Turnus"));
                    if (dCompare.Month == dErst.Month && dCompare.Year == dErst.Year && dCompare <= dErst && dCompare > DateTime.MinValue)
                    {
                        ist = true;
                        mDate = dCompare;
                        mModus = rs.GetLong("Typ");
                        return true;
                    }
                    rs.MoveNext();
                }
            }
            return ist;

        }
    }
}
