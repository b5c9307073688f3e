using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using DorsaTia.Data;

namespace DorsaTia.App.Services;

/// <summary>
/// Record to store information about the last loaded GPX file
/// </summary>
public record LastLoadedGpxFile(string Name, string Filename, string CachedFilename, GpxItemType Type, bool IsSelected);
