/*
 * Plain data object for one rule as edited by MibelixRegelEdit: match text, condition index (cbo),
 * short rule code, checked state and running number LfdNr. The constructor sets every string to
 * empty, so readers can skip null checks on these strings.
 */
namespace Mibelix.Banco.Controls
{
    public class MibelixRegel
    {
        public int Modus { get; set; }
        public string Text { get; set; }
        public string Bedingung { get; set; }
        public int cbo { get; set; }
        public bool IsZusatz { get; set; }
        public string Zusatz { get; set; }
        public bool Checked { get; set; }
        public int LfdNr { get; set; }
        public string RegelKurz { get; set; }

        public MibelixRegel()
        {
            this.Text = "";
            this.Bedingung = "";
            this.Zusatz = "";
            this.RegelKurz = "";
        }
    }
}
