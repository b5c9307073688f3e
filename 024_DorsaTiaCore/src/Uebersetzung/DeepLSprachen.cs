namespace DorsaTia.Core.Uebersetzung;

using System;
using System.Collections.Generic;

/// <summary>
/// Wie DeepL die Sprachen nennt.
/// <para>
/// DeepL kennt <b>Quell- und Zielsprache als verschiedene Listen</b>: als Ziel ist Englisch
/// immer eine Landesfassung, die Quelle dagegen <b>muss</b> <c>EN</c> heissen - <c>en-GB</c> als
/// Quelle wertet DeepL als ungueltigen Parameter.
/// </para>
/// </summary>
public static class DeepLSprachen
{
    /// <summary>
    /// Fallback when a culture is unknown or empty; English as source must stay the bare "EN",
    /// never a country variant.
    /// </summary>
    public const string QuelleStandard = "EN";
    /// <summary>
    /// Fallback target for unknown cultures; target English always carries a country variant, so
    /// "en" maps here too.
    /// </summary>
    public const string ZielStandard = "EN-GB";

    /// <summary>Welcher DeepL-Sprach-Code zu einer Kultur gehoert - als Quelle.</summary>
    public static string AlsQuelle(string kultur)
        => Quelle.TryGetValue(Normiere(kultur), out var c) ? c : QuelleStandard;

    /// <summary>Welcher DeepL-Sprach-Code zu einer Kultur gehoert - als Ziel.</summary>
    public static string AlsZiel(string kultur)
        => Ziel.TryGetValue(Normiere(kultur), out var c) ? c : ZielStandard;

    /// <summary>Ist die Kultur in DeepL ueberhaupt benannt?</summary>
    public static bool IstBekannt(string kultur)
        => Ziel.ContainsKey(Normiere(kultur));

    /// <summary>
    /// Lohnt sich ein Aufruf? Zwei Kulturen mit demselben Ziel-Code ergeben dasselbe.
    /// </summary>
    public static bool LohntSich(string von, string nach)
        => !string.IsNullOrWhiteSpace(von)
        && !string.IsNullOrWhiteSpace(nach)
        && !string.Equals(AlsZiel(von), AlsZiel(nach), StringComparison.OrdinalIgnoreCase);

    /// <summary>Quellsprachen, mit und ohne Kulturmerkmal.</summary>
    static readonly Dictionary<string, string> Quelle = new(StringComparer.OrdinalIgnoreCase)
    {
        ["en-US"] = "EN",   ["en-GB"] = "EN",   ["en"] = "EN",
        ["de-DE"] = "DE",   ["de"] = "DE",
        ["it-IT"] = "IT",   ["it"] = "IT",
        ["fr-FR"] = "FR",   ["fr"] = "FR",
        ["es-ES"] = "ES",   ["es"] = "ES",
        ["nl-NL"] = "NL",   ["nl"] = "NL",
        ["pt-PT"] = "PT",   ["pt"] = "PT",
        ["zh-CN"] = "ZH",   ["zh"] = "ZH",
        ["ru-RU"] = "RU",   ["ru"] = "RU",
        ["ja-JP"] = "JA",   ["ja"] = "JA",
        ["ro-RO"] = "RO",   ["ro"] = "RO"
    };

    /// <summary>Zielsprachen.</summary>
    static readonly Dictionary<string, string> Ziel = new(StringComparer.OrdinalIgnoreCase)
    {
        ["en-US"] = "EN-US",   ["en-GB"] = "EN-GB",   ["en"] = "EN-GB",
        ["de-DE"] = "DE",      ["de"] = "DE",
        ["it-IT"] = "IT",      ["it"] = "IT",
        ["fr-FR"] = "FR",      ["fr"] = "FR",
        ["es-ES"] = "ES",      ["es"] = "ES",
        ["nl-NL"] = "NL",      ["nl"] = "NL",
        ["pt-PT"] = "PT-PT",   ["pt"] = "PT-PT",
        ["zh-CN"] = "ZH",      ["zh"] = "ZH",
        ["ru-RU"] = "RU",      ["ru"] = "RU",
        ["ja-JP"] = "JA",      ["ja"] = "JA",
        ["ro-RO"] = "RO",      ["ro"] = "RO"
    };

    /// <summary>
    /// Null becomes empty and surrounding spaces are dropped, so " de " finds "de"; an empty key
    /// matches nothing and falls back to the defaults.
    /// </summary>
    private static string Normiere(string kultur) => (kultur ?? "").Trim();
}
