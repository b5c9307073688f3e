namespace DorsaTia.Core.Video;

/// <summary>
/// Überwacht das Laden der Kacheln eines Bildes: fertig nach zwei ruhigen Messungen,
/// Neuladen bei neuen Fehlern (höchstens drei Mal), sonst Zeitüberschreitung nach dem Limit.
/// </summary>
public sealed class KachelWaechter
{
    /// <summary>
    /// Vorgabelimit, wenn kein positives Limit angegeben ist.
    /// </summary>
    public static readonly TimeSpan VorgabeLimit = TimeSpan.FromSeconds(20);

    public const int RuhigeMessungenNoetig = 2;
    public const int MaxWiederholungen = 3;

    private readonly TimeSpan _limit;
    /// <summary>
    /// Call NeuesBild before the first measurement. Until then the start is DateTime's default, and
    /// the limit counts as long exceeded.
    /// </summary>
    private DateTime _beginn;
    private int _ruhig;
    private int _wiederholungen;

    /// <summary>
    /// A zero or negative limit falls back to the 20 s default.
    /// </summary>
    public KachelWaechter(TimeSpan? limit = null) =>
        _limit = limit is { } l && l > TimeSpan.Zero ? l : VorgabeLimit;

    public TimeSpan Limit => _limit;

    /// <summary>Neues Bild: die Uhr und die Zähler beginnen von vorn.</summary>
    public void NeuesBild(DateTime jetzt)
    {
        _beginn = jetzt;
        _ruhig = 0;
        _wiederholungen = 0;
    }

    /// <summary>
    /// Eine Messung: neue Fehler ⇒ Neuladen, nach <see cref="MaxWiederholungen"/> Ladefehler;
    /// sonst zählen ruhige Messungen bis Fertig, nach dem Limit Zeitüberschreitung.
    /// </summary>
    public KachelLage Messung(bool laedt, int neueFehler, DateTime jetzt)
    {
        if (neueFehler > 0)
        {
            // New errors reset the quiet count, so a reload has to settle again from scratch.
            _ruhig = 0;
            // Three reloads are allowed; the fourth measurement with errors reports a load error.
            // Only NeuesBild resets this counter.
            if (_wiederholungen >= MaxWiederholungen) return KachelLage.Ladefehler;
            _wiederholungen++;
            return KachelLage.Neuladen;
        }
        if (laedt) _ruhig = 0; else _ruhig++;
        // Fertig is checked before the timeout, so a load that settles still counts after the
        // limit.
        if (_ruhig >= RuhigeMessungenNoetig) return KachelLage.Fertig;
        return jetzt - _beginn > _limit ? KachelLage.Zeitueberschreitung : KachelLage.Warten;
    }

    /// <summary>
    /// Limit aus einem Text in Millisekunden; ungültig oder nicht positiv ⇒ Vorgabelimit.
    /// </summary>
    public static TimeSpan LimitAusUmgebung(string? wert)
        => int.TryParse(wert, out int ms) && ms > 0 ? TimeSpan.FromMilliseconds(ms) : VorgabeLimit;
}
