using System;
using System.IO;
using System.IO.Compression;

namespace Mibelix.Banco.Backup
{
    /// <summary>
    /// Zip-Archive der Datensicherung (System.IO.Compression)
    /// </summary>
    public static class Zippen
    {
        /// <summary>
        /// Packt ein ganzes Verzeichnis; bOverwrite ersetzt ein vorhandenes Archiv
        /// </summary>
        public static bool Zip(string sZipFile, string sDir, bool bOverwrite = true)
        {
            if (File.Exists(sZipFile))
            {
                if (!bOverwrite) return false;
                File.Delete(sZipFile);
            }
            ZipFile.CreateFromDirectory(sDir.TrimEnd('\\', '/'), sZipFile, CompressionLevel.Optimal, false);
            return true;
        }

        /// <summary>
        /// Neues Archiv mit genau einer Datei
        /// </summary>
        public static bool Zip2(string sZipFile, string sFile)
        {
            if (File.Exists(sZipFile)) File.Delete(sZipFile);
            return AddFileToZip(sZipFile, sFile);
        }

        public static bool Zip3(string sZipFile, string sFile)
        {
            return Zip2(sZipFile, sFile);
        }

        /// <summary>
        /// Fügt eine Datei (unter ihrem Namen) einem neuen oder vorhandenen Archiv hinzu
        /// </summary>
        public static bool AddFileToZip(string sZipFile, string sFile)
        {
            try
            {
                bool bNeu = !File.Exists(sZipFile);
                using (ZipArchive zip = ZipFile.Open(sZipFile, bNeu ? ZipArchiveMode.Create : ZipArchiveMode.Update))
                {
                    string sName = Path.GetFileName(sFile);
                    ZipArchiveEntry alt = bNeu ? null : zip.GetEntry(sName);
                    if (alt != null) alt.Delete();
                    zip.CreateEntryFromFile(sFile, sName, CompressionLevel.Optimal);
                }
                return true;
            }
            catch (Exception ex)
            {
                Global.gsInfo = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Entpackt ein Archiv in ein Verzeichnis (vorhandene Dateien werden ersetzt)
        /// </summary>
        public static bool UnZip(string sZipFile, string sDir)
        {
            using (ZipArchive zip = ZipFile.OpenRead(sZipFile))
            {
                foreach (ZipArchiveEntry e in zip.Entries)
                {
                    string sZiel = Path.Combine(sDir, e.FullName.Replace('\\', '/'));
                    if (e.Name == "") { Directory.CreateDirectory(sZiel); continue; }
                    Directory.CreateDirectory(Path.GetDirectoryName(sZiel));
                    e.ExtractToFile(sZiel, true);
                }
            }
            return true;
        }
    }
}
