using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace DorsaTia.Valhalla;

/// <summary>
/// Manages the router tile extract: resolving the configured
/// <c>tiles.tar</c> (directly, or inside a region id subfolder when the
/// root is a folder) and producing the engine config JSON.
/// </summary>
public sealed class ValhallaTileService {
  public const string TarFileName = "tiles.tar";
  private readonly string _root;
  private string? _activeRegionId;

  /// <summary>
  /// A null root is stored as an empty string, so every lookup treats it as "no tiles" instead of
  /// throwing.
  /// </summary>
  public ValhallaTileService(string tilesRoot) => _root = tilesRoot ?? string.Empty;

  /// <summary>Configured tile root (file path to the tar, or a
  /// region-id folder root — resolved via <see cref="ResolveTarPath"/>).</summary>
  public string Root => _root;

  /// <summary>Region id whose subfolder holds the installed tar. When set and
  /// <see cref="Root"/> is a directory, the tar is expected at
  /// <c>Root/{ActiveRegionId}/tiles.tar</c>.</summary>
  public string? ActiveRegionId {
    get => _activeRegionId;
    // An empty string is normalized to null, so "no region selected" has a single representation.
    set => _activeRegionId = string.IsNullOrEmpty(value) ? null : value;
  }

  /// <summary>True when a non-empty tar file is resolvable for engine load.</summary>
  public bool HasTiles => ResolveTarPath() is not null;

  /// <summary>
  /// Region ids that have an installed <c>tiles.tar</c> as immediate
  /// subfolders of the configured root.
  /// </summary>
  public IReadOnlyList<string> InstalledRegionIds() {
    if (string.IsNullOrEmpty(_root) || !Directory.Exists(_root))
      return Array.Empty<string>();

    // Only immediate subfolders are scanned, and a folder counts only when it holds a file named
    // tiles.tar; its size is not checked here.
    return Directory.GetDirectories(_root)
        .Select(Path.GetFileName)
        .Where(id => !string.IsNullOrEmpty(id))
        .Where(id => File.Exists(Path.Combine(_root!, id!, TarFileName)))
        .Select(id => id!)
        .ToList();
  }

  /// <summary>
  /// Resolves the tar file path the engine loads. <c>_root</c> may be the tar
  /// file itself or a directory — in the latter case the tar is looked up
  /// directly inside it, then in the <c>{root}/{regionId}/{TarFileName}</c> layout.
  /// </summary>
  public string? ResolveTarPath() {
    // Lookup order is root-as-file, then root/tiles.tar, then root/{ActiveRegionId}/tiles.tar,
    // then the first installed region; the first non-empty hit wins.
    if (string.IsNullOrEmpty(_root))
      return null;
    // A zero-length file is skipped at every step, so an empty or truncated tar never reaches the
    // engine.
    if (File.Exists(_root) && new FileInfo(_root).Length > 0)
      return _root;

    string direct = Path.Combine(_root, TarFileName);
    if (File.Exists(direct) && new FileInfo(direct).Length > 0)
      return direct;

    // The region layouts need a directory; when the root is neither a usable file nor a folder,
    // resolution stops here.
    if (!Directory.Exists(_root))
      return null;

    // Prefer the requested region id when specified.
    if (!string.IsNullOrEmpty(_activeRegionId)) {
      string regional = Path.Combine(_root, _activeRegionId, TarFileName);
      if (File.Exists(regional) && new FileInfo(regional).Length > 0)
        return regional;
    }

    // Region container folder: fall back to the first installed region.
    string? regionId = InstalledRegionIds().FirstOrDefault();
    if (regionId is not null) {
      string nested = Path.Combine(_root, regionId, TarFileName);
      // InstalledRegionIds only checks that the file exists, so the size is checked again here.
      if (File.Exists(nested) && new FileInfo(nested).Length > 0)
        return nested;
    }

    return null;
  }

  /// <summary>
  /// Engine configuration JSON for the resolved active region. Returns
  /// <c>null</c> when the tile extract is not yet available.
  /// </summary>
  public string? BuildConfigJsonForActiveRegion() {
    // Returns null rather than a config with an empty tile_extract path.
    string? tarPath = ResolveTarPath();
    return tarPath is null ? null : BuildConfigJson(tarPath);
  }

  /// <summary>Maximum route locations (waypoints) accepted by the vehicle costings.</summary>
  public const int MaxRouteLocations = 5000;

  /// <summary>Maximum straight-line distance, in meters, for the vehicle costings.</summary>
  public const double MaxRouteAirlineDistanceMeters = 50_000_000.0;

  /// <summary>
  /// Engine configuration JSON for the given tile extract, with service
  /// limits for the auto, motorcycle, motor scooter, bicycle, pedestrian,
  /// truck, bus and taxi costings.
  /// </summary>
  public static string BuildConfigJson(string tarPath) {
    // This same dictionary instance is shared by every vehicle costing, so changing it changes all
    // of them together; pedestrian gets its own tighter limits below.
    var limits = new Dictionary<string, object?> {
      ["max_distance"] = MaxRouteAirlineDistanceMeters,
      ["max_locations"] = MaxRouteLocations,
      ["max_matrix_distance"] = 400_000.0,
      ["max_matrix_locations"] = 50,
      ["max_matrix_location_pairs"] = 2500,
    };

    var config = new Dictionary<string, object?>();
    // A concurrency of 1 keeps tile loading on a single thread.
    config["mjolnir"] = new Dictionary<string, object?> {
      ["tile_extract"] = tarPath,
      ["concurrency"] = 1
    };
    config["loki"] = new Dictionary<string, object?> {
      ["actions"] = new[] { "route", "locate", "optimized_route", "isochrone", "trace_route", "trace_attributes" },
      ["logging"] = new Dictionary<string, object?> { ["long_request"] = 100.0 },
      ["service"] = new Dictionary<string, object?> { ["proxy"] = "ipc:///tmp/loki" },
      ["service_defaults"] = new Dictionary<string, object?> {
        ["minimum_reachability"] = 50,
        ["radius"] = 0,
        ["search_cutoff"] = 35000,
        ["node_snap_tolerance"] = 5,
        ["street_side_tolerance"] = 5,
        ["street_side_max_distance"] = 1000,
        ["heading_tolerance"] = 60
      }
    };
    config["thor"] = new Dictionary<string, object?> {
      ["logging"] = new Dictionary<string, object?> { ["long_request"] = 110.0 },
      ["service"] = new Dictionary<string, object?> { ["proxy"] = "ipc:///tmp/thor" }
    };
    config["httpd"] = new Dictionary<string, object?> {
      ["service"] = new Dictionary<string, object?> { ["loopback"] = "ipc:///tmp/loopback", ["interrupt"] = "ipc:///tmp/interrupt" }
    };
    config["odin"] = new Dictionary<string, object?> {
      ["logging"] = new Dictionary<string, object?> { ["long_request"] = 110.0 }
    };
    config["meili"] = new Dictionary<string, object?> {
      ["default"] = new Dictionary<string, object?> {
        ["sigma_z"] = 4.07, ["gps_accuracy"] = 5.0, ["beta"] = 3.0, ["max_route_distance_factor"] = 5,
        ["max_route_time_factor"] = 5, ["search_radius"] = 50, ["turn_penalty_factor"] = 0,
        ["breakage_distance"] = 2000, ["interpolation_distance"] = 10
      }
    };
    // Per-costing keys here must match the engine's costing names, for example motor_scooter, not
    // the ValhallaTravelMode enum names.
    config["service_limits"] = new Dictionary<string, object?> {
      ["auto"] = limits,
      ["motorcycle"] = limits,
      ["motor_scooter"] = limits,
      ["bicycle"] = limits,
      ["pedestrian"] = new Dictionary<string, object?> {
        ["max_distance"] = 250_000.0, ["max_locations"] = MaxRouteLocations, ["max_matrix_distance"] = 200_000.0,
        ["max_matrix_locations"] = 50, ["max_matrix_location_pairs"] = 2500, ["min_transit_walking_distance"] = 1,
        ["max_transit_walking_distance"] = 10_000
      },
      ["truck"] = limits,
      ["bus"] = limits,
      ["taxi"] = limits,
      ["max_exclude_locations"] = 50, ["max_exclude_polygons_length"] = 10_000, ["max_reachability"] = 100,
      ["max_radius"] = 200, ["max_timedep_distance"] = 500_000, ["max_alternates"] = 2,
      ["skadi"] = new Dictionary<string, object?> { ["max_shape"] = 750_000, ["min_resample"] = 10.0 },
      ["isochrone"] = new Dictionary<string, object?> {
        ["max_contours"] = 4, ["max_time_contour"] = 120, ["max_distance"] = 25_000.0,
        ["max_distance_contour"] = 200, ["max_locations"] = 1
      },
      ["trace"] = new Dictionary<string, object?> {
        ["max_distance"] = 200_000.0, ["max_locations"] = 50, ["max_gps_accuracy"] = 100.0,
        ["max_search_radius"] = 100.0, ["max_shape"] = 16_000, ["max_alternates"] = 2, ["max_alternates_shape"] = 100
      }
    };
    // The dictionaries are serialized with default options, so the keys are emitted exactly as
    // written.
    return JsonSerializer.Serialize(config);
  }
}
