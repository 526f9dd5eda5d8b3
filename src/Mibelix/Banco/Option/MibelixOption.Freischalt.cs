namespace Mibelix.Banco.Option
{
    public static partial class MibelixOption
    {
        /// <summary>Freischaltung: ist die Funktion mit dem Lizenz-Stand des Programms (clsFreischalt) erlaubt?</summary>
        public static bool IsAllowed(mibelixFunctions Funct, bool ShowMsg = false)
        {
            return clsFreischalt.IsFunctionAllowed(Funct, ShowMsg);
        }
    }
}
