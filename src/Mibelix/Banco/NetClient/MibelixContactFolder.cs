using Subsembly.EBICS.Admin;

namespace Mibelix.Banco.NetClient
{
    /// <summary>
    /// Ablage der EBICS-Kontakte für den Einrichtungs-Assistenten: die Schlüsseldateien liegen im BanCo-Verzeichnis
    /// </summary>
    public class MibelixContactFolder : IEbicsContactFolder
    {
        public string FolderPath
        {
            get { return Global.PathBanCoRoot; }
        }
    }
}
