/*
 * Defines value records for the counts an export and an import report, the import also counting
 * skipped items, plus a record that pairs an import action for a route with an optional new name.
 */
using Microsoft.Data.Sqlite;
using System.Text.Json;
using System.Text.Json.Nodes;
using DorsaTia.App.ViewModels;
using DorsaTia.Data;

namespace DorsaTia.App.Services.Database;

/// <summary>Ergebnis-Zusammenfassung eines Exports.</summary>
public sealed record DatabaseExportSummary(int Tracks, int Routes, int Pois, int PoiTypes, int PoiCategories);

/// <summary>Ergebnis-Zusammenfassung eines Imports.</summary>
public sealed record DatabaseImportSummary(int Tracks, int Routes, int Pois, int PoiTypes, int PoiCategories, int Skipped);

/// <summary>Was beim Import mit einer Route geschieht, samt optionalem neuen Namen.</summary>
public sealed record AddRouteToDatabaseAction(AddItemToDatabaseAction Action, string? NewItemName = null)
{
    /// <summary>
    /// Each access builds a fresh instance, but record value equality makes any two of them compare
    /// equal, with Undefined as the action and no new name.
    /// </summary>
    public static AddRouteToDatabaseAction Cancelled { get => new AddRouteToDatabaseAction(AddItemToDatabaseAction.Undefined); }
    /// <summary>
    /// Insert with a null NewItemName, meaning no replacement name is supplied.
    /// </summary>
    public static AddRouteToDatabaseAction InsertDefault { get => new AddRouteToDatabaseAction(AddItemToDatabaseAction.Insert); }
}
