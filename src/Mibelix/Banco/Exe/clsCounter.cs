using System.Collections.Generic;

namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Zählt, wie oft eine Funktion (Kürzel wie "ARC", "EXP", "IMP") in dieser Sitzung benutzt wurde.
    /// </summary>
    public static class clsCounter
    {
        public static readonly Dictionary<string, int> Counts = new Dictionary<string, int>();

        public static void AddFuncCount(string Func)
        {
            Counts.TryGetValue(Func, out int n);
            Counts[Func] = n + 1;
        }
    }
}
