using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Formats.Tar;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DorsaTia.Valhalla
{
    /// <summary>
    /// Which graph tiles an installed tiles.tar holds, read from the archive's entry names
    /// ("2/000/795/646.gph": hierarchy level, then the tile id in groups of three digits).
    /// Coverage is judged on the finest level present (level 2: 0.25° tiles).
    /// </summary>
    public sealed class ValhallaTileIndex
    {
        // Tile edge per hierarchy level in degrees: 0 = highways (4°), 1 = arterials (1°), 2 = local (0.25°).
        private static readonly double[] LevelTileSizeDeg = { 4.0, 1.0, 0.25 };

        private static readonly Regex TileEntry = new Regex(
            @"(?:^|/)([0-2])/((?:\d{3}/)*\d{3})\.gph$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private static readonly ConcurrentDictionary<string, (long Length, long Ticks, ValhallaTileIndex Index)> Cache =
            new ConcurrentDictionary<string, (long, long, ValhallaTileIndex)>(StringComparer.OrdinalIgnoreCase);

        private readonly HashSet<int> _finestTiles;

        private ValhallaTileIndex(int finestLevel, HashSet<int> finestTiles)
        {
            FinestLevel = finestLevel;
            _finestTiles = finestTiles;
        }

        /// <summary>Finest hierarchy level found in the archive; -1 when it holds no tiles.</summary>
        public int FinestLevel { get; }

        /// <summary>Number of tiles on <see cref="FinestLevel"/>.</summary>
        public int FinestLevelTileCount => _finestTiles.Count;

        /// <summary>True when the archive holds graph tiles to judge coverage by.</summary>
        public bool IsUsable => FinestLevel >= 0 && _finestTiles.Count > 0;

        /// <summary>
        /// Index of the archive, cached per path as long as size and write time stay the same.
        /// Null when the file is missing or cannot be read as a tar archive.
        /// </summary>
        public static ValhallaTileIndex Get(string tarPath)
        {
            try
            {
                if (string.IsNullOrEmpty(tarPath)) return null;
                var info = new FileInfo(tarPath);
                if (!info.Exists) return null;
                var key = info.FullName;
                if (Cache.TryGetValue(key, out var cached) && cached.Length == info.Length
                    && cached.Ticks == info.LastWriteTimeUtc.Ticks)
                    return cached.Index;

                var index = Load(info.FullName);
                Cache[key] = (info.Length, info.LastWriteTimeUtc.Ticks, index);
                return index;
            }
            catch (Exception ex)
            {
                ValhallaDiag.Log($"Valhalla Kachelbestand: '{tarPath}' nicht lesbar ({ex.GetType().Name}: {ex.Message})");
                return null;
            }
        }

        private static ValhallaTileIndex Load(string tarPath)
        {
            var perLevel = new[] { new HashSet<int>(), new HashSet<int>(), new HashSet<int>() };
            using (var stream = new FileStream(tarPath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete))
            using (var reader = new TarReader(stream, leaveOpen: false))
            {
                TarEntry entry;
                while ((entry = reader.GetNextEntry()) != null)
                {
                    var match = TileEntry.Match(entry.Name);
                    if (!match.Success) continue;
                    int level = match.Groups[1].Value[0] - '0';
                    if (int.TryParse(match.Groups[2].Value.Replace("/", string.Empty), NumberStyles.None,
                            CultureInfo.InvariantCulture, out var id))
                        perLevel[level].Add(id);
                }
            }

            for (int level = perLevel.Length - 1; level >= 0; level--)
            {
                if (perLevel[level].Count > 0)
                    return new ValhallaTileIndex(level, perLevel[level]);
            }
            return new ValhallaTileIndex(-1, new HashSet<int>());
        }

        /// <summary>Tile id of a position on the given level (row-major from -90/-180).</summary>
        public static int TileId(int level, double lat, double lon)
        {
            double size = LevelTileSizeDeg[level];
            int cols = (int)Math.Round(360.0 / size);
            int rows = (int)Math.Round(180.0 / size);
            // lat 90 and lon 180 stay inside the last row and column.
            int row = Math.Clamp((int)Math.Floor((lat + 90.0) / size), 0, rows - 1);
            int col = Math.Clamp((int)Math.Floor((lon + 180.0) / size), 0, cols - 1);
            return row * cols + col;
        }

        /// <summary>True when the tile of the position on the finest level is in the archive.</summary>
        public bool Covers(double lat, double lon)
        {
            if (!IsUsable || double.IsNaN(lat) || double.IsNaN(lon)) return false;
            return _finestTiles.Contains(TileId(FinestLevel, lat, lon));
        }

        /// <summary>
        /// A position inside the archive to test the engine with: the centre of the middle tile
        /// (by id) on the finest level. False when the archive holds no tiles.
        /// </summary>
        public bool TryGetProbePoint(out double lat, out double lon)
        {
            lat = 0;
            lon = 0;
            if (!IsUsable) return false;
            var ids = _finestTiles.OrderBy(i => i).ToList();
            int id = ids[ids.Count / 2];
            double size = LevelTileSizeDeg[FinestLevel];
            int cols = (int)Math.Round(360.0 / size);
            lat = -90.0 + (id / cols + 0.5) * size;
            lon = -180.0 + (id % cols + 0.5) * size;
            return true;
        }
    }
}
