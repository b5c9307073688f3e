using System.IO.Compression;

namespace DorsaTia.Data;

/// <summary>
///   Where everything that used to live in the cache lives now: the GPX and image files next to
///   the database. This is also the place that settles how an attachment name is written and how
///   old ones are found again.
/// </summary>
public static class DatabaseFileHelper
{
  /// <summary>Folder under <see cref="TdPaths.DataFolder" /> that holds the database’s files.</summary>
  public const string RootFolderName = "DatabaseFiles";
  /// <summary>Subfolder of the database-files folder for tracks.</summary>
  public const string TracksFolderName = "Tracks";
  /// <summary>Subfolder of the database-files folder for routes.</summary>
  public const string RoutesFolderName = "Routes";
  /// <summary>Subfolder of the database-files folder for POIs.</summary>
  public const string PoisFolderName = "POIs";

  /// <summary>The root database-files folder — exists right after the call.</summary>
  public static string RootFolder => Ensure(Path.Combine(TdPaths.DataFolder, RootFolderName));

  /// <summary>The root path, without creating the folder.</summary>
  public static string RootFolderPath => Path.Combine(TdPaths.DataFolder, RootFolderName);

  /// <summary>True, when the database-files folder exists.</summary>
  public static bool RootFolderExists => Directory.Exists(RootFolderPath);

  /// <summary>The subfolder of one item kind — created on the spot.</summary>
  public static string GetFolder(DatabaseFileKind kind) => Ensure(
    kind switch
    {
      DatabaseFileKind.Track => Path.Combine(RootFolder, TracksFolderName),
      DatabaseFileKind.Route => Path.Combine(RootFolder, RoutesFolderName),
      _ => Path.Combine(RootFolder, PoisFolderName),
    }
  );

  /// <summary>All three kinds, in the order track, route, POI.</summary>
  public static IEnumerable<DatabaseFileKind> AllKinds
  {
    get
    {
      yield return DatabaseFileKind.Track;
      yield return DatabaseFileKind.Route;
      yield return DatabaseFileKind.POI;
    }
  }

  /// <summary>The table name of one kind.</summary>
  public static string TableOf(DatabaseFileKind kind) => kind switch
  {
    DatabaseFileKind.Track => TracksFolderName,
    DatabaseFileKind.Route => RoutesFolderName,
    _ => PoisFolderName,
  };

  /// <summary>Creates all three subfolders.</summary>
  public static void EnsureFoldersCreated()
  {
    foreach (DatabaseFileKind kind in AllKinds)
    {
      GetFolder(kind);
    }
  }

  /// <summary>The retired GPX folder.</summary>
  public static string LegacyGpxArchiveFolder => Path.Combine(TdPaths.CacheFolder, "GpxArchive");

  /// <summary>The retired POI image folder.</summary>
  public static string LegacyPoiArchiveFolder => Path.Combine(TdPaths.CacheFolder, "POIArchive");

  /// <summary>The retired folder holding one kind’s attachments.</summary>
  public static string GetLegacyFolder(DatabaseFileKind kind) => kind == DatabaseFileKind.POI
    ? LegacyPoiArchiveFolder : LegacyGpxArchiveFolder;

  /// <summary>
  ///   Reduces an attachment reference to plain file name: both folder separators are
  ///   accepted. Old rows still carry paths there.
  /// </summary>
  public static string NormalizeAttachment(string attachment)
  {
    // Null, empty and whitespace-only references all reduce to an empty name, which callers treat
    // as "no attachment".
    if (string.IsNullOrWhiteSpace(attachment))
    {
      return string.Empty;
    }

    // Backslashes become slashes first, so a Windows path and a forward-slash path both lose their
    // folders, e.g. "C:\a\b.gpx" and "a/b.gpx" give "b.gpx".
    string text = attachment.Trim().Replace('\\', '/');
    int slash = text.LastIndexOf('/');

    // With no separator the trimmed text is already a plain name and comes back whole.
    return slash < 0 ? text : text[(slash + 1)..];
  }

  /// <summary>
  ///   Where the file of <paramref name="attachment" /> lies now: in the database folder, else in
  ///   the old cache folder, else at <paramref name="attachment" /> itself when that is an existing
  ///   absolute path. Without a location at all the database-folder path comes back, so callers
  ///   get something to report.
  /// </summary>
  public static string Resolve(DatabaseFileKind kind, string attachment)
  {
    string name = NormalizeAttachment(attachment);

    // An empty name must not be combined with a folder, or the folder itself would be returned as
    // if it were a file.
    if (name.Length == 0)
    {
      return string.Empty;
    }

    // GetFolder creates the kind's folder, so even a lookup leaves the subfolder behind on disk.
    string inDatabaseFiles = Path.Combine(GetFolder(kind), name);

    if (File.Exists(inDatabaseFiles))
    {
      return inDatabaseFiles;
    }

    // Tracks and routes share one retired folder; only POIs had a folder of their own.
    string legacy = Path.Combine(kind == DatabaseFileKind.POI ? LegacyPoiArchiveFolder : LegacyGpxArchiveFolder, name);

    if (File.Exists(legacy))
    {
      return legacy;
    }

    // The unnormalized value is checked here, because only the original text can still hold a full
    // path from an old row.
    if (!string.IsNullOrWhiteSpace(attachment) && Path.IsPathRooted(attachment) && File.Exists(attachment))
    {
      return attachment;
    }

    // Falls back to the database-folder path even though no file is there, so callers must still
    // check existence.
    return inDatabaseFiles;
  }

  /// <summary>True while the named file exists at one of its possible locations.</summary>
  public static bool Exists(DatabaseFileKind kind, string attachment)
  {
    string path = Resolve(kind, attachment);

    // Resolve may return a path that does not exist, so existence is tested again here.
    return path.Length > 0 && File.Exists(path);
  }

  /// <summary>
  ///   True for pictures, by extension.
  /// </summary>
  public static bool IsImageFile(string fileName)
  {
    if (string.IsNullOrWhiteSpace(fileName))
    {
      return false;
    }

    string extension = Path.GetExtension(fileName);

    // The comparison ignores case, so ".JPG" and ".Heic" count as pictures.
    return PoiImageExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase);
  }

  /// <summary>The extensions recognised as pictures, lower-case with dot.</summary>
  public static readonly string[] PoiImageExtensions = [".jpg", ".jpeg", ".png", ".bmp", ".gif", ".heic", ".webp"];

  /// <summary>
  ///   The name a newly written file gets: <c>{guid}.{extension}</c>. A leading dot on
  ///   the extension is allowed but not added twice.
  /// </summary>
  public static string NewAttachmentName(string guid, string extension) =>
    guid + (extension.StartsWith('.') ? extension : "." + extension);

  /// <summary>
  ///   The name to store for an attachment: only the plain file name is kept, whatever was typed
  ///   or picked. An absent attachment stores <c>NULL</c>.
  /// </summary>
  public static string? ToAttachmentValue(string? filenameOrPath)
  {
    // NormalizeAttachment treats null as empty, so a null argument stores NULL.
    string name = NormalizeAttachment(filenameOrPath);

    return name.Length == 0 ? null : name;
  }

  /// <summary>
  ///   Tells a plain file name from a value that still holds a path — full or folder-relative —
  ///   so the migration step can tell which rows it has to touch.
  /// </summary>
  public static bool NeedsNormalization(string attachment) =>
    !string.IsNullOrEmpty(attachment) &&
    (attachment.IndexOf('/') >= 0 || attachment.IndexOf('\\') >= 0 || attachment.IndexOf(':') >= 0);

  /// <summary>
  ///   True when <paramref name="path" /> lies inside <paramref name="folder" />, without caring
  ///   about case or trailing separators. Used to refuse deleting anything outside the database’s
  ///   own folders.
  /// </summary>
  public static bool IsUnder(string? folder, string? path)
  {
    if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(path))
    {
      return false;
    }

    try
    {
      // The trailing separator is appended so that a sibling such as "Tracks2" does not count as
      // lying under "Tracks".
      string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
      string full = Path.GetFullPath(path);

      // Case is ignored, so on a case-sensitive file system a differently cased folder also counts
      // as inside.
      return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }
    catch
    {
      // GetFullPath throws on malformed paths; such a path is reported as outside, which blocks
      // deletion.
      return false;
    }
  }

  /// <summary>True when <paramref name="path" /> lies inside the database tree — database folder or an old cache folder.</summary>
  public static bool IsDatabaseFile(string? path) =>
    IsUnder(RootFolderPath, path) || IsUnder(LegacyGpxArchiveFolder, path) || IsUnder(LegacyPoiArchiveFolder, path);

  /// <summary>The full path with the data folder cut off the front, when it lies inside it.</summary>
  public static string ToDisplayPath(string path)
  {
    if (string.IsNullOrEmpty(path))
    {
      return path ?? "";
    }

    try
    {
      // The same separator rule as in IsUnder keeps a folder like "DataX" from being cut as if it
      // were inside "Data".
      string root = Path.GetFullPath(TdPaths.DataFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
      string full = Path.GetFullPath(path);

      // Example: with data folder "/d", "/d/DatabaseFiles/Tracks/x.gpx" shows as
      // "DatabaseFiles/Tracks/x.gpx"; a path outside is shown in full.
      return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? full[root.Length..] : full;
    }
    catch
    {
      return path;
    }
  }

  /// <summary>
  ///   Recognises a POI picture by its extension.
  /// </summary>
  public static bool IsPoiImage(string filename) => IsImageFile(filename);

  /// <summary>All files of one kind’s folder — plus, when asked, those of the retired cache folder.</summary>
  public static List<string> EnumerateFiles(DatabaseFileKind kind, bool includeLegacy = false)
  {
    List<string> files = [];

    // The current folder comes first, so its files come before the retired folder's in the list.
    foreach (string folder in includeLegacy ? new[] { GetFolder(kind), GetLegacyFolder(kind) } : new[] { GetFolder(kind) })
    {
      try
      {
        if (Directory.Exists(folder))
        {
          // Only the top level is listed; subfolders are ignored.
          files.AddRange(Directory.EnumerateFiles(folder, "*", SearchOption.TopDirectoryOnly));
        }
      }
      catch
      {
        // unreadable folder — leave it out of the list
      }
    }

    return files;
  }

  /// <summary>Deletes the named file if it lies in one of the database’s own folders; false when not.</summary>
  public static bool TryDeleteFile(DatabaseFileKind kind, string attachment)
  {
    try
    {
      string path = Resolve(kind, attachment);

      // A resolved absolute path outside the database tree is refused, so a row pointing elsewhere
      // can never delete that file.
      if (string.IsNullOrEmpty(path) || !File.Exists(path) || !IsDatabaseFile(path))
      {
        return false;
      }

      File.Delete(path);

      return true;
    }
    catch
    {
      return false;
    }
  }

  private static string Ensure(string path)
  {
    // CreateDirectory does nothing when the folder exists, so this may run on every access.
    Directory.CreateDirectory(path);

    return path;
  }
}
