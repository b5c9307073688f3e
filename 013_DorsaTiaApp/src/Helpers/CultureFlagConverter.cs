using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace DorsaTia.App.Helpers
{
    /// <summary>
    /// Konvertiert einen IETF-Sprachcode (z.B. „de-DE") in das passende Fähnchen
    /// (<c>Assets/Flags/&lt;code&gt;.png</c>). Gibt die Bitmap zurück, oder null,
    /// wenn dafür noch keine Datei existiert.
    /// </summary>
    public sealed class CultureFlagConverter : IValueConverter
    {
        /// <summary>Einmalige Instanz für die View-XAML (<c>{x:Static}</c>).</summary>
        public static readonly CultureFlagConverter Instance = new();
        /// <summary>
        /// Shared across all uses and keyed by the exact code string, so "de-DE" and "de-de" are
        /// cached separately; misses are cached as null too, so a failed lookup is not retried.
        /// </summary>
        private static readonly Dictionary<string, Bitmap?> Cache = new();

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Non-string or blank values yield no flag and are not cached.
            if (value is not string code || string.IsNullOrWhiteSpace(code)) return null;
            if (Cache.TryGetValue(code, out var cached)) return cached;
            Bitmap? bmp = null;
            try
            {
                // Tatsächlich vorhandene Flaggendatei suchen (Varianten/Äquivalenzen wie en-EN → en-GB/en-US).
                var uri = FlaggenDatei(code);
                if (uri is not null)
                {
                    using var stream = AssetLoader.Open(uri);
                    bmp = new Bitmap(stream);
                }
            }
            catch
            {
                bmp = null;
            }
            Cache[code] = bmp;
            return bmp;
        }

        /// <summary>
        /// URI der Flaggendatei zu einem IETF-Sprachcode, anhand von <see cref="Kandidaten"/>. <c>null</c>,
        /// wenn keine passende Datei existiert.
        /// </summary>
        public static Uri? FlaggenDatei(string? code)
        {
            if (string.IsNullOrWhiteSpace(code)) return null;
            // The first candidate whose asset exists wins, so candidate order decides which flag
            // is shown.
            foreach (var name in Kandidaten(code))
            {
                var uri = new Uri($"avares://DorsaTia.App/Assets/Flags/{name}.png");
                if (AssetLoader.Exists(uri)) return uri;
            }
            return null;
        }

        /// <summary>
        /// Kandidaten-Dateinamen (ohne .png) in Prioritätsreihenfolge: zuerst der Code selbst, für Englisch
        /// dann en-US, dann der aus der Sprachfamilie gebildete Code (z.B. de → de-DE). en-EN wird auf en-GB
        /// abgebildet.
        /// </summary>
        public static IEnumerable<string> Kandidaten(string code)
        {
            // en-EN returns only en-GB; the code itself is not tried.
            if (code.Equals("en-EN", StringComparison.OrdinalIgnoreCase))
            {
                yield return "en-GB";   // en-EN ist eine international gültig gehaltene Variante → Union-Jack
                yield break;
            }
            yield return code;
            // Example: "en-AU" tries en-AU, en-US, en-EN; "de" tries de, de-DE.
            var familie = code.Split('-')[0];
            // Only two-letter language parts get derived candidates; longer ones try just the code
            // itself.
            if (familie.Length == 2)
            {
                if (familie.Equals("en", StringComparison.OrdinalIgnoreCase)) yield return "en-US";
                yield return familie.ToLowerInvariant() + "-" + familie.ToUpperInvariant();
            }
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
