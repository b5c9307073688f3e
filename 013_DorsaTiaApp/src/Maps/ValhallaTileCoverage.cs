/*
 * Checks whether a Valhalla tile tar archive holds level-2 graph tiles for the given coordinates.
 * Level-2 tiles are 0.25° cells numbered row by row over a 1440×720 grid. Tile ids are parsed from
 * entry paths such as "2/000/795/646.gph" and cached per full path, length and write time.
 * CoversAll treats a missing, empty or unreadable archive as covering everything, so a lookup
 * failure never rejects any points.
 */
using System.Collections.Concurrent;
using System.Formats.Tar;
using System.IO;
using System.Text.RegularExpressions;

namespace DorsaTia.App.Maps;

public static class ValhallaTileCoverage
{
	private const double TileSizeDeg = 0.25;

	private const int Cols = 1440;

	private const int Rows = 720;

	private static readonly Regex Level2Entry = new Regex("^2/(\\d{3})/(\\d{3})/(\\d{3})\\.gph$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

	private static readonly ConcurrentDictionary<string, HashSet<int>> Cache = new ConcurrentDictionary<string, HashSet<int>>();

	public static int Level2TileId(double lat, double lon)
	{
		// Example: lat 48.1, lon 11.6 give row floor(138.1/0.25)=552 and col
		// floor(191.6/0.25)=766, so the id is 552*1440+766=795646.
		int row = (int)Math.Floor((lat + 90.0) / TileSizeDeg);
		int col = (int)Math.Floor((lon + 180.0) / TileSizeDeg);
		// Clamping keeps lat 90 and lon 180, which would land one step past the grid, in the last
		// row and column.
		int clampedRow = Math.Clamp(row, 0, 719);
		col = Math.Clamp(col, 0, 1439);
		return clampedRow * Cols + col;
	}

	public static string Level2FileSuffix(int id)
	{
		return $"2/{id / 1000000:D3}/{id / 1000 % 1000:D3}/{id % 1000:D3}.gph";
	}

	public static HashSet<int> LoadLevel2TileIds(string tarPath)
	{
		HashSet<int> hashSet = new HashSet<int>();
		try
		{
			if (!System.IO.File.Exists(tarPath))
			{
				return hashSet;
			}

			using FileStream stream = new FileStream(tarPath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
			using TarReader tarReader = new TarReader(stream, leaveOpen: false);
			TarEntry nextEntry;
			while ((nextEntry = tarReader.GetNextEntry()) != null)
			{
				string text = nextEntry.Name;
				// Removes a leading "./" that tar writers may add, so the anchored regex still
				// matches.
				if (text.StartsWith("./", StringComparison.Ordinal))
				{
					text = text.Substring(2);
				}
				Match match = Level2Entry.Match(text);
				if (match.Success)
				{
					int tileId = int.Parse(match.Groups[1].Value) * 1000000 + int.Parse(match.Groups[2].Value) * 1000 + int.Parse(match.Groups[3].Value);
					hashSet.Add(tileId);
				}
			}
		}
		catch
		{
			// Any read error yields an empty set, and CoversAll reads an empty set as full
			// coverage.
			hashSet.Clear();
		}
		return hashSet;
	}

	public static bool CoversAll(string tarPath, IEnumerable<(double lon, double lat)> points)
	{
		try
		{
			HashSet<int> cachedIds = GetCachedIds(tarPath);
			if (cachedIds.Count == 0)
			{
				// An empty set means coverage is unknown, and the answer is then true.
				return true;
			}
			foreach (var point in points)
			{
				if (!cachedIds.Contains(Level2TileId(point.lat, point.lon)))
				{
					return false;
				}
			}
			return true;
		}
		catch
		{
			return true;
		}
	}

	private static HashSet<int> GetCachedIds(string tarPath)
	{
		try
		{
			FileInfo fileInfo = new FileInfo(tarPath);
			if (!fileInfo.Exists)
			{
				return new HashSet<int>();
			}
			// Including length and write time makes a replaced archive load afresh under a new
			// key; old keys stay in the cache.
			string key = $"{fileInfo.FullName.ToLowerInvariant()}|{fileInfo.Length}|{fileInfo.LastWriteTimeUtc.Ticks}";
			return Cache.GetOrAdd(key, delegate
			{
				return LoadLevel2TileIds(tarPath);
			});
		}
		catch
		{
			return new HashSet<int>();
		}
	}
}
