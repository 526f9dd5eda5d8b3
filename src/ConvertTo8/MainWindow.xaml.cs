/*
 * Moves the user data, settings and price databases of an older installation into the layout that
 * version 8 expects. The constructor reads the version 8 target paths into BanCo8, finds older
 * installations in the registry and lists them in cboVersion. cmdStart_Click picks the source,
 * either a listed installation or a folder the user chooses for the USB build. It then calls
 * DoConvert, which rebuilds the user database row by row and copies each user's database file. For
 * every user it also calls ConvertIniDatei, and after the loop it runs ConvertKurse and copies
 * loose files. BanCo8 is the state these methods share, and cmdPfade_Click can change it before
 * conversion starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Mibelix.Banco.Db;
using Mibelix.Banco.FirstInit;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Secure;
using Mibelix.Banco.Serialize;
using Microsoft.Win32;
using Exception = System.Exception;
using Path = System.IO.Path;
using System.Windows.Forms;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBox = System.Windows.MessageBox;
using eAlign = Mibelix.Banco.DockControls.DockAlign;
using eState = Mibelix.Banco.DockControls.DockState;


namespace ConvertTo8
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Template file name, looked up in BanCo8.FixDaten; DoConvert copies it to BanCo8.UserDat
        /// as the empty version 8 user database.
        /// </summary>
        private const string USER_DB_NEW = "Userdat8.new";
        /// <summary>
        /// Price database of a version 7 installation; ConvertKurse copies it into the new AllUser
        /// folder under the name KURSE_DB.
        /// </summary>
        private const string KURSE_DB_7 = "Kurse.ai7";
        /// <summary>
        /// Name of the version 8 price database, used both for the template in FixDaten and for the
        /// target in AllUser.
        /// </summary>
        private const string KURSE_DB = "Kurse.ai8";

        /// <summary>
        /// Everything the conversion needs to know about one installation. It is a struct, so
        /// GetSettings takes it by ref to fill the caller's copy, and cmdStart_Click works on an
        /// unboxed copy of the selected combo item.
        /// </summary>
        struct BanCoTyp
        {
            /// <summary>
            /// Major version number. Below 7 the user database is a .dat file and paths.ini sits in
            /// the root folder; from 7 on it is a .udb file and paths.ini sits under common
            /// application data.
            /// </summary>
            public int Version;
            /// <summary>
            /// Installation folder with a trailing backslash; relative database and ini paths found
            /// in the old data are resolved against it.
            /// </summary>
            public string RootPath;
            /// <summary>
            /// Full path of the user database, built as CurUser + "UserDat" + version + extension,
            /// for example CurUser\UserDat7.udb.
            /// </summary>
            public string UserDat;
            /// <summary>
            /// Per-user settings folder, always ending in a backslash once GetSettings has run,
            /// because file names are appended directly.
            /// </summary>
            public string CurUser;
            /// <summary>
            /// Folder shared by all users; the price database, BanCoAll.ini and the license file
            /// live here.
            /// </summary>
            public string AllUser;
            /// <summary>
            /// Folder holding the shipped template files (Userdat8.new, Kurse.ai8, Options.aop8),
            /// normally RootPath + "Daten\".
            /// </summary>
            public string FixDaten;
            /// <summary>
            /// License file, AllUser + "BanCo" + version + ".dat"; DoConvert converts it only when
            /// the version 8 file does not exist yet.
            /// </summary>
            public string LizFile;
            /// <summary>
            /// The combo box shows items through this text, so each listed installation appears as
            /// the product name followed by its version.
            /// </summary>
            public override string ToString()
            {
                return "MIBELIX-BanCo " + Version.ToString();
            }
        }

        /// <summary>
        /// Target of the conversion. It is set in the constructor through GetBanCoPaths(8, false)
        /// and can be edited by cmdPfade_Click. DoConvert, ConvertKurse, ConvertIniDatei and
        /// GetPath read from it.
        /// </summary>
        BanCoTyp BanCo8;

        /// <summary>
        /// How the window was started; only FromLocal changes behaviour, disabling the version
        /// choice and reading data from the local installation's paths.
        /// </summary>
        enum eMode
        {
            Normal,
            FromOld,
            FromLocal,
        }

        /// <summary>
        /// Stays Normal unless the constructor receives the "USBLokal" parameter.
        /// </summary>
        private eMode Modus = eMode.Normal;

        /// <summary>
        /// Fills BanCo8 and the version list, moves the process's current directory to the version
        /// 8 root, and sets up the radio buttons and texts. BanCo8 must be filled before the
        /// SetCurrentDirectory call, which is why the version 8 lookup always runs first.
        /// </summary>
        public MainWindow(string param)
        {
            // Globale Fehlerbehandlung registrieren
            this.Dispatcher.UnhandledException += OnDispatcherUnhandledException;

            // InitializeComponent has to run before anything touches cboVersion, optStandard or
            // other named controls.
            InitializeComponent();
            // The log starts empty for every run, so it only holds the current session.
            Log.ClearLog();

            Log.DoLog("CurrentDir: " + Directory.GetCurrentDirectory());

            // In FromLocal mode the first call fills BanCo8 from the running program's settings.
            // The second reads the version 8 registry entry and, when Root is "USB", its Local
            // value, and lists that installation as the source.
            if (param == "USBLokal")
            {
                Modus = eMode.FromLocal;
                Log.DoLog("USB FromLocal");
                // es wurden lokale Daten gefunden: nur dann freischalten
                GetBanCoPaths(8, false); // lokale Installation - für Rechte
                GetBanCoPaths(8, true); // USB-Stick, aber Daten von lokalem Pfad
            }
            else
            {
                // Counts down from 8 to 4. Version 8 goes into BanCo8, and each older version with
                // an existing root folder is added to cboVersion, newest first, so index 0 is the
                // most recent source.
                for (int i = 8; i > 3; i--)
                {
                    GetBanCoPaths(i, false);
                }
            }

            // Relative paths used later by the version 8 code are resolved from here, so this line
            // needs BanCo8.RootPath from the calls above.
            Directory.SetCurrentDirectory(BanCo8.RootPath);

            Log.DoLog("CurrentDir: " + Directory.GetCurrentDirectory());

            // immer das oberste Element
            if (cboVersion.Items.Count > 0)
            {
                // Preselects the newest listed installation and the standard source option.
                cboVersion.SelectedIndex = 0;
                optStandard.IsChecked = true;
            }
            else
            {
                // With no installed older version found, the only remaining source is a folder
                // picked through the USB option.
                cboVersion.IsEnabled = false;
                optStandard.IsEnabled = false;
                optUSB.IsChecked = true;
            }


            Log.DoLog("Load Image");

            // The background picture is loaded from a URI stored in the program settings; an
            // invalid URI throws here and reaches the registered dispatcher handler.
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(MibelixOption.GetSetting(MibelixOption.mibelixSettings.IconBackmain));
            image.EndInit();

            imgBack.Source = image;
            imgBack.Stretch = System.Windows.Media.Stretch.Fill;
            Log.DoLog("Image loaded");

            lblTitel.Text = "Herzlich Willkommen zu " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.ProgName);
            // The version number is written into the text as the constant 8, matching BanCo8.
            tbPfade.Text = "Bei Bedarf können Sie die Pfade, in denen die Einstellungen von Version " + 8 +
                           " gespeichert werden, vor der Konvertierung anpassen:";


            // For the USB build or local-to-USB mode the settings folder is fixed, so the path
            // button is hidden and the target folder is only shown.
            if (MibelixOption.IsUSBVersion || Modus == eMode.FromLocal)
            {
                Log.DoLog("Is USB");
                tbPfade.Text = "Die Einstellungen werden auf dem Stick in folgendem Verzeichnis gespeichert:\n" +
                               BanCo8.CurUser;
                cmdPfade.Visibility = Visibility.Hidden;

                if (Modus == eMode.FromLocal)
                {
                    // nur bei USB gilt diese Einschränkung: ansonsten kann von der aktuellen Version aktualisiert werden
                    optStandard.Content = "Die Daten werden aus der lokal installierten Version übernommen";
                    // In FromLocal mode the list holds the local installation only, so the user
                    // cannot pick another one.
                    cboVersion.IsEnabled = false;
                }
            }
        }


        /// <summary>
        /// Starts the conversion for the chosen source and closes the window when DoConvert reports
        /// success. Exceptions from the USB folder check, for example a non-numeric version in
        /// BanCoAll.ini, end up in the catch and are shown as a message.
        /// </summary>
        private void cmdStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.DoLog("Start Click");

                // The standard path uses the installation selected in cboVersion; the other radio
                // button means the user picks a folder.
                if (optStandard.IsChecked.Value)
                {
                    Log.DoLog("Standard-Version");
                    // SelectedItem is a boxed BanCoTyp; the cast unboxes a copy, so changes to cur
                    // would not reach the list.
                    BanCoTyp cur = (BanCoTyp)cboVersion.SelectedItem;

                    if (cur.Version > 1)
                    {
                        // Sources older than 7 are turned away here with instructions to go
                        // through version 7 first; the method returns without touching any file.
                        if (cur.Version < 7)
                        {
                            MessageBox.Show($"Eine Konvertierung aus Version {cur.Version} ist leider nicht direkt möglich." +
                                            $"{Environment.NewLine}{Environment.NewLine}" +
                                            $"Bitte installieren Sie MIBELIX-BanCo 7 und starten Sie diese Version als kostenlose Test-Version." +
                                            $"{Environment.NewLine}" +
                                            $"Sollte der Testzeitraum durch frühere Tests bereits abgelaufen sein, wenden Sie sich bitte an den Support." +
                                            $"{Environment.NewLine}{Environment.NewLine}" +
                                            $"Version 7 bitte komplett starten - inklusive Login in die Datenbank. Dann wird die Datenbank konvertiert." +
                                            $"{Environment.NewLine}{Environment.NewLine}" + 
                                            $"Starten Sie dann bitte nochmal die Konvertierung und übernehmen Sie die Daten aus Version 7.", "Konvertierung");

                            return;
                        }

                        // The window closes only when DoConvert returns true; a refusal or error
                        // leaves it open with the progress log visible.
                        if (DoConvert(cur)) Close();
                    }
                }
                else
                {
                    Log.DoLog("USB-Version");
                    // A fresh BanCoTyp is filled by GetPathUSB; false means the dialog was
                    // cancelled or the folder was not accepted.
                    BanCoTyp cur;
                    cur = new BanCoTyp();

                    if (GetPathUSB(ref cur))
                    {
                        if (DoConvert(cur)) Close();
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }


        /// <summary>
        /// Copies the old installation's data into BanCo8. It recreates the user database from its
        /// template, then converts or copies each user's database and settings file. After that it
        /// converts the price database and copies key, bank parameter, reminder, ini and license
        /// files. Returns true on success, and false when the user declines to overwrite UserDat or
        /// any exception occurs; every exception is logged and shown, not rethrown.
        /// </summary>
        private bool DoConvert(BanCoTyp Old)
        {
            try
            {
                Connection DbUsrNew, DbUsrOld;
                RecordSet rsUser, rsOld;
                // Default folder for converted user databases, the Daten subfolder of the new
                // CurUser; users whose database sits on a special drive keep their folder instead.
                string DbPath = BanCo8.CurUser + @"Daten\";
                string DbNew;
                string IniOld, IniNew;
                bool Restrict;

                // The input panel is swapped for the progress panel before the long synchronous
                // work so Out has a visible text box to write into.
                cmdStart.IsEnabled = false;
                spMain.Visibility = Visibility.Collapsed;
                spProgress.Visibility = Visibility.Visible;

                Out("-------------------------");
                Out("Konvertierung starten");
                Out("Daten konvertieren aus Version " + Old.Version.ToString());
                Out("Alte Daten  CurUser = " + Old.CurUser);
                Out("Alte Daten  AllUser = " + Old.AllUser);
                Out("Neue Daten  CurUser = " + BanCo8.CurUser);
                Out("Neue Daten  AllUser = " + BanCo8.AllUser);

                // The new setting paths must be registered before any new settings or databases
                // are created, because MibelixOption resolves settings against them.
                MibelixOption.SetSettingPaths(BanCo8.AllUser, BanCo8.CurUser);

                // An existing version 8 user database means a previous run or a started version 8;
                // only with the user's consent is it deleted so the template copy below can
                // succeed.
                if (File.Exists(BanCo8.UserDat))
                {
                    Out("UserDat existiert");
                    if (MessageBox.Show("Die Benutzer-Datenbank\n" + BanCo8.UserDat +
                                        "\nexistiert bereits.\n\nVermutlich haben Sie bereits konvertiert oder " +
                                        MibelixOption.GetSetting(MibelixOption.mibelixSettings.ProgName) + " gestartet.\n\nSoll die Datei überschrieben und die Konvertierung fortgesetzt werden?",
                        "Konvertierung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        return false;
                    File.Delete(BanCo8.UserDat);
                    Out("  neu konvertieren");
                }

                Out("UserDat kopieren: " + BanCo8.UserDat);
                // File.Copy without overwrite; the deletion above guarantees the target is gone.
                File.Copy(BanCo8.FixDaten + USER_DB_NEW, BanCo8.UserDat);

                Out("Neue UserDat öffnen: " + BanCo8.UserDat);
                // Opened through clsSecure, the same way as the old user database below, and kept
                // open until the user loop ends.
                DbUsrNew = clsSecure.OpenUserDb(BanCo8.UserDat);
                // rsUser receives one new row per old user; each row is completed with Update
                // inside the loop.
                rsUser = new RecordSet("SELECT * FROM UserDaten", DbUsrNew);

                Out("Alte UserDat öffnen: " + Old.UserDat);
                // Only sources of version 7 or later get past this point; older ones return false,
                // since cmdStart_Click already stops them.
                if (Old.Version < 7)
                {
                    return false; // erst muss Db konvertiert werden zu Version 7
                }
                else
                {
                    DbUsrOld = clsSecure.OpenUserDb(Old.UserDat);
                }

                rsOld = new RecordSet("SELECT * FROM UserDaten", DbUsrOld);
                // Positions on the first old user; the loop below walks all rows until EOF.
                rsOld.MoveFirst();

                Out("Konvertiere Datenbanken");
                // Creates the default database folder once before any copy targets it.
                if (!Directory.Exists(DbPath))
                {
                    Out("Erzeuge DB-Pfad " + DbPath);
                    Directory.CreateDirectory(DbPath);
                }

                Out("  Pfad für Datenbanken: " + DbPath);
                int i = 0;

                // One pass per old user: work out the name and restriction, place the database
                // file, convert the settings file, then write the matching row into the new user
                // database.
                while (!rsOld.EOF)
                {
                    i++;

                    Out("  Benutzer # " + i.ToString());
                    // The old UserId is carried over unchanged, so other data keyed by user id
                    // keeps matching.
                    int ID = rsOld.GetLong("UserId");
                    string NameBenutzer = "";
                    Restrict = false;

                    if (Old.Version < 7)
                    {
                        NameBenutzer = abCrypt.DeCrypt(rsOld.GetValue("Name"), true);
                        if (NameBenutzer.StartsWith("\t"))
                        {
                            Restrict = true;
                            NameBenutzer = NameBenutzer.Remove(0, 1);
                        }
                    }
                    else
                    {
                        NameBenutzer = rsOld.GetValue("Name");
                        // In the version 7 table, Benutzertyp 1 marks a restricted user; the new
                        // row writes the same value back.
                        if (rsOld.GetLong("Benutzertyp") == 1)
                        {
                            Restrict = true;
                        }
                    }

                    if (Restrict)
                    {
                        Out("  Eingeschränkter Benutzer " + NameBenutzer);
                    }
                    else
                    {
                        Out("  Benutzer " + NameBenutzer);
                    }

                    string DbPathOld = "";
                    if (Old.Version < 7) DbPathOld = abCrypt.DeCrypt(rsOld.GetValue("Pfad"), true);
                    else DbPathOld = rsOld.GetValue("Pfad");

                    // The stored path can be relative to the old root; GetFullPath turns it into
                    // an absolute file name before the existence check.
                    DbPathOld = MibelixOption.GetFullPath(Old.RootPath, DbPathOld);
                    Out("    DbOld=" + DbPathOld);

                    if (File.Exists(DbPathOld))
                    {
                        // Only the file name is renamed to the version 8 extension: "konto.alfdb7"
                        // becomes "konto.alfdb8" and "konto.alfsql7" becomes "konto.alfsql8"; any
                        // other extension is kept as it is.
                        string restOfName = Path.GetFileName(DbPathOld);
                        if (restOfName.EndsWith(".alfdb7"))
                        {
                            restOfName = restOfName.Substring(0, restOfName.Length - ".alfdb7".Length) +
                                         ".alfdb8";
                        }
                        else if (restOfName.EndsWith(".alfsql7"))
                        {
                            restOfName = Path.GetFileNameWithoutExtension(restOfName) + ".alfsql8";
                        }


                        // Datenbank liegt unterhalb des Root-Pfades
                        // nicht verschieben
                        string dbRoot = Directory.GetDirectoryRoot(DbPathOld);
                        Out("    Old DB Root = " + dbRoot);

                        // Outside the USB build, a database on a drive other than the old root's
                        // drive and other than C: stays in its own folder under the new name. For
                        // example, root C:\BanCo7\ and D:\Konten\a.alfdb7 give D:\Konten\a.alfdb8,
                        // while C:\Daten\a.alfdb7 gives CurUser\Daten\a.alfdb8.
                        if (!MibelixOption.IsUSBVersion && dbRoot != Directory.GetDirectoryRoot(Old.RootPath) &&
                            dbRoot.ToUpper() != @"C:\")
                        {
                            Out("     war spezieller Pfad");
                            DbNew = Path.Combine(Path.GetDirectoryName(DbPathOld), restOfName);
                        }
                        else
                        {
                            DbNew = DbPath + restOfName;
                        }

                        Out("    DbNew=" + DbNew);

                        // When the new name and place equal the old ones nothing is copied, and
                        // the file is used where it is.
                        if (DbNew == DbPathOld)
                        {
                            Out("   DbNew == DbOld - nicht kopieren");
                        }
                        else
                        {
                            // An existing target is never replaced for a restricted user. A normal
                            // user is asked, and answering No keeps the existing file.
                            if (File.Exists(DbNew))
                            {
                                if (Restrict)
                                {
                                    Out("    Datenbank existiert - nicht kopieren");
                                }
                                else
                                {
                                    Out("    Datenbank existiert");
                                    if (MessageBox.Show("Die Datenbank für Benutzer " + NameBenutzer +
                                                        " existiert bereits:\n" + DbNew + "\nMöchten Sie die Datei überschreiben?",
                                        "Konvertierung", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                    {
                                        File.Delete(DbNew);
                                        File.Copy(DbPathOld, DbNew);
                                    }
                                }
                            }
                            else
                            {
                                Out("    Datenbank kopieren");
                                // Copied, not moved, so the old installation keeps working with
                                // its original file.
                                File.Copy(DbPathOld, DbNew);
                            }

                            if (Old.Version < 7)
                            {
                                abCrypt.ConvertOldDb(DbNew, BanCo8.FixDaten + "HbLeer.new", Log.Logfile, BanCo8.FixDaten,
                                    NameBenutzer);
                            }

                        }
                    }
                    else
                    {
                        Out("    Datenbank für Benutzer " + NameBenutzer + " nicht gefunden: ");
                        Out(DbPathOld);
                        // With no database found, the old path is kept so the user row still
                        // points somewhere, and the conversion continues with the next steps.
                        DbNew = DbPathOld;
                    }

                    IniOld = "";
                    if (Old.Version < 7) IniOld = abCrypt.DeCrypt(rsOld.GetValue("INIDatei"), true);
                    else IniOld = rsOld.GetValue("INIDatei");
                    // A relative ini path is taken from the old root and normalised, for example
                    // "Benutzer\max.ini" under C:\BanCo7\ becomes C:\BanCo7\Benutzer\max.ini.
                    if (!Path.IsPathRooted(IniOld))
                    {
                        IniOld = Path.Combine(Old.RootPath, IniOld);
                        IniOld = Path.GetFullPath(IniOld);
                    }

                    // The new settings file always sits directly in CurUser with the old base name
                    // and extension .aop8, for example max.ini becomes CurUser\max.aop8.
                    IniNew = BanCo8.CurUser + Path.GetFileNameWithoutExtension(IniOld) + ".aop8";

                    // ConvertIniDatei catches its own exceptions, so a broken settings file does
                    // not stop the user loop.
                    ConvertIniDatei(Old, IniOld, IniNew);

                    // Both paths are stored relative to the new root, which keeps the stored
                    // values usable if the whole root folder moves.
                    string IniNewDb = MibelixOption.GetRelativePath(IniNew, BanCo8.RootPath);
                    string DbNewDb = MibelixOption.GetRelativePath(DbNew, BanCo8.RootPath);

                    //
                    // Userdat8.udb schreiben
                    //

                    rsUser.AddNew();

                    // The new row keeps the old id, name and Aktiv flag; only the paths and the
                    // user type are computed.
                    rsUser.SetLong("UserId", ID);
                    rsUser.SetValue("Name", NameBenutzer);
                    // Pfad and the ini path are both stored relative to the new root.
                    rsUser.SetValue("Pfad", DbNewDb);
                    rsUser.SetValue("INIDatei", IniNewDb);
                    rsUser.SetBool("Aktiv", rsOld.GetBool("Aktiv"));

                    // Benutzertyp is written as 1 for restricted and 0 for normal users, the same
                    // encoding read from the version 7 table.
                    if (Restrict)
                        rsUser.SetLong("Benutzertyp", 1);
                    else
                        rsUser.SetLong("Benutzertyp", 0);

                    rsUser.Update();

                    // Advancing after Update; without it the loop would process the same old user
                    // forever.
                    rsOld.MoveNext();

                    Out("  ");
                }

                // Both user databases are closed before the file copies below.
                DbUsrNew.Close();
                DbUsrOld.Close();
                Out("--------------");

                // Price data is converted after the user databases; ConvertKurse reports its own
                // errors and never stops DoConvert.
                ConvertKurse(Old);

                Out("Bankparameter kopieren");

                // Bank parameter files are copied with overwrite; CopyFiles shows errors but lets
                // the conversion go on.
                CopyFiles(Old.CurUser, BanCo8.CurUser, "*.bpd");

                Out("Seccos-Dateien kopieren: ");

                CopyFiles(Old.CurUser, BanCo8.CurUser, "*.key");

                // Remind.dat is copied only when the old installation has one; an existing version
                // 8 copy is deleted first because File.Copy is called without overwrite.
                if (File.Exists(Old.CurUser + @"Remind.dat"))
                {
                    if (File.Exists(BanCo8.CurUser + @"Remind.dat"))
                    {
                        Out(@"Remind.dat existiert bereits");
                        File.Delete(BanCo8.CurUser + @"Remind.dat");
                    }

                    File.Copy(Old.CurUser + @"Remind.dat", BanCo8.CurUser + @"Remind.dat");
                    Out(@"Remind.dat kopiert");
                }

                // The shared ini is replaced as a whole when the old installation has one, the
                // same delete-then-copy pattern as Remind.dat.
                if (File.Exists(Old.AllUser + @"BanCoAll.ini"))
                {
                    Out("BanCoAll.ini kopieren");
                    if (File.Exists(BanCo8.AllUser + @"BanCoAll.ini"))
                    {
                        File.Delete(BanCo8.AllUser + @"BanCoAll.ini");
                    }

                    File.Copy(Old.AllUser + @"BanCoAll.ini", BanCo8.AllUser + @"BanCoAll.ini");
                }

                if (File.Exists(Old.CurUser + @"Key.ini"))
                {
                    Out("Key.ini kopieren");
                    if (File.Exists(BanCo8.CurUser + @"Key.ini"))
                    {
                        File.Delete(BanCo8.CurUser + @"Key.ini");
                    }

                    File.Copy(Old.CurUser + @"Key.ini", BanCo8.CurUser + @"Key.ini");
                }


                // The license is converted only if the old file exists and no version 8 license
                // exists yet, so an existing new license is never replaced.
                if (File.Exists(Old.LizFile))
                    if (!File.Exists(BanCo8.LizFile))
                    {
                        Out("Datei konvertieren: " + Old.LizFile);
                        abCrypt.ConvertLicenseFile(Old.LizFile, BanCo8.LizFile);
                        Out("  nach : " + BanCo8.LizFile);
                    }

                // The success message follows all steps, even when inner helpers reported and
                // skipped errors.
                MessageBox.Show("Die Konvertierung wurde erfolgreich durchgeführt.", "Konvertierung");

                return true;
            }
            catch (Exception e)
            {
                // The full exception text goes to the log and text box, while the message box
                // shows only the short message.
                Out("Exception: " + e.ToString());
                MessageBox.Show(e.Message, "Fehler bei der Konvertierung");
                return false;
            }
        }


        /// <summary>
        /// Looks up one installation's paths. For version 8 without USBFromLocal it fills BanCo8
        /// from the program settings and adds nothing to the list. Otherwise it reads Root from the
        /// version's registry key under HKLM and, if that folder exists, adds a filled BanCoTyp to
        /// cboVersion. Missing keys or empty roots leave the list unchanged; exceptions are logged
        /// and shown, not rethrown.
        /// </summary>
        private void GetBanCoPaths(int Version, bool USBFromLocal)
        {
            try
            {
                Log.DoLog("GetBanCoPaths : " + Version.ToString());
                if (Version == 8 && !USBFromLocal)
                {
                    // BanCo8 is rebuilt from scratch so a second call cannot keep stale values.
                    BanCo8 = new BanCoTyp();
                    GetSettings8(ref BanCo8);
                    // For the target the file names are derived from CurUser and AllUser:
                    // UserDat8.udb and BanCo8.dat.
                    BanCo8.UserDat = BanCo8.CurUser + "UserDat" + Version.ToString() + ".udb";
                    BanCo8.LizFile = BanCo8.AllUser + "BanCo" + Version.ToString() + ".dat";
                }
                else
                {
                    // Every version has its own key, for example Software\MIBELIX
                    // AG\MIBELIX-BanCo7\Path; OpenSubKey returns null when it is absent, which
                    // ends the lookup quietly.
                    RegistryKey regKey =
                        Registry.LocalMachine.OpenSubKey("Software\\MIBELIX AG\\MIBELIX-BanCo" + Version.ToString() + "\\Path");

                    if (regKey == null)
                    {
                        Log.DoLog("  regKey = null");
                        return;
                    }

                    string rootPath = (string)regKey.GetValue(@"Root");
                    if (string.IsNullOrEmpty(rootPath))
                    {
                        Log.DoLog("  Root = null or empty");
                        return;
                    }

                    // A Root of "USB" marks a stick installation; in local-to-USB mode the Local
                    // value holds the folder of the local data instead.
                    if (rootPath == "USB" & USBFromLocal)
                    {
                        Log.DoLog("Root=USB");
                        rootPath = (string)regKey.GetValue(@"Local");
                    }

                    // A trailing backslash is added so file and folder names can be appended by
                    // plain concatenation.
                    if (!rootPath.EndsWith(@"\")) rootPath += @"\";

                    Log.DoLog("  Root = " + rootPath);


                    // Only installations whose folder really exists are offered in the list.
                    if (Directory.Exists(rootPath))
                    {
                        Log.DoLog("    exists");
                        BanCoTyp item;
                        item = new BanCoTyp();
                        item.Version = Version;
                        item.RootPath = rootPath;
                        GetSettings(ref item);

                        // Versions below 7 keep users in UserDat{n}.dat, later ones in
                        // UserDat{n}.udb, both inside CurUser.
                        if (Version < 7) item.UserDat = item.CurUser + "UserDat" + Version.ToString() + ".dat";
                        else item.UserDat = item.CurUser + "UserDat" + Version.ToString() + ".udb";
                        item.FixDaten = item.RootPath + @"Daten\";
                        item.LizFile = item.AllUser + "BanCo" + Version.ToString() + ".dat";

                        cboVersion.Items.Add(item);
                    }
                }
            }
            catch (Exception e)
            {
                Log.DoLog("Exception bei GetBanCoPaths " + Version.ToString());
                Log.DoLog(e.ToString());
                MessageBox.Show("Fehler bei GetBanCoPaths " + Version.ToString() + "\n\n" + e.ToString(),
                    "Konvertierung");
            }
        }

        /// <summary>
        /// Fills AllUser and CurUser of the given installation from its paths.ini, falling back to
        /// the standard folders under common and per-user application data. Errors are shown but
        /// not rethrown, so the fields may stay null afterwards.
        /// </summary>
        private void GetSettings(ref BanCoTyp BanCo)
        {
            try
            {
                Log.DoLog("  GetSettings " + BanCo.Version.ToString());
                string pathsIni;
                // Before version 7 paths.ini lives in the installation folder; from version 7 it
                // lives in CommonApplicationData\MIBELIXBanCo{n}.
                if (BanCo.Version < 7)
                {
                    pathsIni = BanCo.RootPath + "paths.ini";
                }
                else
                {
                    pathsIni = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                               @"\MIBELIXBanCo" +
                               BanCo.Version.ToString() + @"\paths.ini";
                }

                Log.DoLog("  paths.ini = " + pathsIni);

                // Willkürlich: wenn neue Daten, dann neuen Pfad prüfen
                // else: wenn alsa keine neuen Daten, dann alten Pfad prüfen
                // wenn alter Pfad existiert, dann diesen, sonst Standard-Pfade

                if (File.Exists(pathsIni))
                {
                    Log.DoLog("    exists");
                    string alluser = clsINIFile.ReadIniValue(pathsIni, "Paths", "AllUser");
                    string curuser = clsINIFile.ReadIniValue(pathsIni, "Paths", "CurUser");

                    // Entries may be relative to the root; GetFullPath resolves them before the
                    // folder check below.
                    BanCo.AllUser = MibelixOption.GetFullPath(BanCo.RootPath, alluser);
                    BanCo.CurUser = MibelixOption.GetFullPath(BanCo.RootPath, curuser);

                    // An empty entry or a folder that no longer exists falls back to the standard
                    // folder, so each path is checked on its own.
                    if (string.IsNullOrWhiteSpace(alluser) || !Directory.Exists(BanCo.AllUser))
                    {
                        BanCo.AllUser = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                        @"\MIBELIXBanCo" + BanCo.Version.ToString();
                    }

                    if (string.IsNullOrWhiteSpace(curuser) || !Directory.Exists(BanCo.CurUser))
                    {
                        BanCo.CurUser = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                                        @"\MIBELIXBanCo" + BanCo.Version.ToString();
                    }
                }
                else
                {
                    // Without paths.ini both folders are the standard ones, for example
                    // AppData\MIBELIXBanCo7 for CurUser.
                    BanCo.AllUser = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                    @"\MIBELIXBanCo" + BanCo.Version.ToString();
                    BanCo.CurUser = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                                    @"\MIBELIXBanCo" + BanCo.Version.ToString();
                }

                // Both paths end in a backslash afterwards, which every caller relies on when
                // appending file names.
                if (!BanCo.CurUser.EndsWith(@"\")) BanCo.CurUser += @"\";
                if (!BanCo.AllUser.EndsWith(@"\")) BanCo.AllUser += @"\";

                Log.DoLog("  AllUser = " + BanCo.AllUser);
                Log.DoLog("  CurUser = " + BanCo.CurUser);
            }
            catch (Exception e)
            {
                MessageBox.Show(
                    "Fehler beim Auslesen der Einstellungen von MIBELIX-BanCo " + BanCo.Version.ToString() + "\n\n" +
                    e.ToString(), "Konvertierung");
            }
        }


        /// <summary>
        /// Fills the target paths straight from the program's own settings; unlike GetSettings it
        /// adds no trailing backslash and checks no folder.
        /// </summary>
        private void GetSettings8(ref BanCoTyp BanCo)
        {
            BanCo.CurUser = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathCurUser);
            BanCo.AllUser = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathAllUser);

            BanCo.RootPath = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathRoot);
            BanCo.FixDaten = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathFixData);

        }

        /// <summary>
        /// Writes one line to the progress box and the log. Invoking at Render priority lets the
        /// dispatcher handle pending work up to that priority, so the box can redraw during the
        /// long conversion that runs on the UI thread. Any exception, including one from the log,
        /// is swallowed so that output never stops the conversion.
        /// </summary>
        private void Out(string Text)
        {
            try
            {
                txtOut.Dispatcher.Invoke(() =>
                {
                    txtOut.AppendText(Text + "\n");
                    txtOut.Focus();
                    // Caret and scroll move to the end so the newest line stays visible.
                    txtOut.CaretIndex = txtOut.Text.Length;
                    txtOut.ScrollToEnd();

                }, DispatcherPriority.Render);

                Log.DoLog(Text);
            }
            catch (Exception e)
            {

            }
        }


        /// <summary>
        /// Lets the user change the target folders before conversion; the changes only take effect
        /// when the dialog reports Result true.
        /// </summary>
        private void cmdPfade_Click(object sender, RoutedEventArgs e)
        {
            frmPfade frm = new frmPfade();

            frm.CurUser = BanCo8.CurUser;
            frm.AllUser = BanCo8.AllUser;

            frm.ShowDialog();

            if (frm.Result)
            {
                BanCo8.CurUser = frm.CurUser;
                BanCo8.AllUser = frm.AllUser;
                // UserDat follows the new CurUser, since DoConvert creates the user database at
                // this path.
                BanCo8.UserDat = frm.CurUser + "Userdat8.udb";
            }
        }


        /// <summary>
        /// Brings the price database into AllUser. From version 7 the old file is copied under the
        /// new name. For older versions the template is copied and both tables are filled from the
        /// old .dat file, decrypting the text fields. Errors are shown and logged but not passed to
        /// DoConvert.
        /// </summary>
        private void ConvertKurse(BanCoTyp Old)
        {
            try
            {
                Out("Kurse konvertieren");
                // For version 7 the file is copied as it is; File.Copy without overwrite throws if
                // Kurse.ai8 already exists, and the catch below reports that.
                if (Old.Version > 6)
                {
                    if (File.Exists(Old.AllUser + KURSE_DB_7))
                    {
                        Log.DoLog("   Kurse.ai7 existiert");
                        File.Copy(Old.AllUser + KURSE_DB_7, BanCo8.AllUser + KURSE_DB);
                        Log.DoLog("   nach Kurse.ai8 kopiert");
                    }
                    else Log.DoLog("   Kurse.ai7 existiert nicht");
                    // es gibt natürlich auch neue kurse, aber wir konvertieren nur von 7 nach 8
                }
                else
                {
                    if (File.Exists(Old.AllUser + "Kurse.dat"))
                    {
                        Out("   Kurse.dat existiert");
                        if (File.Exists(BanCo8.AllUser + KURSE_DB))
                        {
                            Out("   Kurse.ai8 existiert");
                            File.Delete(BanCo8.AllUser + KURSE_DB);
                        }

                        // The empty version 8 template is copied in first, then filled row by row.
                        File.Copy(BanCo8.FixDaten + KURSE_DB, BanCo8.AllUser + KURSE_DB);

                        Connection DbKrsNew, DbKrsOld;
                        DbKrsNew = clsSecure.OpenConnection(BanCo8.AllUser + KURSE_DB);
                        // The old file is opened through a different clsSecure call than the new
                        // one.
                        DbKrsOld = clsSecure.OpenADOConnection(Old.AllUser + "Kurse.dat");

                        RecordSet rsNew = new RecordSet("SELECT * FROM Aktien", DbKrsNew);
                        RecordSet rsOld = new RecordSet("SELECT * FROM Aktien", DbKrsOld);

                        // One transaction covers both tables and is committed only after the Kurse
                        // loop, so the inserts are written together.
                        DbKrsNew.BeginTrans();
                        rsOld.MoveFirst();
                        Out("  Konvertiere Aktien");
                        int i = 0;
                        while (!rsOld.EOF)
                        {
                            int ID = rsOld.GetLong("ID");
                            // WKN, ISIN and name are stored encrypted in the old file and written
                            // as plain values into the new one; the ID is kept so Kurse rows can
                            // still point at their share.
                            string WKN = abCrypt.DeCrypt(rsOld.GetValue("WKN"), true);
                            string ISIN = abCrypt.DeCrypt(rsOld.GetValue("ISIN"), true);
                            string Name = abCrypt.DeCrypt(rsOld.GetValue("Name"), true);

                            rsNew.AddNew();
                            rsNew.SetLong("ID", ID);
                            rsNew.SetValue("WKN", WKN);
                            rsNew.SetValue("ISIN", ISIN);
                            rsNew.SetValue("Name", Name);
                            rsOld.MoveNext();
                            i++;
                        }

                        rsNew.Update();
                        rsOld.Close();
                        rsNew.Close();
                        rsOld = null;
                        rsNew = null;

                        Out("  Aktien: " + i.ToString());

                        // The second pass copies the individual prices; AktienID keeps the link to
                        // the rows inserted above.
                        rsNew = new RecordSet("SELECT * FROM Kurse", DbKrsNew);
                        rsOld = new RecordSet("SELECT * FROM Kurse", DbKrsOld);
                        rsOld.MoveFirst();

                        Out("  Konvertiere Kurse");
                        i = 0;
                        while (!rsOld.EOF)
                        {
                            int ID = rsOld.GetLong("ID");
                            int AktienID = rsOld.GetLong("AktienID");
                            // Only the price is decrypted; the date is taken over as stored.
                            string Kurs = abCrypt.DeCrypt(rsOld.GetValue("Kurs"), true);
                            string Datum = rsOld.GetValue("Datum");

                            rsNew.AddNew();
                            rsNew.SetLong("ID", ID);
                            rsNew.SetLong("AktienID", AktienID);
                            rsNew.SetValue("Kurs", Kurs);
                            rsNew.SetValue("Datum", Datum);
                            rsOld.MoveNext();
                            i++;
                        }

                        rsNew.Update();
                        DbKrsNew.CommitTrans();
                        rsOld.Close();
                        rsNew.Close();
                        rsOld = null;
                        rsNew = null;
                        DbKrsNew.Close();
                        DbKrsOld.Close();

                        Out("  Kurse: " + i.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Out(e.Message);
                MessageBox.Show(e.Message, "Fehler bei Konvertierung");
            }
        }

        /// <summary>
        /// Builds one user's .aop8 settings file. It copies the Options.aop8 template, overlays
        /// every value found in the old ini through MibelixSerializer, converts the start page
        /// layout and writes the file. Nothing happens if the old ini does not exist, and
        /// exceptions are logged only, so DoConvert always goes on to the next user.
        /// </summary>
        private void ConvertIniDatei(BanCoTyp Old, string IniOld, string aopNew)
        {
            try
            {
                Out("Einstellungen konvertieren");
                Out("    Ini-Datei: " + IniOld);
                Out("    Aop-Datei: " + aopNew);

                if (File.Exists(IniOld))
                {
                    Out("   IniOld existiert");
                    // An existing .aop8 from an earlier run is removed so the fresh template copy
                    // can be made.
                    if (File.Exists(aopNew))
                    {
                        Out("   Aop löschen");
                        File.Delete(aopNew);
                    }

                    File.Copy(BanCo8.FixDaten + "Options.aop8", aopNew);

                    // The serializer works on the just-copied template; every value not set below
                    // keeps the template's default.
                    var ser = new MibelixSerializer(aopNew);

                    Settings setting = ser.CurUser.Option.Setting;
                    var flag = ser.CurUser.Option.Flag;

                    // Homebanking
                    setting.AktivKontoID = clsINIFile.ReadIniValue(IniOld, "Homebanking", "AktivKontoID");
                    // Path values go through GetPath so relative paths that were valid under the
                    // old root are re-based onto the new root.
                    setting.PdfPath = GetPath(Old, IniOld, "Homebanking", "PdfPath");
                    setting.StartSeite = clsINIFile.ReadIniValue(IniOld, "Homebanking", "StartSeite");
                    setting.UmsVorZeitraum = clsINIFile.ReadIniValue(IniOld, "Homebanking", "UmsVorZeitraum");
                    setting.Skonto = clsINIFile.ReadIniValue(IniOld, "Homebanking", "Skonto");
                    setting.MenuFavs = clsINIFile.ReadIniValue(IniOld, "Menu", "Favs");



                    // Only sizes 10 to 15 are taken over, each raised by 2, for example 12 becomes
                    // 14. Other values, including a missing entry, leave the template's size.
                    int z = MibelixProcs.StringToInt(clsINIFile.ReadIniValue(IniOld, "Homebanking", "GridFontSize"));
                    if (z > 9 && z < 16)
                    {
                        setting.GridFontSize = z + 2;
                    }

                    // Umsätze
                    setting.UmsZahlVWZHinzu = clsINIFile.ReadIniValue(IniOld, "Umsaetze", "ZahlVWZHinzu");
                    setting.UmsZahlBetragAb = clsINIFile.ReadIniValue(IniOld, "Umsaetze", "ZahlungBetrag");
                    setting.UmsRegelAnwAuf = clsINIFile.ReadIniValue(IniOld, "Umsaetze", "RegelAnwendenAuf");


                    // Druck
                    setting.DruckBereich = clsINIFile.ReadIniValue(IniOld, "Druck", "Bereich");
                    setting.DruckDarstellung = clsINIFile.ReadIniValue(IniOld, "Druck", "Darstellung");
                    setting.DruckLayout = clsINIFile.ReadIniValue(IniOld, "Druck", "Layout");
                    setting.LogZeitraum = clsINIFile.ReadIniValue(IniOld, "Online", "LogZeitraum");

                    // Backup
                    setting.PathBackup = GetPath(Old, IniOld, "Backup", "Path");
                    setting.BackupAnz = clsINIFile.ReadIniValue(IniOld, "Backup", "Anzahl");
                    setting.BackupWarn = clsINIFile.ReadIniValue(IniOld, "Homebanking", "WarnTage");
                    setting.PathBackupMan = GetPath(Old, IniOld, "Homebanking", "PathManuell");


                    // Export
                    setting.ExADOPath = GetPath(Old, IniOld, "Export", "ADOPath");
                    setting.ExCSVPath = GetPath(Old, IniOld, "Export", "CSVPath");
                    setting.ExMT940Path = GetPath(Old, IniOld, "Export", "MT940Path");
                    setting.ExQIFPath = GetPath(Old, IniOld, "Export", "QIFPath");
                    setting.ExDepotPath = GetPath(Old, IniOld, "Export", "DepotPath");
                    setting.ExADOAutoPath = GetPath(Old, IniOld, "Export", "ADOAutoPath");
                    setting.ExPathArchiv = GetPath(Old, IniOld, "Export", "ArchivPath");
                    setting.ExOFXPath = GetPath(Old, IniOld, "Export", "OFXPath");
                    setting.ExDATEVPath = GetPath(Old, IniOld, "Export", "DATEVPath");
                    setting.ExXMLPath = GetPath(Old, IniOld, "Export", "XMLPath");
                    setting.ExCSVTrennz = clsINIFile.ReadIniValue(IniOld, "Export", "CSVTrennz");
                    setting.ExCSVFile = clsINIFile.ReadIniValue(IniOld, "Export", "CsvFile");
                    setting.ExMT940File = clsINIFile.ReadIniValue(IniOld, "Export", "MT940File");
                    setting.ExQIFFile = clsINIFile.ReadIniValue(IniOld, "Export", "QifFile");
                    setting.ExDATEVFile = clsINIFile.ReadIniValue(IniOld, "Export", "DatevFile");
                    setting.ExCamtFile = clsINIFile.ReadIniValue(IniOld, "Export", "CamtFile");
                    setting.ExExcelFile = clsINIFile.ReadIniValue(IniOld, "Export", "ExcelFile");
                    setting.ExExcelPath = GetPath(Old, IniOld, "Export", "ExcelPath");

                    // Import
                    setting.ImXMLFile = clsINIFile.ReadIniValue(IniOld, "Import", "XmlFile");
                    setting.ImQIFFile = clsINIFile.ReadIniValue(IniOld, "Import", "QifFile");
                    setting.ImMT940File = clsINIFile.ReadIniValue(IniOld, "Import", "MT940File");
                    setting.ImCSVFile = clsINIFile.ReadIniValue(IniOld, "Import", "CsvFile");
                    setting.ImCAMTFile = clsINIFile.ReadIniValue(IniOld, "Import", "CamtFile");
                    setting.ImXMLCopyPath = clsINIFile.ReadIniValue(IniOld, "Import", "XmlCopyPath");

                    // Sonstiges
                    setting.AutoAbrufArt = clsINIFile.ReadIniValue(IniOld, "Sonstiges", "AutoAbrufArt");
                    setting.AutoAbrufTurnus = clsINIFile.ReadIniValue(IniOld, "Sonstiges", "AutoAbrufTurnus");

                    // Ebics
                    setting.EbicsMT940Pfad = clsINIFile.ReadIniValue(IniOld, "EBICS", "MT940Pfad");
                    setting.EbicsMT940Format = clsINIFile.ReadIniValue(IniOld, "EBICS", "MT940Format");

                    // Text keys from the old ini become the numeric values of eStartGrid as
                    // strings; an unknown key gives an empty string.
                    setting.StartGrid1 = GetStartGrid(clsINIFile.ReadIniValue(IniOld, "StartSeite", "GridDaten1"));
                    setting.StartGrid2 = GetStartGrid(clsINIFile.ReadIniValue(IniOld, "StartSeite", "GridDaten2"));
                    setting.StartKonto1 = MibelixProcs.StringToInt(clsINIFile.ReadIniValue(IniOld, "StartSeite", "GridKonto1"));
                    setting.StartKonto2 = MibelixProcs.StringToInt(clsINIFile.ReadIniValue(IniOld, "StartSeite", "GridKonto2"));


                    // Flags
                    // Homebanking
                    flag.OffAuftrFragen = GetFlag(IniOld, "Homebanking", "OffAuftrFragen", true);
                    flag.ShowAuftragNeu = GetFlag(IniOld, "Homebanking", "ShowAuftragNeu");
                    flag.SaldoAbrufDatum = GetFlag(IniOld, "Homebanking", "ShowSaldoAbrufDatum");
                    flag.CheckCardInserted = GetFlag(IniOld, "Homebanking", "CheckCardInserted", true);

                    flag.DruckBeleg = GetFlag(IniOld, "Homebanking", "BelegDruck", true);
                    flag.DruckBelegLast = GetFlag(IniOld, "Homebanking", "BelegDruckLast", true);
                    flag.BelegSammelDetails = GetFlag(IniOld, "Homebanking", "BelegSammelDetails", true);
                    flag.DruckUmsKatFull = GetFlag(IniOld, "Homebanking", "DruckUmsKatFull");
                    flag.UmsNeuShow = GetFlag(IniOld, "Homebanking", "UmsNeuShow", true);
                    flag.DruckSdoUmsDetails = GetFlag(IniOld, "Homebanking", "DruckSdoUmsDetails", true);
                    flag.UmsNeuRead = GetFlag(IniOld, "Homebanking", "UmsNeuRead");
                    flag.UmsNeuIfExist = GetFlag(IniOld, "Homebanking", "UmsNeuShowIfExist");
                    flag.AuszgAbrufEKP = GetFlag(IniOld, "Homebanking", "AuszugAbrufEKP");
                    flag.AuszgKundenInfos = GetFlag(IniOld, "Homebanking", "AuszugDruckKundenInfos", true);
                    flag.AuszgUseSubDir = GetFlag(IniOld, "Homebanking", "AuszugUseSubDir");
                    flag.AuszugInDB = GetFlag(IniOld, "Homebanking", "AuszugInDB");

                    //Zahlung
                    flag.ZahlAutoComplete = GetFlag(IniOld, "Zahlung", "AutoComplete", true);
                    flag.ZahlSaveEmpf = GetFlag(IniOld, "Zahlung", "SaveEmpf", true);
                    flag.ZahlEmpfBetrag = GetFlag(IniOld, "Zahlung", "EmpfBetrag", true);
                    flag.ZahlShowCtrlWin = GetFlag(IniOld, "Zahlung", "ShowCtrlWin");
                    flag.ZahlUseDefaultKonto = GetFlag(IniOld, "Zahlung", "UseDefaultKonto", true);
                    flag.ZahlNeuStop = GetFlag(IniOld, "Zahlung", "NeuStop");
                    flag.ZahlAutoEPay = GetFlag(IniOld, "Zahlung", "AutoEPay", true);
                    flag.ZahlSaveAllEmpfZahl = GetFlag(IniOld, "Zahlung", "SaveAllEmpfZahlungen");
                    flag.ZahlShowOfflineWin = GetFlag(IniOld, "Zahlung", "ShowOfflineWin", true);
                    flag.ZahlSkontoInVwz = GetFlag(IniOld, "Zahlung", "SkontoInVwz");
                    flag.ZahlShowSendCtlWin = GetFlag(IniOld, "Zahlung", "SendShowCtrlWin");
                    flag.ZahlEmpfVwz = GetFlag(IniOld, "Zahlung", "EmpfVwz", true);

                    //Online
                    flag.OnlShowConnWin = GetFlag(IniOld, "Online", "ShowConnWin", true);
                    flag.SendAskReq = GetFlag(IniOld, "Online", "AskBeforeSend");
                    flag.ShowInsertMedium = GetFlag(IniOld, "Online", "ShowInsertMedium", true);
                    flag.OnlAbrufSofortSnd = GetFlag(IniOld, "Online", "AbrufSofortSenden", true);
                    flag.SendAutoSdo = GetFlag(IniOld, "Online", "AutoSaldo", true);
                    flag.SendAutoUms = GetFlag(IniOld, "Online", "AutoUmsatz", true);
                    flag.SaldoCheck = GetFlag(IniOld, "Online", "SaldoCheck", true);
                    flag.ShowTan = GetFlag(IniOld, "Online", "ShowTan");
                    flag.OnlAbrufMaxTage = GetFlag(IniOld, "Online", "AbrufMaxTage");

                    //Umsätze
                    flag.UmsDruckEndToEndId = GetFlag(IniOld, "Umsaetze", "DruckEndToEndId");
                    // Writes UmsNeuRead again from the Umsaetze section, so this value replaces
                    // the one read from Homebanking earlier.
                    flag.UmsNeuRead = GetFlag(IniOld, "Umsaetze", "NeuReadManual");
                    flag.UmsCheckLas = GetFlag(IniOld, "Umsaetze", "CheckLast", true);
                    flag.UmsShowMT942 = GetFlag(IniOld, "Umsaetze", "ShowMT942", true);
                    flag.UmsShowOffen = GetFlag(IniOld, "Umsaetze", "ShowOffen");
                    flag.UmsPayPalShowAll = GetFlag(IniOld, "Umsaetze", "PayPalShowAll");
                    flag.UmsRegelAssAuto = GetFlag(IniOld, "Umsaetze", "RegelAssAuto", true);
                    flag.UmsBelegRelativ = GetFlag(IniOld, "Umsaetze", "BelegRelativ");
                    flag.UmsDruckSaldo = GetFlag(IniOld, "Umsaetze", "DruckSaldo", true);

                    // Export
                    flag.ExAutoADO = GetFlag(IniOld, "Export", "AutoADO");
                    flag.ExAutoPrgEnd = GetFlag(IniOld, "Export", "AutoExportPrgEnd");
                    flag.ExMT940Warnung = GetFlag(IniOld, "Export", "MT940Warnung", true);

                    // Import
                    flag.ImVariant = GetFlag(IniOld, "Import", "Variant");
                    flag.ImFormat = GetFlag(IniOld, "Import", "Format");
                    flag.ImKonto = GetFlag(IniOld, "Import", "Konto");
                    flag.ImXMLPassThrough = GetFlag(IniOld, "Import", "XmlPassThrough");
                    flag.ImXMLDeleteAfterImport = GetFlag(IniOld, "Import", "XmlDelete");
                    flag.ImXMLCopyAfterImport = GetFlag(IniOld, "Import", "XmlCopy");
                    flag.ImXMLOneSammel = GetFlag(IniOld, "Import", "XmlOneSammel");
                    flag.ImZahlEinzel = GetFlag(IniOld, "Import", "ZahlEinzel");
                    flag.ImZahlSammel = GetFlag(IniOld, "Import", "ZahlSammel");
                    flag.ImZahlSent = GetFlag(IniOld, "Import", "ZahlSent");
                    flag.ImZahlMultiPay = GetFlag(IniOld, "Import", "ZahlMultiPay");
                    flag.ImZahlSaveEmpf = GetFlag(IniOld, "Import", "ZahlSaveEmpf");
                    flag.ImSaveProfile = GetFlag(IniOld, "Import", "SaveProfile");

                    // Anzeige
                    flag.AnzOptExpert = GetFlag(IniOld, "Anzeige", "OptExpert");

                    // Backup
                    flag.BackupAuto = GetFlag(IniOld, "Backup", "Auto", true);
                    flag.BackupWarn = GetFlag(IniOld, "Backup", "Warnung", true);
                    flag.BackupAutoAsk = GetFlag(IniOld, "Backup", "AutoAsk", true);

                    //Sammel
                    flag.SammelEinzelbuchung = GetFlag(IniOld, "Sammel", "Einzelbuchung");
                    flag.SammelCheckDoppel = GetFlag(IniOld, "Sammel", "CheckDoppel", true);

                    // AutoAbruf
                    flag.AutoAbrufShow = GetFlag(IniOld, "AutoAbruf", "ShowForm");
                    flag.AutoAbrufFirstShown = GetFlag(IniOld, "AutoAbruf", "FirstShown");
                    flag.AutoAbrufAskSend = GetFlag(IniOld, "AutoAbruf", "AskSend");

                    // EBICS
                    flag.EbicsAbrufZugang = GetFlag(IniOld, "EBICS", "AbrufZugang");
                    flag.EbicsMT940Save = GetFlag(IniOld, "EBICS", "MT940Save");
                    flag.EbicsMT940Replace = GetFlag(IniOld, "EBICS", "MT940ReplaceFields");
                    flag.EbicsVmk = GetFlag(IniOld, "EBICS", "Vmk");
                    flag.EbicsUmlauteErsetzen = GetFlag(IniOld, "EBICS", "UmlauteErsetzen");

                    // Menu
                    flag.MenuMinimized = GetFlag(IniOld, "Menu", "Minimized");


                    // The dock layout is converted last, on the same serializer, so the single
                    // Write below saves both settings and layout.
                    ConvertStartseite(IniOld, ser);

                    Out("   Schreibe neue Einstellungen");
                    ser.Write();
                }

            }
            catch (Exception e)
            {
                Out("Fehler bei Konvertierung der Ini-Datei:");
                Out(e.ToString());
            }
        }

        /// <summary>
        /// Maps the old grid names to eStartGrid numbers as text, for example "Ums" becomes the
        /// number of eStartGrid.Ums; any other key gives "".
        /// </summary>
        private string GetStartGrid(string key)
        {
            switch (key)
            {
                case "Aufträge":
                    return ((int)eStartGrid.Auftr).ToString();
                case "Lastschrift":
                    return ((int)eStartGrid.Last).ToString();
                case "UmsNeu":
                    return ((int)eStartGrid.UmsNeu).ToString();
                case "UmsVor":
                    return ((int)eStartGrid.UmsVor).ToString();
                case "Ums":
                    return ((int)eStartGrid.Ums).ToString();
                case "UmsMonate":
                    return ((int)eStartGrid.UmsMon).ToString();
                default:
                    return "";
            }
        }


        /// <summary>
        /// Copies the docked panels' layout of the start page from the old ini into the
        /// "Uebersicht" dock bars of the new settings. Each dock bar is matched by key and filled
        /// by DockElement; keys that are absent are skipped there.
        /// </summary>
        private void ConvertStartseite(string IniOld, MibelixSerializer ser)
        {
            try
            {
                Out("   Startseite konvertieren");
                List<DockBar> dockbars = ser.DockBars("Uebersicht");
                // When the template holds no such layout, nothing is converted and the settings
                // are still written by the caller.
                if (dockbars == null)
                {
                    Log.DoLog("  Dockbars = null");
                    return;
                }

                DockElement(DockByKey(dockbars, "Konten"), "Start5Konten", IniOld);
                DockElement(DockByKey(dockbars, "Grafik"), "Start5Auswertung", IniOld);
                DockElement(DockByKey(dockbars, "Zahlung"), "Start5Zahl", IniOld);
                DockElement(DockByKey(dockbars, "Daten1"), "Start5Grid", IniOld);
                DockElement(DockByKey(dockbars, "Daten2"), "Start5Grid2", IniOld);
                DockElement(DockByKey(dockbars, "Hinweise"), "Start5Hinweise", IniOld);

                Out("   Startseite konvertiert");

            }
            catch (Exception e)
            {
                Out("Fehler bei Konvertierung der Ini-Datei:");
                Out(e.ToString());
            }
        }

        /// <summary>
        /// die passende Dockbar aus der Liste zurückgeben
        /// </summary>
        /// <param name="dbs"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public DockBar DockByKey(List<DockBar> dbs, string key)
        {
            // Returns the first bar with an exactly matching key, or null, which DockElement
            // ignores.
            DockBar db = dbs.Where(it => it.Key == key).FirstOrDefault();
            return db;
        }


        /// <summary>
        /// liest eine Sektion einer .ini-Datei aus
        /// </summary>
        /// <param name="iniFile">die Datei</param>
        /// <param name="section">Name der Sektion</param>
        /// <param name="key">Name des schlüssels</param>
        /// <param name="standard">Standardwert, falls nicht gefunden: false</param>
        /// <returns></returns>
        private bool GetFlag(string iniFile, string section, string key, bool standard = false)
        {
            // An absent key or any text other than "1" or "0", such as "true", falls through to
            // the default.
            string res = clsINIFile.ReadIniValue(iniFile, section, key);
            if (res == "1")
            {
                return true;
            }
            else if (res == "0")
            {
                return false;
            }

            return standard;
        }


        /// <summary>
        /// liest einen möglichen relativen Pfad in die richtige Richtung aus
        /// </summary>
        /// <param name="old">alte BanCo-Info</param>
        /// <param name="iniFile"></param>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private string GetPath(BanCoTyp old, string iniFile, string section, string key)
        {
            // Returns "" for an absent entry and rooted paths unchanged. A relative path is
            // re-based onto the new root only if it names an existing folder under the old root;
            // otherwise it is returned as read.
            string path = clsINIFile.ReadIniValue(iniFile, section, key);
            if (string.IsNullOrEmpty(path))
            {
                return "";
            }
            else if (Path.IsPathRooted(path))
            {
                return path;
            }

            // erstmal das alte Rootverzeichnis
            // dann prüfen, ob die neuen Pfade im alten Root gültig sind
            // dann neuen Root für relativen Pfad setzen

            // prüfen, ob vom CurUser aus ebenfalls gültig ist.
            string pfad = MibelixOption.GetFullPath(old.RootPath, path);
            if (Directory.Exists(pfad))
            {
                path = MibelixOption.GetRelativePath(pfad, BanCo8.RootPath);
                // wenn wir transformieren, wie z.B. aus C:\Daten\BanCo8\Daten in ..\Daten,
                // dann wird aus ..\Daten ..\..\BanCo8\Daten, was auch nicht richtig ist.
                if (string.IsNullOrWhiteSpace(path) || path.StartsWith(@"\"))
                {
                    return BanCo8.CurUser;
                }
                else return path;
            }
            else
            {
                return path;
            }
        }


        /// <summary>
        /// lies die Dockbar aus dem Object dock aus INI-File
        /// </summary>
        /// <param name="dock"></param>
        /// <param name="key"></param>
        /// <param name="iniFile"></param>
        private void DockElement(DockBar dock, string key, string iniFile)
        {
            // Reads a value of the form pos:align:state:height from the DockBar section and
            // applies each part on its own, only when it lies in the accepted range. For example
            // "3:2:1:600" gives Align 1, State eNorm and Height 20, and sets Pos to 3 only if 3
            // lies strictly between ePos.xUeber and ePos.xPers.
            if (dock != null)
            {
                string res = clsINIFile.ReadIniValue(iniFile, "DockBar", key);
                if (!string.IsNullOrEmpty(res))
                {
                    string[] par = res.Split(new char[] { ':' });
                    // Fewer than four parts leaves the bar unchanged.
                    if (par.Length > 3)
                    {
                        int pos = MibelixProcs.StringToInt(par[0]);
                        if (pos > (int)ePos.xUeber && pos < (int)ePos.xPers)
                        {
                            dock.Pos = pos;
                        }

                        // The old alignment counts from 1 and the new one from 0, hence the
                        // subtraction; a result outside 0 to below eAlign.eBot is ignored.
                        int align = MibelixProcs.StringToInt(par[1]) - 1;
                        if (align >= 0 && align < (int)eAlign.eBot)
                        {
                            dock.Align = align;
                        }

                        int state = MibelixProcs.StringToInt(par[2]);
                        if (state >= 0 && state < (int)eState.eMin)
                        {
                            // Old state 0 maps to eFuelle, 1 to eNorm and every other accepted
                            // value, below eMin, to eMax.
                            if (state == 0) dock.State = (int)eState.eFuelle;
                            else if (state == 1) dock.State = (int)eState.eNorm;
                            else dock.State = (int)eState.eMax;
                        }

                        int heig = MibelixProcs.StringToInt(par[3]);
                        // Heights of 300 or less are ignored; larger ones are divided by 30 with
                        // integer division, so 600 becomes 20 and 310 becomes 10.
                        if (heig > 300)
                        {
                            dock.Height = heig / 30;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Catches exceptions that escape UI event handlers, such as a failed image load in the
        /// constructor, and shows the full text instead of ending the program.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string meldung = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();

            MessageBox.Show(meldung, "Fehler - Convert", MessageBoxButton.OK, MessageBoxImage.Error);

            e.Handled = true; // verhindert Programmabsturz
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Asks for the old USB installation folder and fills banco from it. The version is read
        /// from Daten\BanCoAll.ini; the method returns false on cancel, a missing folder, a missing
        /// ini or a version text of four characters or fewer.
        /// </summary>
        private bool GetPathUSB(ref BanCoTyp banco)
        {
            Log.DoLog("GetPathUSB: Start");
            FolderBrowserDialog dlg1 = new FolderBrowserDialog();

            dlg1.Description =
                "Bitte wählen Sie den Pfad der alten USB-Version, aus der die Daten übernommen werden sollen";

            if (dlg1.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                Log.DoLog("GetPathUSB: Cancel");
                return false;
            }
            else
            {
                banco.RootPath = dlg1.SelectedPath;
                Log.DoLog("GetPathUSB: RootPath =" + banco.RootPath);
                // Adding the backslash keeps later concatenations such as "Daten\" correct.
                if (!banco.RootPath.EndsWith(@"\")) banco.RootPath += @"\";
                if (Directory.Exists(banco.RootPath))
                {
                    banco.FixDaten = banco.RootPath + @"Daten\";
                    // The settings lookup needs Version, which is still 0 here, so it uses the
                    // root-folder paths.ini of old versions and folder names ending in 0 as
                    // fallbacks.
                    GetSettings(ref banco);

                    if (File.Exists(banco.FixDaten + @"BanCoAll.ini"))
                    {
                        Log.DoLog("GetPathUSB: BanCoAll.ini existiert");
                        string version = clsINIFile.ReadIniValue(banco.FixDaten + @"BanCoAll.ini", "Update", "Version");
                        Log.DoLog("GetPathUSB: version=" + version);

                        // Only the first character is parsed, for example "7.0.12" gives 7; a
                        // non-digit first character makes int.Parse throw, which cmdStart_Click
                        // reports.
                        if (version.Length > 4)
                        {
                            banco.Version = int.Parse(version.Substring(0, 1));
                            if (banco.Version < 2) banco.Version = 7; // BanCoAll aus Version 7 habe ich versehentlich im USB überschrieben

                            // The user database and license names are built the same way as in
                            // GetBanCoPaths, now that the version is known.
                            if (banco.Version < 7) banco.UserDat = banco.CurUser + "UserDat" + banco.Version.ToString() + ".dat";
                            else banco.UserDat = banco.CurUser + "UserDat" + banco.Version.ToString() + ".udb";
                            Log.DoLog("GetPathUSB: UserDat=" + banco.UserDat);

                            banco.LizFile = banco.AllUser + "BanCo" + banco.Version.ToString() + ".dat";

                            return true;
                        }
                        else
                        {
                            MessageBox.Show("Im gewählten Verzeichnis konnte keine gültige USB-Version gefunden werden");
                            return false;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Im gewählten Verzeichnis konnte keine gültige USB-Version gefunden werden");
                        return false;
                    }
                }
                else
                {
                    MessageBox.Show("Das gewählte Verzeichnis existiert nicht");
                    return false;
                }
            }
        }

        /// <summary>
        /// Copies every file matching the wildcard from one folder to another, top level only,
        /// overwriting existing files. Errors stop the remaining copies of this call and are shown
        /// and logged, but not passed on to DoConvert.
        /// </summary>
        private void CopyFiles(string fromDir, string toDir, string wildcard)
        {
            try
            {
                string[] srcFiles = Directory.GetFiles(fromDir, wildcard);
                foreach (string file in srcFiles)
                {
                    string fileName = Path.GetFileName(file);
                    // File names come from GetFiles, so each target keeps the source's name in
                    // toDir.
                    File.Copy(Path.Combine(fromDir, fileName), Path.Combine(toDir, fileName), true);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "CopyFiles");
                Out("Fehler: " + e.ToString());
            }
        }



    }
}
