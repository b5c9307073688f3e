/*
 * Semi-transparent overlay whose StreetViewCoverageTileSource gives tiles only from MinZoomLevel
 * up. After loading, it calls OverlayLevelPolicy.ShowOnlyFinestLevel again on each layout pass
 * until that call returns true.
 */
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Windows;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class MapLayerStreetViewCoverage : MapTileLayer
	{
		/// <summary>
		/// Read by the tile source: zoom 13 tiles get no address, and zoom 14 tiles do.
		/// </summary>
		public const int MinZoomLevel = 14;
		public const double OverlayOpacity = 0.85;
		public MapLayerStreetViewCoverage()
		{
			StreetViewCoverageTileSource tileSource = new StreetViewCoverageTileSource(new CustomMapSettings { IsEnabled = true, CachingMode = MapCachingModeEnum.NoCaching, UriFormat = "https://mapbackend.example/tiles/sv/{culture}/{z}/{x}/{y}" });
			tileSource.UriFormat = "https://mapbackend.example/tiles/sv/{culture}/{z}/{x}/{y}";
			TileSource = tileSource;
			
			Opacity = OverlayOpacity;

			Loaded += OnLayerLoaded;
		}

		private void OnLayerLoaded(object sender, RoutedEventArgs e)
		{
			if (OverlayLevelPolicy.ShowOnlyFinestLevel(this))
			{
				return;
			}

			// Subscribed only if the first call returned false, so the handler removes itself once
			// a later layout pass succeeds.
			LayoutUpdated += OnLayoutUpdatedUntilApplied;
		}

		private void OnLayoutUpdatedUntilApplied(object sender, EventArgs e)
		{
			if (OverlayLevelPolicy.ShowOnlyFinestLevel(this))
			{
				LayoutUpdated -= OnLayoutUpdatedUntilApplied;
			}
		}
	}
}
