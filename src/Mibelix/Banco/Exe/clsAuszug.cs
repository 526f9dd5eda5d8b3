/*
 * Moves statement files between disk and a RecordSet field: PDFs are stored as Base64 text and
 * written back as bytes, while text files are stored as plain strings. To show a statement, the
 * Base64 field "Auszug" of the current record is decoded into a file with the temp_ prefix in an
 * AuszugTemp folder under the app data path, which is then opened; DeletePdfFiles later removes
 * those files. The statement root path setting is read from and saved to the Daten row of type
 * Einstell, filling User.AuszugRootPath and User.AuszugRelativ. The file methods catch their
 * errors and report them by message box or log.
 */
using System;
using System.IO;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;


namespace Mibelix.Banco.Exe
{
    static class clsAuszug
    {
        /// <summary>Auszüge.Flags: 1 = von der Bank geholt und noch nicht angesehen.</summary>
        public enum eFlag { FromBank = 1 }
        /// <summary>
        /// Temp files are named TEMP_FILE plus the caller's file name inside TEMP_DIR;
        /// DeletePdfFiles relies on this prefix to find them.
        /// </summary>
        private const string TEMP_DIR  = "AuszugTemp";
        private const string TEMP_FILE = "temp_";

        public static void ReadPdfFromFileAndShow(RecordSet rs, string fileName)
        {
            try
            {
                string sPathName = Global.PathAppData + TEMP_DIR;
                // The folder is created on first use, so the write below does not fail because the
                // directory is missing.
                if (!Directory.Exists(sPathName))
                {
                    Directory.CreateDirectory(sPathName);
                }
                string sFile = sPathName + "\\" + TEMP_FILE + fileName;
                // The program is started only when decoding and writing succeeded; on failure
                // ReadPdfFileFromDB has already shown its own message.
                if (ReadPdfFileFromDB(rs.GetValue("Auszug"), sFile))
                {
                    Global.StartProgram(sFile, "");
                }

            }
            catch(Exception ex)
            {
                MessageBox.Show("Fehler beim Speichern oder Öffnen des Auszugs:" + System.Environment.NewLine + ex.Message, "Auszug anzeigen");
            }
        }
        public static void DeletePdfFiles()
        {
            try
            {
                Log.Add("DeletePdfFiles: Start");
                DirectoryInfo dir = new DirectoryInfo(Global.PathAppData + TEMP_DIR);
                if (dir.Exists)
                {
                    Log.Add("DeletePdfFiles: Exists");
                    FileInfo[] files = dir.GetFiles();
                    // A file is deleted only if it has a .pdf extension in any letter case and the
                    // temp_ prefix. An error on one file is logged and the loop goes on with the
                    // next.
                    foreach (FileInfo fi in files)
                    {
                        if (fi.Extension.ToLower() == ".pdf" && fi.Name.StartsWith(TEMP_FILE))
                        {
                            Log.Add("Lösche pdf-Datei: " + fi.FullName);
                            try
                            {
                                fi.Delete();
                            }
                            catch (Exception exd)
                            {
                                Log.Add(exd.Message);
                            }
                        }
                    }
                }
            }
            catch(Exception exx)
            {
                Log.Add("DeletePdfFiles: " + exx.ToString());
            }
        }
        public static bool ReadPdfFileFromDB(string Data, string sFile)
        {
            try
            {
                byte[] file;
                // Invalid Base64 throws here and leads to false; an existing file at sFile is
                // overwritten.
                file = Convert.FromBase64String(Data);
                File.WriteAllBytes(sFile, file);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Lesen folgender Datei aus der Datenbank:\n" +
                    sFile + "\n" + ex.Message, "ReadPdfFileFromDB");
                return false;
            }
        }
        public static void ReadTextFileFromDB(string Data, string sFile)
        {
            try
            {
                File.WriteAllText(sFile, Data);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Lesen folgender Datei aus der Datenbank:\n" +
                    sFile + "\n" + ex.Message, "ReadTextFileFromDB");
            }
        }
        public static void WritePdfFileToDB(RecordSet rs, string fldName, string sFile)
        {
            try
            {
                byte[] file;
                file = File.ReadAllBytes(sFile);
                // Only sets the field, so saving the record is left to the caller. A read error
                // leaves the field unchanged because ReadAllBytes throws before SetValue.
                rs.SetValue(fldName, Convert.ToBase64String(file)); // Save Data as String
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Schreiben folgender Datei in die Datenbank:\n" +
                    sFile + "\n" + ex.Message, "WriteFileToDB");
            }
        }
        public static void WriteTextFileToDB(RecordSet rs, string fldName, string sFile)
        {
            try
            {
                rs.SetValue(fldName, File.ReadAllText(sFile)); // Save Data as String
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Schreiben folgender Datei in die Datenbank:\n" +
                    sFile + "\n" + ex.Message, "WriteFileToDB");
            }
        }
        public static void AuszugRootLesen()
        {
            RecordSet rs;
            rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)clsTexte.eTypText.Einstell).ToString(), User.Db);
            rs.MoveFirst();
            // There are three cases. Empty or whitespace gives AuszugRelativ false with
            // Global.PathBanCo. The literal "root" gives AuszugRelativ true with Global.PathBanCo.
            // Any other value is kept as the root path with AuszugRelativ true.
            User.AuszugRootPath = rs.GetValue("Daten");
            if (String.IsNullOrWhiteSpace(User.AuszugRootPath))
            {
                User.AuszugRelativ = false;
                User.AuszugRootPath = Global.PathBanCo;
            }
            else if (User.AuszugRootPath == "root")
            {
                User.AuszugRelativ = true;
                User.AuszugRootPath = Global.PathBanCo;
            }
            else
                User.AuszugRelativ = true;
            rs.Close();
        }
        public static void AuszugRootSave()
        {
            RecordSet rs;
            rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)clsTexte.eTypText.Einstell).ToString(), User.Db);
            // If there is no settings row yet, one is added and given the Einstell type before the
            // value is set.
            if (rs.EOF)
            {
                rs.AddNew();
                rs.SetLong("Typ", (int)clsTexte.eTypText.Einstell);
            }
            // Only a relative setting stores its path. Otherwise an empty string is saved, which
            // AuszugRootLesen reads back as AuszugRelativ false with Global.PathBanCo.
            if (User.AuszugRelativ)
                rs.SetValue("Daten", User.AuszugRootPath);
            else
                rs.SetValue("Daten", "");
            rs.Update();
            rs.Close();
        }

    }
}
