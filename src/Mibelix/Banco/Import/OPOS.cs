using Mibelix.Banco.Parser;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// One open item as read from an import file; every field but VWZ is kept as raw text, so no
    /// number or date is parsed or checked here.
    /// </summary>
    public class OPOS
    {
        #region Properties

        public string KndNr { get; set;}
        public string Name { get; set; }
        public string BelegNr { get; set; }
        public MibelixHbciText VWZ { get; set; }
        public string Faellig { get; set; }
        public string Betrag { get; set; }
        public string Währung { get; set; }
        public string Datum { get; set; }
        #endregion
        #region Constructors
        //------------------------------------------------------------------
        /// <summary>
        /// Default constructor
        /// </summary>
        //------------------------------------------------------------------
        public OPOS()
        {
            // VWZ starts as an empty MibelixHbciText rather than null, so callers can fill or read
            // it on a fresh object without a null check.
            this.VWZ = new MibelixHbciText();
        }
        #endregion
    }
}
