using DorsaTia.Core.Maps;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Maps;

/// <summary>
/// Read/write access to the persisted Curvy overlay tier checkboxes.
/// Defaults (T1+T2+T3 on) live in CurvyTierSelection.All and are only stored
/// once the user first changes a checkbox - the absent-key default then
/// reads back as On via the regular Get&lt;bool&gt; fallback.
/// </summary>
public static class CurvyTierSettings
{
    public const string Tier1Key = "CurvyTier1Enabled";
    public const string Tier2Key = "CurvyTier2Enabled";
    public const string Tier3Key = "CurvyTier3Enabled";

    /// <summary>Landschafts-Ebenen: die "scenic"-Stufen kann man einzeln
    /// ein-/ausschalten.</summary>
    public const string ScenicTopKey = "CurvyScenicTopEnabled";
    public const string ScenicGoodKey = "CurvyScenicGoodEnabled";

    public const string ScenicActiveKey = "ScenicRoadsActive";

    public const string CurvyActiveKey = "CurvyRoadsOverlayEnabled";

    /// <summary>
    /// The overlay counts as active until the key is first stored.
    /// </summary>
    public const bool CurvyActiveDefault = true;

    /// <summary>
    /// Indices 4 and 5 follow the curvy tiers 1 to 3 so a single int covers every checkbox in KeyOf
    /// and Write.
    /// </summary>
    public const int ScenicTopIndex = 4;
    public const int ScenicGoodIndex = 5;

    public static string? KeyOf(int tier) => tier switch
    {
        1 => Tier1Key,
        2 => Tier2Key,
        3 => Tier3Key,
        ScenicTopIndex => ScenicTopKey,
        ScenicGoodIndex => ScenicGoodKey,
        _ => null
    };

    /// <summary>
    /// Defaults here have to match those in Write and WriteScenicActive: tiers 1 to 3 and
    /// scenic-top default on, scenic-good defaults off.
    /// </summary>
    public static CurvyTierSelection Read(ISettingsService? settings) => settings is null
        ? CurvyTierSelection.All
        : new CurvyTierSelection(
            settings.Get(Tier1Key, true),
            settings.Get(Tier2Key, true),
            settings.Get(Tier3Key, true),
            settings.Get(ScenicTopKey, true),
            settings.Get(ScenicGoodKey, false));

    public static void Write(ISettingsService? settings, int tier, bool enabled)
    {
        if (settings is null) return;
        var key = KeyOf(tier);
        // Unknown tier numbers are ignored without writing or saving anything.
        if (key is null) return;
        settings.Set(key, enabled);

        // Eine einzelne Landschafts-Ebene einschalten macht die
        // Landschafts-Karte wieder aktiv; ist danach keine Landschafts-Ebene
        // mehr an, wird auch die Landschafts-Karte ausgeschaltet.
        if (tier is ScenicTopIndex or ScenicGoodIndex)
        {
            if (enabled) settings.Set(ScenicActiveKey, true);
            else if (!settings.Get(ScenicTopKey, true) && !settings.Get(ScenicGoodKey, false))
                settings.Set(ScenicActiveKey, false);
        }

        // Gleiches Muster fuer die Krümmungskarte: irgendeine der drei
        // Krümmungs-Ebenen wieder einschalten macht die Karte wieder sichtbar.
        if (tier is >= 1 and <= 3)
        {
            if (enabled) settings.Set(CurvyActiveKey, true);
            else if (!settings.Get(Tier1Key, true) && !settings.Get(Tier2Key, true) && !settings.Get(Tier3Key, true))
                settings.Set(CurvyActiveKey, false);
        }

        // A failed save is ignored; the values stay set in memory for this session.
        try { settings.Save(); } catch { }
    }

    public static bool IsCurvyActive(ISettingsService? settings)
        => settings is not null && settings.Get(CurvyActiveKey, CurvyActiveDefault);

    public static void WriteCurvyActive(ISettingsService? settings, bool active)
    {
        if (settings is null) return;
        // Switching the overlay on while every curvy tier is off would show nothing, so all three
        // tiers are re-enabled first. IsAnyEnabled counts only the three curvy tiers, so scenic
        // tiers do not block this reset.
        if (active && !Read(settings).IsAnyEnabled)
        {
            settings.Set(Tier1Key, true);
            settings.Set(Tier2Key, true);
            settings.Set(Tier3Key, true);
        }
        settings.Set(CurvyActiveKey, active);
        try { settings.Save(); } catch { }
    }

    /// <summary>Ist die Landschafts-Karte (Schalter im Karten-Panel) aktiv?
    /// Standardmäßig aus.</summary>
    public static bool IsScenicActive(ISettingsService? settings)
        => settings is not null && settings.Get(ScenicActiveKey, false);

    /// <summary>Wird die Landschafts-Karte aktiviert, ohne dass eine ihrer
    /// beiden Ebenen-Checkboxen an ist, schaltet die App die Top-Ebene
    /// ein.</summary>
    public static void WriteScenicActive(ISettingsService? settings, bool active)
    {
        if (settings is null) return;
        if (active && !settings.Get(ScenicTopKey, true)
            && !settings.Get(ScenicGoodKey, false))
        {
            settings.Set(ScenicTopKey, true);
        }
        settings.Set(ScenicActiveKey, active);
        try { settings.Save(); } catch { }
    }
}
