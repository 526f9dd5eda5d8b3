/*
 * Lists the data-backup modes, plus caller-named aliases that share the numeric values of existing
 * modes.
 */
using Mibelix.Banco;
using Mibelix.Banco.Wizard;

using System.IO.Compression;
using System.Windows.Controls;

namespace Mibelix.Banco.Backup
{
  /// <summary>
  /// Modus der Datensicherung
  /// </summary>
  public enum eModus { None, Restore, Manuell, Backup, Umzug_Backup, Umzug_Restore, Restore_Start = 8, Backup_Auto,
                        Backup_Decrypt, Restore_Decrypt,
                        // Namen der Aufrufer (Hauptprogramm, Login-Assistent)
                        backup = Backup, restore = Restore, umzug = Umzug_Backup, Manual = Manuell, Auto = Backup_Auto,
                        /// <summary>
                        /// Each alias equals its target, so Auto and SQLConvert both compare equal
                        /// to Backup_Auto and a switch cannot tell them apart.
                        /// </summary>
                        BegrTools = Umzug_Restore, SQLConvert = Backup_Auto }
}
