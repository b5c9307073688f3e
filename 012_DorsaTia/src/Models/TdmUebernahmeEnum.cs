namespace DorsaTia.Models
{
    /// <summary>
    /// Ob eingebettete Einstellungen einer TDM-Datei uebernommen werden.
    /// </summary>
    public enum TdmUebernahmeEnum
    {
        Fragen,
        Immer,
        Nie
    }
}
