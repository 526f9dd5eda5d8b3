/*
 * Last page before the run. ShowPreview writes what will be saved or restored and where; Plausi
 * carries the job out through Backup or Restore and reports a failure.
 */
using System;
using System.IO;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Backup
{
    /// <summary>
    /// Seite Vorschau: zeigt, was gesichert bzw. wiederhergestellt wird; "Weiter" führt es aus
    /// </summary>
    public partial class Vorschau : MibelixWizardPage
    {
        public Vorschau() { InitializeComponent(); }

        public override bool OnLoad() { return true; }

        /// <summary>
        /// Text der Vorschau; beim Wiederherstellen false, wenn die gewählte Sicherung fehlt
        /// </summary>
        public bool ShowPreview()
        {
            bool bRestore = Global.gModus == eModus.Restore || Global.gModus == eModus.Restore_Start || Global.gModus == eModus.Umzug_Restore;
            string sWas = Global.gSaveAllData ? "Alle Daten" + (Global.gSaveAllUsers ? " aller Benutzer" : "") : (Global.gSaveAllUsers ? "Alle Datenbanken" : "Datenbank " + Global.gDBName);
            txt.Text = (bRestore ? "Wiederherstellen: " : "Sichern: ") + sWas + Environment.NewLine +
                       (bRestore ? "aus: " : "nach: ") + Global.gDateiname;
            // Only restore checks the file, since a backup writes it.
            if (bRestore && !File.Exists(Global.gDateiname))
            {
                System.Windows.MessageBox.Show("Die Sicherungsdatei " + Global.gDateiname + " existiert nicht", "Daten wiederherstellen");
                return false;
            }
            return true;
        }

        public override bool Plausi()
        {
            bool bRet;
            // Restore and Restore_Start follow gSaveAllData, and the move modes always take the
            // full archive. Every other mode picks by scope: all data, else all databases, else
            // the single database.
            switch (Global.gModus)
            {
                case eModus.Restore:
                case eModus.Restore_Start:
                    bRet = Global.gSaveAllData ? Restore.RestoreAllUsers() : Restore.RestoreSingleDB();
                    break;
                case eModus.Umzug_Restore:
                    bRet = Restore.RestoreAllUsers();
                    break;
                case eModus.Umzug_Backup:
                    bRet = Backup.BackupAllUsers();
                    break;
                default:
                    if (Global.gSaveAllData) bRet = Backup.BackupAllUsers();
                    else if (Global.gSaveAllUsers) bRet = Backup.BackupAllDBs();
                    else bRet = Backup.BackupSingleDB();
                    break;
            }
            // The message appears only when the failing method left a text in gsInfo, which Init
            // empties at the start of each run.
            if (!bRet && Global.gsInfo != "") System.Windows.MessageBox.Show(Global.gsInfo, "Datensicherung");
            return bRet;
        }
    }
}
