namespace DorsaTia.Data;

/// <summary>
///   Übersetzte Texte dieser Assembly; fehlt ein Schlüssel, greift der deutsche Rückfall.
/// </summary>
public static class DataTexte
{
  /// <summary>Liefert zu einem Schlüssel den übersetzten Text.</summary>
  public static Func<string, string>? Resolver { get; set; }

  /// <summary>
  ///   Liefert den übersetzten Text zu einem Schlüssel; fehlt eine Übersetzung oder gleicht sie
  ///   dem Schlüssel, kommt der deutsche Rückfall zurück.
  /// </summary>
  public static string TrOr(string key, string rueckfall)
  {
    string? tr = Resolver?.Invoke(key);

    // A resolver that echoes the key back counts as having no translation, so the key text never
    // reaches the user.
    return string.IsNullOrEmpty(tr) || tr == key ? rueckfall : tr;
  }

  /// <summary>Wie <see cref="TrOr(string, string)" />, der gefundene Text als Schablone über die Werte gelegt.</summary>
  public static string TrOr(string key, string rueckfall, params object?[] werte) =>
    string.Format(System.Globalization.CultureInfo.CurrentCulture, TrOr(key, rueckfall), werte);
}
