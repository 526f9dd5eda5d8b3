using System;
using System.IO;
using Mibelix.Banco.Option;

namespace Mibelix.Banco
{
    /// <summary>
    /// Update-Prüfung des Hauptprogramms: lädt update.ini im Hintergrund (Update.clsUpdate) und
    /// öffnet den Update- bzw. Upgrade-Assistenten.
    /// </summary>
    public static class clsUpdate
    {
        private static Update.clsUpdate mUpdate = null;

        public static bool UpdateExists { get; private set; }

        public static string Version
        {
            get { return mUpdate == null ? "" : mUpdate.Version; }
        }

        public static bool UpgradeExists
        {
            get { return mUpdate != null && mUpdate.UpgradeExists; }
        }

        public static string UpgradeText
        {
            get
            {
                if (!UpgradeExists) return "";
                return "Die neue Version " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.Programmname) + " " + mUpdate.NewVersion + " ist verfügbar. Klicken Sie hier für weitere Informationen.";
            }
        }

        /// <summary>
        /// Beim Programmstart: ist update.ini älter als das Prüf-Intervall (Tage), wird sie neu geladen,
        /// sonst die vorhandene gelesen.
        /// </summary>
        public static void StartCheckAutoUpdate()
        {
            mUpdate = new Update.clsUpdate();
            mUpdate.CommBlz = Blz;
            int tage;
            if (!int.TryParse(MibelixOption.SettAllUser.Setting.UpdateInterval, out tage) || tage < 1) tage = 1;
            string ini = mUpdate.UpdatePath + "update.ini";
            if (File.Exists(ini) && File.GetLastWriteTime(ini) > DateTime.Now.AddDays(-tage))
            {
                UpdateExists = mUpdate.CheckUpdate();
                return;
            }
            mUpdate.DownloadFinished += () => { UpdateExists = mUpdate.CheckUpdate(); };
            mUpdate.DownloadIni();
        }

        /// <summary>Ist ein Update bekannt, wird der Assistent gezeigt; true, wenn das Update gestartet wurde.</summary>
        public static bool UpdateCheck()
        {
            return UpdateExists && ShowUpdate();
        }

        /// <summary>Update-Assistent; true, wenn das Update gestartet wurde (das Programm beendet sich dann).</summary>
        public static bool ShowUpdate()
        {
            Update.MainWindow wiz = new Update.MainWindow(Blz);
            wiz.ShowDialog();
            return wiz.UpdateStarted;
        }

        public static void ShowUpgrade()
        {
            if (UpgradeExists) mUpdate.Upgrade.StartWizard();
        }

        /// <summary>Bankleitzahl der beim Start geladenen Lizenz (für die Upgrade-Regeln der update.ini)</summary>
        private static string Blz
        {
            get { return Exe.Global.Comm.User.BLZ; }
        }
    }
}
