/*
 * Holds two global option flags as static fields, both false at startup.
 */
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Mibelix.Banco.Exe
{
    public static class clsOptionen
    {
        // Optionen
        public static bool AbrufSofortSend = false;
        public static bool AuftragNeuAnzeige = false;
    }
}
