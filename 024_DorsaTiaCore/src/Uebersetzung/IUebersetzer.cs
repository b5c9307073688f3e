namespace DorsaTia.Core.Uebersetzung;

/// <summary>
/// Übersetzt einen Anzeigetext von einer Kultur in die andere.
/// </summary>
public interface IUebersetzer
{
    /// <summary>
    /// Returns null when there is no translation.
    /// </summary>
    Task<string?> UebersetzeAsync(
        string text, string vonKultur, string nachKultur,
        CancellationToken abbruch = default);
}
