using System.Text.Json;
using DorsaTia.Core.Gpx;

namespace DorsaTia.Core.Services;

/// <summary>
/// Speichert den An-/Aus-Zustand der GPX-Warnungstypen als JSON-Dictionary unter dem
/// String-Setting <c>"WarningsFilterValues"</c> – ein Eintrag pro Warnungstyp.
/// </summary>
public class WarningFilterStore
{
    /// <summary>Setting-Name im <c>.tds</c>-/Settings-Bereich.</summary>
    public const string SettingsKey = "WarningsFilterValues";

    private readonly ISettingsService _settings;
    private Dictionary<string, bool>? _values;

    public WarningFilterStore(ISettingsService settings)
    {
        _settings = settings;
    }

    private Dictionary<string, bool> Values
    {
        get
        {
            if (_values != null)
            {
                return _values;
            }

            // Lookups ignore case, so stored keys in another casing still match the enum names.
            _values = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            try
            {
                // The setting is read once and then cached; later changes made to the setting
                // elsewhere are not seen.
                var raw = _settings.Get<string?>(SettingsKey, null);
                if (!string.IsNullOrEmpty(raw))
                {
                    var parsed = JsonSerializer.Deserialize<Dictionary<string, bool>>(raw);
                    if (parsed != null)
                    {
                        foreach (var (key, value) in parsed)
                        {
                            // Parsed entries are copied into the case-insensitive dictionary,
                            // because the deserializer's own dictionary compares exactly.
                            _values[key] = value;
                        }
                    }
                }
            }
            catch
            {
                // defektes JSON → alle Typen gelten als angehakt
            }

            return _values;
        }
    }

    /// <summary>
    /// Angehakt? Default <b>true</b>: ein Typ ohne gespeicherten Eintrag gilt als angehakt.
    /// </summary>
    public bool GetIsChecked(GpxWarningType warningType) =>
        !Values.TryGetValue(warningType.ToString(), out var v) || v;

    public void SetIsChecked(GpxWarningType warningType, bool isChecked)
    {
        Values[warningType.ToString()] = isChecked;
        Persist();
    }

    /// <summary>„alle an"/„alle aus": setzt alle übergebenen Typen auf denselben Zustand und speichert einmal.</summary>
    public void SetAll(IEnumerable<GpxWarningType> warningTypes, bool isChecked)
    {
        foreach (var warningType in warningTypes)
        {
            Values[warningType.ToString()] = isChecked;
        }

        Persist();
    }

    private void Persist()
    {
        // The whole dictionary is written each time, including keys loaded from storage that no
        // longer match any type.
        _settings.Set(SettingsKey, JsonSerializer.Serialize(Values));
    }
}
