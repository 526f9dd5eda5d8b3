/*
 * String constants naming the order types (Kennungen) stored with orders and bulk orders.
 * SammelKennungToTypConverter matches the same literal texts when it shows the kind of a bulk
 * order.
 */
namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Geschäftsvorfall-Kennungen der Aufträge (Spalte Kennung in Aufträge/Sammelaufträge).
    /// </summary>
    public static class clsJobs
    {
        public const string HKBME = "HKBME";
        public const string HKBSE = "HKBSE";
        public const string HKCCM = "HKCCM";
        public const string HKCCS = "HKCCS";
        public const string HKCME = "HKCME";
        public const string HKDMC = "HKDMC";
        public const string HKDME = "HKDME";
        public const string HKDSC = "HKDSC";
        public const string HKDSE = "HKDSE";
        public const string HKIPM = "HKIPM";
        public const string HKSUB = "HKSUB";
        public const string HKTSE = "HKTSE";
    }
}
