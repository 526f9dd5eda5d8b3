/*
 * Builds a plain-text support report in memory for a MIBELIX-BanCo installation. Its sections
 * cover version and registry paths, the operating system, .NET registry entries, regional
 * settings, the user database and its users, directory listings with file details, and the full
 * text of many log and ini files. The constructor with a bool runs every section at once. If
 * clsPaths.GetPaths fails, a shorter partial check runs instead. Each section adds lines through
 * WriteText to the single string sCheckText, and most sections catch their own errors and write
 * them into the report. Order matters: WriteDatenbankInfo sets mDBPath, which the VirtualStore and
 * DB path listings read later, and AddChipcardLog sets the tail-read state that AddLog uses.
 */
using System;
using System.Text;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;

using Mibelix.Banco.Option;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Secure;

// ------------------------------------------------------------
// alle .dll und .exe Dateien in Paths.HbPath
// alle Dateien in Paths.RootPath
// alle in der MibelixData.alfsql eingetragenen Optionen
// alle Dateien in Verzeichnis Pfad
// 
// Dateidaten  - Dateigröße, Dateidatum und Version anzeigen
// User-Daten - alle UserDaten und deren Pfad anzeigen
// Registere Einträge - Server-Einstellungen Reminder, CTAPI
// ------------------------------------------------------------
namespace Mibelix.Banco.Support
{
    /// <summary>
    /// Each instance holds one report; read CheckText after the bool constructor returns, because
    /// the parameterless constructor runs no check.
    /// </summary>
    public class clsCheck
    {
        /// <summary>
        /// Win32 call that copies the value of Key in Section of an ini file into RetVal, returning
        /// Default when the key is absent.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern bool GetProductInfo(
             long dwOSMajorVersion,
             long dwOSMinorVersion,
             long dwSpMajorVersion,
             long dwSpMinorVersion,
             long pdwReturnedProductType);

        /// <summary>
        /// By Win32 argument order, the fourth argument receives the volume serial number and the
        /// fifth receives the maximum file name component length, whatever the parameter names here
        /// say; WriteSysInfo passes its variables in that order.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool GetVolumeInformation(
            string Volume,
        StringBuilder VolumeName,
        uint VolumeNameSize,
        out uint SerialNumber,
        out uint SerialNumberLength,
        out uint flags,
        StringBuilder fs,
        uint fs_size
        );

        /// <summary>
        /// Fills lpszPath with the folder for the CSIDL id in nFolder; GetSystemDirectory uses it
        /// with a 260-character buffer.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern bool SHGetSpecialFolderPath(
                  IntPtr hwndOwner,
                  [Out] StringBuilder lpszPath,
                  int nFolder,
                  bool fCreate);

        /// <summary>
        /// Shell folder id of the 32-bit system folder, which resolves to SysWOW64 on 64-bit
        /// Windows and to System32 on 32-bit Windows.
        /// </summary>
        private const int CSIDL_SYSTEMX86 = 0x29;

        /// <summary>
        /// The whole report grows here line by line through WriteText and is exposed by CheckText.
        /// </summary>
        private string sCheckText = "";  // Anzeigetext für Checkfenster
        /// <summary>
        /// Holds only a target path: LocalApplicationData\MibelixBanCo8 plus CHECK_FILE after a
        /// failed path lookup, otherwise the current-user directory plus CHECK_FILE.
        /// </summary>
        private string sCheckFile = "";  // die Datei des BanCoChecks
        /// <summary>
        /// Read from FixData\Version.ini in the bool constructor; it stays empty during a partial
        /// check, because that constructor returns before reading it.
        /// </summary>
        private string msVersion = "";
        /// <summary>
        /// Defaults to "keine" when the key is missing, so WriteHeader prints a beta line unless
        /// the key exists with an empty value or the check is partial.
        /// </summary>
        private string msVersionBeta = "";
        private string msSkinPath = "";
        /// <summary>
        /// Directory of the first user's database found in the user database; it stays empty when
        /// there are no users, and CheckVirtualStore and CheckDBPathFiles read it afterwards.
        /// </summary>
        private string mDBPath = "";
        /// <summary>
        /// Decides whether DoCheck appends RegelUpdate.log at the end.
        /// </summary>
        private bool bRegeln = true;
        /// <summary>
        /// When true, AddLog reads only the last Show_Log_Bytes of a file; AddChipcardLog sets it
        /// per file and resets it afterwards.
        /// </summary>
        private bool bLastBytes = false;
        /// <summary>
        /// Byte length of the file AddChipcardLog is about to append; AddLog computes the tail
        /// start from it.
        /// </summary>
        private long mLength = 0;

        /// <summary>
        /// Progress window; it is null when creating or showing it threw, and ShowProgress then
        /// does nothing.
        /// </summary>
        private MibelixProgress prg;
        /// <summary>
        /// Tail size in bytes for large chipcard logs, for example a 800000-byte log is read from
        /// offset 300000.
        /// </summary>
        private const long Show_Log_Bytes = 500000; // 500kb anzeigen

        /// <summary>
        /// Starts with a backslash because it is appended to a directory path from which any
        /// trailing backslash has already been trimmed.
        /// </summary>
        private string CHECK_FILE = @"\MibelixCheck.txt";
        /// <summary>
        /// Appended directly to the user data path from the settings, so that path must end with a
        /// separator.
        /// </summary>
        private string USERDB8 = "Userdat8.udb";

        /// <summary>
        /// Option file paths gathered per user in WriteDatenbankInfo; CheckOptionen appends each of
        /// them as a log section.
        /// </summary>
        private System.Collections.Generic.IList<string> lOptFiles = new System.Collections.Generic.List<string>();

        // ------------------------------------------------------------
        // Constructors und bool bReg für Regeln oder Reports
        // ------------------------------------------------------------
        public clsCheck()
        {
            sCheckText = "";
        }

        /// <summary>
        /// Runs the full check synchronously inside the constructor, so CheckText and CheckFile are
        /// final when construction returns.
        /// </summary>
        public clsCheck(bool bReg)
        {
            sCheckText = "";
            // A progress window that cannot be created is ignored, and the check still runs
            // without visual progress.
            try
            {
                prg = new MibelixProgress("MibelixCheck", "Protokoll erstellen");
                prg.MinWidth = 400;
                prg.Show();
            }
            catch { }
            
            // On failure GetPaths has already produced the partial report and closed the window,
            // so no full check and no version reading happen.
            if (!GetPaths()) return;

            msSkinPath = clsPaths.msHbPath + "Skins" + "\\";
            // Both version values come from the same ini section "Version"; only the key and the
            // default differ.
            msVersion = clsPaths.ReadIniValue(clsPaths.msHbPath + "FixData\\Version.ini", "Version", "Version", "");
            msVersionBeta = clsPaths.ReadIniValue(clsPaths.msHbPath + "FixData\\Version.ini", "Version", "BetaVer", "keine");
            // Must be set before DoCheck, which reads it for the RegelUpdate.log decision.
            bRegeln = bReg;
            DoCheck();
            if (prg != null) prg.Close();
        }

        // ------------------------------------------------------------
        // CheckText und CheckFile lesen
        // ------------------------------------------------------------
        public string CheckText
        {
            get { return sCheckText; }
        }
        public string CheckFile
        {
            get { return sCheckFile; }
        }

        // ------------------------------------------------------------
        // Falls keine .ini Datei Paths.ini gefunden wird, wird der Check
        // ohne Datenbankpfade ausgeführt.
        // ------------------------------------------------------------
        private bool GetPaths()
        {
            if (!clsPaths.GetPaths())
            {
                string s = "gsHbRootPfad: " + clsPaths.msRootPath + Environment.NewLine;
                s += "gsHbPfad:" + clsPaths.msHbPath + Environment.NewLine;
                s += "gsCommonWriteDirAllUsers: " + clsPaths.msPathAllUsers + Environment.NewLine;
                s += "gsCommonWriteDir: " + clsPaths.msPathCurUser + Environment.NewLine;
                s += "Checkdatei: " + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\MibelixBanCo8";
                // The fallback directory is created when missing so that the check file path
                // points to an existing folder even without Paths.ini.
                sCheckFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\MibelixBanCo8";
                if (!Directory.Exists(sCheckFile)) Directory.CreateDirectory(sCheckFile);
                sCheckFile += CHECK_FILE;

                // The exception text from clsPaths is written at the top of the partial report as
                // the reason the full check could not run.
                DoPartialCheck(clsPaths.msException);
                if (prg != null) prg.Close();
                return false;
            }

            return true;
        }

        // ------------------------------------------------------------
        // Partial-Check ohne Paths.ini
        // ------------------------------------------------------------
        private void DoPartialCheck(string sError)
        {
            try
            {
                // Five ShowProgress calls with i * 20 move the bar through 20, 40, 60, 80 and 100
                // percent.
                int i = 1;

                Log("Start Partial Check");

                // The partial report starts with the error text, and only then the usual header
                // follows.
                WriteText("Partial Check:\r\n\r\n" + sError + Environment.NewLine);
                WriteHeader();
                ShowProgress(i++ * 20);

                WriteComputerInfo();
                ShowProgress(i++ * 20);

                WriteDotNetInfo();
                ShowProgress(i++ * 20);

                WriteDatenbankInfo();
                ShowProgress(i++ * 20);

                CheckBanCoFiles();
                ShowProgress(i++ * 20);

                CheckSystemFiles();

                // Paths.ini is looked for both in the program directory and in the standard
                // all-users directory; without a third argument AddLog reads with
                // Encoding.Default.
                AddLog("Paths.ini", clsPaths.msHbPath);
                AddLog("Paths.ini", clsPaths.msPathAllUsersStandard);
                AddLog("Remind.dat", clsPaths.msPathCurUser);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetretn: " + Environment.NewLine + ex.Message,"DoPartialCheck");
            }                                    
        }

        // ------------------------------------------------------------
        // Check starten
        // ------------------------------------------------------------
        private void DoCheck()
        {
            try
            {
                int i = 1;
                // TrimEnd removes any trailing backslashes so the leading backslash of CHECK_FILE
                // yields exactly one separator, for example D:\Data\ becomes
                // D:\Data\MibelixCheck.txt.
                sCheckFile = clsPaths.msPathCurUser.TrimEnd('\\') + CHECK_FILE;
                // DoCheck calls ShowProgress twenty times with i * 5, so the bar moves from 5 to
                // 100 percent in the last call.
                ShowProgress(i++ * 5);

                Log("Start Check");

                WriteHeader();
                ShowProgress(i++ * 5);

                WriteComputerInfo();
                ShowProgress(i++ * 5);

                WriteDotNetInfo();
                WriteRegionInfo();

                ShowProgress(i++ * 5);

                // Has to run before CheckVirtualStore and CheckDBPathFiles, because it fills
                // mDBPath, which both of them use.
                WriteDatenbankInfo();
                ShowProgress(i++ * 5);

                AddLog("BanCo.log", clsPaths.msPathCurUser);
                ShowProgress(i++ * 5);

                CheckBanCoFiles();
                ShowProgress(i++ * 5);

                CheckSystemFiles();

                CheckVirtualStore();
                ShowProgress(i++ * 5);

                CheckDBPathFiles();

                CheckCurrentUserFiles();
                ShowProgress(i++ * 5);

                CheckAllUserFiles();
                ShowProgress(i++ * 5);

                // A third argument of 1 makes AddLog read the file as UTF-8; without it the file
                // is read with Encoding.Default.
                AddLog("USBStart.log", clsPaths.msHbPath, 1);
                ShowProgress(i++ * 5);

                AddLog("USB.ini", clsPaths.msHbPath);

                AddLog("Login.log", clsPaths.msPathCurUser, 1);
                ShowProgress(i++ * 5);

                AddLog("AllUsers.au8", clsPaths.msPathAllUsers, 1);
                AddLog("BanCoAll.ini", clsPaths.msPathAllUsers, 1);
                AddLog("Comm.log", clsPaths.msPathAllUsers, 1);
                ShowProgress(i++ * 5);

                AddLog("Paths.ini", clsPaths.msHbPath);
                AddLog("Paths.ini", clsPaths.msPathAllUsersStandard);
                AddLog("Update.ini", clsPaths.msPathAllUsers + "Update", 1);
                AddLog("Update.log", clsPaths.msPathCurUser, 1);
                ShowProgress(i++ * 5);

                // AddReminderLogs has no handler of its own, so an exception from its registry
                // read ends DoCheck here and the later logs are missing from the report.
                AddReminderLogs();
                ShowProgress(i++ * 5);
                
                AddLog("Key.ini", clsPaths.msPathCurUser);
                ShowProgress(i++ * 5);
                
                // Sets the tail-read state only for the two chipcard logs and clears it before
                // returning, so later AddLog calls read whole files again.
                AddChipcardLog();
                ShowProgress(i++ * 5);

                AddLog("CTInst.log", clsPaths.msPathAllUsers);
                ShowProgress(i++ * 5);
                
                AddLog("Ticker.log", clsPaths.msPathCurUser, 1);
                ShowProgress(i++ * 5);

                AddLog("Convert.log", clsPaths.msPathCurUser, 1);
                AddLog("DBConvert.log", clsPaths.msPathCurUser);
                AddLog("MibelixDLLregister.log", clsPaths.msHbPath, 1);
                AddLog("registerconfig.xml", clsPaths.msHbPath, 1);

                // RegelUpdate.log is added only when the instance was created with bReg true.
                if (bRegeln)
                    AddLog("RegelUpdate.log", clsPaths.msPathCurUser, 1);

                ShowProgress(i++ * 5);


            }
            catch (Exception ex)
            {                
                // Reached only by errors that no section catches itself; the remaining sections
                // are then skipped and the report ends where the error happened.
                MessageBox.Show("Ein Fehler ist aufgetretn: " + Environment.NewLine + ex.Message,"DoCheck");
            }
        }

        // ------------------------------------------------------------
        // Header schreiben
        // ------------------------------------------------------------
        private void WriteHeader()
        {
            try
            {
                Log("WriteHeader");

                // Header lines start with "; " so they stand out from the file listings and log
                // contents below them.
                WriteText("; MIBELIX-BanCo " + msVersion);                
                WriteText("; Erstellt am " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
                // The beta line is left out only when msVersionBeta is empty or white space.
                if (!string.IsNullOrWhiteSpace(msVersionBeta))
                    WriteText("; MIBELIX-BanCo_Beta " + msVersionBeta);
                
                WriteText("; " + clsPaths.msHbPath);
                // The registry lines are placed between the install path line and the user path
                // lines.
                WriteRegData();
                WriteText("; Current User " + clsPaths.msPathCurUser);
                WriteText("; All Users " + clsPaths.msPathAllUsers);
            }
            catch (Exception Ex)
            {
                WriteText("Write Header Fehler: " + Ex.Message);
            }
        }

        // ------------------------------------------------------------
        // Registry-Einträge
        // ------------------------------------------------------------
        private void WriteRegData()
        {
            try
            {
                // In USB mode msRootPath holds the literal "USB", and the report shows the USB and
                // local paths separately; otherwise the program path is shown as the root.
                if (clsPaths.msRootPath == "USB")
                {
                    WriteText("; REG: Root:       " + clsPaths.msRootPath);
                    WriteText("; REG: USB:        " + clsPaths.msHbPath);
                    WriteText("; REG: Local:      " + clsPaths.msLocalPath);
                }
                else
                    WriteText("; REG: Root:       " + clsPaths.msHbPath);


                // An empty result is shown as "nicht vorhanden", so a missing entry is visible in
                // the report.
                string sRem = clsPaths.ReadRegistry("Path", "Remind", "");
                if (sRem == "") sRem = "nicht vorhanden";
                WriteText("; REG: Remind:     " + sRem);

            }
            catch (Exception Ex)
            {
                WriteText("WriteRegData Fehler: " + Ex.Message);
            }
        }

        // ------------------------------------------------------------
        // Registry-Eintrag Pfad
        // ------------------------------------------------------------                            
        private string HKLM_GetString(string path, string key)
        {
            try
            {
                // Returns an empty string when the key is missing or when reading throws, for
                // example when the value is not a string and the cast fails; a missing value name
                // yields null.
                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path);
                if (rk == null) return "";
                return (string)rk.GetValue(key);
            }
            catch { return ""; }
        }

        // ------------------------------------------------------------
        // Registry-Eintrag USB-Reminder-Pfad
        // ------------------------------------------------------------
        private string USBRemindPath()
        {                        
            // Registry.GetValue returns null when the key does not exist and "" when only the
            // value is missing, so callers test with IsNullOrEmpty; a non-string value makes the
            // cast throw to the caller.
            string s = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\MIBELIX AG\MIBELIX-BanCo8\Path", "Remind", "");
            return s;
        }

        // ------------------------------------------------------------
        // Rechner-Info
        // ------------------------------------------------------------
        private void WriteComputerInfo()
        {
            try
            {                
                // The OS name, service pack and version are gathered into one string so they
                // appear as a single block starting on a new line.
                string sOS = "\r\n; ";
                sOS += clsVersion.Name + " ";
                sOS += clsVersion.ServicePack + ", ";
                sOS += "Version: " + clsVersion.VersionString;                                                                                                                

                // Reports the bitness of the operating system, not of the running process.
                if (Environment.Is64BitOperatingSystem)
                    sOS += "\r\n; 64 Bit Betriebssystem"+"\r\n";
                else
                    sOS += "\r\n; 32 Bit Betriebssystem"+"\r\n";

                WriteText(sOS);
               
            }
            catch (Exception Ex) { WriteText("WriteComputerInfo: " + Ex.Message); }
        }

        private void WriteSysInfo()
        {            
            string sSysInfo = "\r; Volume Serialnumber:  ";
            try
            {                                
            
                // The serial is read for the drive that holds the root path from the option
                // settings.
                string s = MibelixOption.GetSetting(MibelixOption.mibelixSettings.mibelixRootPath);
                // Reduces the setting to its root, for example a path on drive C becomes C:\,
                // which is the form GetVolumeInformation expects.
                string sRoot = Path.GetPathRoot(s);
                uint VolSerLen;
                uint MaxLen;
                uint flags;
                int iDec = 0;
                StringBuilder Vol = new StringBuilder(256);
                StringBuilder FType = new StringBuilder(256);

                // 
                // kernel32.dll Aufruf
                // VolSerLen: dez. Wert der Seriennummer
                //                
                if (GetVolumeInformation(sRoot, Vol, 256, out VolSerLen, out MaxLen, out flags, FType, 256))
                {
                    // Serials with the top bit set do not fit into int; the unchecked cast
                    // reinterprets them as negative numbers.
                    if (VolSerLen > int.MaxValue)
                    {
                        iDec = (int)VolSerLen;
                        sSysInfo += " Dezimal: " + iDec.ToString();
                    }
                    else
                        sSysInfo += " Dezimal: " + VolSerLen.ToString();
                }
                //
                // bis int.MaxValue wird der Wert per WMI ermittelt
                // 
                if (VolSerLen > int.MaxValue)
                {
                    string ss = Math.Abs(iDec).ToString("X");
                    sSysInfo += " HEX: " + ss + "\r\n";
                }
                else
                {                    
                    // WMI expects a device id such as C:, so C:\ is cut to C here and the colon is
                    // added again in the query text.
                    if (sRoot.EndsWith(":\\"))
                        sRoot = sRoot.Substring(0, 1);

                    System.Management.ManagementObject ManObj = new System.Management.ManagementObject(@"win32_logicaldisk.deviceid=""" + sRoot + @":""");
                    ManObj.Get();
                    // The VolumeSerialNumber property of Win32_LogicalDisk is already a
                    // hexadecimal string, so it is appended without conversion.
                    sSysInfo += " HEX: " + ManObj["VolumeSerialNumber"].ToString() + "\r\n";
                }

                WriteText(sSysInfo);
            }
            catch (Exception Ex) { WriteText(sSysInfo); WriteText("WriteSysInfo: " + Ex.Message); }
        }

        // ------------------------------------------------------------
        // .NET-Info
        // ------------------------------------------------------------
        private void WriteDotNetInfo()
        {
            try
            {                
                // Each call checks one subkey under NET Framework Setup\NDP; the label, not the
                // key, decides the text, so the v4 keys are reported as 4.5.
                CheckDotNetVersion("DotNet 4.5 Full", @"v4\Full", "Install", "Version");
                CheckDotNetVersion("DotNet 4.5 Client", @"v4\Client", "Install", "Version");

                CheckDotNetVersion("DotNet 4.0 Full", @"v4.0\Full", "Install", "Version");
                CheckDotNetVersion("DotNet 4.0 Client", @"v4.0\Client", "Install", "Version");
                
                // The checks are independent, so a missing version only produces its own line; an
                // exception from a cast, however, skips all remaining checks.
                CheckDotNetVersion("DotNet 3.5", "v3.5", "Install", "Version");                
                CheckDotNetVersion("DotNet 3.0", "v3.0", "Install", "Version");
                CheckDotNetVersion("DotNet 2.0", "v2.0.50727", "Install", "Version");
            }
            catch (Exception Ex) { WriteText("WriteDotNetInfo Fehler: " + Ex.Message); }
        }

        // ------------------------------------------------------------
        // .NET-Version feststellen
        // ------------------------------------------------------------
        private void CheckDotNetVersion(string sInfo, string sNet, string sInstall, string sVersion)
        {            
            // Three outcomes: no Install value means not installed; Install present but Version
            // empty or missing gives "Kein ... gefunden"; otherwise the version string is written.
            string sRet = "";                        
            // Only the presence of the Install value is tested, not its content, so any stored
            // value counts as installed.
            object oinst = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\"+sNet, sInstall, null);            
            if (oinst != null)
            {
                sRet = (String)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\" + sNet, sVersion, null);
                if (sRet != null && sRet.Trim() != "")
                    WriteText(sInfo + " gefunden: Version " + sRet);
                else
                    WriteText("Kein " + sInfo + " gefunden");                
            }
            else
                WriteText(sInfo + " nicht installiert");
        }

        // ------------------------------------------------------------
        // Ländereinstellungen
        // ------------------------------------------------------------
        private void WriteRegionInfo()
        {
            try
            {
                Log("Write Regioninfo");

                // PadRight fills "\r\n" up to 110 characters with dashes, giving a line break
                // followed by 108 dashes; the same separator opens every section.
                WriteText("\r\n".PadRight(110, '-'));
                WriteText(";---Ländereinstellungen---");

                // Gives the culture name, for example de-DE.
                string s = CultureInfo.CurrentCulture.ToString();
                WriteText("Land: " + s);

                s = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                WriteText("Dezimal Trennzeichen: " + s);

                s = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;
                WriteText("Tausender Trennzeichen: " + s);

                s = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FullDateTimePattern;
                // Each pattern is shown together with today's date formatted by it, so the pattern
                // and its effect can be compared.
                WriteText("\r\nFullDateTimePattern: " + s + " ( " + System.DateTime.Now.ToLongDateString() + " )");

                s = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern;
                WriteText("LongDatePattern: " + s);

                s = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                WriteText("ShortDatePattern: " + s + " ( " + System.DateTime.Now.ToShortDateString() + " )");

                s = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.MonthDayPattern;
                WriteText("MonthDayPattern: " + s);

                s = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.YearMonthPattern;
                WriteText("YearMonthPattern: " + s);
            }
            catch (Exception Ex) { WriteText("Ländereinstellungen Fehler: " + Ex.Message); }
        }

        // ------------------------------------------------------------
        // Die BanCo-Dateien ins Logfile schreiben                
        // ------------------------------------------------------------
        private void CheckBanCoFiles()
        {
            try
            {
                Log("Check BanCoFiles");

                WriteText("\r\n".PadRight(110, '-'));
                // Without a program path no listing is written, only the separator line.
                if (clsPaths.msHbPath != "")
                    DirSearch(clsPaths.msHbPath, true);
            }
            catch (Exception Ex) { WriteText("CheckBanCoFiles Fehler: " + Ex.Message); }
        }

        // ------------------------------------------------------------
        // Alle Dateien in einem Folder
        // ------------------------------------------------------------
        private void DirSearch(string sDir, bool bFiles = false)
        {
            // Directory recursion: a top-level call with bFiles true lists the files of sDir
            // itself, and each subdirectory's files are listed by its parent before recursing with
            // bFiles false, so every directory's files appear once.
            try
            {
                if (bFiles)
                {
                    WriteText(Environment.NewLine + sDir);
                    // Files are sorted by full path with the default string comparer, so the
                    // listing order is stable between runs.
                    var list1 = System.Linq.Enumerable.OrderBy((Directory.GetFiles(sDir)), f => f);
                    foreach (string f in list1)
                    {
                        WriteFileInfo(f);
                    }
                }

                var list2 = System.Linq.Enumerable.OrderBy((Directory.GetDirectories(sDir)), f => f);
                foreach (string d in list2)
                {
                    WriteText(Environment.NewLine + d);
                    var list3 = System.Linq.Enumerable.OrderBy((Directory.GetFiles(d)), f => f);
                    foreach (string f in list3)
                    {
                        WriteFileInfo(f);
                    }
                    DirSearch(d);
                }
            }
            catch (Exception Ex) { WriteText("DirSearch Fehler: " + Ex.Message); }
        }

        // ------------------------------------------------------------
        // BanCo-System-Dateien
        // ------------------------------------------------------------
        private void CheckSystemFiles()
        {
            try
            {
                Log("Check SystemFiles");

                WriteText("\r\n".PadRight(110, '-'));
                // CheckSystemFiles treats an empty result as a failed lookup and then checks no
                // files.
                string sSys = GetSystemDirectory();
                if (sSys == "")
                    WriteText("System-Pfad nicht gefunden");
                else
                {
                    // CheckSysFile joins the path and the file name without a separator, so the
                    // backslash is added here once.
                    sSys += "\\";

                    WriteText("System-Pfad: " + sSys);

                    CheckSysFile(sSys, "CmDlgDE.dll");

                    CheckSysFile(sSys, "comctl32.dll");
                    CheckSysFile(sSys, "comdlg32.ocx");
                    CheckSysFile(sSys, "Libeay32.dll");

                    CheckSysFile(sSys, "mfc42.dll");
                    CheckSysFile(sSys, "MSCHRT20.ocx");
                    CheckSysFile(sSys, "mscomct2.ocx");
                    CheckSysFile(sSys, "mscomctl.ocx");
                    CheckSysFile(sSys, "msvcrt.dll");

                    CheckSysFile(sSys, "RICHED32.DLL");
                    CheckSysFile(sSys, "rsct_ot.ocx");

                    CheckSysFile(sSys, "ssleay32.dll");
                }
            }
            catch (Exception Ex) { WriteText("CheckSystemFiles Fehler: " + Ex.Message); }
        }

        // ------------------------------------------------------------
        // DateiInfo zu SysFile in sPath mit sFile
        // ------------------------------------------------------------
        private void CheckSysFile(string sPath, string sFile)
        {
            // A missing file gets its name padded to 50 characters so it lines up with the name
            // column of WriteFileInfo.
            if (File.Exists(sPath + sFile))
                WriteFileInfo(sPath + sFile);
            else
                WriteText(sFile.PadRight(50) + " nicht gefunden");
        }

        // ------------------------------------------------------------
        // Virtual Store schreiben
        // ------------------------------------------------------------
        private void CheckVirtualStore()
        {
            try
            {
                Log("Check VirtualStore");

                WriteText("\r\n".PadRight(110, '-'));
                string s = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // Removes the drive part so the path can be mirrored under the Windows
                // VirtualStore folder, for example C:\Program Files\X becomes
                // LocalApplicationData\VirtualStore\Program Files\X.
                int i = clsPaths.msRootPath.IndexOf(':');
                if (i > -1)
                    s = s + "\\VirtualStore\\" + clsPaths.msRootPath.Substring(i + 2);
                else
                    s = s + "\\VirtualStore\\" + clsPaths.msRootPath;

                if (!Directory.Exists(s))
                    WriteText("; VirtualStore-Pfad: " + s + " nicht gefunden");
                else
                {
                    WriteText("; VirtualStore-Pfad: " + s);
                    DirSearch(s, true);
                    WriteText("; End VirtualStore");
                }




                // Same mapping for the database directory; when mDBPath is empty, the path is the
                // VirtualStore folder itself.
                s = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                i = mDBPath.IndexOf(':');
                if (i > -1)
                    s = s + @"\VirtualStore\" + mDBPath.Substring(i + 2);
                else
                    s = s + @"\VirtualStore\" + mDBPath;

                if (!Directory.Exists(s))
                    WriteText("; VirtualStore-DB-Pfad: " + s + " nicht gefunden");
                else
                {
                    WriteText("; VirtualStore-DB-Pfad: " + s);
                    DirSearch(s, true);
                    WriteText("; End VirtualStore");
                }
             }
            catch (Exception Ex) { WriteText("CheckVirtualStore Fehler: " + Ex.Message); }

        }

       // ------------------------------------------------------------
       // CurrentUser-Dir schreiben
       // ------------------------------------------------------------
        private void CheckCurrentUserFiles()
        {
            try
            {
                Log("Check CurrentUserFiles");
                WriteText("\r\n".PadRight(110, '-'));
                WriteText("; Current User " + clsPaths.msPathCurUser);
                WriteText("");
                // The listing includes the files directly in the current-user directory and all
                // subdirectories below it.
                DirSearch(clsPaths.msPathCurUser, true);
            }
            catch (Exception Ex) { WriteText("CheckCurrentUserFiles Fehler: " + Ex.Message); }
        }

        // ------------------------------------------------------------
        // DBPathFiles schreiben
        // ------------------------------------------------------------
        private void CheckDBPathFiles()
        {
            try
            {
                Log("Check DBPathFiles");
                WriteText("\r\n".PadRight(110, '-'));
                WriteText("; DB-Pfad " + mDBPath);
                WriteText("");
                // With an empty mDBPath, Directory.GetFiles throws inside DirSearch, so the report
                // shows a DirSearch error line instead of files.
                DirSearch(mDBPath, true);
            }
            catch (Exception Ex) { WriteText("CheckDBPathFiles Fehler: " + Ex.Message); }
        }

        // ------------------------------------------------------------
        // AllUserFiles schreiben
        // ------------------------------------------------------------
        private void CheckAllUserFiles()
        {
            try
            {
                Log("Check AllUserFiles");
                WriteText("\r\n".PadRight(110, '-'));
                WriteText("; Allgemeine Einstellungen " + clsPaths.msPathAllUsers);
                WriteText("");
                // Lists the shared all-users directory in the same recursive way.
                DirSearch(clsPaths.msPathAllUsers, true);
            }
            catch (Exception Ex) { WriteText("CheckAllUserFiles Fehler: " + Ex.Message); }
        }


        // ------------------------------------------------------------
        // Datenbanken
        // ------------------------------------------------------------        
        private void WriteDatenbankInfo()
        {
            string sInfo = "";
            try
            {
                Log("Write Benutzerinfo");
                WriteText("\r\n".PadRight(110, '-'));
                WriteText(";---Datenbankinfo---");

                Connection conn = new Connection();
                // USERDB8 is appended directly, so the configured user data path needs a trailing
                // separator.
                sInfo = MibelixOption.GetSetting(MibelixOption.mibelixSettings.mibelixUserDataPath);                        
                // OpenUserDB replaces conn through ref with the connection it opened, and the
                // queries below use that connection.
                if (OpenUserDB(ref conn, sInfo + USERDB8))
                {
                    RecordSet recMibelixUsers = new RecordSet("SELECT * FROM UserDaten ORDER BY UserId", conn);
                    // Any state other than 1 is treated as not open, and the user section ends
                    // after the message.
                    if (recMibelixUsers.State() != 1)
                    {
                        WriteText("Konnte Benutzerdaten nicht öffnen: " + sInfo + USERDB8);
                        return;
                    }
                    else
                    {
                        // An empty table ends the section with a message and writes no users.
                        if (!recMibelixUsers.EOF)
                        {
                            WriteText("UserDaten geöffnet und gelesen: ");                            
                            recMibelixUsers.MoveFirst();
                        }
                        else                        
                        {
                            WriteText("Keine Benutzerdaten gefunden: " + sInfo + USERDB8);
                            return;
                        }                            
                    }                                        

                    string sName = "";
                    string sDB = "";
                    string sOpt = "";
                    int iUID = 0;
                    int iMax = 0;
                    string s = "";

                    // First pass only measures the longest Pfad value so that the size columns
                    // line up in the second pass.
                    while (!recMibelixUsers.EOF)
                    {                        
                        sDB = recMibelixUsers.GetValue("Pfad");
                        if (sDB.Length > iMax) iMax = sDB.Length;
                        recMibelixUsers.MoveNext();
                    }
                    recMibelixUsers.MoveFirst();
                    // Adds five spaces of gap, for example a longest path of 40 characters pads
                    // every path to 45.
                    iMax += 5;

                    while (!recMibelixUsers.EOF)
                    {
                        // Tabs are removed from the name so they cannot break the column layout.
                        sName = recMibelixUsers.GetValue("Name").Replace("\t", "");
                        sDB = recMibelixUsers.GetValue("Pfad");
                        
                        sOpt = recMibelixUsers.GetValue("INIDatei");
                        iUID = recMibelixUsers.GetLong("UserID");

                        // BenutzerTyp 1 is labelled as a restricted user; any other value prints
                        // the plain user line.
                        if (recMibelixUsers.GetLong("BenutzerTyp") == 1)
                            WriteText("Benutzer: " + sName + " ( " + iUID.ToString() + " )  eingeschränkt ");
                        else
                            WriteText("Benutzer: " + sName + " ( " + iUID.ToString() + " )");
                        WriteText("- Datenbank: " + sDB.PadRight(iMax) + GetDBInfo(sDB));
                        // A path containing .alfsql is a SQL Server description file, whose
                        // server, database and login type are added below the path; a match at
                        // position 0 does not count.
                        if (sDB.IndexOf(".alfsql") > 0)
                        {
                            // An unreadable or malformed XML file throws out of GetSQLServerInfo,
                            // and the catch below ends the listing of the remaining users.
                            s = GetSQLServerInfo(sDB);
                            WriteText(s);
                        }
                            
                        // Option file paths use a fixed width of 70 instead of the measured width,
                        // and a missing file is reported as a file rather than a database.
                        WriteText("- Optionen-Datei: " + sOpt.PadRight(70) + GetDBInfo(sOpt, false));
                        
                        lOptFiles.Add(sOpt);
                        // Only the first user's database directory is kept; later users do not
                        // change it.
                        if (mDBPath == "") mDBPath = Path.GetDirectoryName(sDB);

                        recMibelixUsers.MoveNext();
                    }
                }
            }
            catch (Exception Ex) 
            {
                // The error report repeats the database path so the failing file can be
                // identified.
                WriteText("WriteDatenbankInfo: " + sInfo + USERDB8);
                WriteText("WriteDatenbankInfo Fehler: " + Ex.Message); 
            }
        }

        // ------------------------------------------------------------
        // Datenbank-Info, nur bei Access-DB's
        // ------------------------------------------------------------
        private string GetDBInfo(string sDB, bool bDB = true)
        {
            // A missing file yields only a message, with bDB choosing between database and file
            // wording.
            if (File.Exists(sDB))
            {
                FileInfo fileInfo = new FileInfo(sDB);
                // Integer division by 1000, so 1234567 bytes show as 1234 kB and files under 1000
                // bytes as 0 kB.
                string s = (fileInfo.Length / 1000).ToString() + " kB";
                s = s.PadRight(20);
                // The date is always formatted with the German culture so reports from different
                // machines look the same.
                s += fileInfo.LastWriteTime.ToString(CultureInfo.CreateSpecificCulture("de-DE"));

                s += "".PadLeft(20) + GetAttributeAsString(sDB);

                // Trim removes the padding at the end when the attribute text is empty.
                return s.Trim();
            }
            else
            {
                if (bDB)
                    return "Datenbank existiert nicht";
                else
                    return "Datei existiert nicht";
            }
        }

        // --------------------------------------------------
        // SQL Server Info
        // --------------------------------------------------
        private string GetSQLServerInfo(string sDB)
        {            
            if (File.Exists(sDB))
            {
                string s = "";
                string sSrv = "";
                string sSrv2 = "";
                string sDN = "";
                bool bInteg = false;

                XmlDocument x = new XmlDocument();
                // Without a resolver, external entities and DTDs referenced by the file are not
                // fetched while loading.
                x.XmlResolver = null;
                x.Load(sDB);

                XmlNode root = x.DocumentElement;
                // The root element name is compared case-insensitively; any other root ends the
                // result with a message instead of server data.
                if (root.Name.ToLower() != "dbserverproperties")
                {
                    return "Die Datei >" + sDB + "< ist keine gültige MIBELIX-BanCo-Datei";
                }

                // The settings are expected in the first child of the first child of the root; a
                // different structure makes these lookups fail or throw.
                XmlNode node = root.ChildNodes[0];
                node = node.ChildNodes[0];

                string sType = node.Attributes.Item(0).Value;

                foreach (XmlNode nod in node.ChildNodes)
                {
                    switch (nod.LocalName)
                    {
                        case "Server":
                            sSrv = nod.InnerText.Trim();
                            sSrv2 = sSrv;
                            if (sSrv.IndexOf(",") > -1) sSrv2 = sSrv.Substring(0, sSrv.IndexOf(","));
                            break;
                        case "Database":
                            sDN = nod.InnerText.Trim();
                            break;
                        case "IntegratedSecurity":
                            // Only the exact text 0 means SQL Server authentication; any other
                            // value, including an empty one, counts as Windows authentication.
                            bInteg = (nod.InnerText.Trim() == "0" ? false : true);
                            break;

                    }
                }

                // The three lines are returned as one string with embedded line breaks, and
                // WriteDatenbankInfo writes them as one entry.
                s = "   - SQL-Server: " + sSrv + Environment.NewLine;
                s += "   - Datenbank: " + sDN + Environment.NewLine;
                if (bInteg)
                    s += "   - Windows Authentifizierung";
                else
                    s += "   - SQL-Server Authentifizierung";
                
                return s;
            }
            else
                return "Datenbank existiert nicht";


        }

        // ------------------------------------------------------------
        // Optionen-Datei.ini aus der DB finden und eintragen
        // ------------------------------------------------------------
        private void CheckOptionen()
        {
            try
            {                
                WriteText("\r\n".PadRight(110, '-'));
                WriteText(";---Optionen-Datei.ini---");
                // Each collected path is split into name and directory, and the backslash is added
                // because GetDirectoryName returns the directory without one.
                foreach (string sO in lOptFiles)
                {
                    AddLog(Path.GetFileName(sO), Path.GetDirectoryName(sO) + "\\");
                }
            }
            catch (Exception Ex) { WriteText("CheckOptionen Fehler: " + Ex.Message); }
        }

        // ------------------------------------------------------------
        // System Pfad
        // ------------------------------------------------------------
        private string GetSystemDirectory()
        {
            // A buffer of 260 characters matches the Windows MAX_PATH limit, which the shell call
            // expects for its output.
            StringBuilder path = new StringBuilder(260);
            // The boolean result is not checked; the caller decides success by whether the
            // returned string is empty.
            SHGetSpecialFolderPath(IntPtr.Zero, path, CSIDL_SYSTEMX86, false);
            return path.ToString();
        }

        // ------------------------------------------------------------
        // FileInfo 
        // ------------------------------------------------------------
        private void WriteFileInfo(string sFile)
        {            
            // Row layout: name padded to 50, German date, size in bytes right-aligned in 10,
            // product version right-aligned in 20 when present, then 20 spaces and the attributes.
            FileInfo fileInfo = new FileInfo(sFile);
            string s = fileInfo.Name.PadRight(50);
            s += fileInfo.LastWriteTime.ToString(CultureInfo.CreateSpecificCulture("de-DE"));
            s += fileInfo.Length.ToString().PadLeft(10);
            FileVersionInfo fV = FileVersionInfo.GetVersionInfo(sFile);
            // Files without a version resource have a null ProductVersion and simply lack that
            // column.
            if (fV.ProductVersion != null)
                s += fV.ProductVersion.PadLeft(20);

            s += "".PadLeft(20) + GetAttributeAsString(sFile);
            WriteText(s.Trim());
        }

        // ------------------------------------------------------------
        // FileAttributes des Verzeichnisses zu sFile als string - wird nicht benötigt
        // ------------------------------------------------------------        
        private string GetAttribute(string sFile)
        {
            // Returns the attributes of the directory containing sFile, not of the file itself.
            string s = File.GetAttributes(Path.GetDirectoryName(sFile)).ToString();
            return s;
        }

        // ------------------------------------------------------------
        // FileAttributes als string
        // ------------------------------------------------------------        
        private string GetAttributeAsString(string sFile)
        {
            // Each set flag adds its label followed by a comma, for example ReadOnly plus Hidden
            // gives Schreibgeschützt,Versteckt, and a file with only unlisted flags such as
            // Archive gives an empty string.
            FileAttributes fa = File.GetAttributes(sFile);

            string s = "";

            if ((fa & FileAttributes.Normal) == FileAttributes.Normal) s = "Normal,";
            if ((fa & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) s += "Schreibgeschützt,";
            if ((fa & FileAttributes.Hidden) == FileAttributes.Hidden) s += "Versteckt,";
            if ((fa & FileAttributes.System) == FileAttributes.System) s += "Systemdatei,";
            if ((fa & FileAttributes.Directory) == FileAttributes.Directory) s += "Verzeichnis,";
            if ((fa & FileAttributes.Compressed) == FileAttributes.Compressed) s += "Compressed,";
            if ((fa & FileAttributes.Device) == FileAttributes.Device) s += "Device,";
            if ((fa & FileAttributes.Encrypted) == FileAttributes.Encrypted) s += "Encrypted,";
            if ((fa & FileAttributes.NotContentIndexed) == FileAttributes.NotContentIndexed) s += "NotContentIndexed,";
            if ((fa & FileAttributes.Offline) == FileAttributes.Offline) s += "Offline,";
            if ((fa & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint) s += "ReparsePoint,";
            if ((fa & FileAttributes.SparseFile) == FileAttributes.SparseFile) s += "SparseFile,";
            // Temporary is the last label checked and is added without a trailing comma.
            if ((fa & FileAttributes.Temporary) == FileAttributes.Temporary) s += "Temporary";

            return s;
        }

        // ------------------------------------------------------------
        // Userdat8.udb öffnen
        // ------------------------------------------------------------
        private bool OpenUserDB(ref Connection conn, string dbFile)
        {
            try
            {
                // Any previous connection is closed first, and errors while closing are ignored so
                // the new open can still be tried.
                if (conn.State() > 0)
                    conn.Close();
            }
            catch { }

            Log("OpenUserDb: " + dbFile);
            // The database path is written into the report as well, so support can see which file
            // was used.
            WriteText("OpenUserDb: " + dbFile);
            if (!File.Exists(dbFile))
            {
                WriteText("Datei exitiert nicht.");
                return false;
            }

            try
            {
                // The connection from clsSecure replaces the caller's object through ref; a state
                // above 0 counts as open.
                conn = clsSecure.OpenUserDb(dbFile);
                if (conn.State() > 0)
                {                    
                    WriteText("UserDB offen");
                    return true;
                }
                else
                {
                    WriteText("Konnte UserDB nicht öffen");
                    return false;                    
                }

            }
            catch (Exception ex)
            {
                WriteText("OpenUserDb: Fehler: " + ex.Message);
                Log("OpenUserDb: Fehler: " + ex.Message);
                return false;
            }


        }

        // ------------------------------------------------------------
        // Reminder-Logs
        // ------------------------------------------------------------
        private void AddReminderLogs()
        {
            // The current-user reminder files are always tried; a missing file only produces a
            // "nicht gefunden" line.
            AddLog("Remind.dat", clsPaths.msPathCurUser, 1);
            AddLog("Remind.log", clsPaths.msPathCurUser, 1);
            AddLog("Remind.ini", clsPaths.msPathCurUser, 1);

            // A second set of reminder files is read from the directory in the registry; when the
            // entry is empty or missing, only a message is written.
            string sPath = USBRemindPath();
            if (!string.IsNullOrEmpty(sPath))
            {
                sPath += "\\";
                AddLog("Remind.dat", sPath, 1);                
                AddLog("Remind.ini", sPath, 1);
                AddLog("Remind.log", sPath, 1);
            }
            else
            {
                WriteText("\r\n".PadRight(110, '-'));
                WriteText(Environment.NewLine + "Reminder Registry-Eintrag nicht gefunden");
            }
        }


        // ------------------------------------------------------------
        // Datei lesen und schreiben
        // sFile:   Dateiname und Name des Log-Files
        // sPath:   Pfad der Datei
        // iEnc:    Encoding default = 0;
        // 
        // NEU
        // falls Datei größer als Show_Log_Bytes sind, wird nur die
        // letzen Show_Log_Bytes gelesen.
        // ------------------------------------------------------------
        private void AddLog(string sFile, string sPath, int iEnc = 0)
        {
            // Computed before the try so the catch message can name the file even when the
            // separator check throws, as with an empty sPath where Substring gets a negative
            // start.
            string sS = sPath + sFile;
            try
            {
                // Adds a separator when missing, so callers may pass directories with or without a
                // trailing backslash.
                if (sPath.Substring(sPath.Length - 1) != "\\")
                {
                    sPath += "\\";
                    sS = sPath + sFile;
                }

                Log("Add " + sS);

                WriteText("\r\n".PadRight(110, '-'));
                if (File.Exists(sS))
                {                    
                    StreamReader sr;
                    // 0 reads with Encoding.Default, the ANSI code page on .NET Framework; any
                    // other value reads as UTF-8.
                    if (iEnc == 0)
                        sr = new StreamReader(sS, Encoding.Default);

                    else
                        sr = new StreamReader(sS, Encoding.UTF8);

                    if (sr != null)
                    {                        
                        WriteText(Environment.NewLine + sS);
                        // Tail mode: reading starts at mLength minus Show_Log_Bytes, so a
                        // 800000-byte file is read from byte 300000 and the text may begin in the
                        // middle of a line.
                        if (bLastBytes)
                        {
                            sr.DiscardBufferedData();                            
                            sr.BaseStream.Seek(mLength - Show_Log_Bytes, SeekOrigin.Begin);
                            sr.BaseStream.Position = mLength - Show_Log_Bytes;
                        }
                        
                        // The whole file, or the tail in tail mode, is copied into the report as a
                        // single block.
                        WriteText(sr.ReadToEnd());
                        sr.Dispose();
                    }
                    else
                        WriteText(Environment.NewLine + sS + " nicht gefunden");
                }
                else
                    WriteText(Environment.NewLine + sS + " nicht gefunden");
            }
            catch (Exception Ex)
            {
                WriteText("\r\n".PadRight(110, '-'));
                WriteText(Environment.NewLine + "AddLog: " + sS + " Catch");
                WriteText(Environment.NewLine + Ex.Message);
            }
        }

        // ------------------------------------------------------------
        // ChipcardLog lesen
        // ------------------------------------------------------------
        private void AddChipcardLog()
        {
            string sPath = clsPaths.msPathCurUser;
            if (sPath.Substring(sPath.Length - 1) != "\\")
                sPath += "\\";

            // Each chipcard log sets its own length and tail flag before AddLog reads it, so a
            // small second file is not cut by the first file's setting.
            string file = sPath + "CTAPI.log";
            if (File.Exists(file))
            {
                FileInfo fi = new FileInfo(file);
                mLength = fi.Length;
                // Tail mode applies only to files larger than Show_Log_Bytes; smaller files are
                // read whole.
                bLastBytes = (mLength > Show_Log_Bytes);

                AddLog("CTAPI.log", clsPaths.msPathCurUser);
            }

            file = sPath + "Chipcard.log";
            if (File.Exists(file))
            {
                FileInfo fi = new FileInfo(file);
                mLength = fi.Length;
                bLastBytes = (mLength > Show_Log_Bytes);

                AddLog("Chipcard.log", clsPaths.msPathCurUser);
            }

            // Reset so the AddLog calls that come after this one read complete files.
            bLastBytes = false;
        }

        private void Log(string sText)
        {
        }

        // ------------------------------------------------------------
        // Text wird mit Zeilenumbruch an sCheckText angefügt
        // ------------------------------------------------------------
        private void WriteText(string sText)
        {
            // Every report line passes through here; text that already contains line breaks is
            // appended unchanged, plus one final newline.
            sCheckText = sCheckText + sText + System.Environment.NewLine;
        }


        // ------------------------------------------------------------
        // Progress
        // ------------------------------------------------------------
        private void ShowProgress(double pcnt)
        {
            // The value is a percentage from the callers, at most 100; without a window the call
            // has no effect.
            if (prg != null) prg.Progress = pcnt;
        }

    }
}
