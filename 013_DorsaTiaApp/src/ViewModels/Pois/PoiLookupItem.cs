namespace DorsaTia.App.ViewModels.Pois
{
  /// <summary>
  /// Einfacher Eintrag fuer Symbol-/Kategorie-Lookup-Dialoge.
  /// <see cref="Id"/> ist der Schluesselwert, <see cref="Name"/> der
  /// Anzeigetext, <see cref="IconPath"/> der Pfad der Vorschau.
  /// </summary>
  public sealed record PoiLookupItem(int Id, string Name, string IconPath)
  {
    /// <summary>
    /// true fuer einen leeren Eintrag (Id 0 ohne Namen).
    /// </summary>
    public bool IsEmpty => Id == 0 && string.IsNullOrEmpty(Name);

    /// <summary>
    /// Combo boxes and lists without a template show this name.
    /// </summary>
    public override string ToString() => Name;
  }
}
