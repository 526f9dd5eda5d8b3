namespace Mibelix.Banco.Exe.Layout
{
    /// <summary>Eintrag der Layoutliste von Allgemein (mList); die Seite legt noch keine Einträge an.</summary>
    public class RowData
    {
    }
}
