using System.Windows;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.DockControls
{
    public static partial class Global
    {
        /// <summary>Besitzer der Dialoge (das Hauptfenster).</summary>
        public static Window Owner;
        /// <summary>Die Bilder des Skins für Toolbar, Kopfzeilen und Menüband.</summary>
        public static MibelixImages Images = new MibelixImages();
    }
}
