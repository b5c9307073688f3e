/*
 * Implements IGarminStorage for a device reached through the Windows Shell.Application COM object,
 * calling every shell member by late-bound reflection, with each public operation doing its shell
 * work inside GarminSta.Run. Each operation looks the storage up again, from the computer
 * namespace through the device name to the storage name, so a disconnected device shows up as
 * DeviceGone. The shell runs copy and delete asynchronously. They are confirmed by polling the
 * folder listing with Pump, which waits without stopping COM message handling, until the expected
 * size or the absence of the file is seen or a deadline passes. Deletes try the settable
 * NativeDelete first and otherwise move the file into a temp folder that is then removed; reads
 * also pass through a temp folder.
 */
using System.Diagnostics;
using System.Reflection;

namespace DorsaTia.GarminExport;

/// <summary>
/// Garmin-Speicher als MTP-Geraet, angesprochen ueber die Windows-Shell. Alle
/// Shell-Objekt-Aufrufe laufen auf einem STA-Thread (<see cref="GarminSta"/>).
/// </summary>
public sealed class WindowsMtpGarminStorage : IGarminStorage
{
    private readonly string _deviceName;
    private readonly string _storageName;
    /// <summary>
    /// When set, this decides IsMemoryCard instead of guessing from the storage name.
    /// </summary>
    private readonly bool? _isMemoryCardOverride;

    internal WindowsMtpGarminStorage(string deviceName, string storageName, bool? isMemoryCardOverride = null,
        string? devicePath = null)
    {
        _deviceName = deviceName;
        _storageName = storageName;
        _isMemoryCardOverride = isMemoryCardOverride;
        // Empty when unknown; DeleteFromGarminFolder then never calls NativeDelete, because it
        // requires a non-empty path.
        DevicePath = devicePath ?? "";
    }

    /// <summary>MTP-Geraetepfad; leer, wenn nicht ermittelbar.</summary>
    public string DevicePath { get; }

    /// <summary>Nativer Loeschweg (WPD <c>IPortableDeviceContent.Delete</c>):
    /// liefert true bei Erfolg. Wird vor dem Shell-Rueckfall versucht.</summary>
    public static Func<string, string, string, bool>? NativeDelete { get; set; }

    public string DisplayName => _deviceName + " – " + _storageName;
    public string StorageName => _storageName;
    public string DeviceName => _deviceName;

    /// <summary>
    /// The name check is a substring test, so "SD Card" and "Speicherkarte" both count. "SD" is
    /// matched case-sensitively, so a lowercase "sd" inside another word does not count.
    /// </summary>
    public bool IsMemoryCard => _isMemoryCardOverride
        ?? IsMemoryCardName(_storageName);

    /// <summary>Speichername deutet auf den internen Speicher.</summary>
    internal static bool IsInternalName(string storageName)
        => storageName.IndexOf("intern", StringComparison.OrdinalIgnoreCase) >= 0;

    /// <summary>Speichername deutet auf eine Speicherkarte (auch lokalisierte
    /// Bezeichnungen).</summary>
    internal static bool IsMemoryCardName(string storageName)
        => storageName.IndexOf("card", StringComparison.OrdinalIgnoreCase) >= 0
           || storageName.IndexOf("karte", StringComparison.OrdinalIgnoreCase) >= 0
           || storageName.IndexOf("carte", StringComparison.OrdinalIgnoreCase) >= 0
           || storageName.IndexOf("scheda", StringComparison.OrdinalIgnoreCase) >= 0
           || storageName.IndexOf("tarjeta", StringComparison.OrdinalIgnoreCase) >= 0
           || storageName.IndexOf("SD", StringComparison.Ordinal) >= 0;

    /// <summary>
    /// Read from the storage item's System.FreeSpace property on every access. Any failure, a
    /// missing device included, gives null rather than an exception.
    /// </summary>
    public long? FreeBytes => GarminSta.Run<long?>(() =>
    {
        try
        {
            var item = FindStorageItem();
            var v = item is null ? null : Call(item, "ExtendedProperty", "System.FreeSpace");
            return v is null ? null : Convert.ToInt64(v);
        }
        catch (Exception) { return null; }
    });

    // --- COM-Muehle ---

    internal static object Shell()
        => Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application")
            ?? throw new GarminExportException(GarminExportError.DeviceGone, "Windows-Shell nicht verfuegbar."))
        ?? throw new GarminExportException(GarminExportError.DeviceGone, "Windows-Shell nicht verfuegbar.");

    /// <summary>
    /// Invokes a COM method by name through reflection; Get below reads a property the same way.
    /// </summary>
    internal static object? Call(object target, string method, params object[] args)
        => target.GetType().InvokeMember(method, BindingFlags.InvokeMethod, null, target, args);

    internal static object? Get(object target, string prop)
        => target.GetType().InvokeMember(prop, BindingFlags.GetProperty, null, target, null);

    /// <summary>Eintraege eines Shell-Ordners.</summary>
    internal static IEnumerable<object> Items(object folder)
    {
        // Walks the collection by index up to Count and skips null entries. The enumeration is
        // lazy, so its shell calls happen while the caller iterates and must stay inside the same
        // GarminSta.Run.
        var items = Call(folder, "Items", Array.Empty<object>());
        if (items is null) yield break;
        var count = Convert.ToInt32(Get(items, "Count"));
        for (int i = 0; i < count; i++)
        {
            var item = Call(items, "Item", i);
            if (item is not null) yield return item;
        }
    }

    /// <summary>
    /// A missing or non-string name becomes empty.
    /// </summary>
    internal static string NameOf(object item) => Get(item, "Name") as string ?? "";

    internal static bool IsFolder(object item)
        => Get(item, "IsFolder") is bool b && b;

    /// <summary>
    /// Matches case-insensitively; the first match wins.
    /// </summary>
    internal static object? Child(object folder, string name)
    {
        foreach (var item in Items(folder))
            if (string.Equals(NameOf(item), name, StringComparison.OrdinalIgnoreCase)) return item;
        return null;
    }

    /// <summary>Eintrag in exakt gleicher Schreibweise; gibt es ihn nur in
    /// anderer Schreibweise, wird abgebrochen.</summary>
    internal static object? ChildExact(object folder, string name)
    {
        // An exact-case match returns at once, wherever it appears. If only a match differing in
        // case exists, the call throws ForbiddenFileName, so a delete never touches a file spelled
        // differently.
        object? byFold = null;
        foreach (var item in Items(folder))
        {
            var n = NameOf(item);
            if (string.Equals(n, name, StringComparison.Ordinal)) return item;
            if (string.Equals(n, name, StringComparison.OrdinalIgnoreCase)) byFold = item;
        }
        if (byFold is not null)
            throw new GarminExportException(GarminExportError.ForbiddenFileName,
                "Datei in anderer Schreibweise vorhanden, nicht angefasst: " + NameOf(byFold));
        return null;
    }

    /// <summary>
    /// Reads the item's GetFolder member as a property to get the folder object behind an item.
    /// </summary>
    internal static object? FolderOf(object item) => Get(item, "GetFolder");

    /// <summary>
    /// Returns -1 when the Size property is missing or unreadable; callers treat -1 as unknown.
    /// </summary>
    internal static long SizeOf(object item)
    {
        try
        {
            var v = Call(item, "ExtendedProperty", "Size");
            return v is null ? -1 : Convert.ToInt64(v);
        }
        catch (Exception) { return -1; }
    }

    /// <summary>Speicher ueber Arbeitsplatz -> Geraetename -> Speichername.</summary>
    private object? FindStorageItem()
    {
        // Uses a new Shell object per lookup: namespace 17 is the root, then the device and the
        // storage are matched case-insensitively by name.
        var shell = Shell();
        var ns = Call(shell, "NameSpace", 17); // Arbeitsplatz
        if (ns is null) return null;
        var dev = Child(ns, _deviceName);
        var devFolder = dev is null ? null : FolderOf(dev);
        if (devFolder is null) return null;
        return Child(devFolder, _storageName);
    }

    /// <summary>
    /// Throwing form of FindStorageItem: both a missing storage item and one without a folder
    /// become DeviceGone.
    /// </summary>
    private object StorageFolder()
    {
        var item = FindStorageItem()
                   ?? throw new GarminExportException(GarminExportError.DeviceGone,
                       "Geraet nicht mehr verbunden: " + DisplayName);
        return FolderOf(item) ?? throw new GarminExportException(GarminExportError.DeviceGone,
            "Speicher nicht lesbar: " + DisplayName);
    }

    /// <summary>
    /// With create set, a missing Garmin folder is made with NewFolder and looked up again. The
    /// result is null if it still cannot be found.
    /// </summary>
    private object? GarminFolder(bool create)
    {
        var storage = StorageFolder();
        var item = Child(storage, "Garmin");
        if (item is null && create)
        {
            Call(storage, "NewFolder", "Garmin");
            item = Child(storage, "Garmin");
        }
        return item is null ? null : FolderOf(item);
    }

    /// <summary>
    /// Sorted ordinally, so the output order does not depend on the order the shell enumerates
    /// items.
    /// </summary>
    public IReadOnlyList<GarminFileEntry> ListFiles(int maxDepth)
        => GarminSta.Run(() =>
        {
            var result = new List<GarminFileEntry>();
            Walk(StorageFolder(), "", 0, maxDepth, result);
            result.Sort((a, b) => string.CompareOrdinal(a.RelativePath, b.RelativePath));
            return (IReadOnlyList<GarminFileEntry>)result;
        });

    private static void Walk(object folder, string rel, int depth, int maxDepth, List<GarminFileEntry> list)
    {
        foreach (var item in Items(folder))
        {
            var name = NameOf(item);
            var path = rel.Length == 0 ? name : rel + "\\" + name;
            var isFolder = IsFolder(item);
            // Folders get a trailing backslash and size -1. The storage root is depth 0, so
            // maxDepth 1 lists the root and the contents of its direct subfolders.
            list.Add(new GarminFileEntry(isFolder ? path + "\\" : path,
                isFolder ? -1 : SizeOf(item)));
            if (isFolder && depth < maxDepth)
            {
                var sub = FolderOf(item);
                if (sub is not null) Walk(sub, path, depth + 1, maxDepth, list);
            }
        }
    }

    public IReadOnlyList<GarminFileEntry> ListGarminFolder()
        => GarminSta.Run(() =>
        {
            var list = new List<GarminFileEntry>();
            // Never creates the folder: a missing Garmin folder just gives an empty list.
            // Subfolders inside Garmin are left out.
            var folder = GarminFolder(false);
            if (folder is null) return (IReadOnlyList<GarminFileEntry>)list;
            foreach (var item in Items(folder))
                if (!IsFolder(item)) list.Add(new GarminFileEntry("Garmin\\" + NameOf(item), SizeOf(item)));
            list.Sort((a, b) => string.CompareOrdinal(a.RelativePath, b.RelativePath));
            return (IReadOnlyList<GarminFileEntry>)list;
        });

    public void CopyToGarminFolder(string localPath, string targetName,
        IProgress<long>? bytesCopied, CancellationToken cancellationToken)
    {
        // The name is checked first. The local file must already carry the target name, since
        // CopyHere keeps the source file's name.
        FolderGarminStorage.CheckOwnName(targetName);
        if (!string.Equals(Path.GetFileName(localPath), targetName, StringComparison.Ordinal))
            throw new ArgumentException("Bei MTP muss die lokale Datei bereits den Zielnamen tragen.", nameof(localPath));
        GarminSta.Run(() =>
        {
            var folder = GarminFolder(true)
                         ?? throw new GarminExportException(GarminExportError.DeviceGone,
                             "Ordner Garmin fehlt auf " + DisplayName);
            // Any existing entry with that name, in any case, stops the copy with TargetExists
            // before the shell is asked to copy.
            if (Child(folder, targetName) is not null)
                throw new GarminExportException(GarminExportError.TargetExists,
                    "Zieldatei existiert bereits: " + targetName);
            var length = new FileInfo(localPath).Length;
            // Free space before the copy is only used to explain a later timeout.
            long? freeBefore = null;
            try
            {
                var item = FindStorageItem();
                var v = item is null ? null : Call(item, "ExtendedProperty", "System.FreeSpace");
                freeBefore = v is null ? null : Convert.ToInt64(v);
            }
            catch (Exception) { /* Platz vorher nicht ermittelbar */ }

            Call(folder, "CopyHere", localPath, 1044); // kein UI/Progress/Yes-to-all
            // The deadline grows with size: 90 seconds plus one second per whole MiB, so a 500 MiB
            // file gets 590 seconds.
            var deadline = DateTime.UtcNow.AddSeconds(90 + length / (1024 * 1024));
            long lastSeen = -1;
            while (DateTime.UtcNow < deadline)
            {
                cancellationToken.ThrowIfCancellationRequested();
                Pump(700);
                var item = Child(folder, targetName);
                // Progress is the size the shell lists for the target item, reported only when it
                // changes. The copy counts as done once that size equals the local length.
                var seen = item is null ? -1 : SizeOf(item);
                if (seen >= 0 && seen != lastSeen)
                {
                    lastSeen = seen;
                    bytesCopied?.Report(seen); // Shell-Progress ist unzuverlaessig
                }
                if (seen == length) return;
            }
            // Zeitueberschreitung: Platz vor/nach pruefen
            long? freeAfter = null;
            try
            {
                var item = FindStorageItem();
                var v = item is null ? null : Call(item, "ExtendedProperty", "System.FreeSpace");
                freeAfter = v is null ? null : Convert.ToInt64(v);
            }
            catch (Exception) { }
            // After a timeout, less than 4 MiB free afterwards, or less free space beforehand than
            // the file needs, becomes NotEnoughSpace; otherwise TransferTimeout. Unknown free
            // space never leads to NotEnoughSpace.
            if ((freeAfter.HasValue && freeAfter.Value < 4096L * 1024)
                || (freeBefore.HasValue && freeBefore.Value < length))
                throw new GarminExportException(GarminExportError.NotEnoughSpace,
                    "Kein Platz auf " + DisplayName + " fuer " + targetName);
            throw new GarminExportException(GarminExportError.TransferTimeout,
                "Uebertragung nicht abgeschlossen (Zeitueberschreitung): " + targetName);
        });
    }

    /// <summary>Praefix der Tempordner fuer den Shell-Move-Rueckfall beim Loeschen.</summary>
    internal const string TempDeletePrefix = "td-garmin-del-";

    /// <summary>Groesste Datei, die der Shell-Move-Rueckfall anfasst.</summary>
    public const long FallbackDeleteMaxBytes = 200L * 1024 * 1024;

    /// <summary>
    /// The interface path never allows the large fallback.
    /// </summary>
    public void DeleteFromGarminFolder(string name, CancellationToken cancellationToken)
        => DeleteFromGarminFolder(name, cancellationToken, allowLargeFallback: false);

    /// <summary>Loeschen einer Datei aus <c>Garmin\</c>.</summary>
    /// <remarks>Zuerst ueber <see cref="NativeDelete"/> (WPD); gelingt das nicht,
    /// verschiebt die Shell die Datei in einen Tempordner - nur bis zur
    /// <see cref="FallbackDeleteMaxBytes"/>-Grenze, ausser
    /// <paramref name="allowLargeFallback"/> ist gesetzt.</remarks>
    internal void DeleteFromGarminFolder(string name, CancellationToken cancellationToken,
        bool allowLargeFallback)
    {
        // Step one, on the STA: find the file in exact case. -2 means it is absent and the delete
        // does nothing; a folder is refused; otherwise the result is its size, or -1 if that is
        // unknown.
        FolderGarminStorage.CheckOwnName(name);
        var size = GarminSta.Run(() =>
        {
            var folder = GarminFolder(false);
            var item = folder is null ? null : ChildExact(folder, name);
            if (item is null) return -2L;
            if (IsFolder(item))
                throw new GarminExportException(GarminExportError.ForbiddenFileName,
                    "Ordner, keine Kartendatei: " + name);
            return SizeOf(item);
        });
        if (size == -2) return;

        var del = NativeDelete;
        if (del is not null)
        {
            bool ok = false;
            // NativeDelete only counts if it returns true and the file then disappears from the
            // listing within 30 seconds. An exception counts as failure and leads to the fallback.
            try { ok = DevicePath.Length > 0 && del(DevicePath, _storageName, name); }
            catch (Exception) { ok = false; }
            if (ok && WaitGone(name, TimeSpan.FromSeconds(30)))
                return;
            Trace.WriteLine("GarminExport: WPD-Loeschen nicht moeglich (" + DisplayName
                + ", " + name + ") - Rueckfall.", "Warning");
        }

        // Files above 200 MiB are refused here. An unknown size (-1) is not above the limit, so
        // such files may still use the fallback.
        if (size > FallbackDeleteMaxBytes && !allowLargeFallback)
            throw new GarminExportException(GarminExportError.DeleteNeedsWpd,
                "Loeschen ueber WPD nicht moeglich, Datei zu gross fuer den Rueckfall: " + name);

        // Rueckfall: Shell-Move in einen Tempordner.
        var tempDir = Path.Combine(Path.GetTempPath(), TempDeletePrefix + Guid.NewGuid().ToString("N"));
        // A unique temp folder per delete, named with TempDeletePrefix so that
        // PurgeStaleTempFolders can find leftovers.
        Directory.CreateDirectory(tempDir);
        bool moved = false;
        try
        {
            moved = GarminSta.Run(() =>
            {
                var folder = GarminFolder(false);
                var item = folder is null ? null : ChildExact(folder, name);
                // Looked up again on the STA: if the file vanished in the meantime, it counts as
                // moved.
                if (item is null) return true;
                var dest = Call(Shell(), "NameSpace", tempDir)
                    ?? throw new GarminExportException(GarminExportError.DeviceGone,
                        "Temp-Ordner nicht erreichbar.");
                Call(dest, "MoveHere", item, 1044);
                // Same size-based deadline as copying; Math.Max stops an unknown size (-1) from
                // shortening it.
                var deadline = DateTime.UtcNow.AddSeconds(90 + Math.Max(0, size) / (1024 * 1024));
                while (DateTime.UtcNow < deadline)
                {
                    // Done when the name no longer appears in the Garmin folder, checked
                    // case-insensitively.
                    if (Child(folder!, name) is null) return true;
                    Pump(500);
                }
                return false;
            });
            if (!moved)
                throw new GarminExportException(GarminExportError.TransferTimeout,
                    "Loeschen nicht bestaetigt: " + name);
        }
        finally
        {
            // Nur nach bestaetigtem Move sofort wegraeumen; sonst bleibt der
            // Ordner fuer den naechsten Aufraeumlauf.
            if (moved)
                for (int i = 0; i < 20; i++)
                {
                    // IO and access errors are retried up to 20 times, 500 ms apart. After that
                    // the folder is left for PurgeStaleTempFolders.
                    try { Directory.Delete(tempDir, true); break; }
                    catch (IOException) { Thread.Sleep(500); }
                    catch (UnauthorizedAccessException) { Thread.Sleep(500); }
                }
            // Runs after every fallback delete, whether or not the move was confirmed.
            PurgeStaleTempFolders();
        }
    }

    /// <summary>Raeumt Tempordner verwaister Loeschlaeufe weg, die aelter als
    /// ein Tag sind.</summary>
    internal static void PurgeStaleTempFolders()
    {
        // Best effort: folders with the prefix that were created more than a day ago are removed,
        // and every error is swallowed.
        try
        {
            foreach (var dir in Directory.GetDirectories(Path.GetTempPath(), TempDeletePrefix + "*"))
                if (DateTime.UtcNow - Directory.GetCreationTimeUtc(dir) > TimeSpan.FromDays(1))
                    try { Directory.Delete(dir, true); }
                    catch (Exception) { }
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Polls every 500 ms; a missing Garmin folder also counts as gone.
    /// </summary>
    private bool WaitGone(string name, TimeSpan timeout)
        => GarminSta.Run(() =>
        {
            var deadline = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < deadline)
            {
                var folder = GarminFolder(false);
                if (folder is null || Child(folder, name) is null) return true;
                Pump(500);
            }
            return false;
        });

    public bool TryReadGarminFile(string name, string localTargetPath)
    {
        // Reading uses CheckPlainName rather than the CheckOwnName check used by copy and delete.
        FolderGarminStorage.CheckPlainName(name);
        return GarminSta.Run(() =>
        {
            var folder = GarminFolder(false);
            var item = folder is null ? null : Child(folder, name);
            if (item is null) return false;
            // The shell copies the item into a fresh temp folder, and from there it is copied to
            // localTargetPath, overwriting any existing file.
            var tempDir = Path.Combine(Path.GetTempPath(), "td-garmin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempDir);
            try
            {
                var dest = Call(Shell(), "NameSpace", tempDir)
                               ?? throw new GarminExportException(GarminExportError.DeviceGone,
                                   "Temp-Ordner nicht erreichbar.");
                var size = SizeOf(item);
                Call(dest, "CopyHere", item, 1044);
                var path = Path.Combine(tempDir, name);
                // Polls up to 80 times with 250 ms waits, about 20 seconds. The file counts as
                // ready when it exists and has the listed size, or simply exists if the size was
                // unknown; otherwise the result is false.
                for (int i = 0; i < 80; i++)
                {
                    if (File.Exists(path) && (size < 0 || new FileInfo(path).Length == size))
                    {
                        Pump(200); // ASYNC-Copy: Handle freigeben lassen
                        File.Copy(path, localTargetPath, true);
                        return true;
                    }
                    Pump(250);
                }
                return false;
            }
            finally
            {
                // Cleanup is best effort: a temp folder that cannot be deleted stays behind
                // without an error.
                try { Directory.Delete(tempDir, true); }
                catch (IOException) { /* Shell haelt evtl. noch kurz ein Handle */ }
                catch (UnauthorizedAccessException) { }
            }
        });
    }

    /// <summary>Wartet, ohne den STA-Thread zu blockieren (MessageWait pumpt COM).</summary>
    private static void Pump(int ms)
        => Thread.CurrentThread.Join(ms);

    public override string ToString() => DisplayName;
}
