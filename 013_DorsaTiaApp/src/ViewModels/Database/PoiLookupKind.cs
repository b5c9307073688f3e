namespace DorsaTia.App.ViewModels.Database;

/// <summary>
/// Which POI lookup table a dialog edits or assigns: the POI types or the POI categories.
/// </summary>
public enum PoiLookupKind
{
    Type,
    Category
}
