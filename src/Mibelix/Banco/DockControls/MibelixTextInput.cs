namespace Mibelix.Banco.DockControls
{
    /// <summary>Eingabefeld der Dock-Seiten: das Textfeld des Programms (MibelixTextBox).</summary>
    public class MibelixTextInput : Mibelix.Banco.Controls.MibelixTextBox
    {
    }
}
