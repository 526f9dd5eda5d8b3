/*
 * Checks at start-up which .NET Framework 4.x is installed, by reading the Release value from the
 * 32-bit registry view and mapping it to a Version. The user is warned when that version is older
 * than 4.7. Any exception during the check is only logged.
 */
using System;
using System.Windows;
using Microsoft.Win32;
using Send = Mibelix.Banco.Send;

namespace Mibelix.Banco.Exe
{
    internal class clsFramework
    {
        #region public Methods

        public static void Check()
        {
            try
            {
                Log.Add("Framework Check");
                Version Version = GetVersionFromRegistry();

                Log.Add("Environment Net Version = " + Environment.Version);
                Log.Add("Registry Net Version = " + Version);

                if ((Version.Major < 4) || ((Version.Major < 5 && (Version.Minor < 7))))
                {
                    MessageBox.Show("Auf Ihrem System ist nur das Microsoft .Net Framework " + Version.Major + "." +
                        Version.Minor + " installiert." + Environment.NewLine + "Damit Sie alle Funktionen von MIBELIX-BanCo" +
                        " nutzen können, wird mindestens Version 4.7 benötigt. Bitte führen Sie ein Windows-Update durch"
                        , "Microsoft Framework");
                }
            }
            catch (Exception ex)
            {
                Log.Add("Exception bei Check Framework: " + ex.Message);
            }
        }

        #endregion

        #region Supporting Methods

        private static Version GetVersionFromRegistry()
        {
            // Opened in the 32-bit view of HKLM; the using block disposes the subkey.
            using (RegistryKey NdpKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                if (NdpKey != null && NdpKey.GetValue("Release") != null)
                {
                    Log.Add(".NET Framework Version 4.5 oder höher gefunden");
                    string sVer = NdpKey.GetValue("Version").ToString();
                    Log.Add(" Version = " + sVer);
                    return (CheckFor45PlusVersion((int)NdpKey.GetValue("Release")));
                }
                else
                {
                    Log.Add(".NET Framework Version 4.5 oder höher nicht gefunden");
                    return (new Version(0, 0, 0, 0));
                }
            }

        }

        // Checking the version using >= will enable forward compatibility, 
        // however you should always compile your code on newer versions of
        // the framework to ensure your app works the same.
        internal static Version CheckFor45PlusVersion(int releaseKey)
        {
            // Thresholds are tested from highest to lowest, so the first match gives the newest
            // version whose minimum release number is reached. E.g. 461310 fails 528040 and 461808
            // and yields 4.7.1. Any value below the lowest threshold gives 4.0.
            if (releaseKey >= 528040) return (new Version(4, 8, 0, 0));
            if (releaseKey >= 461808) return (new Version(4, 7, 2, 0));
            if (releaseKey >= 461308) return (new Version(4, 7, 1, 0));
            if (releaseKey >= 460798) return (new Version(4, 7, 0, 0));
            if (releaseKey >= 394802) return (new Version(4, 6, 2, 0));
            if (releaseKey >= 394254) return (new Version(4, 6, 1, 0));
            if (releaseKey >= 393295) return (new Version(4, 6, 0, 0));
            if (releaseKey >= 379893) return (new Version(4, 5, 2, 0));
            if (releaseKey >= 378675) return (new Version(4, 5, 1, 0));
            if (releaseKey >= 378389) return (new Version(4, 5, 0, 0));
            return (new Version(4, 0, 0, 0));
        }
        #endregion
    }
}
