namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Meaning of one CSV column in the POI import (<see cref="CsvPoiParser.ColumnFormats"/>).
/// The values are stored per column as ints in the settings; column n defaults to value n.
/// </summary>
public enum PoiColumnFormat
{
    Undefined = 0,
    /// <summary>No format chosen; the same value as <see cref="Undefined"/>.</summary>
    None = Undefined,
    Latitude = 1,
    Longitude = 2,
    Elevation = 3,
    Name = 4,
    Address = 5,
    Description = 6,
    Phone = 7,
    Type = 8,
    Category = 9,
    Comment = 10,
    Hyperlink = 11
}
