namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Zahlung aus der PicIt-App (Fotoerkennung): Code der Anfrage und die Zahlungsdaten der Antwort AIPIC.
    /// </summary>
    public class clsPicIt
    {
        public string Code = "";
        public string Konto = "";
        public string BLZ = "";
        public string Betrag = "";
        public string Name = "";
        public string[] VWZ = new string[4];
    }
}
