using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using System.IO;
using System.Xml.Serialization;


using System.IO.Compression;
using System.Text;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Serialize
{
    //===========================================================================================================================
    ///<summary>
    ///Speichern der Dockbars im XML-Format
    ///</summary>
    public class MibelixSerializer
    {
        #region ---------- SerializerVariables ----------
        //---Variablen---
        eSerializeModus Modus;                  //Aktueller Modus
        /// <summary>
        /// Version stamp written into CurrentUser.Version.Nummer; a loaded file with any other
        /// number runs SerializerUpdate.UpdateSerializer once, then gets this value.
        /// </summary>
        public const int VERSION_NR = 800;      // aktuelle Versionsnummer der Serialisierung

        private string mCurUserFile = "";       // Datei-Name des aktuellen Users
        private string mAllUsersFile = "";      // Datei-Name des Gesamt-Layouts
        private string mColorsFile = "";        // Datei-Name des aktuellen Colors
        private string mColorsDirectory = "";
        private string mLayoutDirectory = "";
        private string mFixDataFile = "";       //Datei-Name der FixData.dat
        private CurrentUser mibelixCurUser = new CurrentUser();     //Aktueller User
        private AllUsers mibelixAllUsers = new AllUsers();          //Gesamt-Layout
        private MibelixColors mibelixColors = new MibelixColors();          //Farblayout des Users
        #endregion

        #region ---------- Constructors ----------------------
        /// <summary>
        /// Options.CTORMibelixSerializer
        /// </summary>
        public MibelixSerializer()
        {
        }

        //---Options()---
        ///<summary>
        ///CTOR wird zur Verwaltung der allUsers-Daten aufgerufen. Die Dateien werden aus den Programmpfad-Startparametern übergeben.
        ///</summary>
        public MibelixSerializer(string sAllUsersFile, string sFixDatallUsersFile)
        {
            // Template that ReadCurrentUser and ReadAllUsers copy over a damaged file, and the
            // source of default dock bars; empty means no defaults are looked up.
            mFixDataFile = sFixDatallUsersFile;
            mAllUsersFile = sAllUsersFile;

            // Write() uses the mode to choose the files; in AllUsers mode only the shared file is
            // saved.
            Modus = eSerializeModus.AllUsers;
            mibelixAllUsers = new AllUsers();
            // Reading also pulls card-reader settings in from the INI file when the shared file
            // has no reader set.
            ReadAllUsers();

        }

        //---Options(sOptFile)---
        ///<summary>
        ///CTOR wird zur Verwaltung der CurrentUser-Daten aufgerufen. Die Datei wird aus den Programmpfad-Startparametern übergeben.
        ///</summary>
        ///<param name="sOptFile">Name der Datei</param>
        public MibelixSerializer(string sOptFile)
        {
            mCurUserFile = sOptFile;
            Modus = eSerializeModus.CurUser;
            mibelixCurUser = new CurrentUser();
            ReadCurrentUser();
            // Runs after the read so that the version stamp comes from the file just loaded, not
            // from the blank CurrentUser.
            CheckVersion();
        }

        //---Options(sOptFile, eDockBarMod)---
        ///<summary>
        ///CTOR wird bei Laden der Dockbars aufgerufen. Mit dem aktuell eingetragenen Modus wird bestimmt ob die Hauptdockbar, bzw. der Layout gelesen werden soll.
        ///</summary>
        ///<param name="sOptFile">Name der Datei</param>
        ///<param name="eMod">eSerializeModus</param>
        public MibelixSerializer(string sOptFile, eSerializeModus eMod)  // Load/Save
        {
            Modus = eMod;

            // Only the file for the chosen mode is loaded; the other settings object stays at its
            // defaults.
            if (Modus == eSerializeModus.CurUser) //Nutzerspezifische Dokbars
            {
                mCurUserFile = sOptFile;
                mibelixCurUser = new CurrentUser();
                ReadCurrentUser();
            }
            else   //--- Wenn nicht, Hauptdockbar und gesamt-Layout einlesen
            {
                mAllUsersFile = sOptFile;
                mibelixAllUsers = new AllUsers();
                ReadAllUsers();
            }
            // CheckVersion tests only the CurrentUser version, so in AllUsers mode the blank
            // CurrentUser (not a file) decides whether the updater runs.
            CheckVersion();

        }
 
        //---ConvertAllUsers(sAllUsersFile)
        /// <summary>
        /// bisheriges Layout mit dem ererbten konvertieren (z.B von SSC7 bzw. 0.7.90 in SSC8 bzw 0.8.00)
        /// </summary>
        /// <param name="sAllUsersFile"></param>
        public void ConvertAllUsers(string sAllUsersFile)
        {
            mAllUsersFile = sAllUsersFile;
            ReadAllUsers();
            // Called again even though ReadAllUsers already ran it, so the INI values are also
            // applied when the file is missing and nothing was read.
            CheckBanCoAllini();
            // False leaves the INI untouched, so the values just taken from it are not written
            // straight back.
            WriteAllUsers(false);
        }

        //---LoginUser---
        ///<summary>
        ///Einloggen eines Users mit dessen Layout.
        ///</summary>
        ///<param name="sOptFile">Datei des Users</param>
        ///<param name="sLayoutDirectory">Verzeichnis, in dem die Color-Datei liegt</param>
        ///<param name="UserLayoutPath">pfad UserLayout</param>
        public void LoginUser(string sOptFile,string sLayoutDirectory, string UserLayoutPath)
        {
            mCurUserFile = sOptFile;
            Modus = eSerializeModus.CurUser;
            mibelixCurUser = new CurrentUser();
            ReadCurrentUser();
            // The layout name from the user file picks the folder: the user's own theme comes from
            // UserLayoutPath, the shared themes from sLayoutDirectory.
            if (mibelixCurUser.Option.Setting.Layout == "EigenesLayout")
            {
                mColorsDirectory = UserLayoutPath;
            }
            else
            {
                mColorsDirectory = sLayoutDirectory;
                // Only set in this branch; SetLayout uses it later, so after logging in with the
                // own layout it keeps its earlier value.
                mLayoutDirectory = sLayoutDirectory;
            }
            // Plain string concatenation, so the directory must already end with a separator, e.g.
            // "C:\L\" + "Blau" + ".ac8".
            mColorsFile = mColorsDirectory + mibelixCurUser.Option.Setting.Layout + ".ac8";
            ReadColors();
            CheckVersion();
        }

        //---LoginUser---
        ///<summary>
        ///Einloggen eines Users mit dessen Layout (überladen, EigenesLayout nicht zulässig)
        ///</summary>
        ///<param name="sOptFile">Datei des Users</param>
        ///<param name="sLayoutDirectory">Verzeichnis, in dem die Color-Datei liegt</param>
        public void LoginUser(string sOptFile, string sLayoutDirectory)
        {
            mCurUserFile = sOptFile;
            Modus = eSerializeModus.CurUser;
            mibelixCurUser = new CurrentUser();
            ReadCurrentUser();
            mColorsDirectory = sLayoutDirectory;
            // sLayoutDirectory must end with a separator; mLayoutDirectory is not set here.
            mColorsFile = mColorsDirectory + mibelixCurUser.Option.Setting.Layout + ".ac8";
            ReadColors();
            CheckVersion();
        }
        
        //---SetLayout---
        ///<summary>
        ///Setzt das in den Option angegebene Layout
        ///</summary>
        ///<param name="layout"></param>
        public void SetLayout(string layout)
        {
            if (layout== "EigenesLayout")
            {
                // The own theme lives beside the user's option file, e.g. "C:\U\opt.xml" gives
                // "C:\U\EigenesLayout.ac8".
                mColorsDirectory = Path.GetDirectoryName(mCurUserFile);
                mColorsFile = mColorsDirectory + @"\EigenesLayout.ac8";
            }
            else
            {
                // The name is stored in the user settings only for shared themes; choosing the own
                // layout leaves Setting.Layout unchanged.
                mibelixCurUser.Option.Setting.Layout = layout;
                // Unlike LoginUser, this adds a backslash, so mLayoutDirectory must not already
                // end with one.
                mColorsFile = mLayoutDirectory + "\\" + mibelixCurUser.Option.Setting.Layout + ".ac8";
            }
            
            ReadColors();
            
        }
        #endregion

        

        #region ----------- Public Properties ---------------------
        // ----Properties----
        //---FixdataFile---
        /// <summary>
        ///Datei für die Standardwerte (FixData.dat) 
        ///</summary>
        public string FixData
        {
            get
            {
                return mFixDataFile;
            }
            set
            {
                mFixDataFile = value;
            }
        }

        #endregion

        #region ----------- Reader & Writer -----------------------

        #region ----------- Reader   --------------------------
        //---ReadCurrentUser---
        ///<summary>
        ///Lesen der Nutzereinstellungen ein (ab SSC7)
        ///</summary>
        void ReadCurrentUser()
        {
            // An empty name means no user file is set, so the blank CurrentUser from construction
            // stays in use.
            if (mCurUserFile == "")
                return;

            // Es soll die aktuelle Datei eingelesen werden...
            if (!File.Exists(mCurUserFile)){ 
            } else  // ... wenn sie existiert.
            {
                StreamReader r = new StreamReader(mCurUserFile, Encoding.UTF8);
                try
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(CurrentUser));                    
                    mibelixCurUser = (CurrentUser)xmlSerializer.Deserialize(r);
                    r.Close();
                }catch
                {
                    r.Close();
                    System.Windows.MessageBox.Show("Die Optionendatei '" + mCurUserFile + "' ist beschädigt.\r\n\r\nDie Datei wird umbenannt. Dadurch gehen keine wichtigen Daten verloren.", "MIBELIX-BanCo 8");
                    // Any earlier ".defekt" copy is removed first because File.Move fails if the
                    // target already exists.
                    File.Delete(mCurUserFile + ".defekt"); // 8.8.00 - jetzt definitiv löschen
                    File.Move(mCurUserFile, mCurUserFile + ".defekt");
                    // The template replaces the damaged file; if the template is itself damaged or
                    // missing, the exception leaves this method.
                    File.Copy(mFixDataFile, mCurUserFile);
                    r = new StreamReader(mCurUserFile, Encoding.UTF8);
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(CurrentUser));
                    mibelixCurUser = (CurrentUser)xmlSerializer.Deserialize(r);
                    r.Close();
                }

            }
        }



        //---ReadAllUsers---
        ///<summary>
        ///Lesen Gesamt-Layout ein (Für alle Nutzer gleich) Ab SSC7
        ///</summary>
        void ReadAllUsers()
        {
            // Same rule as for the user file: no name means defaults, a missing file is left until
            // the next write.
            if (mAllUsersFile == "")
                return;

            if (!File.Exists(mAllUsersFile))
            {
            }
            else  // ... wenn sie existiert.
            {
                StreamReader r = new StreamReader(mAllUsersFile,Encoding.UTF8);

                try
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(AllUsers));
                    mibelixAllUsers = (AllUsers)xmlSerializer.Deserialize(r);
                    r.Close();
                    // Inside the try, so an exception thrown from here also counts as a damaged
                    // file.
                    CheckBanCoAllini(); 
                }catch
                {
                    r.Close();
                    // The file is renamed to "<name>.defekt" and replaced by the FixData template,
                    // the same recovery as for the user file.
                    System.Windows.MessageBox.Show("Die Optionendatei '" + mAllUsersFile + "' ist beschädigt.\r\nDie Datei wird umbenannt.", "MIBELIX-BanCo 8");
                    File.Delete(mAllUsersFile + ".defekt"); //8.8.00 jetzt löschen
                    File.Move(mAllUsersFile, mAllUsersFile + ".defekt");
                    File.Copy(mFixDataFile, mAllUsersFile);
                    r = new StreamReader(mAllUsersFile, Encoding.UTF8);
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(AllUsers));
                    mibelixAllUsers = (AllUsers)xmlSerializer.Deserialize(r);
                    r.Close();
                    CheckBanCoAllini(); 
                }
            }
        }
        
        //---ReadColors---
        ///<summary>
        ///Lesen des Farblayouts ein.
        ///</summary>
        void ReadColors()
        {
            try
            {
                if (mColorsFile == "")
                    return;

                // A missing theme falls back to MIBELIX-BanCo8.ac8 in the same folder; if that is
                // missing too, the current colours are kept.
                if (!File.Exists(mColorsFile))
                {
                    // Unlike the first path, a backslash is inserted here, so a folder given with
                    // a trailing separator gets a doubled one.
                    mColorsFile = mColorsDirectory + @"\MIBELIX-BanCo8.ac8";
                    if(!File.Exists(mColorsFile)) //neu: gehe wieder auf Standard und wenn's nicht da ist, aussteigen
                        return;      
                }
                StreamReader r = new StreamReader(mColorsFile, Encoding.UTF8);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(MibelixColors));
                mibelixColors = (MibelixColors)xmlSerializer.Deserialize(r);
                r.Close();
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Das Layout '" + mibelixCurUser.Option.Setting.Layout + "' kann nicht geladen werden\n" + e.Message, "ReadColors");
            }
        }
        #endregion

        #region ------ Reader/Writer -------------------------
        //---CheckVersion ---
        void CheckVersion() //überprüft, ob Veränderungen im srg Versionsnr 800
        {
            if (! (mibelixCurUser.Version.Nummer == VERSION_NR))
            {
                // The updater may change all three objects; it runs before the stamp is set, so a
                // failure leaves the old number in place and it is tried again next time.
                SerializerUpdate.UpdateSerializer(ref mibelixAllUsers, ref mibelixCurUser, ref mibelixColors);
                mibelixCurUser.Version.Nummer = VERSION_NR;
            }
        }

        #endregion

        #region ----------- Writer   --------------------------

        //---Write---
        ///<summary>
        ///Schreiben der Daten. Modusabhängig sowohl in AllUsers als auch in CurrentUser
        ///</summary>
        public void Write()
        {
            if (Modus == eSerializeModus.AllUsers)
                WriteAllUsers();
            else
            {
                WriteCurrentUser();
                // In user mode the shared file is written too, but only if a shared file name was
                // ever set.
                if (!String.IsNullOrEmpty(mAllUsersFile))
                    WriteAllUsers();
            }
        }

        //---WriteColors---
        ///<summary>
        ///Schreiben des Farblayouts
        ///</summary>
        public void WriteColors(String LayoutPath)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(MibelixColors));
            // The file name comes from the user's current layout name, so LayoutPath must end with
            // a separator.
            mColorsFile = LayoutPath + mibelixCurUser.Option.Setting.Layout + ".ac8";
            var w = new StreamWriter(mColorsFile, false, Encoding.UTF8);

            using (w)
            {
                
                    xmlSerializer.Serialize(w, mibelixColors);
                
            }
        }

        //---SaveCurrentUser---
        ///<summary>
        ///Schreiben der Nutzereinstellungen
        ///</summary>
        void WriteCurrentUser()
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(CurrentUser));
            TextWriter w;

            // The file is opened, and so truncated, before the null check, so a null CurUser
            // leaves an empty file behind.
            w = new StreamWriter(mCurUserFile, false,Encoding.UTF8);
            
            using (w)
            {
                 if (mibelixCurUser == null)
                {
                    System.Windows.MessageBox.Show("Ein Fehler ist aufgetreten", "Fehler beim Schreiben der Einstellungsdatei: Einstellungen sind leer");
                    return;
                }
                else  xmlSerializer.Serialize(w, mibelixCurUser);
            }
        }


        //---SaveAllUsers---
        ///<summary>
        ///Schreiben des gesamt-Layouts
        ///</summary>
        void WriteAllUsers(bool bAllIni=true)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(AllUsers));
            var w = new StreamWriter(mAllUsersFile, false, Encoding.UTF8);
            using (w)
            {           
                xmlSerializer.Serialize(w, mibelixAllUsers);
            }
            // The INI is refreshed after every shared save unless the caller passes false, as
            // ConvertAllUsers does.
            if(bAllIni) WriteBanCoAllini(); 
        }


        #endregion

        #region spezielle ProcI - Funktionen (BanCo.ini)
        /// <summary>
        /// Copies the card-reader settings from the shared file into the CT-StandardReader INI
        /// section; only runs when a driver or reader is set.
        /// </summary>
        void WriteBanCoAllini()
        {
            if (!String.IsNullOrEmpty(mibelixAllUsers.Reader.StandardReader.Driver) || !String.IsNullOrEmpty(mibelixAllUsers.Reader.StandardReader.Reader))
            {
                MibelixOption.WriteIni("CT-StandardReader", "Driver", mibelixAllUsers.Reader.StandardReader.Driver,true);
                // Port is always written as 1, and CheckBanCoAllini also sets it back to 1.
                MibelixOption.WriteIni("CT-StandardReader", "Port", "1",true);
                // Secure PIN is used when either the reader is set to it or the current user
                // turned on the PIN pad, so it depends on which user is loaded.
                bool SPEuse = mibelixAllUsers.Reader.StandardReader.UseSPE || CurUser.Option.Flag.UsePinPad;   // 8.8.00 CurUser.Option.Flag.UsePinPad; dazu
                MibelixOption.WriteIni("CT-StandardReader", "UseSecurePIN", SPEuse ? "1" : "0",true);

                MibelixOption.WriteIni("CT-StandardReader", "HasSecurePIN", mibelixAllUsers.Reader.StandardReader.SPE ? "1" : "0",true);
                // Both INI keys come from the same SPE value.
                MibelixOption.WriteIni("CT-StandardReader", "HasPCSCSecurePIN", mibelixAllUsers.Reader.StandardReader.SPE ? "1" : "0",true);
                
                MibelixOption.WriteIni("CT-StandardReader", "usePCSC", mibelixAllUsers.Reader.StandardReader.UsePCSC ? "1" : "0", true);

                MibelixOption.WriteIni("CT-StandardReader", "Cardreader", mibelixAllUsers.Reader.StandardReader.Reader,true);
                // The reader name is written under both keys.
                MibelixOption.WriteIni("CT-StandardReader", "usePCSCReader", mibelixAllUsers.Reader.StandardReader.Reader, true);
                
                MibelixOption.WriteIni("CT-StandardReader", "Timeout1", mibelixAllUsers.Reader.StandardReader.Timeout1.ToString(),true);
                MibelixOption.WriteIni("CT-StandardReader", "Timeout2", mibelixAllUsers.Reader.StandardReader.Timeout2.ToString(), true);
                
                bool bIsSecoder = mibelixAllUsers.Reader.StandardReader.IsSecoder; // 8.8.00 neu
                MibelixOption.WriteIni("CT-StandardReader", "IsSecoder", bIsSecoder ? "1" : "0", true);                                           
                MibelixOption.WriteIni("CT-StandardReader", "Manufacturer", mibelixAllUsers.Reader.StandardReader.Manufacturer, true);

                // Flag wird früh eingelesen, daher:
                bool b = mibelixAllUsers.Setting.ChipcardLog;
                MibelixOption.WriteIni("CT-StandardReader", "LogActive", b ? "1" : "0", true);
            }
        }
        /// <summary>
        /// Moves reader settings from the INI into the shared file, but only while the shared file
        /// has no reader name and the INI has a driver.
        /// </summary>
        void CheckBanCoAllini()
        {
            try
            {
                string s = mibelixAllUsers.Reader.StandardReader.Reader;
                string sMigriert = MibelixOption.ReadIni("CT-StandardReader", "Driver",true);
                // Once a reader name is set, the INI is no longer read here; from then on the XML
                // file leads and WriteBanCoAllini keeps the INI in step.
                if (String.IsNullOrEmpty(s) && !String.IsNullOrEmpty(sMigriert))
                {
                    mibelixAllUsers.Reader.StandardReader.Driver = MibelixOption.ReadIni("CT-StandardReader", "Driver",true);
                    mibelixAllUsers.Reader.StandardReader.Port = 1;
                    mibelixAllUsers.Reader.StandardReader.SPE = MibelixOption.ReadIni("CT-StandardReader", "HasSecurePIN",true) == "1";
                    mibelixAllUsers.Reader.StandardReader.PCSCSPE = mibelixAllUsers.Reader.StandardReader.SPE;
                    mibelixAllUsers.Reader.StandardReader.UseSPE = MibelixOption.ReadIni("CT-StandardReader", "UseSecurePIN",true) == "1";
                    mibelixAllUsers.Reader.StandardReader.UsePCSC = MibelixOption.ReadIni("CT-StandardReader", "usePCSC",true) == "1";
                    mibelixAllUsers.Reader.StandardReader.Reader = MibelixOption.ReadIni("CT-StandardReader", "Cardreader",true);
                    int i = 0;
                    // A missing or non-numeric timeout becomes 0, because TryParse sets i to 0
                    // when it fails.
                    Int32.TryParse(MibelixOption.ReadIni("CT-StandardReader", "Timeout1", true),out i);
                    mibelixAllUsers.Reader.StandardReader.Timeout1 = i;
                    Int32.TryParse(MibelixOption.ReadIni("CT-StandardReader", "Timeout2", true), out i);
                    mibelixAllUsers.Reader.StandardReader.Timeout2 = i;
                    mibelixAllUsers.Reader.StandardReader.Manufacturer = MibelixOption.ReadIni("CT-StandardReader", "Manufacturer",true);
                }
                // Always set to true on every check, whatever the file holds.
                mibelixAllUsers.Reader.UseDDV = true; // wird nicht mehr benutzt - deshalb hier anmachen bis zur endgültigen Löschung
            }
            catch
            {

            }
        }
        #endregion

        #region ------------- Getter -----------------
        
        /// <summary>
        /// Zugriff auf das Gesamt-Layout 
        /// </summary>
        public AllUsers AllUsers
        {
            get
            {
                return mibelixAllUsers;
            }
            set
            {
                mibelixAllUsers = value;
            }
        }

        /// <summary>
        /// Zugriff auf den aktuellenNutzer
        /// </summary>
        public CurrentUser CurUser
        {
            get
            {
                return mibelixCurUser;
            }
            set
            {
                mibelixCurUser  = value;
            }
        }
        /// <summary>
        /// Zugriff auf das Farblayout
        /// </summary>
        public MibelixColors Colors
        {
            get
            {
                return mibelixColors;
            }
            set
            {
                mibelixColors = value;
            }           
        }

        
       

        //---GetDockBar---
        ///<summary>
        ///Holt sich aus CurrentUser oder der FixData die entsprechende DockBar. Wenn modusbedingt sollen die Standard-DockBars geholt werden.
        ///In diesen Fällen werden die Bars vom Formfenster geholt.
        ///</summary>
        ///<param name="sDockBarPage">Dockpage</param>
        ///<param name="sDockBar">Dockbarname</param>
        ///<returns>Ein DockBar Objekt</returns>
        public DockBar DockBar(string sDockBarPage, string sDockBar)
        {
            // Search order: the user's own settings first, then the FixData template.
            DockBar dockBar = mibelixCurUser.DockBar(sDockBarPage, sDockBar);



            if (dockBar == null)
            {
                CurrentUser mibelixCurUserDefault = new CurrentUser();

                try
                {
                    // With no template there is no default, so the caller gets null.
                    if (mFixDataFile  == "")
                        return null;

                    if (!File.Exists(mFixDataFile))
                    {
                        return null;
                    }

                    // The template is read again on every miss; it is not cached.
                    StreamReader r = new StreamReader(mFixDataFile, Encoding.UTF8);
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(CurrentUser));
                    mibelixCurUserDefault = (CurrentUser)xmlSerializer.Deserialize(r);
                    r.Close();
                }
                catch (Exception e)
                {
                    // Unlike the read methods, a bad template file is thrown to the caller here.
                    throw new Exception("GetDockBar:" + "\n" + e.ToString(), e);
                }

                DockBar dockBarDefault = null;

                DockPage dockPageDefault = mibelixCurUserDefault.GetDockPage(sDockBarPage);
                if (dockPageDefault != null)
                {
                    // When the template has the bar, its whole page is added to the user's
                    // settings (the bar alone where the user has the page) so the next call finds
                    // it there and the next save keeps it.
                    dockBarDefault = dockPageDefault.GetDockBar(sDockBarPage, sDockBar);
                    if (dockBarDefault != null)
                    {
                        DockPage dockPage = mibelixCurUser.GetDockPage(sDockBarPage);
                        if (dockPage != null)
                            dockPage.PageDockBars.Add(dockBarDefault);
                        else
                            mibelixCurUser.DockBars.Add(dockPageDefault);
                    }
                    
                }
                return dockBarDefault;
            }
            else
                return dockBar;
        }

        
        
        
        
        //---GetDockBars---
        ///<summary>
        ///Ermittelt die Menis einer Page aus der Option. Sind diese nicht vorhanden, wird sowohl bei Standard- als auch bei Benutzerschema die 
        ///Datei FixData verwendet. 
        ///</summary>
        ///<param name="sDockBarPage">Dockpage</param>
        ///<returns>Liste von Dockbars</returns>
        public System.Collections.Generic.List<DockBar> DockBars(string sDockBarPage)
        {

            System.Collections.Generic.List<DockBar> pageDockBars = new System.Collections.Generic.List<DockBar>();
            try
            {
                pageDockBars = mibelixCurUser.PageDockBars(sDockBarPage);
            }
            catch { }

            if (pageDockBars == null)
                pageDockBars = new System.Collections.Generic.List<DockBar>();

            // Any list with at least one entry is taken as it is; only an empty or missing list
            // falls back to the template.
            if (pageDockBars.Count < 1) // kann auch ein leeres markiert sein - dann aber auch gültig (Einzelkonto fehlt z.B.rechts)
            {
                DockPage dockPage = mibelixCurUser.GetDockPage(sDockBarPage);

                //und die Defaults der FixData.dat holen
                CurrentUser mibelixCurUserDefault = new CurrentUser();

                try
                {
                    if (mFixDataFile  == "")
                        return null;

                    if (!File.Exists(mFixDataFile))
                    {
                        return null;
                    }

                    StreamReader r = new StreamReader(mFixDataFile, Encoding.UTF8);
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(CurrentUser));
                    mibelixCurUserDefault = (CurrentUser)xmlSerializer.Deserialize(r);
                    r.Close();
                }
                catch (Exception e)
                {
                    throw new Exception("GetDockBar:" + "\n" + e.ToString(), e);
                }

                // The template's bars are put into the user's page, which is created if needed, so
                // they are kept on the next save.
                pageDockBars = mibelixCurUserDefault.PageDockBars(sDockBarPage);
                if (pageDockBars != null)
                {
                    if(dockPage== null)
                    {
                        dockPage = new DockPage();
                        dockPage.Key = sDockBarPage;
                        mibelixCurUser.DockBars.Add(dockPage);
                    }
                    dockPage.PageDockBars = pageDockBars;
                }
                // May be null if the template has no such page; the user's settings then stay as
                // they were.
                return pageDockBars;
            }
            else
                return pageDockBars;

        }
        
        //---Grid--
        ///<summary>
        ///Gibt eine GridTable mit Rechten und Linken-Angaben aus der Optionsdatei zurück. 
        ///Besonders für Vorlagen oder Daueraufträge
        ///</summary>
        ///<param name="sGrid">gewünschtes Grid</param>
        ///<returns>GridTable</returns>
        public GridTable Grid(string sGrid)
        {
            if (mibelixCurUser == null)
                return null;
            
            // Lookup by name in the user's grid list; unknown grids follow the rules of Table,
            // which is not shown here.
            return mibelixCurUser.Grid.Table(sGrid);
        }

        //---AddGrid--
        ///<summary>
        ///Fügt eine GridTable der Liste zu
        ///</summary>
        ///<param name="gt">Entsprechendes Grid</param>
        public void AddGrid(GridTable gt)
        {
            if (mibelixCurUser == null)
                return;

            // No duplicate check; adding a table that already exists keeps both.
            mibelixCurUser.Grid.Tables.Add(gt);
        }

        //---WPFWindow ---
        ///<summary>
        ///Gibt ein Form-Objekt mit Fensterposition zurück.
        ///</summary>
        ///<param name="Key">Formularname</param>
        ///<returns>Form-Objekt </returns>        
        public Form WPFWindow(string Key)
        {
            if (mibelixCurUser == null)
                return new Form();

            return mibelixCurUser.GetWindow(Key);
        }

        /// <summary>
        /// Exchange rate for a currency code; 0 when there is no shared data or no match. The first
        /// match wins.
        /// </summary>
        public double Kurs(string Währung)
        {
            if (mibelixAllUsers == null)
                return 0;
            foreach (MibelixUmKurs umKurs in mibelixAllUsers.UmrechnungKurse.Kurs)
            {
                if(umKurs.Währung == Währung)
                {
                    return umKurs.Kurs;
                }
            }
            return 0;
        }
        #endregion
        #endregion
    }


}
