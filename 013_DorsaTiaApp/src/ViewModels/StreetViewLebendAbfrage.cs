using System.Text.Json;

namespace DorsaTia.App.ViewModels
{
    /// <summary>
    /// Stand der Lebend-Adressbox: die aktuelle Adresse des Panoramas und ob
    /// der Browser den Fokus hat.
    /// </summary>
    public readonly record struct StreetViewLebendStand(string Adresse, bool BrowserHatFokus);

    /// <summary>
    /// Skripte und Auswertung fuer die Lebend-Adressbox. Die Antwort des
    /// Browsers kann ein- oder zweifach als JSON-String verpackt sein.
    /// </summary>
    public static class StreetViewLebendAbfrage
    {
        /// <summary>
        /// Das Skript, das den aktuellen URL des Panoramas holt.
        /// </summary>
        public const string AdressSkript = "window.location.href";

        /// <summary>Das Skript, das fragt, ob das Browserfenster den Fokus hat.</summary>
        public const string FokusSkript = "document.hasFocus()";

        /// <summary>
        /// Packt die Browser-Antwort aus; null, wenn nichts uebrig bleibt.
        /// </summary>
        public static string LiesAdresse(string antwort)
        {
            // Null, empty and whitespace-only replies all end as null, never as an empty address.
            if (string.IsNullOrWhiteSpace(antwort))
            {
                return null;
            }

            string adresse = Auspacken(antwort.Trim());
            return string.IsNullOrWhiteSpace(adresse) ? null : adresse;
        }

        /// <summary>
        /// «true» oder «false» aus der Antwort; <c>null</c>, wenn die Antwort
        /// keines von beiden ist.
        /// </summary>
        public static bool? LiesFokus(string antwort)
        {
            if (string.IsNullOrWhiteSpace(antwort))
            {
                return null;
            }

            // Case is ignored after unwrapping, so "True" and "\"true\"" both read as true.
            return Auspacken(antwort.Trim()).ToLowerInvariant() switch
            {
                "true" => true,
                "false" => false,
                _ => null,
            };
        }

        /// <summary>Entfernt hoechstens zwei JSON-String-Huellen; was sich nicht
        /// auspacken laesst, bleibt wie es ist.</summary>
        private static string Auspacken(string text)
        {
            // At most two layers are removed; a reply wrapped three times keeps one pair of
            // quotes.
            for (int runde = 0; runde < 2; runde++)
            {
                // Only text that begins and ends with a quote is treated as a JSON string;
                // anything else is passed through as is.
                if (text.Length < 2 || text[0] != '"' || text[^1] != '"')
                {
                    return text;
                }

                try
                {
                    // A JSON null literal cannot reach here because it has no surrounding quotes,
                    // but the null check covers it anyway.
                    var entpackt = JsonSerializer.Deserialize<string>(text);
                    if (entpackt == null)
                    {
                        return text;
                    }

                    text = entpackt.Trim();
                }
                catch (JsonException)
                {
                    // Malformed escapes keep the last readable layer instead of failing the whole
                    // read.
                    return text;
                }
            }

            return text;
        }
    }
}
