using System.Collections.Concurrent;
using System.Text;
using SkiaSharp;

namespace DorsaTia.App.Maps;

/// <summary>
/// Glyph-run fallback for Mapsui vector tiles.
///
/// Rather than cascading each missing glyph through a fixed font list, this policy asks skia
/// once per codepoint which face actually covers it (SKFontManager character match, cached),
/// then splits a string into maximal runs drawn with their own typeface. When the requested
/// typeface covers the whole string it stays exactly one run in that typeface, so the common
/// case adds a single <c>GetGlyphs</c> coverage probe.
///
/// skia matches a face per codepoint without any glyph substitution, so a shaping script's
/// isolated glyphs would render detached and wrongly ordered. Every run therefore records
/// whether it contains a shaping-script codepoint (see <see cref="NeedsShaping(int)"/>).
/// </summary>
public static class GlyphFallback
{
    /// <summary>A maximal run of consecutive codepoints that resolve to the same typeface.</summary>
    public readonly record struct TextRun(string Text, SKTypeface Typeface, bool NeedsShaping);

    // Codepoint -> matched typeface (null when no installed face has the glyph).

    private static readonly ConcurrentDictionary<int, SKTypeface?> MatchCache = new();

    // The shaping scripts: Hebrew, Arabic (with Supplement and Extended-A) and the Hebrew and
    // Arabic presentation forms.
    public static bool NeedsShaping(int codepoint)
    {
        // Ranges are inclusive. Anything outside them, including Syriac at 0x0700-0x074F, counts
        // as not needing shaping.
        return codepoint is >= 0x0590 and <= 0x05FF
            or >= 0x0600 and <= 0x06FF
            or >= 0x0750 and <= 0x077F
            or >= 0x08A0 and <= 0x08FF
            or >= 0xFB1D and <= 0xFB4F
            or >= 0xFB50 and <= 0xFDFF
            or >= 0xFE70 and <= 0xFEFF;
    }

    /// <summary>
    /// Walks whole codepoints, so a surrogate pair is tested as one value and never as two halves.
    /// </summary>
    public static bool NeedsShaping(string text)
    {
        foreach (var codepoint in Codepoints(text))
        {
            if (NeedsShaping(codepoint))
                return true;
        }

        return false;
    }

    /// <summary>True when every character of <paramref name="text"/> has a glyph in <paramref name="typeface"/>.</summary>
    public static bool CoversText(SKTypeface typeface, string text)
    {
        // Null or empty text counts as covered, so SplitRuns returns before probing the typeface.
        if (string.IsNullOrEmpty(text))
            return true;

        // Glyph id 0 is the missing-glyph id. A single 0 means the face lacks at least one
        // character.
        var glyphs = typeface.GetGlyphs(text);
        // An empty glyph array is treated as not covered, so non-empty text without glyphs never
        // takes a one-face fast path.
        return glyphs.Length > 0 && glyphs.All(g => g != 0);
    }

    /// <summary>The installed face that covers <paramref name="codepoint"/>, or null when none does.</summary>
    public static SKTypeface? MatchTypeface(int codepoint)
    {
        // Failed lookups are cached as null too, so a codepoint no face covers is asked about only
        // once. Under contention GetOrAdd may run the factory more than once, but only one result
        // is stored.
        return MatchCache.GetOrAdd(codepoint, cp =>
        {
            try
            {
                return SKFontManager.Default.MatchCharacter(cp);
            }
            catch
            {
                // Any skia failure is treated the same as no matching face.
                return null;
            }
        });
    }

    /// <summary>
    /// Splits <paramref name="text"/> into runs of codepoints that all resolve to the same face.
    /// Spaces join the current run so a mixed Latin/Han label keeps its word spacing. Each run
    /// records whether its text contains a shaping-script codepoint.
    /// </summary>
    public static IReadOnlyList<TextRun> SplitRuns(string text, SKTypeface baseTypeface)
    {
        // Callers always get a list, and it is empty for null or empty text.
        var runs = new List<TextRun>();
        if (string.IsNullOrEmpty(text))
            return runs;

        // Fast path: one typeface covers everything - a single run in the requested typeface.
        if (CoversText(baseTypeface, text))
        {
            // The fast path still computes NeedsShaping, so a fully covered Hebrew label is still
            // flagged.
            runs.Add(new TextRun(text, baseTypeface, NeedsShaping(text)));
            return runs;
        }

        // currentFace stays null until the first codepoint is seen. hasRun tracks that separately
        // from the null check.
        SKTypeface? currentFace = null;
        var hasRun = false;
        var current = new StringBuilder();

        void Flush()
        {
            if (current.Length == 0)
                return;

            var value = current.ToString();
            // A run whose face is still null falls back to the requested typeface.
            runs.Add(new TextRun(value, currentFace ?? baseTypeface, NeedsShaping(value)));
            current.Clear();
        }

        foreach (var codepoint in Codepoints(text))
        {
            // The requested face wins whenever it covers the codepoint. The font manager is
            // consulted only for gaps, and with no match the base face is used, which draws a
            // missing glyph.
            var face = CoversCodepoint(baseTypeface, codepoint)
                ? baseTypeface
                : MatchTypeface(codepoint) ?? baseTypeface;

            // Regular and no-break spaces never start a new run. They stay with the run before
            // them, whatever face they resolve to.
            var space = codepoint == ' ' || codepoint == '\u00A0';

            // The first codepoint fixes the face of the first run, even when it is a space.
            if (!hasRun)
            {
                currentFace = face;
                hasRun = true;
            }
            else if (!space && !ReferenceEquals(face, currentFace) && face.FamilyName != currentFace?.FamilyName)
            {
                Flush();
                currentFace = face;
            }

            // ToText rebuilds surrogate pairs and keeps a lone surrogate value passed through from
            // Codepoints as its own character.
            current.Append(ToText(codepoint));
        }

        // Emits the final run, which the loop leaves pending.
        Flush();
        return runs;
    }

    /// <summary>True when <paramref name="typeface"/> has a glyph for the single codepoint.</summary>
    public static bool CoversCodepoint(SKTypeface typeface, int codepoint)
    {
        // Same zero-glyph rule as CoversText, applied to one codepoint.
        var glyphs = typeface.GetGlyphs(ToText(codepoint));
        return glyphs.Length > 0 && glyphs.All(g => g != 0);
    }

    /// <summary>The string for one codepoint; a lone surrogate value becomes its single char.</summary>
    private static string ToText(int codepoint) =>
        codepoint >= 0xD800 && codepoint <= 0xDFFF
            ? ((char)codepoint).ToString()
            : char.ConvertFromUtf32(codepoint);

    /// <summary>Codepoint enumeration that keeps surrogate pairs (emoji/Plane-1) intact.</summary>
    public static IEnumerable<int> Codepoints(string text)
    {
        for (var i = 0; i < text.Length; i++)
        {
            var high = text[i];
            // Only a well-formed high+low pair is combined. A lone or reversed surrogate is
            // yielded as its own char value.
            if (char.IsHighSurrogate(high) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
            {
                yield return char.ConvertToUtf32(high, text[i + 1]);
                // Skips the low half that was just consumed.
                i++;
            }
            else
            {
                yield return high;
            }
        }
    }
}
