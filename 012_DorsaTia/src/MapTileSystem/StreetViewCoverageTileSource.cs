/*
 * Builds coverage tile addresses from the fixed UriTemplate, filling in culture, x, y and zoom and
 * appending the license token. GetUri refuses zoom levels below the layer's minimum and turns
 * errors into null.
 */
using System;
using System.Diagnostics;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class StreetViewCoverageTileSource : TileSourceBase
	{
		public const string UriTemplate = "https://mapbackend.example/tiles/sv/{culture}/{z}/{x}/{y}";

		public StreetViewCoverageTileSource(CustomMapSettings settings)
			: base(settings)
		{
		}

		public override Uri GetUri(int x, int y, int zoomLevel)
		{
			try
			{
				if (zoomLevel < MapLayerStreetViewCoverage.MinZoomLevel)
				{
					return null;
				}

				return BuildTileUri(x, y, zoomLevel);
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("StreetViewCoverageTileSource.GetUri failed: {0}", ex), "Error");
			}

			return null;
		}

		/// <summary>
		/// Static and independent of UriFormat: the address always comes from UriTemplate, so zoom
		/// 15, x 10 and y 20 end in "/15/10/20" before "?token=" is appended.
		/// </summary>
		public static Uri BuildTileUri(int x, int y, int zoomLevel)
		{
			string uriFormat = UriTemplate
				.Replace("{culture}", UiCulture.CurrentCulture.ISOCode)
				.Replace("{x}", x.ToString())
				.Replace("{y}", y.ToString())
				.Replace("{z}", zoomLevel.ToString());

			// A missing token is only traced; the address is still built.
			if (LicenseManager.Current.TileServiceAuthToken == null)
			{
				Trace.WriteLine("StreetViewCoverageTileSource.BuildTileUri: No auth token available, cannot retrieve tile.", "Warning");
			}

			string separator = uriFormat.Contains("?") ? "&" : "?";
			return new Uri(uriFormat + separator + "token=" + LicenseManager.Current.TileServiceAuthToken);
		}
	}
}
