/*
 * Holds the state of one update check. DownloadIni fetches update.ini from the server into the
 * local Update folder without waiting and raises DownloadFinished when done. CheckUpdate then
 * reads the ini and compares it with the installed program's date and version. ReadUpdateIni fills
 * the public fields that the wizard pages display and that Download uses to fetch the installer,
 * and it also records whether an upgrade to a new program version is offered. One instance is
 * shared by all pages, and its fields hold nothing until ReadUpdateIni has run.
 */
using System;
using System.Collections.Generic;
using Mibelix.Banco.Sockets;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System.IO;

namespace Mibelix.Banco.Update
{
    public class clsUpdate
    {
        #region Properties
        public delegate void DownloadFinishedHandler();


        private List<string> mChanges = new List<string>();
        public List<string> Changes { get { return mChanges; } }
        public string FileDate { get; set; }
        public string Size { get; set; }
        public string Version { get; set; }
        public string InfoUrl { get; set; }
        public string FileName { get; set; }
        private string mMinVersion { get; set; }
        private string mUpdateDate { get; set; }
        private string mLocalVersion { get; set; }
        private string mLocalDate { get; set; }
        private string mUpdatePath { get; set; }
        public bool UpgradeExists { get; set; } = false;
        public string NewVersion { get; set; } =""; 
        public MibelixUpgrade Upgrade = null;
        public string CommBlz { get; set; } = "";
        private object mProgressWin = null;   // object: die Klasse lädt so auch ohne WPF
        private MibelixProgress mProgress { get { return (MibelixProgress)mProgressWin; } set { mProgressWin = value; } }
        private MibelixSocket mSocket = null;
        #endregion

        /// <summary>
        /// Raised from MSocket_Complete after the progress window has closed; a failed download
        /// does not raise it.
        /// </summary>
        public event DownloadFinishedHandler DownloadFinished;

        #region public Methods
        public bool CheckUpdate()
        {

            // The local date and version come from program settings, and both feed
            // IsUpdateAvailable and IsVersionToOld.
            mLocalDate = MibelixOption.GetSetting(MibelixOption.mibelixSettings.Programmdatum);
            mLocalVersion = MibelixOption.GetSetting(MibelixOption.mibelixSettings.Programmversion);

            // When the ini has no usable alle entry, no update is reported.
            if (ReadUpdateIni())
            {
                return IsUpdateAvailable();
            }

            return false;
        }

        private bool IsUpdateAvailable()
        {
            // Dates are compared as culture-aware strings and must sort correctly as text; versions
            // are compared component by component. An update is offered only when the published date sorts
            // after the local one and the local version is at least MinVersion.
            if ((string.Compare(mUpdateDate, mLocalDate) > 0) && (CompareVersion(mLocalVersion, mMinVersion) >= 0))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares dot-separated versions part by part, padding the shorter one with 0. Parts are
        /// compared as numbers when both parse as integers, otherwise as strings. For example, 8.10
        /// against 8.9 gives 10 &gt; 9, so the result is positive, and 8 against 8.0 gives 0. A
        /// null version is treated as an empty string.
        /// </summary>
        private static int CompareVersion(string a, string b)
        {
            string[] pa = (a ?? "").Split('.');
            string[] pb = (b ?? "").Split('.');
            for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
            {
                string sa = i < pa.Length ? pa[i] : "0";
                string sb = i < pb.Length ? pb[i] : "0";
                int na, nb;
                int c = (int.TryParse(sa, out na) && int.TryParse(sb, out nb)) ? na.CompareTo(nb) : string.Compare(sa, sb);
                if (c != 0) return c;
            }
            return 0;
        }

        /// <summary>
        /// True when the server date is newer but the local version is below MinVersion, so at most
        /// one of this and IsUpdateAvailable holds for the same state.
        /// </summary>
        public bool IsVersionToOld
        {
            get
            {
                if ((string.Compare(mUpdateDate, mLocalDate) > 0) && (CompareVersion(mLocalVersion, mMinVersion) < 0))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Reads the downloaded local update.ini. The upgrade check runs first, so UpgradeExists is
        /// updated even when this method returns false.
        /// </summary>
        public bool ReadUpdateIni()
        {
            string file = UpdateIni;
            string section = "Update";

            CheckUpgradeExists(file);

            mUpdateDate = clsINIFile.ReadIniValue(file, section, "Date");
            mMinVersion = clsINIFile.ReadIniValue(file, section, "MinVersion");
            InfoUrl = clsINIFile.ReadIniValue(file, section, "InfoURL");

            string Alle = clsINIFile.ReadIniValue(file, section, "alle");
            // With fewer than four star-separated fields the method returns false and leaves
            // Version, FileName, Size and FileDate as an earlier read left them.
            string[] Liste = Alle.Split('*');

            if (Liste.Length > 3) //Version, Filename, Size, Date
            {
                Version = Liste[0];
                FileName = Liste[1];
                Size = Liste[2];
                FileDate = Liste[3];

                mChanges.Clear();

                // Change notes sit in the Changes section under a key equal to the version,
                // separated by backslashes; each piece, even an empty one, becomes one list item.
                string Str = clsINIFile.ReadIniValue(file, "Changes", Version);
                string[] strTemp = Str.Split('\\');

                if(strTemp.Length > 0)
                {
                    for(int i = 0;i<strTemp.Length;i++)
                    {
                        mChanges.Add(strTemp[i]);
                    }
                }

                return true;

            }

            else
            {
                return false;
            }


        }

        /// <summary>
        /// Returns as soon as the download has been started; the result arrives later through
        /// MSocket_Complete or MSocket_OnError. A progress window still held from an earlier call
        /// is reused.
        /// </summary>
        public bool DownloadIni()
        {
            Subs.DoLog("DownloadIni");

            Subs.DoLog("CheckUpdatePath");
            CheckUpdatePath();
            if (mProgress == null) mProgress = new MibelixProgress("Update-Prüfung", "Update-Info herunterladen");
            mProgress.Cancel += MProgress_Cancel;
            mSocket = new MibelixSocket();
            mSocket.Progress += MSocket_Progress;
            mSocket.Complete += MSocket_Complete;
            mSocket.OnError += MSocket_OnError;
            Subs.DoLog("Download");
            mSocket.Download(UpdateUrl + "update.ini", UpdateIni);

            return true;
        }

        private void MSocket_OnError(string description, string source)
        {
            // A failure only shows a message; DownloadFinished is not raised.
            mProgress.Close();
            mProgress = null;
            mSocket = null;
            System.Windows.MessageBox.Show("Fehler beim Download der Update-Infos:\n" + description, "Update-Prüfung");

        }

        private void MSocket_Complete()
        {
            // Close runs through the progress window's Dispatcher so that it executes on that
            // window's thread, whichever thread reports completion.
            mProgress.Dispatcher.Invoke(() =>
            {
                mProgress.Close();
                
            }, System.Windows.Threading.DispatcherPriority.Normal);

            mProgress = null;
            mSocket = null;

            if (DownloadFinished != null) DownloadFinished();


        }

        private void MSocket_Progress(int percent)
        {
            mProgress.Progress = percent;
        }

        /// <summary>
        /// Cancelling in the progress window stops the socket download while one is still running.
        /// </summary>
        private void MProgress_Cancel()
        {
            if (mSocket != null) mSocket.CancelDownload();
        }
        #endregion

        /// <summary>
        /// Adresse des Update-Servers; ein Test-Server kann in IniPfad\BanCoZedi.ini [Update] URL eingetragen werden.
        /// </summary>
        public static string UpdateUrl
        {
            get
            {
                // An optional URL entry overrides the server address, and a missing file or blank
                // value falls back to the default. File names are appended directly, so an
                // override must end in a slash.
                string iniFile = MibelixOption.GetSetting(MibelixOption.mibelixSettings.IniPfad) + "BanCoZedi.ini";
                string url = File.Exists(iniFile) ? clsINIFile.ReadIniValue(iniFile, "Update", "URL") : "";
                return string.IsNullOrWhiteSpace(url) ? "https://updates.example/Update/Update8/" : url;
            }
        }

        #region Private Methods
        private string UpdateIni { get { return UpdatePath + "update.ini"; } }

        public string UpdatePath
        {
            get
            {
                // Built once from the data directory and then cached; it ends in a separator so
                // file names can be appended directly.
                if (string.IsNullOrEmpty(mUpdatePath))
                {
                    mUpdatePath = MibelixOption.GetSetting(MibelixOption.mibelixSettings.DatenVerzeichnis) + "Update" + Path.DirectorySeparatorChar;
                }

                return mUpdatePath;
            }
        }

        private void CheckUpdatePath()
        {
            if (!Directory.Exists(UpdatePath))
            {
                Directory.CreateDirectory(UpdatePath);
            }
        }

        /// <summary>
        /// An empty NewVersion clears UpgradeExists. Otherwise a MibelixUpgrade reads the same ini
        /// with CommBlz and sets UpgradeExists only if its ReadIni succeeds, leaving the previous
        /// value otherwise.
        /// </summary>
        private void CheckUpgradeExists(string iniFile)
        {
            NewVersion = clsINIFile.ReadIniValue(iniFile, "Upgrade", "NewVersion");
            if (string.IsNullOrEmpty(NewVersion))
            {
                UpgradeExists = false;
            }
            else
            {
                Upgrade = new MibelixUpgrade();
                if (Upgrade.ReadIni(iniFile, this.CommBlz))
                {
                    UpgradeExists = true;

                }
            }
        }
        #endregion
    }
}
