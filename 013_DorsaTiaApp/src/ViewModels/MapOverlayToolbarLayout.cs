/*
 * Defines the fixed sequence of toolbar control identifiers as a read-only list, and a second,
 * empty list of omitted ones.
 */
using System.Collections.Generic;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Feste Reihenfolge der Bedienelemente der Kartensymbolleiste.
/// </summary>
public static class MapOverlayToolbarLayout
{
    /// <summary>
    /// A control's position in this list is its place in the toolbar.
    /// </summary>
    public static readonly IReadOnlyList<string> Order = new[]
    {
        "Search",
        "SwitchUserProfile",
        "QuickRouting",
        "TdServices",
        "Aiden",
        "Traffic",
        "Weather",
        "FindGasStations",
        "FindEvStations",
        "CampSite",
        "RvParking",
        "FindSpeedCameras",
        "PowerSearch",
        "Terrain3D",
        "GoogleEarth",
        "GoogleMaps3D",
        "GeoCaching",
        "PartnerShop",
        "RegionalOffer"
    };

    /// <summary>
    /// new string[0] gives an empty, non-null list that callers can enumerate without a null check.
    /// </summary>
    public static readonly IReadOnlyList<string> DeliberatelyOmitted = new string[0];
}
