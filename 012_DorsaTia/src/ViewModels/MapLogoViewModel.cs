/*
 * Picks the map provider name shown as a logo for the current map mode and flags Google modes.
 * Refresh passes the mode to GetPublisher, which sets IsGoogleMapMode as a side effect and returns
 * the name. Assigning LogoText then goes through the OnPropertyChanged override, which sets
 * IsVisible from whether the text is empty.
 */
using DorsaTia.Models;

namespace DorsaTia.ViewModels
{
    public class MapLogoViewModel : ViewModelBase
    {
        string logoText;

        public string LogoText
        {
            get { return logoText; }
            set { SetProperty(ref logoText, value); }
        }

        bool isVisible;

        public bool IsVisible
        {
            get { return isVisible; }
            set { SetProperty(ref isVisible, value); }
        }

        /// <summary>
        /// IsVisible is updated before the base notification for LogoText. Every branch of
        /// GetPublisher returns a non-empty name, so the logo is visible after any Refresh.
        /// </summary>
        public override void OnPropertyChanged(string propertyName = null)
        {
            if (propertyName == nameof(LogoText))
            {
                IsVisible = !string.IsNullOrEmpty(LogoText);
            }

            base.OnPropertyChanged(propertyName);
        }

        public void Refresh(MapModeEnum mapMode)
        {
            LogoText = GetPublisher(mapMode);
        }

        string GetPublisher(MapModeEnum mapMode)
        {
            // Reset on every call so that leaving a Google mode clears the flag; only the four
            // Google cases set it back to true.
            IsGoogleMapMode = false;

            switch (mapMode)
            {
                case MapModeEnum.Road:
                case MapModeEnum.Aerial:
                case MapModeEnum.AerialNoLabels:
                    return "Bing Maps";

                case MapModeEnum.AzureRoad:
                case MapModeEnum.AzureSatellite:
                case MapModeEnum.AzureSatelliteNoLables:
                    return "Azure Maps";

                case MapModeEnum.GoogleMapsRoadMode:
                case MapModeEnum.GoogleMapsTrafficMode:
                case MapModeEnum.GoogleMapsTerrain:
                case MapModeEnum.GoogleMapsHybrid:
                    IsGoogleMapMode = true;
                    return "Google Maps";

                case MapModeEnum.HereStandard:
                case MapModeEnum.HereTraffic:
                case MapModeEnum.HereRoad:
                case MapModeEnum.HereRoadVR:
                case MapModeEnum.HereRoadPOIs:
                case MapModeEnum.HereRoadDark:
                case MapModeEnum.HereRoadLite:
                case MapModeEnum.HereSatellite:
                case MapModeEnum.HereTopo:
                case MapModeEnum.HereTerrain:
                    return "HERE";

                case MapModeEnum.Michelin:
                    return "Michelin";

                case MapModeEnum.TopPlus:
                    return "TopPlus";

                case MapModeEnum.NatGeo:
                case MapModeEnum.Generic:
                case MapModeEnum.WorldTopoMap:
                case MapModeEnum.WorldMap:
                    return "ESRI";

                case MapModeEnum.WaterColor:
                    return "STADIA";

                case MapModeEnum.OSMOutdoorMap:
                    return "MAPTILER";

                // Any mode not listed above, including values added to the enum later, is labelled
                // "OSM".
                default:
                    return "OSM";
            }
        }

        bool isGoogleMapMode;

        public bool IsGoogleMapMode
        {
            get { return isGoogleMapMode; }
            set { SetProperty(ref isGoogleMapMode, value); }
        }
    }
}
