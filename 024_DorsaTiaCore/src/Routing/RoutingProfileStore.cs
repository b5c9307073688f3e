using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Valhalla;

namespace DorsaTia.Core.Routing;

/// <summary>
/// Die verwalteten Routing-Profile, je Profil eine JSON-Datei (<c>GUID.json</c>) im Ordner.
/// Eine Sammeldatei aus einer früheren Fassung wird beim Laden übernommen und danach umbenannt.
/// </summary>
public sealed class RoutingProfileStore
{
    public const string UebernommenSuffix = ".uebernommen";

    public const string EntferntSuffix = ".entfernt";

    public const string TempoMerkerDatei = "routingprofiles-speed-kmh.done";

    public static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        NewLine = "\r\n",
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        PropertyNameCaseInsensitive = true,
        Converters = { new Td8DoubleConverter() },
    };

    /// <summary>
    /// Reading without Td8DoubleConverter is used for the combined file and the built-in defaults.
    /// Per-profile files use JsonOptions.
    /// </summary>
    private static readonly JsonSerializerOptions ReadOptions = new() { PropertyNameCaseInsensitive = true };

    private readonly string _folder;
    private readonly string? _sammeldatei;
    private readonly Func<bool?>? _isPro;
    private readonly string _produkt;
    private readonly List<RoutingProfile> _profiles = new();

    public RoutingProfileStore(string folder, string? sammeldatei = null, Func<bool?>? isPro = null, string? produkt = null)
    {
        _folder = folder;
        _sammeldatei = sammeldatei;
        _isPro = isPro;
        // Blank or missing product falls back to "TD-Mac", which is passed to the upgrade.
        _produkt = string.IsNullOrWhiteSpace(produkt) ? "TD-Mac" : produkt;
    }

    public string Folder => _folder;

    public string IconsFolder => Path.Combine(_folder, "Icons");

    /// <summary>Die geladene Liste.</summary>
    public IReadOnlyList<RoutingProfile> Profiles => _profiles;
    internal List<RoutingProfile> ProfilesIntern => _profiles;

    /// <summary>Liest alle Profil-Dateien des Ordners.</summary>
    public void Load()
    {
        _profiles.Clear();
        Directory.CreateDirectory(_folder);
        foreach (var file in EnumerateProfileFiles())
        {
            var profile = ReadFile(file);
            // Unrecognised or unreadable files are skipped and left in place.
            if (profile?.GUID is null) continue;
            // Retired factory profiles are renamed away before they can enter the list.
            if (RoutingProfilePinning.IsRetiredFactoryProfile(profile))
            {
                // Ausgemustertes Werksprofil - kein eigenes Profil mehr. Die Datei wird
                // UMBENANNT, nie gelöscht.
                EntferneAusgemusterteDatei(file);
                continue;
            }

            // On a duplicate GUID the first file wins. Files are read in case-insensitive name
            // order.
            if (!_profiles.Any(p => string.Equals(p.GUID, profile.GUID, StringComparison.OrdinalIgnoreCase))) _profiles.Add(profile);
        }

        // The combined file is imported before the upgrade, so the upgrade sees imported profiles
        // too.
        UebernahmeAusSammeldatei();
        if (!RoutingProfileUpgradeV8.IsDone(_folder))
        {
            bool? isPro;
            // A throwing or missing isPro callback is treated as unknown, and unknown is passed on
            // as true.
            try { isPro = _isPro?.Invoke(); }
            catch { isPro = null; }
            RoutingProfileUpgradeV8.Run(this, isPro ?? true, _produkt);
        }

        // This runs after import and upgrade so that profiles they added are converted as well.
        TempoAufKmhUmstellen();
        // Ohne jede Datei: die Werksprofile.
        if (_profiles.Count == 0)
            ErgaenzeFehlende(WerksProfile(), "Werks-Profile");
        // Sorting by SortingId comes first, then Arrange forces pinned entries to their places.
        // Only pinned entries are saved if that moved anything.
        Sortieren();
        if (RoutingProfilePinning.Arrange(_profiles)) SpeichereNurAngeheftete();
    }

    /// <summary>
    /// Einmalige Umstellung: Profile mit der Entfernungseinheit 'mi' haben ihre Durchschnitts-
    /// geschwindigkeit in mph gespeichert; sie wird einmalig in km/h übersetzt. Vermerkt wird das
    /// in einer Merker-Datei im Ordner.
    /// </summary>
    private void TempoAufKmhUmstellen()
    {
        // CreateNew fails when the marker file already exists, so the conversion runs at most once
        // per folder. The marker is created before any profile is converted.
        try
        {
            // Nur wer die Merker-Datei neu anlegen kann, stellt um:
            using ( File.Open(Path.Combine(_folder, TempoMerkerDatei), FileMode.CreateNew) )
            {
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return; // Umstellung bereits erledigt (oder Ordner nicht beschreibbar)
        }

        // Only positive speeds with unit "mi" are converted. A zero or negative speed stays as is.
        foreach (var profil in _profiles.Where(p => p.RoutingAverageDrivingSpeed > 0
                                               && string.Equals(p.RoutingDistanceUnit, "mi", StringComparison.OrdinalIgnoreCase)))
        {
            profil.RoutingAverageDrivingSpeed = Einheiten.AltesMphAlsKmh(profil.RoutingAverageDrivingSpeed);
            Save(profil); // Datei umschreiben, damit die Umstellung erhalten bleibt
        }
    }

    /// <summary>
    /// Gibt nur den festgepinnten Einträgen eine Sortierkennung vor bzw. hinter allen anderen und
    /// speichert sie.
    /// </summary>
    private void SpeichereNurAngeheftete()
    {
        var nichtGepinnt = _profiles.Where(p => !RoutingProfilePinning.IsPinned(p)).Select(p => p.SortingId ?? 0).ToList();
        // Front pins get IDs just below the smallest unpinned ID. Unpinned {0,1,2} gives -1, -2, …
        // and back pins get 3, 4, ….
        var vorn = (nichtGepinnt.Count == 0 ? 0 : nichtGepinnt.Min()) - 1;
        // With no unpinned entries, back pins start at 0.
        var hinten = (nichtGepinnt.Count == 0 ? -1 : nichtGepinnt.Max()) + 1;
        foreach (var p in _profiles)
            switch (RoutingProfilePinning.PinOf(p))
            {
                case RoutingProfilePin.First:
                    p.SortingId = vorn--; Save(p); break;
                case RoutingProfilePin.Last:
                    p.SortingId = hinten++; Save(p); break;
            }
    }

    /// <summary>
    /// Ausgemusterte Werksprofile: Die Datei wird UMBENANNT (.entfernt), nie gelöscht.
    /// </summary>
    private static void EntferneAusgemusterteDatei(string file)
    {
        try
        {
            // FreierName avoids overwriting an earlier ".entfernt" file from a previous run.
            File.Move(file, FreierName(file + EntferntSuffix));
            Trace.WriteLine($"RoutingProfileStore: ausgemustertes Werks-Profil '{Path.GetFileName(file)}' entfernt (umbenannt).");
        }
        catch (Exception e) { Trace.WriteLine($"RoutingProfileStore: '{file}' liess sich nicht umbenennen: {e.Message}"); }
    }

    private IEnumerable<string> EnumerateProfileFiles()
    {
        // The list is materialised so that renames during Load do not change the enumeration.
        try { return Directory.EnumerateFiles(_folder, "*.json").OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList(); }
        catch (Exception e) { Trace.WriteLine($"RoutingProfileStore: Ordner '{_folder}' nicht lesbar: {e.Message}"); return Array.Empty<string>(); }
    }

    /// <summary>Deserialisiert eine Profil-Datei; null bei einer nicht erkennbaren (nicht zerstören).</summary>
    public static RoutingProfile? ReadFile(string path)
    {
        try
        {
            var json = File.ReadAllText(path);
            // Erkennungsmerkmal: ein Profil enthält RoutingType.
            if (json.IndexOf("RoutingType", StringComparison.Ordinal) < 0) return null;
            var profile = JsonSerializer.Deserialize<RoutingProfile>(json, JsonOptions);
            if (profile is null) return null;
            // A missing GUID is taken from the file name, so "x.json" becomes GUID "x".
            if (string.IsNullOrWhiteSpace(profile.GUID)) profile.GUID = Path.GetFileNameWithoutExtension(path);
            NormalizePreferences(new[] { profile });
            return profile;
        }
        catch (Exception e)
        {
            Trace.WriteLine($"RoutingProfileStore.ReadFile('{path}') failed: {e.Message}");
            return null;
        }
    }

    /// <summary>Sortiert nach SortingId; Profile ohne SortingId ans Ende.</summary>
    private void Sortieren()
        => _profiles.Sort((a, b) => (a.SortingId ?? int.MaxValue).CompareTo(b.SortingId ?? int.MaxValue));

    /// <summary>
    /// Übernimmt die Profile einer Sammeldatei, die noch nicht im Ordner liegen, und benennt die
    /// Sammeldatei danach um. Liefert die Zahl der übernommenen Profile.
    /// </summary>
    public int UebernahmeAusSammeldatei()
    {
        if (string.IsNullOrWhiteSpace(_sammeldatei) || !File.Exists(_sammeldatei)) return 0;
        List<RoutingProfile>? profile;
        try { profile = JsonSerializer.Deserialize<List<RoutingProfile>>(File.ReadAllText(_sammeldatei), ReadOptions); }
        catch (Exception e) { Trace.WriteLine($"RoutingProfileStore: Sammeldatei nicht lesbar: {e.Message}"); return 0; }

        // Even when the JSON is null the file is still renamed, so a later load does not import it
        // again.
        var uebernommen = profile is null ? 0 : ErgaenzeFehlende(profile, "Sammeldatei");
        try { File.Move(_sammeldatei, FreierName(_sammeldatei + UebernommenSuffix)); }
        catch (Exception e) { Trace.WriteLine($"RoutingProfileStore: Umbenennen der Sammeldatei fehlgeschlagen: {e.Message}"); }
        return uebernommen;
    }

    /// <summary>Ein noch nicht vorhandener Dateiname: der gewünschte oder einer mit Zähler.</summary>
    private static string FreierName(string wunsch)
    {
        if (!File.Exists(wunsch)) return wunsch;
        // The counter suffix runs from -2 to -999. After that a random GUID suffix makes a
        // collision practically impossible.
        for (var i = 2; i < 1000; i++)
        {
            var kandidat = wunsch + "-" + i;
            if (!File.Exists(kandidat)) return kandidat;
        }

        return wunsch + "-" + Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// Schreibt die Kandidaten, deren GUID weder in der Liste noch als Datei vorhanden ist, und
    /// hängt sie hinten an. Liefert die Zahl der ergänzten Profile.
    /// </summary>
    private int ErgaenzeFehlende(IEnumerable<RoutingProfile> kandidaten, string herkunft)
    {
        var bekannt = new HashSet<string>(_profiles.Where(p => p.GUID != null).Select(p => p.GUID!), StringComparer.OrdinalIgnoreCase);
        // New entries get IDs after the highest existing one. An empty list starts at 0, and
        // entries without an ID count as -1.
        var naechste = _profiles.Count == 0 ? 0 : _profiles.Max(p => p.SortingId ?? -1) + 1;
        var ergaenzt = 0;
        foreach (var kandidat in kandidaten)
        {
            // bekannt.Add also drops duplicates within the candidates themselves. Retired factory
            // GUIDs are never imported.
            if (kandidat?.GUID is null || RoutingProfilePinning.IsRetiredFactoryProfile(kandidat) || !bekannt.Add(kandidat.GUID)) continue;
            var pfad = Path.Combine(_folder, kandidat.GUID + ".json");
            // An existing file is never overwritten, even when its profile was not loaded.
            if (File.Exists(pfad)) continue;
            // A SortingId is given only to entries that are actually added, so skipped candidates
            // leave no gaps.
            kandidat.SortingId = naechste++;
            if (string.IsNullOrEmpty(kandidat.RoutingDistanceUnit)) kandidat.RoutingDistanceUnit = "km";
            _profiles.Add(kandidat);
            SchreibeNeu(pfad, kandidat);
            ergaenzt++;
        }

        if (ergaenzt > 0) Trace.WriteLine($"RoutingProfileStore: {ergaenzt} Profil(e) aus {herkunft} uebernommen.");
        return ergaenzt;
    }

    /// <summary>
    /// Vergibt die Sortierkennungen neu (vorn Festgepinnte negativ, hinten Festgepinnte nach allen
    /// anderen) und speichert alle Profile.
    /// </summary>
    public void Save()
    {
        // Arrange runs first so that IDs follow the displayed order. Unpinned entries get 0, 1, 2,
        // …, front pins -1, -2, …, and back pins continue after the last unpinned ID.
        RoutingProfilePinning.Arrange(_profiles);
        var naechste = 0;
        var vorn = -1;
        foreach (var p in _profiles)
        {
            var pin = RoutingProfilePinning.PinOf(p);
            if (pin == RoutingProfilePin.None) p.SortingId = naechste++;
            else if (pin == RoutingProfilePin.First) p.SortingId = vorn--;
        }

        var hinten = naechste;
        foreach (var profil in _profiles.Where(p => RoutingProfilePinning.PinOf(p) == RoutingProfilePin.Last))
            profil.SortingId = hinten++;
        foreach (var p in _profiles) Save(p);
    }

    /// <summary>
    /// Ein Profil in seine Datei (<c>GUID.json</c>) schreiben; eine Datei mit identischem Inhalt
    /// bleibt unberührt.
    /// </summary>
    public void Save(RoutingProfile? profile)
    {
        if (profile is null) return;
        // A profile without a GUID gets a new one here. That GUID then names its file.
        if (string.IsNullOrWhiteSpace(profile.GUID)) profile.GUID = Guid.NewGuid().ToString("D");
        NormalizePreferences(new[] { profile });
        try
        {
            Directory.CreateDirectory(_folder);
            AktualisiereIconSource(profile);
            var pfad = Path.Combine(_folder, profile.GUID + ".json");
            var json = JsonSerializer.Serialize(profile, JsonOptions);
            // An unchanged file is not rewritten. The comparison uses the serialized text, so the
            // formatting options must stay stable.
            if (File.Exists(pfad) && File.ReadAllText(pfad) == json) return;
            File.WriteAllText(pfad, json);
        }
        catch (Exception e) { Trace.WriteLine($"RoutingProfileStore.Save('{profile.GUID}') failed: {e.Message}"); }
    }

    /// <summary>Schreibt ein neues Profil bedingungslos.</summary>
    private void SchreibeNeu(string pfad, RoutingProfile profile)
    {
        try
        {
            AktualisiereIconSource(profile);
            File.WriteAllText(pfad, JsonSerializer.Serialize(profile, JsonOptions));
        }
        catch (Exception e) { Trace.WriteLine($"RoutingProfileStore: '{pfad}' nicht schreibbar: {e.Message}"); }
    }

    /// <summary>
    /// Die Icon-Quell-URL auf die Datei im Icons-Ordner setzen, sofern sie nicht schon auf
    /// denselben Dateinamen zeigt; ohne Icon keine Quelle.
    /// </summary>
    internal void AktualisiereIconSource(RoutingProfile profile)
    {
        if (string.IsNullOrWhiteSpace(profile.Icon))
        {
            profile.IconSource = null;
            return;
        }

        var name = System.IO.Path.GetFileName(profile.Icon);
        if (!string.IsNullOrWhiteSpace(profile.IconSource)
            && profile.IconSource.EndsWith("/" + name, StringComparison.OrdinalIgnoreCase)) return;
        // Uri turns the local path into a file URI. If that fails, the old IconSource is kept.
        try { profile.IconSource = new Uri(System.IO.Path.Combine(IconsFolder, name)).ToString(); }
        catch (Exception e) { Trace.WriteLine($"RoutingProfileStore.AktualisiereIconSource failed: {e.Message}"); }
    }

    /// <summary>Bringt die Vermeiden-Liste jedes Profils in die Valhalla-Normalform.</summary>
    public static void NormalizePreferences(IEnumerable<RoutingProfile> profiles)
    {
        foreach (var profile in profiles)
            if (profile is not null)
                profile.RoutingAvoids = ValhallaPreferenceRules.NormalizeCsv(profile.RoutingAvoids, null);
    }

    public void Add(RoutingProfile profile)
    {
        _profiles.Add(profile);
        Save();
    }

    public bool Remove(RoutingProfile profile)
    {
        if (!_profiles.Remove(profile)) return false;
        try
        {
            // The path is built before the GUID check, but it is only used when the GUID is not
            // blank.
            var pfad = Path.Combine(_folder, profile.GUID + ".json");
            if (!string.IsNullOrWhiteSpace(profile.GUID) && File.Exists(pfad)) File.Delete(pfad);
        }
        catch (Exception e) { Trace.WriteLine($"RoutingProfileStore.Remove('{profile.GUID}') failed: {e.Message}"); }

        // Saving again renumbers the remaining profiles without gaps.
        Save();
        return true;
    }

    public void MoveUp(RoutingProfile profile) => Move(profile, true);

    public void MoveDown(RoutingProfile profile) => Move(profile, false);

    private void Move(RoutingProfile profile, bool up)
    {
        var index = _profiles.IndexOf(profile);
        var ziel = RoutingProfilePinning.MoveTarget(_profiles, index, up);
        // Nothing is saved when the move is not allowed or leaves the entry in place.
        if (ziel < 0 || ziel == index) return;
        _profiles.RemoveAt(index);
        _profiles.Insert(ziel, profile);
        Save();
    }

    /// <summary>Entfernt alle Profile und stellt die Werksprofile wieder her.</summary>
    public void RestoreFactoryDefaults()
    {
        // Each Remove deletes the file and saves the rest. The copy from ToList lets Remove change
        // the list during the loop.
        foreach (var profile in _profiles.ToList()) Remove(profile);
        _profiles.Clear();
        // Defaults are read fresh each time, so the restored objects share nothing with earlier
        // ones.
        _profiles.AddRange(WerksProfile());
        Sortieren();
        Save();
    }

    /// <summary>Die eingebetteten Werksprofile.</summary>
    public static List<RoutingProfile> WerksProfile()
        => JsonSerializer.Deserialize<List<RoutingProfile>>(LoadDefaultJson(), ReadOptions) ?? new List<RoutingProfile>();

    /// <summary>Liest die eingebettete RoutingProfilesDefault.json.</summary>
    public static string LoadDefaultJson()
    {
        var assembly = typeof(RoutingProfileStore).Assembly;
        // Any resource name ending in RoutingProfilesDefault.json matches, and the first one found
        // is used. A missing resource throws.
        var name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("RoutingProfilesDefault.json", StringComparison.OrdinalIgnoreCase))
                   ?? throw new InvalidOperationException("Eingebettete RoutingProfilesDefault.json nicht gefunden.");
        using var stream = assembly.GetManifestResourceStream(name)!;
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
