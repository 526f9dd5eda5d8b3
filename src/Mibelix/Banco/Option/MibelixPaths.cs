/*
 * Works out the program's root folder and the folders derived from it, and stores them in public
 * fields for other code to read. ReadPaths takes the root from a registry value, or from the
 * running assembly's folder if that value is unusable. It then derives the fixed subfolders and
 * picks the settings folders, depending on whether a USB.ini file sits in the root. If no root
 * folder is found, ReadPaths shows a message and sets no field.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.Windows;

namespace Mibelix.Banco.Option
{
    //---------------------------------------------------------------------------
    public class MibelixPaths
    {
        /// <summary>
        /// Once set, Root always ends with the separator, so every subfolder below is built by
        /// plain string concatenation.
        /// </summary>
        public string Root;
        public string CurUser;
        public string AllUser;
        public string FixData;
        public string Skin;
        public string Layouts;
        public bool IsUSBVersion = false;

        const string REG_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\MIBELIX AG\MIBELIX-BanCo8\Path";
        static readonly string S = Path.DirectorySeparatorChar.ToString();
        static readonly string FIX_DATA = "FixData" + S;
        static readonly string SKIN_PATH = "Skins" + S;
        static readonly string LAYOUT_PATH = "Layouts" + S;

        //---------------------------------------------------------------------------
        public void ReadPaths()
        {
            // --- nach den Pfaden im Registry suchen
            string Root = Convert.ToString(Registry.GetValue(REG_KEY, "Root", ""));
            // The local Root hides the field until the end. A missing key or value turns into an
            // empty string. Only the parent folder of the registry value is checked here, so a
            // value whose own folder is missing still passes and is caught by the Directory.Exists
            // test below.
            if (string.IsNullOrEmpty(Root) || !Directory.Exists(Path.GetDirectoryName(Root)))
            {
                // The fallback uses the folder of the running assembly.
                string path = Assembly.GetExecutingAssembly().Location;
                Root = Path.GetDirectoryName(path);
            }

            if (Directory.Exists(Root))
            {
                //Unterverzeichnisse festlegen
                if (! (Root.EndsWith(S))) { Root = Root + S; }
                // Example: "C:\Prog" becomes "C:\Prog\", so FixData is "C:\Prog\FixData\" and
                // Layouts, nested under Skins, is "C:\Prog\Skins\Layouts\".
                this.Root = Root;
                FixData = Root + FIX_DATA;
                Skin = Root + SKIN_PATH;
                Layouts = Skin + LAYOUT_PATH;

                // -- USB-Version ?
                if( File.Exists(Root + "USB.ini") ) { 
                    IsUSBVersion = true; 
                }
                else { 
                    IsUSBVersion = false; 
                }

                // --- Einstellungs-Pfade: bei der USB-Version auf dem Stick, sonst wie mit SetSettingPaths gesetzt oder Standard
                if (IsUSBVersion)
                {
                    // In the USB version both settings folders point to the same Daten folder
                    // inside the root.
                    AllUser = Root + "Daten" + S;
                    CurUser = AllUser;
                }
                else
                {
                    AllUser = MibelixOption.ReadUserPath("AllUser");
                    CurUser = MibelixOption.ReadUserPath("CurUser");
                    // Path.Combine adds no trailing separator, so one is appended to keep these
                    // paths in line with Root.
                    if (string.IsNullOrEmpty(AllUser))
                        AllUser = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MIBELIX", "BanCo8") + S;
                    if (string.IsNullOrEmpty(CurUser))
                        CurUser = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MIBELIX", "BanCo8") + S;
                }
                // CreateDirectory does nothing for a folder that already exists, so this runs
                // safely on every call.
                Directory.CreateDirectory(AllUser);
                Directory.CreateDirectory(CurUser);
            }
            else {
                // No path field or IsUSBVersion is changed on this branch, so values from an
                // earlier call, or null on the first, remain.
                ZeigeFehler(Root);
            }
        }

        // eigene Methode: ReadPaths lädt so auch ohne WPF (FirstInit unter Mono)
        static void ZeigeFehler(string Root)
        {
            MessageBox.Show("Verzeichnis existiert nicht:" + Environment.NewLine + Root, "MibelixOption.Paths.ReadPaths");
        }
    }
}
