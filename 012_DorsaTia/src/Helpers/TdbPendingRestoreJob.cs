/*
 * Stores a restore request as JSON in one fixed file in the temp folder, so it can be carried out
 * later. Save writes the file, TryLoad reads it back and returns null if it is missing or
 * unreadable, and Delete removes it. Component names stay strings in the JSON and are parsed
 * case-insensitively; unknown names are dropped.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Ein gespeicherter Wiederherstellungsauftrag aus einer TDB-Datei, der erst später durchgeführt wird.
    /// </summary>
    public sealed class TdbPendingRestoreJob
    {
        public List<string> Components { get; set; } = new List<string>();

        public string BackupFile { get; set; }

        public int RequestedByProcessId { get; set; }

        public DateTime RequestedUtc { get; set; }

        /// <summary>
        /// One path for all jobs, so each Save replaces any request saved before.
        /// </summary>
        public static string JobFilePath
        {
            get { return Path.Combine(PathHelper.GetTempFolder(), "PendingRestore.json"); }
        }

        [JsonIgnore]
        public HashSet<TdbComponent> SelectedComponents
        {
            get
            {
                var result = new HashSet<TdbComponent>();
                // A null list yields an empty set; names that match no TdbComponent are skipped
                // instead of failing.
                foreach (string name in Components ?? new List<string>())
                {
                    TdbComponent component;
                    if (Enum.TryParse(name, true, out component))
                        result.Add(component);
                }
                return result;
            }
        }

        public void Save()
        {
            File.WriteAllText(JobFilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        public static TdbPendingRestoreJob TryLoad()
        {
            try
            {
                if (!File.Exists(JobFilePath))
                    return null;
                // A file with malformed JSON is logged and treated like a missing job.
                return JsonConvert.DeserializeObject<TdbPendingRestoreJob>(File.ReadAllText(JobFilePath));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("TdbPendingRestoreJob.TryLoad failed: {0}", ex), "Error");
                return null;
            }
        }

        public static void Delete()
        {
            try
            {
                if (File.Exists(JobFilePath))
                    File.Delete(JobFilePath);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("TdbPendingRestoreJob.Delete failed: {0}", ex), "Error");
            }
        }
    }
}
