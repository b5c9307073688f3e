using Microsoft.Data.Sqlite;

namespace DorsaTia.Data;

/// <summary>
///   Ein Ordner der intelligenten Ordner: sein Hashtag (Name) und die Ids der Strecken, Routen
///   und POIs, die es tragen.
/// </summary>
public sealed class SmartFolder
{
  /// <summary>
  ///   Das Hashtag mit Doppelkreuz, z.B. "#Wanderung".
  /// </summary>
  public required string Name { get; init; }

  /// <summary>
  ///   Ids der Strecken (<c>GpxItemType.Track</c>), die diesen Ordner tragen.
  /// </summary>
  public List<int> TrackIds { get; } = new();

  /// <summary>
  ///   Ids der Routen (<c>GpxItemType.Route</c>), die diesen Ordner tragen.
  /// </summary>
  public List<int> RouteIds { get; } = new();

  /// <summary>
  ///   Ids der POIs aller Arten (<c>GpxItemType.POI</c>), die diesen Ordner tragen.
  /// </summary>
  public List<int> PoiIds { get; } = new();

  /// <summary>
  ///   Anzahl aller Datensätze mit diesem Hashtag.
  /// </summary>
  public int TotalCount => TrackIds.Count + RouteIds.Count + PoiIds.Count;
}

/// <summary>
///   Liest die intelligenten Ordner aus dem HashTags-Feld der drei Haupttabellen: jedes
///   Hashtag ist ein Ordner, und die Datensätze mit diesem Hashtag sind sein Inhalt. Es gibt
///   also keine Ordnertabelle — beim Umbenennen eines Hashtags wird das Tag in allen
///   Datensätzen mit umbenannt.
/// </summary>
public static class SmartFolders
{
  /// <summary>
  ///   SQL-Bedingung der Ordner „ohne Hashtag“ — ein leeres Feld ist nicht immer NULL.
  /// </summary>
  public const string UntaggedWhere = "HashTags IS NULL OR TRIM(HashTags) = ''";

  /// <summary>
  ///   Baut die Ordnerliste aus den Haupttabellen: ein Eintrag je Hashtag, mit den Ids seiner
  ///   Datensätze, sortiert nach Name.
  /// </summary>
  public static List<SmartFolder> Build(TdDatabase db)
  {
    // Keys ignore case, so "#Wald" and "#wald" share one folder named after the first spelling
    // read.
    Dictionary<string, SmartFolder> folders = new(StringComparer.OrdinalIgnoreCase);

    using SqliteConnection connection = db.OpenConnection();

    (string Table, GpxItemType Kind)[] sources =
    [
      ("Tracks", GpxItemType.Track),
      ("Routes", GpxItemType.Route),
      ("POIs", GpxItemType.POI),
    ];

    foreach ((string table, GpxItemType kind) in sources)
    {
      using SqliteCommand command = connection.CreateCommand();
      // Fields holding only blanks get through this filter, but parsing finds no tags in them.
      command.CommandText = "SELECT Id, HashTags FROM \"" + table + "\" WHERE HashTags IS NOT NULL AND HashTags <> ''";

      using SqliteDataReader reader = command.ExecuteReader();

      while (reader.Read())
      {
        int id = reader.GetInt32(0);

        foreach (string hashTag in HashTagHelper.Parse(reader.GetString(1)))
        {
          if (!folders.TryGetValue(hashTag, out SmartFolder? folder))
          {
            // The new folder is created and stored in the dictionary in one step.
            folder = folders[hashTag] = new SmartFolder { Name = hashTag };
          }

          switch (kind)
          {
            case GpxItemType.Track:
              folder.TrackIds.Add(id);
              break;
            case GpxItemType.Route:
              folder.RouteIds.Add(id);
              break;
            default:
              folder.PoiIds.Add(id);
              break;
          }
        }
      }
    }

    // Sorting ignores case, the same rule as the tag list in HashTagHelper.
    return folders.Values.OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase).ToList();
  }

  /// <summary>
  ///   Wie viele Strecken, Routen und POIs ohne Hashtag vorhanden sind.
  /// </summary>
  public static (int Tracks, int Routes, int Pois) CountUntagged(TdDatabase db) => (
    db.Tracks.Count(UntaggedWhere),
    db.Routes.Count(UntaggedWhere),
    db.Pois.Count(UntaggedWhere));
}
