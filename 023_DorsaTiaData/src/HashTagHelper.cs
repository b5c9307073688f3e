using Microsoft.Data.Sqlite;

namespace DorsaTia.Data;

/// <summary>
///   Die Hashtags der POIs, Strecken und Touren gehören ins <c>HashTags</c>-Feld des jeweiligen
///   Datensatzes. Dieser Helfer liest sie aus dem freien Text eines Feldes heraus, füttert damit
///   die intelligenten Ordner und benennt oder löscht Hashtags in der ganzen Datenbank.
/// </summary>
public static class HashTagHelper
{
  /// <summary>
  /// "#" is a separator as well, so the marks themselves are dropped and added back one per tag.
  /// </summary>
  private static readonly char[] Separators = ['#', ' ', '\t', '\r', '\n', ',', ';'];

  /// <summary>
  ///   Trennt einen freien Feldtext in einzelne Hashtags. Doppelte Nennungen ergeben nur einen
  ///   Eintrag.
  /// </summary>
  public static List<string> Parse(string? text)
  {
    List<string> result = new();

    if (string.IsNullOrWhiteSpace(text))
    {
      return result;
    }

    // Auch an "#" trennen, damit "#Wanderung#Wald" als zwei Hashtags gilt.
    foreach (string block in text.Split(Separators, StringSplitOptions.RemoveEmptyEntries))
    {
      // Every block gets one "#" in front, so "Wald" and "#Wald" both give "#Wald".
      string tag = "#" + block.Trim();

      // Duplicates are found without regard to case; the first spelling seen is kept.
      if (IsValidHashTag(tag) && !result.Contains(tag, StringComparer.OrdinalIgnoreCase))
      {
        result.Add(tag);
      }
    }

    return result;
  }

  /// <summary>
  ///   True, wenn <paramref name="text" /> ein einziges Hashtag bildet: ein <c>#</c> vorn und
  ///   sonst keins, und kein Leerzeichen.
  /// </summary>
  public static bool IsValidHashTag(string? text)
  {
    if (string.IsNullOrWhiteSpace(text) || text.Length < 2)
    {
      return false;
    }

    if (text[0] != '#')
    {
      return false;
    }

    // The tag may hold no second "#" and no whitespace; "#" alone is refused by the length check.
    return text.IndexOf('#', 1) < 0 && !text.Any(char.IsWhiteSpace);
  }

  /// <summary>
  ///   Bringt einen Feldtext in die Speicherform: jedes Hashtag einmal, durch Leerzeichen
  ///   getrennt. Leer kommt zurück, was kein Hashtag trägt.
  /// </summary>
  public static string Normalize(string? text) => ToStorageString(Parse(text));

  /// <summary>
  ///   Setzt eine Auflistung von Hashtags zur Speicherform zusammen.
  /// </summary>
  public static string ToStorageString(IEnumerable<string> tags) =>
    string.Join(" ", tags.Select(t => t.StartsWith('#') ? t : "#" + t)).Trim();

  /// <summary>
  ///   True, wenn <paramref name="a" /> und <paramref name="b" /> mindestens ein Hashtag teilen.
  /// </summary>
  public static bool MatchesAny(string? a, string? b)
  {
    return Parse(a).Intersect(Parse(b), StringComparer.OrdinalIgnoreCase).Any();
  }

  /// <summary>
  ///   True, wenn <paramref name="hashTags" /> das Hashtag <paramref name="tag" /> enthält, ohne
  ///   Groß-/Kleinschreibung zu unterscheiden.
  /// </summary>
  public static bool Contains(string? hashTags, string tag)
  {
    string needle = tag.StartsWith('#') ? tag : "#" + tag;

    return Parse(hashTags).Contains(needle, StringComparer.OrdinalIgnoreCase);
  }

  /// <summary>
  ///   Benennt das Hashtag <paramref name="oldTag" /> im Feldtext <paramref name="hashTags" />
  ///   in <paramref name="newTag" />. Ist <paramref name="newTag" /> leer, wird es gelöscht.
  ///   Ist das Zieltag schon vorhanden, wird die alte Stelle entfernt, statt es doppelt zu
  ///   haben.
  /// </summary>
  public static string Rename(string? hashTags, string oldTag, string newTag)
  {
    List<string> tags = Parse(hashTags);

    // oldTag is compared as given, so it needs its leading "#" to be found.
    int index = tags.FindIndex(t => string.Equals(t, oldTag, StringComparison.OrdinalIgnoreCase));

    if (index < 0)
    {
      // If the tag is missing, the input comes back unchanged and is not normalized, so a caller
      // comparing the result sees no change.
      return hashTags ?? string.Empty;
    }

    // Only the first tag of newTag is used; further tags in it are ignored.
    string? replacement = Parse(newTag).FirstOrDefault();

    if (replacement is null)
    {
      tags.RemoveAt(index);
    }
    else if (tags.Contains(replacement, StringComparer.OrdinalIgnoreCase))
    {
      tags.RemoveAt(index);
    }
    else
    {
      tags[index] = replacement;
    }

    return ToStorageString(tags);
  }

  /// <summary>
  ///   Entfernt eine Auflistung von Hashtags aus dem Feldtext, ohne Groß-/Kleinschreibung zu
  ///   unterscheiden.
  /// </summary>
  public static string Remove(string? hashTags, IEnumerable<string> toDelete)
  {
    HashSet<string> del = new(
      toDelete.Select(t => t.StartsWith('#') ? t : "#" + t),
      StringComparer.OrdinalIgnoreCase);

    return ToStorageString(Parse(hashTags).Where(t => !del.Contains(t)));
  }

  /// <summary>
  ///   Hängt Hashtags an den Feldtext an, sofern sie nicht schon vorhanden sind.
  /// </summary>
  public static string Add(string? hashTags, IEnumerable<string> toAdd)
  {
    List<string> tags = Parse(hashTags);

    // Each added value is parsed, so one entry may bring several tags and invalid ones are
    // dropped.
    foreach (string tag in toAdd.SelectMany(Parse))
    {
      if (!tags.Contains(tag, StringComparer.OrdinalIgnoreCase))
      {
        tags.Add(tag);
      }
    }

    return ToStorageString(tags);
  }

  /// <summary>
  ///   Sammelt aus den drei Haupttabellen alle Hashtags, ohne Groß-/Kleinschreibung zu
  ///   unterscheiden, sortiert nach Text.
  /// </summary>
  public static List<string> CollectAll(TdDatabase db)
  {
    HashSet<string> all = new(StringComparer.OrdinalIgnoreCase);

    using SqliteConnection connection = db.OpenConnection();

    foreach (string table in Tables)
    {
      using SqliteCommand command = connection.CreateCommand();
      // DISTINCT collapses only identical field texts; tags are deduplicated again by the
      // case-insensitive set.
      command.CommandText = "SELECT DISTINCT HashTags FROM \"" + table + "\" WHERE HashTags IS NOT NULL AND HashTags <> ''";

      using SqliteDataReader reader = command.ExecuteReader();

      while (reader.Read())
      {
        foreach (string tag in Parse(reader.GetString(0)))
        {
          all.Add(tag);
        }
      }
    }

    return all.OrderBy(t => t, StringComparer.OrdinalIgnoreCase).ToList();
  }

  /// <summary>
  ///   Zählt für jedes Hashtag, in wie vielen Datensätzen es je Sammlung vorkommt.
  /// </summary>
  public static Dictionary<string, (int Tracks, int Routes, int Pois)> CountUsage(TdDatabase db)
  {
    Dictionary<string, (int, int, int)> counts = new(StringComparer.OrdinalIgnoreCase);

    using SqliteConnection connection = db.OpenConnection();

    for (int i = 0; i < Tables.Length; i++)
    {
      using SqliteCommand command = connection.CreateCommand();
      // No DISTINCT here, because each row must count once per tag.
      command.CommandText = "SELECT HashTags FROM \"" + Tables[i] + "\" WHERE HashTags IS NOT NULL AND HashTags <> ''";

      using SqliteDataReader reader = command.ExecuteReader();

      while (reader.Read())
      {
        foreach (string tag in Parse(reader.GetString(0)))
        {
          (int tracks, int routes, int pois) = counts.TryGetValue(tag, out (int, int, int) c0) ? c0 : (0, 0, 0);

          // The index follows the order of Tables: 0 is Tracks, 1 is Routes, 2 is POIs.
          counts[tag] = i switch
          {
            0 => (tracks + 1, routes, pois),
            1 => (tracks, routes + 1, pois),
            _ => (tracks, routes, pois + 1),
          };
        }
      }
    }

    return counts;
  }

  /// <summary>
  ///   Benennt ein Hashtag in allen Datensätzen der Haupttabellen um. Rückgabe: Anzahl der
  ///   geänderten Datensätze.
  /// </summary>
  public static int RenameInDatabase(TdDatabase db, string oldTag, string newTag)
  {
    return Rewrite(db, oldTag, tags => Rename(tags, oldTag, newTag));
  }

  /// <summary>
  ///   Löscht ein Hashtag aus allen Datensätzen der Haupttabellen. Rückgabe: Anzahl der
  ///   geänderten Datensätze.
  /// </summary>
  public static int DeleteInDatabase(TdDatabase db, string tag)
  {
    return Rewrite(db, tag, tags => Remove(tags, [tag]));
  }

  /// <summary>
  ///   Namen der drei GPX-Tabellen, mit deren Daten dieser Helfer umgeht.
  /// </summary>
  private static readonly string[] Tables = ["Tracks", "Routes", "POIs"];

  /// <summary>
  ///   Geht die drei Haupttabellen einmal durch, holt die Datensätze, deren Hashtags
  ///   <paramref name="tag" /> enthalten, lässt jeweils <paramref name="transform" /> seinen
  ///   Feldtext bearbeiten und schreibt das Ergebnis zurück. Gekapselt in eine
  ///   Transaktion, damit ein Fehler beim Umbenennen oder Löschen keine halben Stände
  ///   hinterlässt. Rückgabe: Anzahl der geänderten Datensätze.
  /// </summary>
  private static int Rewrite(TdDatabase db, string tag, Func<string, string> transform)
  {
    // The tag is reduced to its stored form first; text that holds no valid hashtag changes
    // nothing and returns 0.
    string? needle = Parse(tag).FirstOrDefault();

    if (needle is null)
    {
      return 0;
    }

    int updated = 0;

    using (SqliteConnection connection = db.OpenConnection())
    using (SqliteTransaction transaction = connection.BeginTransaction())
    {
      foreach (string table in Tables)
      {
        List<(int Id, string Tags)> rows = new();

        using (SqliteCommand command = connection.CreateCommand())
        {
          command.Transaction = transaction;
          command.CommandText = "SELECT Id, HashTags FROM \"" + table + "\" WHERE HashTags LIKE @p";
          // LIKE only narrows the candidates, since "#Wald" also matches "#Waldweg"; the exact
          // test follows per row.
          command.Parameters.AddWithValue("@p", "%" + needle + "%");

          using SqliteDataReader reader = command.ExecuteReader();

          while (reader.Read())
          {
            // Rows are gathered first so the reader is closed before any update runs on the same
            // connection.
            rows.Add((reader.GetInt32(0), reader.GetString(1)));
          }
        }

        foreach ((int id, string tags) in rows)
        {
          if (!Contains(tags, needle))
          {
            continue;
          }

          string newTags = transform(tags);

          // An unchanged result is not written, so the count holds only rows that really changed.
          if (newTags == tags)
          {
            continue;
          }

          using SqliteCommand update = connection.CreateCommand();
          update.Transaction = transaction;
          update.CommandText = "UPDATE \"" + table + "\" SET HashTags = @h WHERE Id = @id";
          // A field left with no tags is stored as NULL rather than an empty string.
          update.Parameters.AddWithValue("@h", newTags.Length == 0 ? (object)DBNull.Value : newTags);
          update.Parameters.AddWithValue("@id", id);

          updated += update.ExecuteNonQuery();
        }
      }

      transaction.Commit();
    }

    return updated;
  }
}
