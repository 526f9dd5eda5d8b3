using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Mibelix.Banco.Option
{
    /// <summary>
    /// Reads and writes values of INI files ("[Section]" lines and "Key=Value" lines) in managed
    /// code, with the rules of the Windows profile functions: section and key are found without
    /// regard to case, a value is trimmed and loses enclosing quotes, a missing file, section or
    /// key reads as "". Backslashes in a path are taken as the directory separator of the system.
    /// </summary>
    public static class clsINIFile
    {
        public static string ReadIniValue(string IniFile, string Section, string Key)
        {
            string path = Pfad(IniFile);
            if (!File.Exists(path)) return "";
            bool inSection = false;
            foreach (string zeile in File.ReadAllLines(path, Encoding.Default))
            {
                string z = zeile.Trim();
                if (z.StartsWith("[") && z.EndsWith("]"))
                    inSection = string.Equals(z.Substring(1, z.Length - 2).Trim(), Section, StringComparison.OrdinalIgnoreCase);
                else if (inSection && IstKey(z, Key))
                {
                    string v = z.Substring(z.IndexOf('=') + 1).Trim();
                    if (v.Length > 1 && (v[0] == '"' && v[v.Length - 1] == '"' || v[0] == '\'' && v[v.Length - 1] == '\''))
                        v = v.Substring(1, v.Length - 2);
                    return v;
                }
            }
            return "";
        }

        /// <summary>
        /// Sets the key in the section to the value; file, section and key are made when missing.
        /// A value of null removes the key.
        /// </summary>
        public static void WriteIniValue(string IniFile, string Section, string Key, string Value)
        {
            string path = Pfad(IniFile);
            List<string> zeilen = File.Exists(path) ? new List<string>(File.ReadAllLines(path, Encoding.Default)) : new List<string>();
            int sec = -1, ende = zeilen.Count;
            for (int i = 0; i < zeilen.Count; i++)
            {
                string z = zeilen[i].Trim();
                if (z.StartsWith("[") && z.EndsWith("]"))
                {
                    if (sec >= 0) { ende = i; break; }
                    if (string.Equals(z.Substring(1, z.Length - 2).Trim(), Section, StringComparison.OrdinalIgnoreCase)) sec = i;
                }
                else if (sec >= 0 && IstKey(z, Key))
                {
                    if (Value == null) zeilen.RemoveAt(i);
                    else zeilen[i] = Key + "=" + Value;
                    Schreibe(path, zeilen);
                    return;
                }
            }
            if (Value == null) return;
            if (sec < 0)
            {
                if (zeilen.Count > 0 && zeilen[zeilen.Count - 1].Trim() != "") zeilen.Add("");
                zeilen.Add("[" + Section + "]");
                ende = zeilen.Count;
            }
            // The new key goes after the last non-empty line of the section.
            while (ende > sec + 1 && zeilen[ende - 1].Trim() == "") ende--;
            zeilen.Insert(ende, Key + "=" + Value);
            Schreibe(path, zeilen);
        }

        static bool IstKey(string Zeile, string Key)
        {
            int p = Zeile.IndexOf('=');
            return p > 0 && !Zeile.StartsWith(";") && string.Equals(Zeile.Substring(0, p).Trim(), Key, StringComparison.OrdinalIgnoreCase);
        }

        static void Schreibe(string Path, List<string> Zeilen)
        {
            string dir = System.IO.Path.GetDirectoryName(Path);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllLines(Path, Zeilen, Encoding.Default);
        }

        static string Pfad(string IniFile)
        {
            if (IniFile == null) return "";
            return System.IO.Path.DirectorySeparatorChar == '/' ? IniFile.Replace('\\', '/') : IniFile;
        }
    }
}
