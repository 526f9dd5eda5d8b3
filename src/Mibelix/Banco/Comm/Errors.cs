/*
 * Error exposes the process-wide last error held in CommError's static properties, so every Error
 * instance reports the same, latest code and text.
 */
namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Fehlercode und Fehlertext
    /// </summary>
    static internal class CommError
    {
        static public gardaRiaFehler Code { get; set; }
        static public string Text { get; set; }
    }

    /// <summary>
    /// Fehlerklasse
    /// </summary>
    public class Error
    {
        /// <summary>Fehlercode
        /// </summary>
        public gardaRiaFehler Code { get { return CommError.Code;} } 
        /// <summary>Fehlertext
        /// </summary>
        public string Text { get { return CommError.Text;} }         
        public override string ToString()
        {
            // Text comes first, then the code's enum name in parentheses.
            return Text + " (" + Code + ")";
        }
    }
}
