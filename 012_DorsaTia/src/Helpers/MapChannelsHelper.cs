/*
 * Opens the map channels window for a route with at least two points. It reuses a MapChannelsView
 * already listed by WindowObserver, or else creates one owned by the main window with a new
 * MapChannelsViewModel. Failures are traced rather than thrown.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using DorsaTia.Managers;
using DorsaTia.ViewModels;
using DorsaTia.Views;

namespace DorsaTia.Helpers
{
    public class MapChannelsHelper
    {
        public static void ShowRoute(MainViewModel mainViewModel, RouteViewModel route)
        {
            try
            {
                if (mainViewModel == null || route == null)
                    return;

                if ((route.RoutePoints?.Count ?? 0) < 2)
                    return;

                // A reused window keeps its existing view model; only its Route is replaced before
                // it is shown.
                var window = WindowObserver.Current.ActiveWindows.Where(w => w is MapChannelsView).FirstOrDefault();
                if (window != null)
                {
                    var mapChannelsWindow = window as MapChannelsView;
                    mapChannelsWindow.DataContext.Route = route;
                    mapChannelsWindow.Show();
                }
                else
                {
                    MapChannelsView mapChannelsWindow = new MapChannelsView();
                    // The owner is mainViewModel.Parent cast to Window; if the cast fails, the
                    // exception is caught and traced below.
                    mapChannelsWindow.Owner = (Window)mainViewModel.Parent;

                    var mapChannelsViewModel  = new MapChannelsViewModel(mainViewModel);
                    mapChannelsWindow.DataContext = mapChannelsViewModel;

                    // Go
                    mapChannelsViewModel.Route = route;
                    mapChannelsWindow.Show();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MapChannelsHelper.ShowRoute failed: {ex}", "Error");
            }
        }
    }
}
