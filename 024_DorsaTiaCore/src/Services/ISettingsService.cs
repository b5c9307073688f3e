/*
 * Typed Get and Set by string key, where Get's defaultValue defaults to default(T); Save and Load
 * are separate calls, and Snapshot returns a read-only entry list.
 */
using DorsaTia.Core.Models;
using System.Collections.Generic;

namespace DorsaTia.Core.Services
{
    public interface ISettingsService
    {
        T Get<T>(string key, T defaultValue = default);
        void Set<T>(string key, T value);
        bool Contains(string key);
        void Save();
        void Load();
        IReadOnlyList<SettingEntry> Snapshot();
    }
}
