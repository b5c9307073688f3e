/*
 * Activates a tile-based map mode. A subclass constructor supplies the mode's own TileLayer.
 * Activate then clears every tile layer from the map, sets the built-in projection or imagery mode
 * and adds an optional provider base layer chosen from Settings.BaseMapMode. It stacks the mode's
 * layer on top with the configured opacity and finally adds an optional labels layer. Activate
 * also applies the background colour and caching settings and switches on tile caching, which
 * DeActivate stops again. UriFormat and CacheFolderPath forward to the TileLayer, so TileLayer
 * must be set first.
 */
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;

namespace DorsaTia.MapTileSystem
{
    public abstract class CustomMapModeBase : ICustomMapMode
    {
        /// <summary>
        /// A null value is tolerated here, but it makes Activate show an error and fall back to the
        /// built-in road mode.
        /// </summary>
        public CustomMapSettings Settings { get; set; }

        public CustomMapModeBase(CustomMapSettings settings)
        {
            Settings = settings;
        }


        /// <summary>
        /// This is virtual so subclasses can add overlays after the base stack is built. Any
        /// exception is traced and swallowed, which can leave the map partly set up, for example
        /// with tile layers cleared but the mode's layer not yet added.
        /// </summary>
        public virtual void Activate(CustomMap map)
        {
            try
            {
                // This check runs before anything on the map changes, so an invalid configuration
                // keeps the existing layers and only switches the mode.
                if (Settings == null)
                {
                    MessageBoxEx.Show("The map configuration is not valid. Please check the map settings.", new object[]
                    {
                        Resources.Text_Error,
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand
                    });
                    map.Mode = new RoadMode();
                    return;
                }

                // Every MapTileLayer child is removed so repeated activation does not stack
                // layers. This also lets the mode's reused TileLayer, and any old base or labels
                // layer, be added afresh.
                map.ClearChildren<MapTileLayer>(); // Remove all tile layers
                                                   // set the mapmode
                switch (Settings.BaseMapMode)
                {
                    // Strassenkarten
                    case BaseMapModeEnum.Mercator:
                        map.Mode = new MercatorMode();
                        break;
                    // These base modes add no extra layer; the built-in map mode supplies the imagery.
                    case BaseMapModeEnum.Road:
                        map.Mode = new RoadMode();
                        break;
                    case BaseMapModeEnum.Aerial:
                        map.Mode = new AerialMode(true);
                        break;
                    case BaseMapModeEnum.AerialNoLabels:
                        map.Mode = new AerialMode(false);
                        break;
                    // The provider base modes share one pattern: MercatorMode as a plain
                    // projection, then a provider layer at full opacity. That layer is added first
                    // so the mode's layer and the labels render above it.
                    case BaseMapModeEnum.AzureRoad:
                        map.Mode = new MercatorMode();
                        var azureRoad = new MapLayerAzureRoad();
                        map.Children.Add(azureRoad);
                        azureRoad.Opacity = 1.0;
                        break;
                    // Karten mit sattellitenbildern
                    case BaseMapModeEnum.AzureSatellite:
                        map.Mode = new MercatorMode();
                        var azureSatellite = new MapLayerAzureSatellite();
                        map.Children.Add(azureSatellite);
                        azureSatellite.Opacity = 1.0;
                        break;
                    case BaseMapModeEnum.GoogleRoad:
                        map.Mode = new MercatorMode();
                        var googleRoad = new MapLayerGoogleRoad();
                        map.Children.Add(googleRoad);
                        googleRoad.Opacity = 1.0;
                        break;
                    case BaseMapModeEnum.HereStandard:
                        map.Mode = new MercatorMode();
                        var hereStandard = new MapLayerHereStandard();
                        map.Children.Add(hereStandard);
                        hereStandard.Opacity = 1.0;
                        break;
                    case BaseMapModeEnum.HereRoad:
                        map.Mode = new MercatorMode();
                        var hereRoad = new MapLayerHereRoad();
                        map.Children.Add(hereRoad);
                        hereRoad.Opacity = 1.0;
                        break;
                    case BaseMapModeEnum.HereSatellite:
                        map.Mode = new MercatorMode();
                        var hereSatellite = new MapLayerHereSatellite();
                        map.Children.Add(hereSatellite);
                        hereSatellite.Opacity = 1.0;
                        break;
                    case BaseMapModeEnum.World:
                        map.Mode = new MercatorMode();
                        var worldStatellite = new MapLayerWorld();
                        map.Children.Add(worldStatellite);
                        worldStatellite.Opacity = 1.0;
                        break;
                    case BaseMapModeEnum.Ocean:
                        map.Mode = new MercatorMode();
                        var ocean = new MapLayerOcean();
                        map.Children.Add(ocean);
                        ocean.Opacity = 1.0;
                        break;
                    case BaseMapModeEnum.OpenStreetMap:
                        map.Mode = new MercatorMode();
                        var osm = new MapLayerOpenStreetMap();
                        map.Children.Add(osm);
                        osm.Opacity = 1.0;
                        break;
                    case BaseMapModeEnum.HillShading:
                        map.Mode = new MercatorMode();
                        var hillShading = new MapLayerHillShading();
                        map.Children.Add(hillShading);
                        hillShading.Opacity = 1.0;
                        break;
                    case BaseMapModeEnum.Dark:
                        map.Mode = new MercatorMode();
                        var dark = new MapLayerDark();
                        map.Children.Add(dark);
                        dark.Opacity = 1.0;
                        break;
                    case BaseMapModeEnum.WaterColor:
                        map.Mode = new MercatorMode();
                        var waterColor = new MapLayerWaterColor();
                        map.Children.Add(waterColor);
                        waterColor.Opacity = 1.0;
                        break;
                    // Unknown base modes still get the Mercator projection but no base layer.
                    default:
                        map.Mode = new MercatorMode();
                        break;
                }
                // The cast needs TileLayer to be a UIElement, as the MapTileLayer subclasses here
                // are; otherwise the exception is caught below. It is added after the base layer,
                // so it draws above it.
                map.Children.Add((UIElement)TileLayer);
                ((UIElement)TileLayer).Opacity = Settings.MapLayerOpacity;
                // Logs the mode, base, opacity, caching mode and URL template, and prints (leer)
                // when the template is empty.
                MapRenderDiagnostics.Log(
                    $"KARTE aktiviert: {Settings.MapModeEnum} / Basis {Settings.BaseMapMode} | Deckkraft {Settings.MapLayerOpacity} | Caching {Settings.CachingMode} | Adresse: {(string.IsNullOrEmpty(this.UriFormat) ? "(leer)" : this.UriFormat)}");
                // Areas without tiles are filled with the configured colour.
                map.Background = new SolidColorBrush(Settings.BackgroundColor);
                // The shared cache is told the active mode before caching is enabled on the
                // source.
                TileCache.Current.MapModeEnum = Settings.MapModeEnum;
                // The caching mode is set first so the value is in place when EnableTileCaching
                // runs.
                TileLayer.TileSource.CachingMode = Settings.CachingMode;
                TileLayer.TileSource.EnableTileCaching();

                // The labels layer is added last, so it renders above the base and mode layers,
                // always at full opacity regardless of MapLayerOpacity.
                if (Settings.IsMapLayerLabelsEnabled)
                {
                    var foregroundLayer = new MapLayerLabels();
                    map.Children.Add(foregroundLayer);
                    foregroundLayer.Opacity = 1.0;
                }
            }
            catch (Exception ex)
            {
                // Failures are only traced, so callers get no exception.
                System.Diagnostics.Trace.WriteLine($"CustomMapModeBase.Activate failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Maps a base mode to a new provider layer. Road, Aerial, AerialNoLabels, Mercator,
        /// OpenStreetMap and any value without a case return null, so callers must check for null.
        /// </summary>
        public static MapTileLayer GetMapTileLayerByEnum(BaseMapModeEnum baseMapModeEnum)
        {
            switch (baseMapModeEnum)
            {
                case BaseMapModeEnum.AzureRoad:
                    return new MapLayerAzureRoad();
                case BaseMapModeEnum.AzureSatellite:
                    return new MapLayerAzureSatellite();
                case BaseMapModeEnum.GoogleRoad:
                    return new MapLayerGoogleRoad();
                case BaseMapModeEnum.HereStandard:
                    return new MapLayerHereStandard();
                case BaseMapModeEnum.HereRoad:
                    return new MapLayerHereRoad();
                case BaseMapModeEnum.HereSatellite:
                    return new MapLayerHereSatellite();
                case BaseMapModeEnum.World:
                    return new MapLayerWorld();
                case BaseMapModeEnum.Ocean:
                    return new MapLayerOcean();
                case BaseMapModeEnum.HillShading:
                    return new MapLayerHillShading();
                case BaseMapModeEnum.Dark:
                    return new MapLayerDark();
                case BaseMapModeEnum.WaterColor:
                    return new MapLayerWaterColor();
                default: return null;
            }
        }

        private void AddCopyrightAttributes(string response, List<string> attributeContainer)
        {
            if (!string.IsNullOrWhiteSpace(response))
            {
                // HTML tags are removed non-greedily and &copy; becomes ©, so <b>&copy; X</b>
                // turns into © X before parsing.
                response = Regex.Replace(response, @"<.*?>", string.Empty).Replace("&copy;", "©");
                
                if (JsonNode.Parse(response) is JsonObject responseObject)
                {
                    if (responseObject["copyrights"] is JsonArray copyrights)
                    {
                        foreach (var copyright in copyrights)
                        {
                            if (copyright is not null)
                            {
                                string copyrightValue = copyright.ToString();
                                if (!string.IsNullOrWhiteSpace(copyrightValue) && !attributeContainer.Contains(copyrightValue))
                                    attributeContainer.Add(copyright.ToString());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops the caching that Activate enabled. TileLayer must be set, or this throws a
        /// NullReferenceException.
        /// </summary>
        public void DeActivate()
        {
            TileLayer.TileSource.StopTileCaching();
        }


        /// <summary>
        /// Each subclass constructor sets this, and Activate, DeActivate and the forwarding
        /// properties all dereference it.
        /// </summary>
        public ITileLayer TileLayer { get; set; }
        public string CacheFolderPath => TileLayer.TileSource.CacheFolderPath;

        public string UriFormat { get => TileLayer.UriFormat; set => TileLayer.UriFormat = value; }
    }
}
