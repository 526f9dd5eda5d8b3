/*
 * Fills static path fields for the support report. GetPaths reads two registry values and takes
 * the program, all-users and current-user paths from MibelixOption.Paths. Callers read the fields,
 * or msException on failure, after GetPaths returns. ReadRegistry and ReadIniValue return a given
 * standard value instead of failing.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Support
{
    /// <summary>
    /// Pfade der Installation für den Support-Bericht: Registry (HKLM\SOFTWARE\MIBELIX AG\MIBELIX-BanCo8)
    /// und die Programm-Pfade; GetPaths false mit msException, wenn sie nicht zu bestimmen sind.
    /// </summary>
    static class clsPaths
    {
        private const string REG_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\MIBELIX AG\MIBELIX-BanCo8\";

        public static string msRootPath = "";             // Registry Path\Root ("USB" bei der USB-Version)
        public static string msLocalPath = "";            // Registry Path\Local (USB-Version)
        public static string msHbPath = "";               // Programmverzeichnis
        public static string msPathAllUsers = "";
        public static string msPathCurUser = "";
        /// <summary>
        /// This is computed once, when the class is initialized, from the common application data
        /// folder.
        /// </summary>
        public static string msPathAllUsersStandard = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\MIBELIX\BanCo8\";
        public static string msException = "";

        public static bool GetPaths()
        {
            try
            {
                msRootPath = ReadRegistry("Path", "Root", "");
                msLocalPath = ReadRegistry("Path", "Local", "");
                MibelixPaths p = MibelixOption.Paths;
                // Null paths become "" so that the checks below do not fail on null;
                // Directory.Exists("") returns false.
                msHbPath = p.Root ?? "";
                msPathAllUsers = p.AllUser ?? "";
                msPathCurUser = p.CurUser ?? "";
                // The program path only has to be non-empty, while both data folders must exist.
                if (msHbPath == "" || !Directory.Exists(msPathAllUsers) || !Directory.Exists(msPathCurUser))
                {
                    msException = "Pfade nicht gefunden: " + msPathAllUsers + " / " + msPathCurUser;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Fields that were assigned before the exception keep their new values.
                msException = ex.Message;
                return false;
            }
        }

        public static string ReadIniValue(string file, string section, string key, string standard)
        {
            // A missing file and an empty value both yield standard.
            string s = File.Exists(file) ? clsINIFile.ReadIniValue(file, section, key) : "";
            return string.IsNullOrEmpty(s) ? standard : s;
        }

        public static string ReadRegistry(string key, string name, string standard)
        {
            try
            {
                // Registry.GetValue returns null when the key does not exist and returns standard
                // when only the value name is missing. Both cases, and any exception, end in
                // standard.
                object o = Registry.GetValue(REG_KEY + key, name, standard);
                return o == null ? standard : o.ToString();
            }
            catch
            {
                return standard;
            }
        }
    }
}
