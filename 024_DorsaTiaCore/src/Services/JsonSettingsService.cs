/*
 * Keeps named settings in memory as JSON elements and stores them in a file as one indented JSON
 * object. Set serializes each value at once, and Get turns it back into the requested type or
 * falls back to the given default. Values live only in memory until Save writes the whole map;
 * Load replaces the map from the file. Snapshot flattens the map into name, kind and text entries.
 */
using System.Globalization;
using System.Text.Json;

namespace DorsaTia.Core.Services;

public class JsonSettingsService : ISettingsService
{
    private readonly string _filePath;
    /// <summary>
    /// Values are kept as JsonElement so that each one can later be read back as whatever type the
    /// caller asks for.
    /// </summary>
    private Dictionary<string, JsonElement> _settings = [];

    public JsonSettingsService(string filePath)
    {
        _filePath = filePath;
    }

    public T? Get<T>(string key, T? defaultValue = default)
    {
        if (_settings.TryGetValue(key, out var element))
        {
            try
            {
                // A stored value that cannot be converted to T, such as text read as bool, makes
                // the deserializer throw, and the catch turns that into the default.
                return JsonSerializer.Deserialize<T>(element);
            }
            catch
            {
                return defaultValue;
            }
        }
        return defaultValue;
    }

    public void Set<T>(string key, T value)
    {
        // The value is serialized immediately, so later changes to a mutable object passed here do
        // not reach the stored element.
        var element = JsonSerializer.SerializeToElement(value);
        _settings[key] = element;
    }

    public bool Contains(string key) => _settings.ContainsKey(key);

    public IReadOnlyList<SettingEntry> Snapshot()
    {
        var list = new List<SettingEntry>(_settings.Count);
        foreach (var (name, el) in _settings)
        {
            string kind;
            string value;
            switch (el.ValueKind)
            {
                case JsonValueKind.String:
                    kind = "String";
                    value = el.GetString() ?? "";
                    break;
                case JsonValueKind.True:
                case JsonValueKind.False:
                    kind = "Boolean";
                    value = el.GetBoolean() ? "True" : "False";
                    break;
                // Whole numbers within the Int64 range become Int, for example 42 gives "42"; 2.5
                // or 1e20 fall to Double, formatted with the invariant culture.
                case JsonValueKind.Number:
                    // Preserve the numeric type granularity in the snapshot (Int vs. Double).
                    if (el.TryGetInt64(out var l))
                    {
                        kind = "Int";
                        value = l.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        kind = "Double";
                        value = el.GetDouble().ToString(CultureInfo.InvariantCulture);
                    }
                    break;
                default:
                    kind = "Json";
                    value = el.GetRawText();
                    break;
            }
            list.Add(new SettingEntry(name, kind, value));
        }
        return list;
    }

    public void Save()
    {
        var directory = Path.GetDirectoryName(_filePath);
        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        var options = new JsonSerializerOptions { WriteIndented = true };
        var json = JsonSerializer.Serialize(_settings, options);
        File.WriteAllText(_filePath, json);
    }

    public void Load()
    {
        // With no file, the current map is left as it is, including values Set before Load; a
        // malformed file or a literal null leaves it empty.
        if (File.Exists(_filePath))
        {
            try
            {
                var json = File.ReadAllText(_filePath);
                _settings = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json)
                            ?? [];
            }
            catch
            {
                // Ignore and keep empty settings
                _settings = [];
            }
        }
    }
}
