namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Betrag oder Saldo als Text (Wert mit Komma), Währung, Datum (HBCI-Form JJJJMMTT) und
    /// Soll/Haben-Kennung (C/D).
    /// </summary>
    public class MibelixSaldo
    {
        public string Wert { get; set; } = "";
        public string Waehrung { get; set; } = "";
        public string Datum { get; set; } = "";
        public string Kennung { get; set; } = "";
    }
}
