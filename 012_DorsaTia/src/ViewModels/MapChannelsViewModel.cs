/*
 * Builds a mapchannels.com route-map URL from the points of the assigned route, and tracks with a
 * static flag whether a window for it is open. Assigning Route raises a change notification that
 * this class intercepts to rebuild Url, so a bound view gets a new Url after each route change.
 */
using System;
using System.Diagnostics;
using System.Linq;
using DorsaTia.Extensions;

namespace DorsaTia.ViewModels
{
    public class MapChannelsViewModel : ViewModelBase, Contracts.IWindowPersistance
    {
        #region Public properties

        string Contracts.IWindowPersistance.PersistanceName => "MapChannelsView";

        /// <summary>
        /// Static, so every instance shares it. The constructor resets it to false, attaching a
        /// non-null view sets it to true, and BeforeClose sets it to false again.
        /// </summary>
        public static bool IsOpen { get; private set; }

        public MainViewModel MainViewModel { get; }

        private RouteViewModel route = null;
        public RouteViewModel Route { get { return route; } set { SetProperty(ref route, value); } }

        private string url = null;
        public string Url { get { return url; } set { SetProperty(ref url, value); } }

        #endregion

        #region Construction

        public MapChannelsViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
            IsOpen = false;
        }

        #endregion

        #region Update

        public override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // Url is rebuilt before the base notification for Route goes out, so listeners to
            // Route already see the matching Url.
            if (propertyName == nameof(Route))
            {
                Refresh(Route);
            }

            base.OnPropertyChanged(propertyName);
        }

        public override void OnViewChanged(System.Windows.Window view)
        {
            try
            {
                if (view != null)
                {
                    IsOpen = true;
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("MapChannelsViewModel.OnViewChanged failed: {0}", exc), "Error");
            }
        }

        private void Refresh(RouteViewModel route)
        {
            // A null route or one with fewer than two points leaves Url at its previous value
            // rather than clearing it.
            if (route != null && route.RoutePoints.Count >= 2)
            {
                // get the points as CSV
                var points = route.RoutePoints.Select(p => p.Location.ToFormattedString()).ToList().GetCSV(',').Replace(" ", "");

                // set the url
                Url = "https://www.mapchannels.com/routemaps3/map.htm?route=" + points;
            }
        }

        #endregion

        #region Cleanup

        public override void BeforeClose(object parameter = null)
        {
            try
            {
                IsOpen = false;
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("MapChannelsViewModel.BeforeClose failed: {0}", exc), "Error");
            }

            // Base cleanup still runs if resetting the flag threw, because that exception is
            // caught and logged above.
            base.BeforeClose(parameter);
        }

        #endregion
    }
}
