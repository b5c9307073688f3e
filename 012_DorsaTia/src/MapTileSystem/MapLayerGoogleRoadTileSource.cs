/*
 * Fills the layer's template with culture, x, y and zoom and appends the tile service token from
 * LicenseManager. It returns null for an empty template or on any error.
 */
using System;
using System.Diagnostics;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class MapLayerGoogleRoadTileSource : TileSourceBase
	{
		public MapLayerGoogleRoadTileSource(CustomMapSettings settings)
			: base(settings)
		{
		}

		public override Uri GetUri(int x, int y, int zoomLevel)
		{
			try
			{
				if (string.IsNullOrEmpty(UriFormat))
				{
					return null;
				}


				string uriFormat = UriFormat;
				// Culture is substituted only together with {x}; a template without {x} is used
				// unchanged.
				if (uriFormat.Contains("{x}"))
				{
					uriFormat = uriFormat.Replace("{culture}", UiCulture.CurrentCulture.ISOCode)
						.Replace("{x}", x.ToString())
						.Replace("{y}", y.ToString())
						.Replace("{z}", zoomLevel.ToString());
				}

				// The default template has no "?", so the address ends in "?token=" followed by
				// the token.
				string separator = uriFormat.Contains("?") ? "&" : "?";
				string url = uriFormat + separator + "token=" + LicenseManager.Current.TileServiceAuthToken;
				if (LicenseManager.Current.TileServiceAuthToken == null)
				{
					Trace.WriteLine("GoogleMapsRoadModeTileSource.GetUri: No auth token available, cannot retrieve tile.", "Warning");
				}

				return new Uri(url);
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("GoogleMapsRoadModeTileSource.GetUri failed: {0}", ex), "Error");
			}

			return null;
		}
	}
}
