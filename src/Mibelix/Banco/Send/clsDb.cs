using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Send
{
    /// <summary>
    ///     Datenbank-Funktionen für den Versand
    /// </summary>
    internal static class clsDb
    {
        /// <summary>
        ///     Setzt die Benutzerdaten aus der DB für die gew. Bank
        /// </summary>
        /// <param name="Bank">Bank mit der Datenbank-ID</param>
        /// <returns>True wenn die Bank gefunden wurde</returns>
        public static bool HbSetUserByID(clsBank Bank)
        {
            var pos = "start";
            try
            {
                var rsBank = new RecordSet();

                if ((Global.Hb is object))
                {
                    {
                        pos = "SucheBank";
                        if (SucheBankByID(Bank.BankID, rsBank))
                        {
                            Global.BankId = Bank.BankID;
                            Global.BankFlags = rsBank.GetLong("Flags");

                            // Bank-Daten
                            pos = "BLZ";
                            Global.Hb.User.BLZOnline = rsBank.GetValue("Bankleitzahl");                // Bankleitzahl für Hbci
                            Global.Hb.User.BankName = rsBank.GetValue("BankName");                     // Bankbezeichnung

                            // Konto-Daten
                            pos = "ListeSendeKonten";
                            Global.Hb.User.Konten = clsSend.ListeSendeKonten(Bank, false);             // alle Konten für die Bank (Bankleitzahl wird dabei überschrieben)

                            // User-Daten
                            pos = "PIN";
                            Global.Hb.User.PIN = rsBank.GetValue("PIN");
                            Global.Hb.User.LogFileName = Global.LogFileName;

                            pos = "Benutzer";
                            Global.Hb.User.Benutzer = rsBank.GetValue("Benutzerkennung");              // Benutzerkennung
                            pos = "KundenID";
                            if (String.IsNullOrEmpty(Bank.KundenID))
                            {
                                Global.Hb.User.KundenId = rsBank.GetValue("KundenID");                 // Kundenerkennung
                            }
                            else
                            {
                                Global.Hb.User.KundenId = Bank.KundenID;
                            }

                            // Server-Daten
                            pos = "IP";
                            Global.Hb.User.IPAddress = rsBank.GetValue("Kommunikationsadresse");       // Bank-IP
                            pos = "Port";
                            Global.Hb.User.Port = rsBank.GetLong("Port");                              // Port
                            pos = "HBCIVersion";
                            Global.Hb.User.HbciVersion = rsBank.GetLong("HBCIVersion");                // HBCI-Version



                            // übernehme Sicherheitssettings in MibelixHbci
                            pos = "Medium";

                            Global.Hb.User.Medium = (EvviDex.HbMedium)rsBank.GetLong("Sicherheitsmedium");
                            Global.Hb.User.SecModus = (EvviDex.HbSecModus)rsBank.GetLong("Sicherheitsmodus");


                            // Diese Prüfung soll erst erfolgen, wenn das Sicherungsmedium benutzt wird (in OpenHbci bzw. zuvor)
                            pos = "Datei";
                            if (Global.Hb.User.Medium == EvviDex.HbMedium.HB_DISK)
                            {
                                if (!clsFirstInit.IsInit)
                                {
                                    Global.Hb.User.DiskFileName = MibelixOption.GetFullPath(rsBank.GetValue("SicherheitsDatei"));
                                    if (Global.Hb.User.SecModus != EvviDex.HbSecModus.HB_HBCI_PIN_TAN)
                                    {
                                        if (!CheckDatei(Global.Hb.User.SecModus, Global.Hb.User.DiskFileName, rsBank))
                                            return false;
                                    }
                                }
                            }
                            else
                            {
                                Global.Hb.User.DiskFileName = rsBank.GetValue("SicherheitsDatei");
                            }

                            // From BPD
                            Global.Hb.User.BPDVersion = 0;            // later from Hbci
                            Global.Hb.User.UPDVersion = rsBank.GetLong("UPDVersion");
                            Global.Hb.User.TANVerfahren = "";
                            Global.Hb.User.TANVerfErlaubt = "";

                            var sTANVerfahren = rsBank.GetValue("TANVerfahren");

                            if (sTANVerfahren == "811")
                                sTANVerfahren = "";

                            Global.Hb.User.TANVerfahren = sTANVerfahren;

                            Global.Hb.User.TANVerfErlaubt = rsBank.GetValue("TANVerfErlaubt");
                            Global.Hb.User.TANMediumBez = rsBank.GetValue("TANMediumBez");
                            Global.Hb.User.BPD = rsBank.GetValue("BPD");
                            Global.Hb.User.Flags = rsBank.GetLong("Flags");
                        }

                        else
                        {
                            MessageBox.Show("Bank nicht gefunden", "HbSend.HbSetUser");
                            return false;
                        }


                        rsBank.Close();
                        rsBank = null;
                        return true;
                    }
                }

                MessageBox.Show(
                    "Online-Funktionen nicht verfügbar: Global.Hb = null",
                    "MibelixHbSend.dll: HbSetUser");
                return false;
            }
            catch (Exception exc)
            {
                Log.Add("HbSetUserByID Exexption at " + pos);
                Log.Add(exc.ToString());
                MessageBox.Show(
                    "Fehler beim Lesen der BankDaten bei " + pos + ":"
                    + "\n\n" + exc.Message,
                    "Send.SetUserByID");
                return false;
            }
        }

        /// <summary>
        ///     Sucht die Bank mit der gew.  DB-ID
        /// </summary>
        /// <param name="BankID">Die ID in der Banktabelle</param>
        /// <param name="rsBank">Ergebnisliste der Suche</param>
        /// <returns>true wenn gefunden</returns>
        public static bool SucheBankByID(int BankID, RecordSet rsBank)
        {
            if (BankID != 0)
            {
                rsBank.Open("SELECT * FROM BankDaten WHERE ID = " + BankID.ToString(), Global.Db);
                rsBank.MoveFirst();
                if (!rsBank.EOF)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Sucht das Konto mit der gew. KontoID
        /// </summary>
        /// <param name="KontoID">Die Kenn-ID in der Konten-Tabelle</param>
        /// <returns>Recordset mit dem Konto</returns>
        public static bool SucheKontoByID(int KontoID, RecordSet rsKonto)
        {
            rsKonto.Open("SELECT * FROM Konten WHERE ID = " + KontoID.ToString(), Global.Db);
            rsKonto.MoveFirst();
            if (!rsKonto.EOF)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        ///     Markiert den gefundenen Auftrag als versendet
        ///     aktualisiert Status, Ersetzt des Platzhalters VWZ-AutoText, markiert  die TAN-Nachfrage
        /// </summary>
        /// <param name="rsAuftr">betroffener Datensatz</param>
        public static void SetAuftragAsSent(RecordSet rsAuftr)
        {
            string oldSignatur, newSignatur, ErstUser, User;
            bool is4Aug = false;

            try
            {
                rsAuftr.SetLong("Typ", 1);
                rsAuftr.SetValue("Datum", MibelixProcs.TodayHbci());
                rsAuftr.SetValue("Zeit", MibelixProcs.NowHbci());
                rsAuftr.SetValue("VWZ", AutoText.Get(rsAuftr.GetValue("VWZ")));                  // AutoText ersetzen

                if (UserSave.SaveSend)                                          // wenn gesendet werden kann, dann wird auch gespeichert
                {
                    string Betrag = rsAuftr.GetValue("Betrag");                     // Auftrag ist kein Datentransferauftrag

                    if (Betrag != "")
                    {
                        oldSignatur = rsAuftr.GetValue("Signatur");
                        Log.Add("Signatur = " + oldSignatur);

                        clsUserSave.AuftrGetSavedUser(oldSignatur, out ErstUser, out User);

                        User = UserSave.Name;

                        if (!String.IsNullOrEmpty(ErstUser))
                            is4Aug = true;

                        newSignatur = clsUserSave.AuftrSetSavedUser(ErstUser, User, is4Aug, UserSave.SaveSend);

                        Log.Add("Signatur neu = " + newSignatur);

                        rsAuftr.SetValue("Signatur", newSignatur);
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "HbDoneRequest");
            }
        }

        /// <summary>
        ///     Setzt für alle gesendeten Aufträge mit Bit ATGAD_HBS_ERROR neg. Flag = 0
        /// </summary>
        public static void HbAuftraegeFlagsOK()
        {
            // Flags für gesendete Aufträge beheben

            var rsAuftrag = new RecordSet(
                "SELECT * FROM Aufträge WHERE Flags <> 0 AND Typ = 0",
                Global.Db);

            rsAuftrag.MoveFirst();
            while (!rsAuftrag.EOF)
            {
                if ((rsAuftrag.GetLong("Flags") & 1) == 1)
                {
                    rsAuftrag.SetLong("Flags", rsAuftrag.GetLong("Flags") & 65534);
                    rsAuftrag.Update();
                }

                rsAuftrag.MoveNext();
            }

            rsAuftrag.Close();
        }


        /// <summary>
        ///     Löscht die nur gemappten Aufträge in der Datenbank
        /// </summary>
        public static void LöscheNeueAufträge()
        {
            Global.Db.Execute("DELETE FROM Aufträge WHERE Status = 5");
        }

        /// <summary>
        ///     Schreibt die Datenbank-Protokolldaten in den File
        /// </summary>
        public static void WriteLogToDb()
        {
            Log.Add("WriteLogToDb");

            if (Global.Db is null)
            {
                Log.Add("Global.Db = null");
            }

            else
            {
                string sTage = MibelixOption.GetSetting(MibelixOption.mibelixSettings.LogZeitraum);   // wie die Seite Online sie schreibt
                var tage = sTage == "" ? 14 : MibelixProcs.StringToInt(sTage);                      // nicht gesetzt: 14 Tage, wie die Seite zeigt
                if (tage < 0 || tage > 90)                                      // Settings-Vorgabe max 90 Tage!
                {
                    tage = 14;
                }

                string sDateHbci = MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(-tage));

                Log.Add("WriteLogToDb: Tage = " + tage);
                Log.Add("Löschdatum: " + sDateHbci);
#if !DEBUG
                if (tage > 0)
                {

                    var rsLog = new RecordSet("SELECT * FROM Daten WHERE Typ = 3", Global.Db);
                    rsLog.AddNew();
                    rsLog.SetLong("ID", FindLastID("Daten") + 1);
                    rsLog.SetLong("Typ", 3);
                    rsLog.SetValue("Datum", MibelixProcs.TodayHbci());
                    rsLog.SetValue("Zeit", MibelixProcs.NowHbci());
                    rsLog.SetValue("Daten", Log.GetLog());
                    rsLog.SetValue("Titel", Log.Titel);
                    rsLog.Update();
                    rsLog.Close();
                }
                Global.Db.Execute("DELETE FROM Daten WHERE Typ = 3 AND Datum < " + sDateHbci);
#endif
            }
        }

        /// <summary>
        ///     Gibt den Wert eines bestimmten Feldes von einem Bestand zurück
        /// </summary>
        /// <param name="s">der gesamte String</param>
        /// <param name="pos">die Position des Wertes</param>
        /// <returns></returns>
        public static string DbSplitWert(string s, int pos = 1)
        {
            var arr = s.Split('\t');
            return pos < arr.Length + 1 ? arr[pos - 1] : "";
        }

        /// <summary>
        ///     Maskiert einen Text für die Verwendung in SQL-Anweisungen
        /// </summary>
        /// <param name="s">der Text</param>
        /// <returns>der maskierte Text</returns>
        private static string SqlString(string s)
        {
            return s?.Replace("'", "''");
        }

        /// <summary>
        ///     Schreibt die Bestände der entspr.  Bank in die Datenbank
        /// </summary>
        /// <param name="Kennung"></param>
        public static void WriteBestandToDb(string Kennung, int KtoID)
        {
            var i = 0;
            string pos = "";

            try
            {
                // Status der Aufträge merken
                var collStatus = new Dictionary<string, int>();

                // Alle Aufträge vom entsprechenden Typ einlesen
                var rsAusf = new RecordSet("SELECT * FROM Bestand WHERE Kennung = '" + SqlString(Kennung) + "' AND KontoID = " + KtoID.ToString()
                    , Global.Db);

                while (!rsAusf.EOF)
                {
                    if (rsAusf.GetLong("Status") < 8)                     // versendete Aufträge sind interessant
                    {
                        try
                        {
                            collStatus.Add(rsAusf.GetValue("AuftragsID"), rsAusf.GetLong("Kategorie"));
                        }

                        catch
                        {
                            // ist schon gesetzt
                        }
                    }

                    rsAusf.MoveNext();
                }

                rsAusf.Close();
                rsAusf = null;

                // Alle Bestände mit der entspr. KundenId neu einlesen
                // Kategorie wird aus alten Daten gefüllt
                string sSql = "";
                int Typ = 0;
                switch (Kennung ?? "")
                {
                    // ------------------------------

                    case "HICDB":
                        {
                            sSql = "(Kennung = '" + Kennung + "' OR Kennung = 'HIDAB')";       // HIDAB = DatalogAbfrage
                            Typ = 6;
                            break;
                        }

                    // ------------------------------
                    case "HICSB":
                        {
                            sSql = "(Kennung = '" + Kennung + "' OR Kennung = 'HITUB')";        // HITUB = Sammelterminüberweisung
                            Typ = 4;
                            break;
                        }

                    // ------------------------------
                    case "HIDBS":
                        {
                            sSql = "Kennung = '" + Kennung + "'";
                            Typ = 5;
                            break;
                        }
                        // ------------------------------
                }

                Global.Db.Execute("DELETE FROM Bestand WHERE " + sSql + " AND KontoID = " + KtoID);
                i = FindLastID("Bestand");
                if (Global.Hb.Bestand.Count > 0)
                {
                    rsAusf = new RecordSet("SELECT * FROM Bestand WHERE ID = 0", Global.Db);

                    // Aufträgen und Kategorien hier einspeichern
                    for (int j = 1, loopTo = Global.Hb.Bestand.Count; j <= loopTo; j++)
                    {
                        rsAusf.AddNew();
                        i += 1;
                        rsAusf.SetLong("ID", i);
                        rsAusf.SetValue("Kennung", Kennung);
                        rsAusf.SetLong("Typ", Typ);
                        rsAusf.SetLong("KontoID", KtoID);
                        rsAusf.SetValue("EmpfKonto", Global.Hb.Bestand[j].GegenKonto.IBAN);
                        rsAusf.SetValue("EmpfBLZ", Global.Hb.Bestand[j].GegenKonto.BIC);
                        pos = "Name";
                        rsAusf.SetValue("Name", Global.Hb.Bestand[j].Name[0]);
                        pos = "Betrag";
                        rsAusf.SetValue("Betrag", MibelixProcs.FormatBetrag(Global.Hb.Bestand[j].Betrag.Wert));
                        pos = "Whr";
                        rsAusf.SetValue("Währung", Global.Hb.Bestand[j].Betrag.Währung);
                        pos = "Textschl";
                        rsAusf.SetValue("TextSchl", Global.Hb.Bestand[j].TextSchlStr);
                        rsAusf.SetValue("VWZ", Global.Hb.Bestand[j].Vwz[0]);
                        pos = "AusfDatum";
                        rsAusf.SetValue("AusfDatum", Global.Hb.Bestand[j].AusfDatum);
                        rsAusf.SetValue("Erstmals", Global.Hb.Bestand[j].ErstmalsAusf);
                        rsAusf.SetValue("AuftragsID", Global.Hb.Bestand[j].AuftragsId);
                        pos = "ZeitEinh";
                        rsAusf.SetValue("ZeitEinheit", Global.Hb.Bestand[j].ZeitEinheit);       // wenn nicht angegeben, = 99
                        rsAusf.SetLong("Turnus", MibelixProcs.StringToInt(Global.Hb.Bestand[j].Turnus));
                        rsAusf.SetLong("AusfTag", MibelixProcs.StringToInt(Global.Hb.Bestand[j].AusfTag));
                        pos = "Letztmals";
                        rsAusf.SetValue("Letztmals", Global.Hb.Bestand[j].LetztmalsAusf);

                        try
                        {
                            rsAusf.SetValue("EndToEndId", Global.Hb.Bestand[j].EndToEndId);
                        }
                        catch (Exception exc)
                        {
                            Log.Add("WriteBestandToDb: Exception bei EndToEndID");
                            Log.Add(exc.ToString());
                        }

                        rsAusf.SetBool("Aenderbar", Global.Hb.Bestand[j].Aenderbar);
                        rsAusf.SetBool("Loeschbar", Global.Hb.Bestand[j].Loeschbar);

                        // Kategorie aus temp hinzumappen
                        for (var k = 0; k < collStatus.Count; k++)
                        {
                            if (collStatus.ContainsKey(rsAusf.GetValue("AuftragsID")))
                            {
                                rsAusf.SetLong("Kategorie", collStatus[rsAusf.GetValue("AuftragsID")]);
                                break;
                            }
                        }

                    }

                    pos = "Update";
                    rsAusf.Update();
                    rsAusf.Close();
                }
            }
            catch (Exception exc)
            {
                Log.Add("WriteBestandToDb: Exception at Pos = " + pos);
                Log.Add(exc.ToString());
            }
        }

        /// <summary>
        ///     Gibt die höchste ID einer Tabelle zurück
        /// </summary>
        /// <param name="sTable"></param>
        /// <returns></returns>
        public static int FindLastID(string sTable)
        {
            var rsDB = new RecordSet();
            var ret = rsDB.GetMax("ID", sTable, Global.Db);
            rsDB = null;
            return ret;
        }

        // Prüfen, ob File da und für gewünschtes Verfahren ist
        private static bool CheckDatei(EvviDex.HbSecModus Modus, string Datei, RecordSet rsBank)
        {
            if (!File.Exists(Datei))
            {
                MibelixOption.MsgBox("Sicherheitsdatei nicht gefunden:" + Environment.NewLine + Datei +
                    Environment.NewLine + Environment.NewLine + "Bitte überprüfen Sie, ob die Datei vorhanden ist und ändern Sie ggf. den Pfad zur Datei ab über 'Verwalten > Konten verwalten' > 'Ändern' > 'Zugänge / Medien'.");
            }

            else
            {
                var rc = Global.Hb.DiskFormat(ref Datei);                           // Test Diskettenformat
                if (
                rc == EvviDex.mibelixDiskFormat.HbDFormatUnknown ||
                rc == EvviDex.mibelixDiskFormat.HbDFormatDataDesign ||
                rc == EvviDex.mibelixDiskFormat.HbDFormatSIZ ||
                rc == EvviDex.mibelixDiskFormat.HbDFormatSIZ_RDH_10 ||
                rc == EvviDex.mibelixDiskFormat.HbDFormatSIZ_RDH_2)
                {
                    MibelixOption.MsgBox("Dies ist keine Sicherheitsdatei von " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.ProgName));
                }

                else
                {
                    // Modus für Sicherheitsdatei finden
                    EvviDex.HbSecModus DateiModus;
                    string DateiMod;
                    if (rc == EvviDex.mibelixDiskFormat.HbDFormatMibelix)
                    {
                        DateiModus = EvviDex.HbSecModus.HB_RDH;
                        DateiMod = "RDH-1";
                    }
                    else if (rc == EvviDex.mibelixDiskFormat.HbDFormatMibelix_RDH_2)
                    {
                        DateiModus = EvviDex.HbSecModus.HB_RDH_2;
                        DateiMod = "RDH-2";
                    }
                    else if (rc == EvviDex.mibelixDiskFormat.HbDFormatMibelix_RDH_10)
                    {
                        DateiModus = EvviDex.HbSecModus.HB_RDH_10;
                        DateiMod = "RDH-10";
                    }
                    else if (rc == EvviDex.mibelixDiskFormat.HbDFormatMibelix_RAH_10)
                    {
                        DateiModus = EvviDex.HbSecModus.HB_RAH_10;
                        DateiMod = "RAH-10";
                    }
                    else
                    {
                        DateiModus = EvviDex.HbSecModus.HB_BTX_PIN_TAN;
                        DateiMod = "unbekannt";
                    }

                    // Sicherheitsverfahren in der Datei mit dem aus der Bankdefinition vergleichen
                    if (DateiModus == Modus)
                    {
                        // Verfahren gleich, ok!
                        return true;
                    }


                    // Verfahren ungleich: Nachfragen und ändern
                    else if (MibelixOption.MsgBox("Diese Sicherheitsdatei ist eine Datei für den Sicherheitsmodus " + DateiMod + Environment.NewLine
                        + "Ihr Zugang ist aktuell mit anderem Sicherheitsmodus eingerichtet." + Environment.NewLine
                        + "Möchten Sie die Datei verwenden und den Modus umstellen?"
                        , "Datei-Modus"
                        , MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        Modus = DateiModus;
                        Global.Hb.User.SecModus = Modus;
                        rsBank.SetLong("Sicherheitsmodus", (int)Modus);
                        rsBank.Update();
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        ///     Schreibt die Sammelaufträge der entspr. Bank neu in die Datenbank
        /// </summary>
        /// <param name="Kennung"></param>
        public static void WriteSammelBestandToDb(string Kennung, int KtoID)
        {
            Global.Db.Execute("DELETE FROM Sammelaufträge WHERE Typ = 10 AND Kennung = '" + SqlString(Kennung) + "' AND KontoID = " + KtoID.ToString());
            int i = FindLastID("Sammelaufträge");
            if (Global.Hb.Bestand.Count > 0)
            {
                var rsAusf = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = 0", Global.Db);

                // Aufträgen und Kategorien hier einspeichern
                for (int j = 1, loopTo = Global.Hb.Bestand.Count; j <= loopTo; j++)
                {
                    rsAusf.AddNew();
                    rsAusf.SetValue("Kennung", Kennung);
                    i += 1;
                    rsAusf.SetLong("ID", i);
                    rsAusf.SetLong("Typ", 10);
                    rsAusf.SetLong("KontoID", KtoID);
                    rsAusf.SetValue("AusfDatum", Global.Hb.Bestand[j].AusfDatum);
                    rsAusf.SetValue("Datum", Global.Hb.Bestand[j].ErstmalsAusf);
                    rsAusf.SetValue("AuftragsID", Global.Hb.Bestand[j].AuftragsId);
                    rsAusf.SetLong("Anzahl", MibelixProcs.StringToInt(Global.Hb.Bestand[j].Turnus));
                    rsAusf.SetValue("Betrag", Global.Hb.Bestand[j].Betrag.Wert);
                }

                rsAusf.Update();
                rsAusf.Close();
            }
        }


        /// <summary>
        ///     Schreibt bei Angaben einer abweichenden Banken-URL die neue URL in den Datenbankeintrag.
        /// </summary>
        /// <param name="BankID">ID der Bank in der Datenbank</param>
        /// <param name="url">die ansprechenden Banken URL</param>
        public static void DbWriteNewUrl(int BankID, string url, int hbciVersion)
        {
            if (Global.Hb is object)
            {
                var rsBank = new RecordSet();

                if (SucheBankByID(BankID, rsBank))
                {
                    rsBank.SetValue("Kommunikationsadresse", url);
                    rsBank.SetLong("HBCIVersion", hbciVersion);
                    rsBank.Update();
                    MibelixOption.MsgBox("Die Zugangs-Daten wurden geändert."
                        + Environment.NewLine + "Sie können nun die Aufträge erneut versenden.", "Daten aktualisiert");

                    rsBank.Close();
                    rsBank = null;
                }
            }
        }
    }
}
