/*
 * Holds the input for one payment order as public fields; Global.AddZahlung and its DTAZV builder
 * read them to fill one row of the Aufträge table.
 */
namespace Mibelix.Banco.NetApi
{

  public class AuftragsDaten
  {

    public string Verwendungszweck;

    /// <summary>
    /// The account, counter account, amount and address objects start as new empty instances, so
    /// callers can set their members without creating them first.
    /// </summary>
    public MibelixKonto Konto = new MibelixKonto();

    public MibelixKonto GegenKonto = new MibelixKonto();

    public Betrag Betrag = new Betrag();

    public string Name;

    public string GegenName;

    public Adresse Auftraggeber = new Adresse();
    public Adresse Empfaenger = new Adresse();
    public Adresse Bankdaten = new Adresse();

    public string AusfDatum;
    public string AuftragsId;
    public string ZeitEinheit;
    public string Turnus;
    public string AusfTag;
    public string ErstmalsAusf;
    public string LetztmalsAusf;
    public string TextSchl;
    public string RefNr;
    public string TAN;
    public string Kennung;
    public bool Sammel;

    public string GläubigerID;
    public string Mandatsref;
    public string AusstellDatum;
    public string Sequenz;
    public string Zahlungsart;
    public string Entgeltregel;
    public string EndToEndID;

  }

}
