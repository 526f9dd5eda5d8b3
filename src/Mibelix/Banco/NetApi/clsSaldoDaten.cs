using Mibelix.Banco.Procs;
using Mibelix.Banco.Parser;

namespace Mibelix.Banco.NetApi
{

  /// <summary>
  /// Balance values of one account. The MibelixSaldo fields start out as null until they are
  /// assigned.
  /// </summary>
  class clsSaldoDaten
  {

    public KontoDaten Konto = new KontoDaten();

    public MibelixSaldo Saldo;
    public MibelixSaldo SaldoVorgemerkt;
    public MibelixSaldo BetragVerfuegbar;
    public MibelixSaldo BetragSchonVerfuegt;
    public MibelixSaldo Kreditlinie;

    public string SaldoDatum;
    public string SaldoZeit;

  }

}
