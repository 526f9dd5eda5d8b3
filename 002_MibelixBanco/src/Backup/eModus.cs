using Mibelix.Banco;
using Mibelix.Banco.DbAccess;
using Mibelix.Banco.Wizard;

using System.IO.Compression;
using System.Windows.Controls;

namespace Mibelix.Banco.Backup
{
  /// <summary>
  /// Modus der Datensicherung
  /// </summary>
  public enum eModus { None, Restore, Manuell, Backup, Umzug_Backup, Umzug_Restore, Restore_Start = 8, Backup_Auto,
                        /// <summary>
                        /// Restore_Start is pinned at 8, so these three are 9, 10 and 11.
                        /// </summary>
                        Backup_Decrypt, Restore_Decrypt }
}
