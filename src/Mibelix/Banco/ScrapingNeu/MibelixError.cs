/*
 * Holds the last error of a run as a code and a text; AddError replaces both and writes them to
 * Log.
 */
using Mibelix.Banco.Parser;


namespace Mibelix.Banco.ScrapingNeu
{
    // Error-Klasse
    public class MibelixError
    {
    public errCodes Code;
    public string Text;

    public void AddError(string errorMessage, errCodes errorCode)
    {
      Text = errorMessage;
      Code = errorCode;

      Log.Add("AddError: " + Code + " " + errorMessage);
    }
  }
}
