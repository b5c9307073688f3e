/*
 * Typed key-value settings store with a fallback value for Get, explicit Load and Save, and a
 * read-only snapshot of the entries.
 */
namespace CalleLin.Core.Services;

public interface ISettingsService
{
    T? Get<T>(string key, T? defaultValue = default);
    void Set<T>(string key, T value);
    bool Contains(string key);
    void Save();
    void Load();
    IReadOnlyList<SettingEntry> Snapshot();
}
