using System;
using System.Collections.Generic;
using System.Windows;

using System.IO;
using Microsoft.Win32;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Imports and exports categories and auto-assignment rules as semicolon-separated text with
    /// "#Begin_Kat"/"#Begin_Reg" section markers, and renders rule strings as readable text.
    /// </summary>
    internal static class clsRegeln
    {
        /// <summary>Regeln.Typ (wie Parser.MibelixRegelTyp).</summary>
        public enum eRegelTyp { rtKategorie = 0 }
        /// <summary>
        /// Set from !bSilent at each import; DoRegelLog writes nothing while it is false, so silent
        /// imports leave no log file.
        /// </summary>
        private static bool mbLog = false;

        public static void ImportRegelnStd(bool bSilent)
        {
            string sDatei;

            sDatei = Global.PathFixData + "BanCoRegeln.arg";
            DoImportRegeln(sDatei, bSilent);
        }

        /// <summary>
        /// A missing file only raises a message box. The version is taken from a first line
        /// "#VER=..." and is read only when the file has at least two lines; otherwise it stays 0.
        /// </summary>
        public static void DoImportRegeln(string sDatei, bool bSilent)
        {
            String[] sLines;
            int iVerNeu = 0;

            if (!File.Exists(sDatei))
                MibelixOption.MsgBox("Die Datei " + sDatei + " existiert nicht!");
            else
            {
                // Encoding.Default is the system ANSI code page, matching the encoding
                // ExportRegeln writes, so umlauts in names survive a round trip.
                sLines = File.ReadAllLines(sDatei, System.Text.Encoding.Default);
                if (sLines.Length > 1)
                    if (sLines[0].StartsWith("#VER="))
                        iVerNeu = MibelixProcs.StringToInt(sLines[0].Substring(5));

                ImportKatUndRegeln(sLines, false, bSilent, iVerNeu);
            }
        }

        /// <summary>
        /// Imports categories first, then rules, within one transaction. A line is applied only if
        /// its version (fifth field, or a default when absent) is above iVerAlt. iVerAlt is -1 for
        /// manual imports, so every line qualifies. Categories whose ID is taken under another name
        /// are moved to a new ID, and rules and subcategories follow that move.
        /// </summary>
        public static void ImportKatUndRegeln(String[] sLines, bool bAutoUpdate, bool bSilent, int VerNeu)
        {
            String sLine;
            String[] aLine;
            int iAnzKat = 0;
            int iAnzRegeln = 0;
            int iKontoID;
            int iKatID;
            int iRegID;
            int iKatRegel;
            String sRegel;
            int iNummer;
            List<int> colKatOldID = new List<int>();
            List<int> colKatNewID = new List<int>();
            MibelixKategorien colKatRegel = new MibelixKategorien();
            KategorieDaten cKat = null;
            Int64 iVerAlt;
            MibelixProgress progress;
            double dProg = 0;
            int iPos = 1;
            bool bKatUndRegelWiederHinzufuegen;
            // Only the RegelVersion field of Optionen is used: it is read for auto-updates and
            // written back after a silent or auto-update import.
            RecordSet rsBasis = new RecordSet("SELECT * FROM Optionen", User.Db);

            if (bAutoUpdate)
                iVerAlt = rsBasis.GetLong("RegelVersion");
            else
                iVerAlt = -1;


            mbLog = !bSilent;

            progress = new MibelixProgress();
            DoRegelLog("", true);
            DoRegelLog("Kategorien einlesen");
            DoRegelLog(" Anz Kat vorher = " + User.Kategorien.Count);
            progress.Show("Einlesen", "Kategorien einlesen", true);

            User.Db.BeginTrans();

            RecordSet rsKat = new RecordSet("SELECT * FROM Kategorien",
                                                 User.Db);
            if (rsKat.State() == 1)
            {
                if (VerNeu > 0)
                {
                    if (sLines[1] != "#Begin_Kat")
                    {
                        DateiformatFalsch(progress);
                        return;
                    }
                }

                // iPos starts at 1, so the first data line read is index 2; line 0 (version) and
                // line 1 ("#Begin_Kat") are always skipped, unchecked when the file gives no version.
                iPos++;
                while (iPos < sLines.Length)
                {
                    sLine = sLines[iPos];
                    iPos++;

                    // Any line starting with "#" ends the category section; that marker is
                    // consumed, so iPos then points at the line after it, which must be
                    // "#Begin_Reg".
                    if (sLine.StartsWith("#"))
                        break;

                    aLine = sLine.Split(';');

                    // Lines with fewer than four fields are skipped silently.
                    if (aLine.Length > 3)
                    {
                        cKat = new KategorieDaten();
                        cKat.ID = MibelixProcs.StringToInt(aLine[0]);
                        cKat.ParentID = MibelixProcs.StringToInt(aLine[1]);
                        if (colKatOldID.IndexOf(cKat.ParentID) >= 0)
                            cKat.ParentID = colKatNewID[colKatOldID.IndexOf(cKat.ParentID)];     // Parent umgezogen: wie bei den Regeln auf die neue ID
                        cKat.Einnahme = (MibelixProcs.StringToInt(aLine[2]) == 1);
                        cKat.Name = aLine[3];
                        // SuchWorte keeps the ID from the file; AddKat stores it as RegelID, which
                        // the rule pass later queries to find where a category was moved.
                        cKat.SuchWorte = aLine[0];      // das kann in Ruhe fuer die spaetere Regelsuche auf Original-ID in Kat benutzt werden, falls die Kat-ID nicht kuenstlich angepasst wurde

                        if (aLine.Length == 4)
                        {
                            if (bAutoUpdate)
                                iKatRegel = 0;       // voellwertig fuer Updates, weil sie natuerlich noch nicht existieren koennen
                            else
                                iKatRegel = VerNeu;     // bis auf Extra-UpdateKat
                        }
                        else
                            iKatRegel = MibelixProcs.StringToInt(aLine[4]);

                        cKat.AutoSuche = iKatRegel;       // fuer ggfs. spaetere Nachjustierung der Regeln

                        colKatRegel.Add(cKat);

                        // Example: with iVerAlt = 5, a category line tagged 6 may move an existing
                        // category; one tagged 5 or lower is only added if its ID is free.
                        if (iKatRegel > iVerAlt)
                        {
                            // Kat in Datei ist jung => evtl. vorhandene Kat u.U. verschieben auf Neue-ID

                            if (User.Kategorien.NameByID(cKat.ID) != "")
                            {
                                // Kat schon vorhanden
                                if (User.Kategorien.NameByID(cKat.ID) != cKat.Name)
                                {
                                    // aber anderer Name
                                    // => verschieben nach ganz hinten :-(
                                    // alte-ID merken
                                    colKatOldID.Add(cKat.ID);       
                                    cKat.SuchWorte = cKat.ID.ToString();      // f.d. spaetere Regelsuche auf alter Kat

                                    // neue-ID finden:
                                    cKat.ID = clsDb.FindLastID("Kategorien") + 1;

                                    colKatNewID.Add(cKat.ID);       // Merken, damit spaeter Regeln, die sich noch auf die alte Kat beziehen, auf die neue ID gesetzt werden koennen

                                    AddKat(rsKat, cKat);
                                    iAnzKat++;

                                    DoRegelLog(" Move Kat1 " + colKatOldID[colKatOldID.Count - 1].ToString() + " to " + cKat.ID.ToString() + " " + cKat.Name);
                                }
                            }
                            else
                            {
                                // zur Sicherheit: Evtl noch andere Kat voher in Datei eingetragen, die nun ebenfalls schon auf Neu-ID unterwegs ist, und mit ID der aktuellen Kat belegt ist:
                                if (colKatNewID.Count > 0)
                                {
                                    // nur die richtige Kat auswerten:
                                    for (int icol = 0; icol < colKatNewID.Count; icol++)
                                    {
                                        if (colKatNewID[icol] == cKat.ID)
                                        {
                                            colKatOldID.Add(cKat.ID);       // Merken, damit spaeter Regeln, die sich noch auf die alte Kat beziehen, auf die neue ID gesetzt werden koennen
                                            cKat.SuchWorte = cKat.ID.ToString();      // f.d. spaetere Regelsuche auf alter Kat

                                            // neue-ID finden:
                                            cKat.ID = clsDb.FindLastID("Kategorien") + 1;

                                            colKatNewID.Add(cKat.ID);       // Merken, damit spaeter Regeln, die sich noch auf die alte Kat beziehen, auf die neue ID gesetzt werden koennen
                                            DoRegelLog(" Move Kat2 " + colKatOldID[colKatOldID.Count - 1].ToString() + " to " + cKat.ID.ToString() + " " + cKat.Name);

                                            break;
                                        }
                                    }
                                }

                                AddKat(rsKat, cKat);
                                DoRegelLog(" Add Kat " + cKat.ID.ToString() + "  " + cKat.Name);
                                iAnzKat++;
                            }
                        }
                        else
                        {
                            // vorhandene nur bei Neu-Erstellung hinzufuegen: (andernfalls koennte man richtige Kategorien und evtl deren Umsaetze wegschieben
                            if (User.Kategorien.NameByID(cKat.ID) == "")
                            {
                                AddKat(rsKat, cKat);
                                iAnzKat++;
                                DoRegelLog(" Add Kat Stand = " + iKatRegel.ToString() + "  " + cKat.ID.ToString() + " " + cKat.Name);
                            }
                        }
                        cKat = null;

                        dProg++;
                        // dProg cycles from 0 to 1000, so Progress goes 0..100 in steps of one
                        // every ten lines and then wraps around.
                        if (dProg > 1000)
                            dProg = 0;
                        if ((dProg % 10) == 0)
                            progress.Progress = dProg / 10;
                    }
                }

                rsKat.Update();
            }

            // Reloads the in-memory list so that the NameByID checks in the rule pass see the
            // categories just inserted.
            User.Kategorien.Fill(User.Db);
            DoRegelLog(" Anz Kat danach = " + User.Kategorien.Count);

            progress.Text = "Regeln einlesen";
            DoRegelLog("");
            DoRegelLog("Regeln einlesen");

            //+ Regeln
            iRegID = clsDb.FindLastID("Regeln");

            RecordSet rsReg = new RecordSet("SELECT * FROM Regeln ORDER BY Nr",
                                                 User.Db);
            if (rsReg.State() == 1)
            {
                // Expects the line right after the category section to be "#Begin_Reg"; a file
                // without it (also an empty one) ends the import here.
                sLine = iPos < sLines.Length ? sLines[iPos] : "";
                iPos++;
                if (sLine != "#Begin_Reg")
                {
                    DateiformatFalsch(progress);
                    return;
                }

                while (iPos < sLines.Length)
                {
                    sLine = sLines[iPos];
                    iPos++;

                    if (sLine.StartsWith("#"))
                        break;

                    aLine = sLine.Split(';');

                    if (aLine.Length > 3)
                    {
                        iNummer = MibelixProcs.StringToInt(aLine[0]);
                        iKontoID = MibelixProcs.StringToInt(aLine[1]);
                        iKatID = MibelixProcs.StringToInt(aLine[2]);
                        sRegel = aLine[3];

                        if (aLine.Length == 4)
                        {
                            if (bAutoUpdate)
                                iKatRegel = 0;       // voellwertig fuer Updates, weil sie natuerlich noch nicht existieren koennen
                            else
                                iKatRegel = VerNeu;     // bis auf Extra-UpdateKat
                        }
                        else
                            iKatRegel = MibelixProcs.StringToInt(aLine[4]);

                        if (iKatRegel > iVerAlt)
                        {
                            // Regel ist neu oder update

                            bKatUndRegelWiederHinzufuegen = true;

                            // Kat ggfs suchen/anlegen:
                            if (!bSilent)
                            {
                                // Category lookup and remapping are done only for rules of Typ 0
                                // and only on interactive imports; silent imports add every
                                // qualifying rule with its KatID as written in the file.
                                if (iNummer == 0)
                                {
                                    // wenn Kat vorhanden und neue Kat kommt, dann Regel setzen

                                    // wenn std-Kat in andere verschoben wurde, dann Regel umsetzen

                                    // wenn Kat vorhanden und neue Kat mit der ID kommt
                                    // -> entweder gleich Name -> update
                                    // oder abweichend -> neue Nummer

                                    for (int icol = 0; icol < colKatOldID.Count; icol++)
                                    {
                                        if (colKatOldID[icol] == iKatID)
                                        {
                                            // es gibt eine umgezogene Kat mit dieser (Nicht-Standard)-ID
                                            iKatID = colKatNewID[icol];
                                            break;
                                        }
                                    }

                                    //für umgezogene/neue Kat:
                                    for (int iren = 0; iren < colKatRegel.Count; iren++)
                                    {
                                        // Matches against the IDs after any move done in the
                                        // category pass, not the IDs from the file.
                                        cKat = colKatRegel.Items[iren];
                                        if (iKatID == cKat.ID)
                                            break;

                                        cKat = null;
                                    }

                                    // The rule names a category that the file does not define, so
                                    // the rule is dropped.
                                    if (cKat == null)
                                    {
                                        bKatUndRegelWiederHinzufuegen = false;
                                        DoRegelLog(" cKat nothing: " + (Convert.ToString(iKatID) + "  " + sRegel));
                                    }
                                    else if (User.Kategorien.NameByID(iKatID) == "")
                                    {
                                        cKat.AutoSuche = VerNeu;
                                        AddKat(rsKat, cKat);
                                        User.Kategorien.Fill(User.Db);      // Kategorien aktualisieren
                                        iAnzKat++;

                                        DoRegelLog(" Kat add 1: " + cKat.ID.ToString() + "  " + cKat.Name);
                                    }
                                    else if (User.Kategorien.NameByID(iKatID) != cKat.Name)
                                    {
                                        bKatUndRegelWiederHinzufuegen = false;
                                        // The existing category differs by name. Look for a
                                        // category previously imported from this file ID (RegelID)
                                        // and reuse it only if its name still matches.
                                        RecordSet rsFrick = new RecordSet("SELECT * FROM Kategorien WHERE RegelID = " + iKatID.ToString(),
                                                                           User.Db);
                                        if (rsFrick.State() == 1)
                                        {
                                            iKatID = rsFrick.GetLong("ID");
                                            bKatUndRegelWiederHinzufuegen = true;
                                            rsFrick.Close();
                                        }
                                        rsFrick = null;

                                        if (bKatUndRegelWiederHinzufuegen)
                                        {
                                            if (User.Kategorien.NameByID(iKatID) != cKat.Name)
                                                bKatUndRegelWiederHinzufuegen = false;      // und es wird eine weitere Kategorie erstellt
                                        }

                                        if (!bKatUndRegelWiederHinzufuegen)
                                        {
                                            // No reusable category was found, so this category
                                            // gets a fresh ID at the end of the table and the rule
                                            // points to it.
                                            colKatOldID.Add(iKatID);       // Merken, damit spaeter Regeln, die sich noch auf die alte Kat beziehen, auf die neue ID gesetzt werden koennen

                                            // neue-ID finden:
                                            iKatID = clsDb.FindLastID("Kategorien") + 1;

                                            cKat.ID = iKatID;
                                            cKat.AutoSuche = VerNeu;
                                            AddKat(rsKat, cKat);
                                            User.Kategorien.Fill(User.Db);
                                            iAnzKat++;

                                            colKatNewID.Add(iKatID);       // Merken, damit spaeter Regeln, die sich noch auf die alte Kat beziehen, auf die neue ID gesetzt werden koennen

                                            DoRegelLog(" Kat add 2: " + cKat.ID.ToString() + "  " + cKat.Name);

                                            bKatUndRegelWiederHinzufuegen = true;       // gefixte Kat gibt es jetzt, mit neuer ID
                                        }
                                    }
                                }
                            }

                            if (bKatUndRegelWiederHinzufuegen)
                            {
                                rsReg.AddNew();

                                // Rules always get new IDs after the current maximum, with Nr
                                // equal to ID, so imported rules are appended in file order.
                                iRegID++;
                                rsReg.SetLong("ID", iRegID);
                                rsReg.SetLong("Nr", iRegID);
                                rsReg.SetLong("Typ", iNummer);
                                rsReg.SetLong("KontoID", iKontoID);
                                rsReg.SetLong("KatID", iKatID);
                                rsReg.SetValue("Regel", sRegel);
                                rsReg.SetLong("Stand", iKatRegel);

                                DoRegelLog(" Regel add : " + Convert.ToString(iRegID) + " KatID= " + Convert.ToString(iKatID) + "  " + sRegel);

                                iAnzRegeln++;

                                dProg++;
                                if (dProg > 1000)
                                    dProg = 0;
                                if ((dProg % 10) == 0)
                                    progress.Progress = dProg / 10;
                            }
                        }
                    }
                }

                rsReg.Update();
                rsReg.Close();
            }

            rsKat.Close();
            rsKat = null;

            User.Db.CommitTrans();
            DoRegelLog("");
            progress.Close();
            progress = null;

            // The single '|' evaluates both operands; this has no effect here because both are
            // plain bools. The stored version moves forward only when something was actually
            // added.
            if (bAutoUpdate | bSilent)
            {
                if (iAnzRegeln > 0 | iAnzKat > 0)
                {
                    rsBasis.SetLong("RegelVersion", VerNeu);
                    rsBasis.Update();
                    DoRegelLog("DB: RegelVersion = " + VerNeu.ToString());
                }
            }
            rsBasis.Close();
            rsBasis = null;

            DoRegelLog("Neue Kat/Regeln: " + iAnzKat.ToString() + " / " + iAnzRegeln.ToString());
            if (!bSilent)
            {
                if (iAnzRegeln == 0 & iAnzKat == 0)
                    MibelixOption.MsgBox("Es wurden keine Kategorien und Regeln hinzugefügt.");
                else
                    MibelixOption.MsgBox("Es wurden " + Convert.ToString(iAnzKat) + " neue Kategorien und " + Convert.ToString(iAnzRegeln) + " neue Regeln hinzugefügt.");
            }
        }

        /// <summary>
        /// Ends an import whose file is not a rules export: nothing of it is kept, and the
        /// in-memory categories are read again, as they were before.
        /// </summary>
        private static void DateiformatFalsch(MibelixProgress progress)
        {
            User.Db.RollbackTrans();
            User.Kategorien.Fill(User.Db);
            progress.Close();
            MibelixOption.MsgBox("Dateiformat nicht korrekt");
        }

        private static void AddKat(RecordSet rs, KategorieDaten cKat)
        {
            rs.AddNew();
            rs.SetLong("ID", cKat.ID);
            rs.SetLong("Parent", cKat.ParentID);
            rs.SetBool("Einnahmen", cKat.Einnahme);
            rs.SetValue("Kategorie", cKat.Name);

            rs.SetLong("Stand", cKat.AutoSuche);
            // Stores the ID from the file, or for moved categories the old ID, so later imports
            // can find the moved category by RegelID.
            rs.SetLong("RegelID", MibelixProcs.StringToInt(cKat.SuchWorte));    // nur bei Import reingekommen => behalten
            rs.Update();        // written at once, so FindLastID and Kategorien.Fill see it
        }
        private static void DoRegelLog(String Text, bool bNew = false)
        {
            if (mbLog)
            {
                if (bNew)
                    File.WriteAllText(Global.PathAppData + "RegelUpdate.log", Text + Environment.NewLine);
                else
                    File.AppendAllText(Global.PathAppData + "RegelUpdate.log", Text + Environment.NewLine);
            }
        }

        private static void MakeRegelBackup()
        {
        }

        /// <summary>
        /// A rule is a '~'-separated list of phrases "&lt;place&gt;&lt;op&gt;*&lt;text&gt;". The
        /// first char gives the place, the last char before '*' gives the operator. Example:
        /// "VN*Miete" gives "nicht in Verwendungszweck ist enthalten \"Miete\"".
        /// </summary>
        public static String RegelText(String Regel)
        {
            // Funktion entnommen aus BanCo 7
            string[] strRegel;
            string strOrt;     // Bedingung/Umsatzteil
            string strBed;     // Operator
            string strPhrase;
            int iPos;
            String sRegelText = "";
            string strText = null;
            long iMax;
            int i;

            strRegel = Regel.Split('~');

            iMax = strRegel.Length;

            for (i = 0; i < iMax; i++)
            {
                strPhrase = strRegel[i];
                iPos = strPhrase.IndexOf("*");
                // Phrases with no '*', or with '*' at index 0, are skipped. A trailing " UND " can
                // then remain if the last phrase is one of these.
                if (iPos > 0)
                {
                    strOrt = strPhrase.Substring(0, iPos);
                    strText = strPhrase.Substring(strOrt.Length + 1);
                    strBed = strOrt.Substring(strOrt.Length - 1, 1);    // RIGHT(strOrt, 1)
                    strOrt = strOrt.Substring(0, 1);  // Left(strOrt, 1)
                    sRegelText += OrtText(strOrt, strBed);
                    sRegelText += " \"" + strText + "\"";
                    if (i < iMax - 1)
                        sRegelText += " UND ";
                }
            }
            return sRegelText;
        }

        public static String OrtText(String Ort, String Bed)
        {
            // Funktion entnommen aus BanCo 7
            string strValue;

            // An empty place means "anywhere", the same as "A".
            if (Ort == "")
                Ort = "A";
            if (Bed == "N")
                strValue = "nicht ";
            else
                strValue = "";
            switch (Ort)
            {
                case "A":
                    strValue += "irgendwo ist enthalten";
                    break;
                case "E":
                    strValue += "in Empfänger/Zahlungspfl. (Name) ist enthalten";
                    break;
                case "V":
                    strValue += "in Verwendungszweck ist enthalten";
                    break;
                case "T":
                    strValue += "in Buchungstext ist enthalten";
                    break;
                case "K":
                    strValue += "in Konto/IBAN ist enthalten";
                    break;
                case "C":
                    strValue += "BLZ/BIC ist";
                    break;
                case "B":
                    // For amounts, any operator other than '=', 'G' or '<' is read as "greater".
                    if (Bed == "=")
                        strValue += "in Betrag ist enthalten";
                    else if (Bed == "G")
                        strValue += "Betrag ist genau";
                    else if (Bed == "<")
                        strValue += "Betrag ist kleiner";
                    else
                        strValue += "Betrag ist größer";
                    break;
            }
            return strValue;
        }

        public static void ExportRegeln()
        {
            if (MibelixOption.MsgBox("Möchten Sie alle Regeln und alle Kategorien exportieren?",
                             MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                SaveFileDialog dialog;
                String sFile;
                String sLine;
                String sEinnahme;

                dialog = new SaveFileDialog();
                // The export writes four fields per line, with no version field. On import,
                // missing versions take the file's #VER value (the user's RegelVersion).
                dialog.DefaultExt = ".aop7";
                dialog.Filter = "Alle Dateien (*.*)|*.*|Regel-Datei (*.arg)|*.arg";
                dialog.InitialDirectory = Global.PathAppData;
                dialog.FileName = "MIBELIXBanCo_Regeln.arg";
                if (dialog.ShowDialog().Value)
                {
                    sFile = dialog.FileName;
                    if (File.Exists(sFile))
                    {
                        if (MibelixOption.MsgBox("Diese Datei existiert bereits. Möchten Sie sie überschreiben?", "Überschreiben?",
                                         MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            return;
                    }

                    StreamWriter sw = new StreamWriter(sFile, false/* append */, System.Text.Encoding.Default);
                    try
                    {
                        //Kategorien
                        RecordSet rs = new RecordSet("SELECT * FROM Kategorien ORDER BY ID",
                                                        User.Db);
                        if (rs.State() == 1)
                        {
                            rs.MoveFirst();

                            // Category and rule sections are written with the markers that
                            // ImportKatUndRegeln expects; rule lines start with Typ, which the
                            // import reads as iNummer.
                            sw.WriteLine("#VER=" + new RecordSet("SELECT * FROM Optionen", User.Db).GetLong("RegelVersion"));
                            sw.WriteLine("#Begin_Kat");
                            while (!rs.EOF)
                            {
                                if (rs.GetBool("Einnahmen"))
                                    sEinnahme = "1";
                                else
                                    sEinnahme = "0";

                                sLine = rs.GetLong("ID").ToString() + ";";
                                sLine += rs.GetLong("Parent").ToString() + ";";
                                sLine += sEinnahme + ";";
                                sLine += rs.GetValue("Kategorie");

                                sw.WriteLine(sLine);

                                rs.MoveNext();
                            }
                            sw.WriteLine("#End_Kat");

                            rs.Close();
                        }

                        //Regeln
                        rs.Open("SELECT * FROM Regeln ORDER BY Nr",
                                    User.Db);
                        if (rs.State() == 1)
                        {
                            rs.MoveFirst();

                            sw.WriteLine("#Begin_Reg");
                            while (!rs.EOF)
                            {
                                sLine = rs.GetLong("Typ").ToString() + ";";
                                sLine += rs.GetLong("KontoID").ToString() + ";";
                                sLine += rs.GetLong("KatID").ToString() + ";";
                                sLine += rs.GetValue("Regel");

                                sw.WriteLine(sLine);

                                rs.MoveNext();
                            }
                            sw.WriteLine("#End_Reg");

                            rs.Close();
                        }
                    }
                    finally
                    {
                        if (sw != null) ((IDisposable)sw).Dispose();
                    }
                }
            }
        }
    }
}
