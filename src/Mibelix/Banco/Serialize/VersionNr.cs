namespace Mibelix.Banco.Serialize
{
    public class VersionNr
    {
        /// <summary>
        /// The stored format number. SerializerUpdate switches on it to choose an upgrade step.
        /// </summary>
        public int Nummer { get; set; }
        public VersionNr() { }
    }
}
