namespace DorsaTia.Data;

/// <summary>
///   Der SQLite-Vergleich <c>A LIKE B</c>, auf .NET nachgebildet: <c>%</c> steht für beliebig
///   viele Zeichen, <c>_</c> für genau eines, und Groß-/Kleinschreibung zählt nicht — auch
///   außerhalb von ASCII.
/// </summary>
public static class SqliteLike
{
  /// <summary>
  /// Comparison uses upper case from the invariant culture, so non-ASCII letters also match
  /// regardless of case.
  /// </summary>
  private static bool AreEqual(char a, char b) =>
    a == b || char.ToUpperInvariant(a) == char.ToUpperInvariant(b);

  /// <summary>
  ///   <c>text LIKE pattern</c>; null, wenn einer der beiden Werte null ist.
  /// </summary>
  public static bool? Invoke(string? pattern, string? text)
  {
    if (pattern is null || text is null)
    {
      return null;
    }

    return Matches(pattern, text);
  }

  /// <summary>
  ///   <c>text LIKE pattern ESCAPE escape</c>; null, wenn Muster oder Text null ist. Ein leeres
  ///   Fluchtzeichen gilt als keines.
  /// </summary>
  public static bool? Invoke(string? pattern, string? text, string? escape)
  {
    if (pattern is null || text is null)
    {
      return null;
    }

    if (string.IsNullOrEmpty(escape))
    {
      return Matches(pattern, text);
    }

    // Only the first character of a longer escape string is used.
    return Matches(pattern, text, escape![0]);
  }

  /// <summary>
  ///   True, wenn <paramref name="text" /> auf <paramref name="pattern" /> passt.
  /// </summary>
  public static bool Matches(string pattern, string text) => Matches(pattern, text, null);

  /// <summary>
  ///   Der Vergleich in einem Durchgang: passt ein Zeichen nicht, wird ab dem letzten <c>%</c>
  ///   eine Stelle weiter im Text neu versucht. Ein Zeichen nach dem Fluchtzeichen gilt wörtlich.
  /// </summary>
  public static bool Matches(string pattern, string text, char? escape)
  {
    int pi = 0;
    int ti = 0;

    int starPattern = -1;
    int starText = -1;

    while (ti < text.Length)
    {
      // ein Zeichen nach dem Fluchtzeichen gilt wörtlich
      bool escaped = escape.HasValue && pi + 1 < pattern.Length && pattern[pi] == escape.Value;
      int idx = escaped ? pi + 1 : pi;

      if (!escaped && pi < pattern.Length && pattern[pi] == '%')
      {
        // The position after "%" and the text position are saved, so a later mismatch can
        // backtrack to them.
        starPattern = pi++;
        starText = ti;
      }
      else if (idx < pattern.Length && (!escaped && pattern[idx] == '_' || AreEqual(pattern[idx], text[ti])))
      {
        pi = idx + 1;
        ti++;
      }
      else if (starPattern >= 0)
      {
        // das letzte % deckt ein Zeichen mehr ab
        pi = starPattern + 1;
        // Each retry lets "%" absorb one more text character; only the most recent "%" is retried.
        ti = ++starText;
      }
      else
      {
        return false;
      }
    }

    // am Ende dürfen nur noch % übrig sein
    while (pi < pattern.Length)
    {
      if (escape.HasValue && pattern[pi] == escape.Value)
      {
        // An escape left over at the end still needs a character to follow, so the match fails.
        return false;
      }

      if (pattern[pi] != '%')
      {
        return false;
      }

      pi++;
    }

    return true;
  }

}
