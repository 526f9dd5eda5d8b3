using Mibelix.Banco.Comm;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Login
{
    public static partial class Procs
    {
        /// <summary>Freischalt-Stand für die Kopfzeile der Anmeldung (aus CommRegState)</summary>
        public static string CommRegDaten = "";

        /// <summary>Liest den Freischalt-Stand für die Kopfzeile der Anmeldung.</summary>
        public static void CommRegState()
        {
            try
            {
                GardaRia ka = new GardaRia(true);
                CommRegDaten = MibelixOption.GetSetting(MibelixOption.mibelixSettings.ProgName) + " - " + ka.StatusText;
            }
            catch
            {
                CommRegDaten = MibelixOption.GetSetting(MibelixOption.mibelixSettings.ProgName);
            }
        }
    }
}
