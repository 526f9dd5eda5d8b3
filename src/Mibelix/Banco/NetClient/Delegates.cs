namespace Mibelix.Banco.NetClient
{
    /// <summary>Meldet das Ende des Sendens (true = alle Aufträge erfolgreich)</summary>
    public delegate void SendFinishedEventHandler(bool success);

    /// <summary>Eine Zeile des Trace-Protokolls</summary>
    public delegate void WriteLineEventHandler(string text);
}
