namespace Mibelix.Banco.WpfControls
{
    /// <summary>Eintrag der Turnus-Auswahl: Monate (negativ: Wochen), 0 einmalig.</summary>
    public class clsTurnus
    {
        public string Text { get; set; }
        public int Turnus { get; set; }
        public override string ToString() { return Text; }
    }
}
