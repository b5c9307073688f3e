/*
 * Starts the program as a new user, left-clicks the middle of the main window's map with a press
 * and release at one point, and checks two things. The map-click popup must appear, and the
 * location handed to MapClicked must match that pixel. The expected location is worked out
 * separately through the map viewport's screen-to-world step and a spherical Mercator to longitude
 * and latitude step. The two are compared to six decimal places.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using DorsaTia.Core.Models;
using DorsaTia.Tests.Data;
using Mapsui.Extensions;
using Mapsui.Projections;
using Mapsui.UI.Avalonia;
using Xunit;

namespace DorsaTia.Tests.App;

/// <summary>A click on the main window's map reaches the program's click handler (Map.Info).</summary>
[Collection(DataFolderCollection.Name)]
public sealed class MapClickTests
{
    [AvaloniaFact]
    public async Task ClickOnTheMapOpensThePopupAtTheClickedPlace()
    {
        using var start = await RealStart.RunAsync();
        var main = start.Main;
        var map = main.FindControl<MapControl>("MapControl")!;
        var popup = main.FindControl<Border>("MapClickPopup")!;
        GeoLocation? clicked = null;
        start.Vm.Map.MapClicked += location => clicked = location;

        // Press and release without moving, in the middle of the map.
        var inMap = new Point(map.Bounds.Width / 2, map.Bounds.Height / 2);
        // Headless mouse input goes to the window, so the map-relative centre is first translated
        // into window coordinates.
        var inWindow = map.TranslatePoint(inMap, main)!.Value;
        main.MouseDown(inWindow, MouseButton.Left);
        main.MouseUp(inWindow, MouseButton.Left);
        // Pumps the dispatcher every 20 ms until the popup shows or ten seconds pass; the
        // assertion below then reports a timeout.
        for (var end = DateTime.UtcNow.AddSeconds(10); !popup.IsVisible && DateTime.UtcNow < end; await Task.Delay(20))
            Dispatcher.UIThread.RunJobs();

        Assert.True(popup.IsVisible);
        var world = map.Map.Navigator.Viewport.ScreenToWorld(inMap.X, inMap.Y);
        var (lon, lat) = SphericalMercator.ToLonLat(world.X, world.Y);
        Assert.NotNull(clicked);
        Assert.Equal(lat, clicked!.Latitude, 6);
        Assert.Equal(lon, clicked.Longitude, 6);
    }
}
