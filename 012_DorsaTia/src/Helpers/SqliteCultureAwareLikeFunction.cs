using System;
using System.Data.SQLite;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Skalare SQLite-Funktion <c>like(muster, text)</c>, die das eingebaute <c>LIKE</c> ersetzt.
    /// <c>%</c> steht für beliebig viele (auch null) Zeichen, <c>_</c> für genau ein Zeichen;
    /// alle anderen Zeichen werden ohne Beachtung der Groß-/Kleinschreibung über
    /// <see cref="char.ToUpperInvariant(char)"/> verglichen, also auch außerhalb des ASCII-Bereichs
    /// (z. B. Umlaute).
    /// </summary>
    [SQLiteFunction(Name = "like", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class SqliteCultureAwareLikeFunction : SQLiteFunction
    {
        /// <summary>args[0] ist das (potenziell mit % umgebene) Muster, args[1] der zu durchsuchende Text.</summary>
        public override object Invoke(object[] args)
        {
            if (args == null || args.Length < 2)
            {
                // Too few arguments count as no match rather than an SQL error.
                return false;
            }

            if (args[0] == null || args[0] is DBNull || args[1] == null || args[1] is DBNull)
            {
                // Like SQL LIKE, a NULL pattern or NULL text yields NULL, not false.
                return null;
            }

            string pattern = Convert.ToString(args[0]);
            string haystack = Convert.ToString(args[1]);
            return Matches(pattern, haystack);
        }

        /// <summary>
        /// Abgleich eines LIKE-Musters gegen <paramref name="text"/>: <c>%</c> = beliebig viele bzw.
        /// null Zeichen, <c>_</c> = genau ein Zeichen, sonst zeichenweiser Vergleich ohne Beachtung der
        /// Groß-/Kleinschreibung. Liefert <c>false</c>, wenn Muster oder Text <c>null</c> sind.
        /// </summary>
        public static bool Matches(string pattern, string text)
        {
            if (pattern == null || text == null)
            {
                return false;
            }

            int pi = 0;
            int si = 0;

            // Pattern index of the last seen %, or -1 if none; used to backtrack when a literal
            // fails.
            int starPos = -1;
            // Text position the last % currently stands for up to; each backtrack lets the %
            // absorb one more character.
            int matchPos = 0;

            while (si < text.Length)
            {
                // A literal or _ is tried before %, so a literal % in the text matches only
                // through a wildcard.
                if (pi < pattern.Length && (pattern[pi] == '_' || (pattern[pi] != '%' && SindGleich(pattern[pi], text[si]))))
                {
                    pi++;
                    si++;
                    continue;
                }

                if (pi < pattern.Length && pattern[pi] == '%')
                {
                    starPos = pi;
                    matchPos = si;
                    pi++;
                    continue;
                }

                // Example: pattern "%ab" against "aab" fails at the second 'a', then retries with
                // the % absorbing one more character and matches.
                if (starPos >= 0)
                {
                    pi = starPos + 1;
                    matchPos++;
                    si = matchPos;
                    continue;
                }

                // A mismatch with no earlier % to fall back on means no match.
                return false;
            }

            // Trailing % signs can match nothing, so "abc%" matches "abc".
            while (pi < pattern.Length && pattern[pi] == '%')
            {
                pi++;
            }

            // An empty pattern matches only an empty text.
            return pi >= pattern.Length;
        }

        /// <summary>
        /// Vergleicht zwei UTF-16-Einheiten nach <see cref="char.ToUpperInvariant(char)"/>.
        /// </summary>
        private static bool SindGleich(char muster, char text)
        {
            // Compares each char on its own, so characters whose uppercase form takes more than
            // one char, or surrogate pairs, are not folded together.
            return char.ToUpperInvariant(muster) == char.ToUpperInvariant(text);
        }
    }
}
