using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DorsaTia.Core.Karte3D
{
    /// <summary>
    /// Reine Regeln für die 3D-Karte, ohne UI/WebView/Binding.
    /// </summary>
    public static class Karte3DRegeln
    {
        /// <summary>Höchstzahl zuverlässiger Stützstellen für setRoute.</summary>
        public const int HoechsteStuetzstellen = 4000;

        /// <summary>Standardlinienfarbe.</summary>
        public const string StandardFarbe = "#FF8C00";

        /// <summary>
        /// Dünnt Punkte gleichmäßig auf höchstens <paramref name="hoechstens"/> aus, zuzüglich
        /// des letzten Punkts. Ist die Eingabe klein genug, wird sie unverändert zurückgegeben.
        /// </summary>
        public static IReadOnlyList<T> Duenne<T>(IReadOnlyList<T> punkte, int hoechstens = HoechsteStuetzstellen)
        {
            // Null and empty input both yield an empty list, never null.
            if (punkte == null || punkte.Count == 0)
                return Array.Empty<T>();
            // The caller's list is returned as-is, with no copy.
            if (punkte.Count <= hoechstens)
                return punkte;
            // This is reached only when thinning is needed. A non-positive limit keeps nothing,
            // not even the last point.
            if (hoechstens <= 0)
                return Array.Empty<T>();

            // Step is at least 1 here, so the sampled indices strictly increase and stay below
            // Count. For example, 10000 points with a limit of 4000 give a step of 2.5, indices
            // 0,2,5,7,…,9997, then 9999.
            double schritt = punkte.Count / (double)hoechstens;
            var ergebnis = new List<T>(hoechstens + 1);
            for (int k = 0; k < hoechstens; k++)
                ergebnis.Add(punkte[(int)(k * schritt)]);
            // Letzten Punkt immer mitnehmen, damit Start/Ziel bleiben.
            ergebnis.Add(punkte[^1]);
            // The result holds hoechstens+1 points, one more than the limit.
            return ergebnis;
        }

        /// <summary>
        /// Eine Zoomstufe weiter heraus als die Hauptkarte, mindestens jedoch 3.
        /// </summary>
        public static double KameraZoom(double hauptkartenZoom) => Math.Max(3.0, hauptkartenZoom - 1.0);

        /// <summary>
        /// Linien­farbe ohne Alpha als #RRGGBB-Hexcode.
        /// Leere oder ungültige Eingabe → <see cref="StandardFarbe"/>.
        /// </summary>
        public static string Linienfarbe(string hexMitOderOhneAlpha)
        {
            // "#80FF8C00" becomes "FF8C00" once the alpha byte is stripped. "#FFF" fails the
            // length check and falls back to the default.
            string roh = (hexMitOderOhneAlpha ?? "").Trim();
            if (roh.StartsWith('#')) roh = roh[1..];
            if (roh.Length == 8) roh = roh[2..];   // AARRGGBB → RRGGBB
            if (roh.Length != 6) return StandardFarbe;
            foreach (char c in roh)
                if (!Uri.IsHexDigit(c)) return StandardFarbe;
            return "#" + roh.ToUpperInvariant();
        }

        /// <summary>
        /// Baut den setRoute-Aufruf aus den Punkten, ausgedünnt auf
        /// <see cref="HoechsteStuetzstellen"/>, je Punkt als <c>[lon, lat]</c>.
        /// </summary>
        public static string BaueSetRoute(
            IReadOnlyList<(double Lat, double Lon)> punkte, string farbeHex)
        {
            // Coordinates are emitted lon-first in GeoJSON order, the reverse of the tuple's
            // Lat/Lon.
            var ausgedünnt = Duenne(punkte, HoechsteStuetzstellen);
            string json = string.Join(",",
                ausgedünnt.Select(p => $"[{Zahl(p.Lon)},{Zahl(p.Lat)}]"));
            // The color is normalised to #RRGGBB so that only hex digits are placed inside the
            // script string literal.
            return $"tdSetRoute([{json}], \"{Linienfarbe(farbeHex)}\");";
        }

        /// <summary>
        /// Baut den setCamera-Aufruf für die 3D-Kartenkamera.
        /// </summary>
        public static string BaueSetCamera(double breite, double laenge, double hauptkartenZoom)
            => $"tdSetCamera({Zahl(breite)},{Zahl(laenge)},{Zahl(KameraZoom(hauptkartenZoom))},null,null,true);";

        /// <summary>
        /// Routenlabels ein-/ausblenden.
        /// </summary>
        public static string BaueSetLabels(bool sichtbar) => $"tdSetLabels({(sichtbar ? "true" : "false")});";

        /// <summary>
        /// Passt die 3D-Ansicht an die gesamte Route an.
        /// </summary>
        public static string BaueFitRoute(double neigung)
            => $"tdFitRoute({Zahl(neigung)});";

        /// <summary>
        /// Änderungs-Guard: gesendet wird nur, wenn sich der Aufruf gegenüber dem
        /// letzten Aufruf geändert hat.
        /// </summary>
        public static bool HatSichGeaendert(string letzterAufruf, string neuerAufruf)
            => !string.Equals(letzterAufruf, neuerAufruf, StringComparison.Ordinal);

        /// <summary>
        /// Zahlenformatierung invariant (Punkt statt Komma).
        /// </summary>
        public static string Zahl(double wert)
            => wert.ToString("0.######", CultureInfo.InvariantCulture);
    }
}
