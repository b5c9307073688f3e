/*
 * Loads and stores the route document options through a settings service under fixed keys. Lade
 * starts from new options and fills nine values from the store, using a default wherever a key is
 * missing. Enum values are stored as ints and checked against their enum before use, so unknown
 * numbers fall back to the enum default. Speichere writes the same keys in the same int form and
 * then calls Save, so a saved set reads back unchanged.
 */
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;
using DorsaTia.Core.Teilen;

namespace DorsaTia.App.Services.Teilen;

/// <summary>Merkt sich die Vorgaben des Routendokuments ueber den vorhandenen <see cref="ISettingsService"/>.</summary>
public static class KiDokumentEinstellungen
{
    /// <summary>
    /// These strings are the stored names, and Lade and Speichere must use the same key for each
    /// value or saved choices are not found again.
    /// </summary>
    public const string KeySprache = "AiRouteLanguage";
    public const string KeyPerspektive = "AiRoutePerspective";
    public const string KeyDetails = "AiRouteDetails";
    public const string KeyPunktart = "AiRouteRoutePointType";
    public const string KeyTemperatur = "AiTemperature";
    public const string KeyPois = "IsAiIncludePOIsEnabled";
    public const string KeyZusammenfassung = "IsAiCreateSummaryEnabled";
    public const string KeyIntro = "IsAiCreateIntroEnabled";
    public const string KeyOutro = "IsAiCreateOutroEnabled";

    public static KiDokumentOptionen Lade(ISettingsService? settings)
    {
        var o = new KiDokumentOptionen();
        // Without a settings service, the options keep their constructor values.
        if (settings is null) return o;
        // The fallback also covers a stored null, so SpracheIso is never null after loading.
        o.SpracheIso = settings.Get(KeySprache, "de-DE") ?? "de-DE";
        // A stored number that no enum member has, for example 7, yields default(T), which is the
        // value 0.
        o.Perspektive = Enumwert(settings.Get(KeyPerspektive, 0), default(AIDescriptionPerspectiveEnum));
        o.Details = Enumwert(settings.Get(KeyDetails, 0), default(AIDescriptionDetailsEnum));
        o.Punktart = Enumwert(settings.Get(KeyPunktart, 0), default(AIDescriptionRoutePointTypeEnum));
        o.Temperatur = settings.Get(KeyTemperatur, 1.0);
        o.PoisEinbeziehen = settings.Get(KeyPois, false);
        o.Zusammenfassung = settings.Get(KeyZusammenfassung, false);
        o.Intro = settings.Get(KeyIntro, false);
        o.Outro = settings.Get(KeyOutro, false);
        return o;
    }

    public static void Speichere(ISettingsService? settings, KiDokumentOptionen o)
    {
        if (settings is null) return;
        settings.Set(KeySprache, o.SpracheIso);
        // The enums are cast to int here so that Enumwert can read them back in Lade.
        settings.Set(KeyPerspektive, (int)o.Perspektive);
        settings.Set(KeyDetails, (int)o.Details);
        settings.Set(KeyPunktart, (int)o.Punktart);
        settings.Set(KeyTemperatur, o.Temperatur);
        settings.Set(KeyPois, o.PoisEinbeziehen);
        settings.Set(KeyZusammenfassung, o.Zusammenfassung);
        settings.Set(KeyIntro, o.Intro);
        settings.Set(KeyOutro, o.Outro);
        // Save runs once, after all nine Set calls.
        settings.Save();
    }

    /// <summary>
    /// The boxed int is unboxed straight to T, which relies on the enum's underlying type being
    /// int.
    /// </summary>
    private static T Enumwert<T>(int wert, T vorgabe) where T : struct, Enum => Enum.IsDefined(typeof(T), wert) ? (T)(object)wert : vorgabe;
}
