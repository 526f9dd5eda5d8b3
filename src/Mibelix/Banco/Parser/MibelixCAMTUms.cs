using System.Collections.Generic;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Ein CAMT-Block (Nachricht) mit Konto, Salden und seinen Umsätzen, wie ihn GetCAMTUms meldet.
    /// </summary>
    public class MibelixCAMTUms
    {
        public string XML { get; set; } = "";
        public string Name { get; set; } = "";
        public string IBAN { get; set; } = "";
        public string BIC { get; set; } = "";
        public string SaldoVor { get; set; } = "";
        public string SaldoNach { get; set; } = "";
        public int Count { get; set; }
        public List<MibelixUmsatz> Umsaetze { get; set; } = new List<MibelixUmsatz>();
    }
}
