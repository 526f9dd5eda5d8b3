/*
 * Holds one split part of a transaction: amount, name and purpose objects created empty by the
 * constructor, plus a category ID and name that start as 0 and "".
 */
namespace Mibelix.Banco.Parser
{
    public class MibelixUmsatzSplit
    {
        private MibelixSaldo mBetrag;
        public MibelixHbciText Name { get; set; }
        public MibelixHbciText VWZ { get; set; }

        public long KatID = 0;
        public string KatName = "";

        public MibelixUmsatzSplit()
        {
            mBetrag = new MibelixSaldo();
            Name = new MibelixHbciText();
            VWZ = new MibelixHbciText();
        }

        public MibelixSaldo Betrag
        {
            get { return mBetrag; }
            set { mBetrag = value; }
        }
    }
}
