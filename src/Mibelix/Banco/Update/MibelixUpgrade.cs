/*
 * Holds one upgrade offer read from the Upgrade section of an INI file and decides whether it
 * applies to a given bank code. ReadIni must run first: it fills the public string fields, returns
 * false when the code is excluded or outside the VonBlz to BisBlz range, and only then loads
 * Changes. FileName and DownloadUrl pick the USB or the normal variant from
 * MibelixOption.IsUSBVersion, and UpdatePath gives the local folder the download is saved into.
 * StartWizard passes this object to the wizard pages and reports whether the downloaded installer
 * was launched.
 */
using Mibelix.Banco.Option;
using System;
using System.Collections.Generic;

namespace Mibelix.Banco.Update
{

    public class MibelixUpgrade
    {
        public string Datum = "";
        public string Exclude = "";
        public string VonBlz = "";
        public string BisBlz = "";
        public string NewVersion = "";

        public string Info = "";
        public string InfoUrl = "";

        public string File = "";
        public string File_USB = "";
        public string Url = "";

        public string Url_USB = "";

        public List<string> Changes = new List<string>();

        /// <summary>
        /// Cache for UpdatePath, empty until the property is first read.
        /// </summary>
        private string mUpdatePath { get; set; }

        public bool ReadIni(string iniFile, string commBlz)
        {
            const string Key = "Upgrade";

            // Messeage-parameter
            Datum = clsINIFile.ReadIniValue(iniFile, Key, "Date");
            Exclude = clsINIFile.ReadIniValue(iniFile, Key, "Exclude");
            VonBlz = clsINIFile.ReadIniValue(iniFile, Key, "VonBlz");
            BisBlz = clsINIFile.ReadIniValue(iniFile, Key, "BisBlz");
            NewVersion = clsINIFile.ReadIniValue(iniFile, Key, "NewVersion");

            Info = clsINIFile.ReadIniValue(iniFile, Key, "Info");
            InfoUrl = clsINIFile.ReadIniValue(iniFile, Key, "InfoURL");

            File = clsINIFile.ReadIniValue(iniFile, Key, "File");
            File_USB = clsINIFile.ReadIniValue(iniFile, Key, "File_USB");
            Url = clsINIFile.ReadIniValue(iniFile, Key, "URL");
            Url_USB = clsINIFile.ReadIniValue(iniFile, Key, "URL_USB");


            // Filtering only happens for an 8-character code; any other code skips all three
            // checks and the offer applies. Example: commBlz "50010517" with VonBlz "50000000" and
            // BisBlz "59999999" passes both range checks unless Exclude contains it.
            if (!string.IsNullOrEmpty(commBlz) && commBlz.Length == 8)
            {
                // Exclude is searched as plain text, so the codes can be separated in any way; a
                // value shorter than 8 characters is ignored.
                if (!string.IsNullOrEmpty(Exclude) && Exclude.Length > 7)
                {
                    if (Exclude.Contains(commBlz))
                    {
                        return false;
                    }
                }

                // Bounds are compared as strings, which follows numeric order for digit-only codes
                // because both sides have exactly 8 characters; a bound of any other length is
                // ignored.
                if (!string.IsNullOrEmpty(VonBlz) && VonBlz.Length == 8)
                {
                    if (string.Compare(commBlz, VonBlz) < 0)
                    {
                        return false;
                    }
                }

                if (!string.IsNullOrEmpty(BisBlz) && BisBlz.Length == 8)
                {
                    if (string.Compare(commBlz, BisBlz) > 0)
                    {
                        return false;
                    }
                }

            }

            // Changes
            Changes.Clear();

            // Changes is cleared only after the filters pass, so a false return keeps the previous
            // list; a backslash separates entries, e.g. "A\B" yields two lines for the details
            // page.
            string Buffer = clsINIFile.ReadIniValue(iniFile, Key, "Changes");

            string[] Arr = Buffer.Split('\\');

            if (Arr.Length > 0)
                for (int i = 0; i < Arr.Length; i++)
                {
                    Changes.Add(Arr[i]);
                }

            return true;
        }

        public bool StartWizard()
        {
            UpgradeWizard wiz = new UpgradeWizard(this);
            wiz.ShowDialog();

            // True only when the download page verified the signature and started the installer.
            return wiz.UpgradeStarted;
        }

        public string FileName
        {
            get
            {
                if (MibelixOption.IsUSBVersion)
                    return File_USB;
                else return File;
            }
        }

        public string DownloadUrl
        {
            get
            {
                if (MibelixOption.IsUSBVersion)
                    return @"https://" + Url_USB;
                else return @"https://" + Url;
            }
        }

        public string UpdatePath
        {
            get
            {
                if (string.IsNullOrEmpty(mUpdatePath))
                {
                    // The App setting is joined without adding a separator, so it must end with
                    // one; the result is cached for this object's lifetime.
                    mUpdatePath = MibelixOption.GetSetting(MibelixOption.mibelixSettings.App) + @"Update\";
                }
                return mUpdatePath;
            }
        }


    }
}
