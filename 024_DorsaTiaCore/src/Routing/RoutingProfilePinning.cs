using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing;

/// <summary>
/// Besondere Einträge in der Profilliste: Werkseinträge, ausgemusterte Werksprofile und
/// festgepinnte Einträge. In der Ansicht stehen die vorn angehefteten vorn, die anderen danach
/// und die hinten angehefteten (Werkseintrag 'Allanex') am Ende.
/// Ein ausgemustertes Werksprofil zählt NICHT als eigenes Profil: es wird beim Laden aussortiert.
/// </summary>
public static class RoutingProfilePinning
{
    /// <summary>Kennung des Werkseintrags 'Offline'.</summary>
    public const string OfflineGuid = "a7c45e10-2b9f-4d83-9e61-58f0c3aa7b21";

    /// <summary>Werkseintrag 'Allanex' - wird hinten angehängt.</summary>
    public const string AllanexGuid = "9c1e2b7a-4f5d-4e86-b1a9-6e0d8c3f7a54";

    /// <summary>Stabile Kennungen der Werkseinträge.</summary>
    public const string MotorradKurvigGuid = "6b0e1a01-7d3c-4c1e-9a10-000000000001";

    public const string AutoSchnellGuid = "6b0e1a01-7d3c-4c1e-9a10-000000000002";

    public const string WohnmobilSchnellGuid = "6b0e1a01-7d3c-4c1e-9a10-000000000003";

    public const string LkwSchnellGuid = "6b0e1a01-7d3c-4c1e-9a10-000000000004";

    public const string FahrradGuid = "6b0e1a01-7d3c-4c1e-9a10-000000000005";

    public const string RennradGuid = "6b0e1a01-7d3c-4c1e-9a10-000000000006";

    public const string MountainbikeGuid = "6b0e1a01-7d3c-4c1e-9a10-000000000007";

    public const string LaufenGuid = "6b0e1a01-7d3c-4c1e-9a10-000000000008";

    public const string WandernGuid = "6b0e1a01-7d3c-4c1e-9a10-000000000009";

    public const string LuftlinieGuid = "6b0e1a01-7d3c-4c1e-9a10-00000000000a";

    /// <summary>Die 10 Werkseinträge, in der Reihenfolge der Werksliste.</summary>
    public static readonly IReadOnlyList<string> FactoryGuidsV8 = new[]
    {
        MotorradKurvigGuid, AutoSchnellGuid, WohnmobilSchnellGuid, LkwSchnellGuid,
        FahrradGuid, RennradGuid, MountainbikeGuid, LaufenGuid, WandernGuid,
        LuftlinieGuid,
    };

    /// <summary>Kennung eines Werkseintrags?</summary>
    public static bool IsFactoryGuidV8(string? guid) =>
        guid is not null &&
        FactoryGuidsV8.Any(f => string.Equals(f, guid, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Kennungen ausgemusterter Werksprofile. Aussortieren heisst: Umbenennen der Datei mit der
    /// Endung '.entfernt', nie Löschen.
    /// </summary>
    public static readonly IReadOnlyList<string> RetiredFactoryGuids = new[]
    {
        "b1e7d3a4-6c08-4f21-90d5-2a7e1f4b8c30", "c2f8e4b5-7d19-4a32-81e6-3b8f2a5c9d41",
        "d3a9f5c6-8e2a-4b43-92f7-4c9a3b6daf52", "e4baf6d7-9f3b-4c54-a308-5daa4c7eb063",
    };

    private static readonly Regex FuehrendeNummer = new(@"^\s*\d+\s*-\s*", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    private static readonly Regex ValhallaZusatz = new(@"\s*\(Valhalla\)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly PropertyInfo[] NameProperties = typeof(RoutingProfile).GetProperties()
        .Where(p => p.Name.StartsWith("DisplayName", StringComparison.Ordinal) && p.PropertyType == typeof(string) && p.CanWrite)
        .ToArray();

    /// <summary>Ausgemustertes Werksprofil?</summary>
    public static bool IsRetiredFactoryProfile(RoutingProfile? p) =>
        p?.GUID is not null &&
        RetiredFactoryGuids.Any(r => string.Equals(r, p.GUID, StringComparison.OrdinalIgnoreCase));

    /// <summary>Stabile Kennung eines ausgemusterten Werksprofils?</summary>
    public static bool IsRetiredFactoryGuid(string? guid) =>
        guid is not null && RetiredFactoryGuids.Any(r => string.Equals(r, guid, StringComparison.OrdinalIgnoreCase));

    /// <summary>Welche besondere Stelle steht diesem Eintrag zu?</summary>
    public static RoutingProfilePin PinOf(RoutingProfile? p)
    {
        // A missing profile or GUID gets no special place, so it sorts and moves like any other
        // entry.
        if (p?.GUID is null) return RoutingProfilePin.None;
        // Only the Allanex entry is pinned, and it is pinned last. Nothing returns First yet, so
        // the First branches elsewhere stay unused until a GUID is mapped here.
        if (string.Equals(p.GUID, AllanexGuid, StringComparison.OrdinalIgnoreCase)) return RoutingProfilePin.Last;
        return RoutingProfilePin.None;
    }

    /// <summary>Wird dieser Eintrag vom Sortieren nicht berührt?</summary>
    public static bool IsPinned(RoutingProfile? p) => PinOf(p) != RoutingProfilePin.None;

    /// <summary>
    /// Bringt die Liste in die angezeigte Reihenfolge: die vorn Festgepinnten vor allem anderen,
    /// die hinten Festgepinnten ans Ende, alles andere in seiner bisherigen Reihenfolge dazwischen.
    /// Gibt <c>true</c>, wenn sich die Reihenfolge dabei geändert hat.
    /// </summary>
    public static bool Arrange(List<RoutingProfile> profiles)
    {
        // Each group is a Where over the original list, so entries keep their relative order
        // within their group. An empty list gives an empty result and no change.
        var arrangiert = profiles
            .Where(p => PinOf(p) == RoutingProfilePin.First)
            .Concat(profiles.Where(p => PinOf(p) == RoutingProfilePin.None))
            .Concat(profiles.Where(p => PinOf(p) == RoutingProfilePin.Last))
            .ToList();

        // The comparison is by reference, not by content, so reordering two equal-looking profiles
        // still counts as a change.
        var weiter = !arrangiert.SequenceEqual(profiles, ReferenceEqualityComparer.Instance);
        if (weiter)
        {
            // The list is refilled in place because callers hold this same List instance.
            profiles.Clear();
            profiles.AddRange(arrangiert);
        }

        return weiter;
    }

    /// <summary>
    /// Wohin ein Eintrag beim Verschieben kommt: einen Platz weiter, nie über einen festgepinnten
    /// Eintrag hinweg; am Rand des verschiebbaren Bereichs springt er ans andere Ende.
    /// Liefert <c>-1</c>, wenn der Eintrag nicht verschoben werden kann.
    /// </summary>
    public static int MoveTarget(IReadOnlyList<RoutingProfile> profiles, int index, bool up)
    {
        // Pinned entries and out-of-range indexes, including -1 from a failed IndexOf, cannot be
        // moved.
        if (index < 0 || index >= profiles.Count || IsPinned(profiles[index])) return -1;

        // erstes and letztes bound the movable block. With [Allanex] as the only pin in a list of
        // 4, erstes=0 and letztes=2.
        var erstes = 0;
        while (erstes < profiles.Count && PinOf(profiles[erstes]) == RoutingProfilePin.First) erstes++;
        var letztes = profiles.Count - 1;
        while (letztes >= 0 && PinOf(profiles[letztes]) == RoutingProfilePin.Last) letztes--;

        // A block of one entry or none cannot move.
        if (letztes <= erstes) return -1;
        // Moving up from the top of the block wraps to its bottom. With erstes=0 and letztes=2,
        // moving index 0 up gives 2, and moving index 1 up gives 0.
        if (up) return index <= erstes ? letztes : index - 1;
        // Moving down from the bottom wraps to the top, so the target always stays inside the
        // block and never crosses a pinned entry.
        return index >= letztes ? erstes : index + 1;
    }

    /// <summary>
    /// Laufende Nummer am Anfang eines Namens und den Zusatz '(Valhalla)' abstreifen. Bleibt
    /// nichts übrig, gilt der ursprüngliche Name.
    /// </summary>
    public static string StripNumber(string name)
    {
        // Null and empty names are returned unchanged, so the regexes never see null.
        if (string.IsNullOrEmpty(name)) return name;
        // Only one leading number is removed, then every "(Valhalla)" tag. "3 - Auto (Valhalla)"
        // becomes "Auto".
        var result = ValhallaZusatz.Replace(FuehrendeNummer.Replace(name, "", 1), "").Trim();
        // A name made only of a number, such as "12 - ", keeps its original text rather than
        // becoming empty.
        return result.Length > 0 ? result : name;
    }

    /// <summary>
    /// Strippt die führende Nummer an allen DisplayName*-Feldern des Profils; 'true', wenn sich
    /// dabei mindestens ein Feld geändert hat.
    /// </summary>
    public static bool StripNumbers(RoutingProfile profile)
    {
        var result = false;
        // NameProperties holds every writable string property whose name starts with DisplayName,
        // collected once by reflection.
        foreach (var prop in NameProperties)
            if (prop.GetValue(profile) is string s)
            {
                var gestrippt = StripNumber(s);
                // A field is written back only when stripping changed it, so the return value
                // reports real edits.
                if (!string.Equals(gestrippt, s, StringComparison.Ordinal))
                {
                    prop.SetValue(profile, gestrippt);
                    result = true;
                }
            }

        return result;
    }
}
