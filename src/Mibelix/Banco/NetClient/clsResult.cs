/*
 * Unpacks an EBICS BKA reply into account statement files and works out the folders for them.
 * EbicsResultBKA opens the order data as a zip archive and writes each entry through SaveAuszug.
 * SaveAuszug combines the root from GetAuszugPfadRoot with an optional per-account subfolder from
 * GetAuszugPfad and asks before overwriting an existing file. AuszugRootLesen separately reads a
 * root path from the Daten table and defaults to the dbpath setting.
 */
using System;
using System.IO.Compression;
using System.IO;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.NetClient;
using System.Windows;

namespace Mibelix.Banco.NetClient
{
    static class clsResult
    {
        /// <summary>
        /// BKA-Antwort (Kontoauszug) auswerten und Daten lesen
        /// </summary>
        public static void EbicsResultBKA(Subsembly.EBICS.EbicsDataBuffer orderData, KontoDaten Konto)
        {
            try
            {
                Global.ShowProgress("Kontoauszüge auswerten");
                // Logs only the first 40 hex characters; shorter data makes Substring throw, which
                // the catch below logs and rethrows.
                Log.Add("Order-Data:" + orderData.ToHex().Substring(0, 40));
                // Kontoauszüge können in einer zip-Datei zurückgeliefert werden, mehrere Kontoauszüge
                ZipArchive zip = new ZipArchive(orderData.OpenRead());
                Log.Add("Anzahl zip-Einträge: " + zip.Entries.Count);
                // Entries are written in order; an exception on one entry leaves the loop, so
                // later entries are not written.
                foreach(ZipArchiveEntry ze in zip.Entries)
                {
                    SaveAuszug(ze, Konto);
                }
            }
            catch(Exception ex)
            {
                Log.Add("EbicsResultBKA:Catch: " + ex.ToString());
                // throw; keeps the original stack trace and passes the exception to the caller
                // after it has been logged.
                throw;
            }
        }
        /// <summary>
        /// Zip-Eintrag entpacken und auf Platte schreiben
        /// </summary>
        private static void SaveAuszug(ZipArchiveEntry aZipEntry, KontoDaten Konto)
        {   
            string sPfad = "";
            string sRootPfad = "";
            string sFilename;

            // The root is determined again for every entry, so a missing configured path brings up
            // its message box once per file.
            sRootPfad = GetAuszugPfadRoot();        // Wurzelverzeichnis für die Kontoauszüge
            Log.Add(" Auszug Pfad Root: " + sRootPfad);

            sFilename = aZipEntry.Name;
            sPfad = GetAuszugPfad(sRootPfad, Konto.KontoNummer);            // Verzeichnis für Kontonummer
            Log.Add(" Pfad Auszug: " + sPfad);
            // Prüfen, ob Datei existiert, wenn ja Anfragen überschreiben letztes wählen
            if(File.Exists(sPfad + sFilename))
            {
                Log.Add("   Datei existiert: " + sFilename);
                // Yes keeps the name, and ExtractToFile below overwrites the file; No looks for a
                // numbered name that is still free.
                MessageBoxResult r = MessageBox.Show("Die Datei '" + sFilename + "' existiert bereits. Möchten Sie dies überschreiben?", 
                    "Kontoauszug", MessageBoxButton.YesNo, MessageBoxImage.Question);
                Log.Add("   Überschreiben? : " + r);
                if (r == MessageBoxResult.No)
                {  // neuen Dateinamen vergeben
                    int iNr = 0;
                    string sTmpfile = sFilename;
                    // The suffix is appended to the full original name: "a.pdf" leads to
                    // "a.pdf_1.pdf", "a.pdf_2.pdf" and so on. After 99 tries the name
                    // "a.pdf_99.pdf" is used even if it exists.
                    while (File.Exists(sPfad + sFilename) && iNr < 99)
                    {
                        iNr++;
                        sFilename = sTmpfile + "_" + iNr + ".pdf";
                    }
                }
            }
            Global.ShowProgress(sFilename + " speichern");
            Log.Add(" Auszug speichern: " + sPfad + sFilename);
            // With overwrite set to true, an existing file is replaced when the user chose Yes or
            // the numbering ran out.
            aZipEntry.ExtractToFile(sPfad + sFilename, true);
        }
        /// <summary>
        /// Wurzelverzeichnis für die Kontoauszüge ermitteln
        /// Wenn Pfad nicht existiert, dann ins Wurzelverzeichnis schreiben
        /// </summary>
        private static string GetAuszugPfadRoot()
        {
            string sPfad = MibelixOption.GetSetting(MibelixOption.mibelixSettings.EKAEbicsPath);
            Log.Add(" Pfad: " + sPfad);
            // If the configured EKA path does not exist, the ValutaGutPath setting is used instead
            // after a message box.
            if(!Directory.Exists(sPfad))
            {
                MessageBox.Show("Der Pfad \n" + sPfad + "\nfür neue Kontoauszüge existiert nicht!" + Environment.NewLine + 
                        "Auszug wird in " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.ValutaGutPath) + " geschrieben.", "ResultEKA/P: Kontoauszug schreiben");
                sPfad = MibelixOption.GetSetting(MibelixOption.mibelixSettings.ValutaGutPath);
            }
            // Ensures a trailing backslash so folder and file names can be appended directly, e.g.
            // C:\Auszug becomes C:\Auszug\.
            if(!sPfad.EndsWith("\\"))
            {
                sPfad += "\\";
            }
            return sPfad;
        }
        /// <summary>
        /// Kontoauszugspfad ermitteln
        /// </summary>
        private static string GetAuszugPfad(string PfadRoot, string KontoNr)
        {
            string sPfad;

            // With the EbicsEkaKtoNrPfad flag, each account gets a subfolder named after its
            // account number; otherwise all files go to the root.
            if(MibelixOption.GetFlag(MibelixOption.mibelixFlags.EbicsEkaKtoNrPfad))
            {   // Zusätzliches Kontoverzeichnis anlegen
                sPfad = PfadRoot + KontoNr + "\\";
                Log.Add("Pfad mit Subdir:" + sPfad);
                if(!Directory.Exists(sPfad))
                {   // Pfad anlegen
                    Directory.CreateDirectory(sPfad);
                    // Checks again after CreateDirectory; if the folder still does not exist,
                    // files go to the root instead.
                    if(!Directory.Exists(sPfad))
                    {   // Pfad kann nicht angelegt werden
                        Log.Add("### Pfad für Kontoauszug konnte nicht erstellt werden");
                        sPfad = PfadRoot;    
                    }
                }
            }
            else
            {   // nur Wurzelverzeichnis
                sPfad = PfadRoot;
            }
            return sPfad;
        }
        /// <summary>
        /// Root für alle Kontoauszüge lesen
        /// </summary>
        public static string AuszugRootLesen()
        {
            string Pfad = "";
            // Looks up the Daten row whose Typ equals the EKAPath enum value; the enum is cast to
            // int, so the query compares against a number.
            RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + (int)Daten.DatenTypen.EKAPath, Global.DbConn);
            if(!rs.EOF)
            {
                Pfad = rs.GetValue("Daten");
                rs.Close();
            }
            // A missing row or an empty Daten value falls back to the dbpath setting.
            if (Pfad == "") return MibelixOption.GetSetting(MibelixOption.mibelixSettings.dbpath);
            else return Pfad;
        }
    }
}
