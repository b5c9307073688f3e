using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DorsaTia.Offline;

/// <summary>
/// Host-agnostic SkiaSharp glyph coverage + per-run font selection helpers.
///
/// Lets callers draw mixed-script / mixed-emoji strings as real SkiaSharp glyphs
/// and fall back to a system font for anything the primary typeface does not
/// cover, instead of DrawText silently dropping those runs to .notdef.
/// </summary>
public static class GlyphFallback
{
    /// <summary>
    /// One run of text drawn with a single typeface. Mixed-script strings are split
    /// into multiple runs by <see cref="SplitRuns"/>.
    /// </summary>
    public readonly record struct TextRun(string Text, SkiaSharp.SKTypeface Typeface, bool NeedsShaping);

    /// <summary>Process-lifetime memo of font-manager matches per codepoint.</summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<int, SkiaSharp.SKTypeface> MatchCache = new();

    /// <summary>
    /// True when a codepoint is in a Hebrew or Arabic block, whose contextual forms
    /// and right-to-left order need a glyph shaper rather than plain drawing.
    /// </summary>
    public static bool NeedsShaping(int codepoint) =>
           (codepoint >= 0x0590 && codepoint <= 0x05FF)
        || (codepoint >= 0x0600 && codepoint <= 0x06FF)
        || (codepoint >= 0x0750 && codepoint <= 0x077F)
        || (codepoint >= 0x08A0 && codepoint <= 0x08FF)
        || (codepoint >= 0xFB1D && codepoint <= 0xFB4F)
        || (codepoint >= 0xFB50 && codepoint <= 0xFDFF)
        || (codepoint >= 0xFE70 && codepoint <= 0xFEFF);

    /// <summary>True when any codepoint of <paramref name="text"/> is shaping-script (see
    /// <see cref="NeedsShaping(int)"/>).</summary>
    public static bool NeedsShaping(string text)
    {
        foreach (var cp in Codepoints(text))
            if (NeedsShaping(cp)) return true;
        return false;
    }

    /// <summary>Whether <paramref name="typeface"/> has a glyph for <paramref name="codepoint"/>.
    /// GetGlyphs returns the notdef glyph (0) for an uncovered character.</summary>
    public static bool CoversCodepoint(SkiaSharp.SKTypeface typeface, int codepoint)
    {
        // Codepoints can yield a lone surrogate value from malformed text, which ToText keeps as
        // its own character.
        var glyphs = typeface.GetGlyphs(ToText(codepoint));
        // An empty glyph array counts as not covered, so a face that returns nothing never claims
        // the codepoint.
        return glyphs.Length > 0 && glyphs.All(g => g != 0);
    }

    /// <summary>Whether every codepoint of <paramref name="text"/> has a glyph in <paramref name="typeface"/>.</summary>
    public static bool CoversText(SkiaSharp.SKTypeface typeface, string text)
    {
        // Empty text counts as covered, so SplitRuns returns early before asking the typeface for
        // glyphs.
        if (string.IsNullOrEmpty(text)) return true;
        var glyphs = typeface.GetGlyphs(text);
        return glyphs.Length > 0 && glyphs.All(g => g != 0);
    }

    /// <summary>
    /// The system typeface the default font manager matches for <paramref name="codepoint"/>,
    /// memoized per codepoint for the process lifetime. Null when there is no match or
    /// the lookup fails.
    /// </summary>
    public static SkiaSharp.SKTypeface MatchTypeface(int codepoint)
        => MatchCache.GetOrAdd(codepoint, cp =>
        {
            // Failures are cached as null too, so a codepoint that failed once is never looked up
            // again in this process.
            try { return SkiaSharp.SKFontManager.Default.MatchCharacter(cp); }
            catch { return null; }
        });

    /// <summary>
    /// Splits <paramref name="text"/> into maximal single-typeface runs. Codepoints that
    /// <paramref name="baseTypeface"/> covers stay on it; the rest get the
    /// <see cref="MatchTypeface"/> match. Spaces never start a new run, and faces of
    /// the same family share one run.
    /// </summary>
    public static IReadOnlyList<TextRun> SplitRuns(string text, SkiaSharp.SKTypeface baseTypeface)
    {
        var runs = new List<TextRun>();
        if (string.IsNullOrEmpty(text)) return runs;

        // Common case: the primary face covers the whole string — one run, one shaper.
        if (CoversText(baseTypeface, text))
        {
            // Shaping is decided for the whole string, so one Hebrew letter marks the entire run
            // for the shaper.
            runs.Add(new TextRun(text, baseTypeface, NeedsShaping(text)));
            return runs;
        }

        SkiaSharp.SKTypeface currentFace = null;
        var currentInit = false;
        var current = new StringBuilder();

        void Flush()
        {
            if (current.Length == 0) return;
            var s = current.ToString();
            // The null check covers a null base typeface, where the run falls back to the base
            // face reference.
            runs.Add(new TextRun(s, currentFace ?? baseTypeface, NeedsShaping(s)));
            current.Clear();
        }

        foreach (var cp in Codepoints(text))
        {
            SkiaSharp.SKTypeface face;
            if (CoversCodepoint(baseTypeface, cp)) face = baseTypeface;
            else
            {
                var primary = MatchTypeface(cp);
                // No fallback match: stay on the base face so the codepoint draws
                // its own notdef.
                face = primary ?? baseTypeface;
            }
            // Space and no-break space join whichever run is open, so "abc 中" splits only at the
            // CJK character and the space stays with "abc".
            var isSpace = cp == 0x20 || cp == 0xA0;
            // The first codepoint always sets the face, even a space, so a leading space takes the
            // face it maps to.
            if (!currentInit) { currentFace = face; currentInit = true; }
            else if (!isSpace && !ReferenceEquals(face, currentFace))
            {
                // Different typeface objects of the same family stay in one run.
                if (face?.FamilyName != currentFace?.FamilyName)
                {
                    Flush();
                    currentFace = face;
                }
            }
            current.Append(ToText(cp));
        }
        // Emits the last open run; without this the trailing text would be dropped.
        Flush();
        return runs;
    }

    /// <summary>The string for one codepoint; a lone surrogate value becomes its single char.</summary>
    private static string ToText(int codepoint) =>
        codepoint >= 0xD800 && codepoint <= 0xDFFF
            ? ((char)codepoint).ToString()
            : char.ConvertFromUtf32(codepoint);

    /// <summary>Codepoints of <paramref name="text"/> (surrogate-aware).</summary>
    public static IEnumerable<int> Codepoints(string text)
    {
        for (var i = 0; i < text.Length; i++)
        {
            int cp = text[i];
            // A high surrogate without a low partner is returned as its own value and not paired.
            if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
            {
                cp = char.ConvertToUtf32(text[i], text[i + 1]);
                i++;
            }
            yield return cp;
        }
    }
}
