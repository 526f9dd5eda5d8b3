namespace Mibelix.Banco.DockControls
{
    /// <summary>Zustand eines Dock-Elements (als int in Serialize.DockBar.State gespeichert).</summary>
    public enum DockState
    {
        Open = 0,
        Closed = 1,
        Hidden = 2,
        Windowed = 3,
        Normal = Open,
        Default = Open,
        Expanded = Open,
        Collapsed = Closed,
        // Zustände der alten Startseite (ConvertTo8): Füllen, Normal und Maximal sind offen, ab eMin wird nichts übernommen
        eFuelle = Open, eNorm = Open, eMax = Open, eMin = 3
    }

    /// <summary>Bereich eines Dock-Elements; die Elemente werden nach Align, dann Pos angeordnet.</summary>
    public enum DockAlign
    {
        Top = 0,
        Left = 1,
        Right = 2,
        Bottom = 3,
        eBot = Bottom
    }
}
