namespace Mibelix.Banco.Hbci
{
    /// <summary>State of an order in a dialog; Ok and OK, Fehlerhaft and Error are the same state under the names the files use.</summary>
    public enum MibelixAuftragsStatus { Unbekannt, Sent, OK, Warning, Error, Ok = OK, Fehlerhaft = Error }
}
