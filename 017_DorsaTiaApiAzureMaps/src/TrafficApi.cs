/*
 * Fetches traffic incidents inside a bounding box from the Azure Maps traffic incident detail
 * endpoint. GetTrafficIncidentsAsync builds the URL with BuildUrl, sends it through one shared
 * HttpClient, and passes a successful body to Parse. Every failure, including cancellation, yields
 * null instead of an exception.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace DorsaTia.Api.AzureMaps
{
	public static class TrafficApi
	{
		// ReSharper disable once InconsistentNaming
		private static readonly HttpClient Http = new();

		public static string BuildUrl(Position southwest, Position northeast, int zoom, string language, string key)
		{
			// Corners are written Y then X, southwest first, with seven decimals. Invariant
			// culture keeps a comma decimal separator out of the comma-separated list; southwest
			// X=13.4, Y=52.5 starts the box with 52.5000000,13.4000000.
			var bbox = $"{southwest.Y.ToString("0.0000000", System.Globalization.CultureInfo.InvariantCulture)},{southwest.X.ToString("0.0000000", System.Globalization.CultureInfo.InvariantCulture)},{northeast.Y.ToString("0.0000000", System.Globalization.CultureInfo.InvariantCulture)},{northeast.X.ToString("0.0000000", System.Globalization.CultureInfo.InvariantCulture)}";
			return
				"https://atlas.microsoft.com/traffic/incident/detail/json?api-version=1.0&style=s3" +
				$"&boundingbox={bbox}&boundingZoom={zoom}&projection=EPSG4326" +
				"&trafficmodelid=-1" +
				$"&language={language}&subscription-key={key}";
		}

		public static TrafficIncidentsResponse? Parse(string json)
		{
			return JsonSerializer.Deserialize<TrafficIncidentsResponse>(json);
		}

		public static async Task<TrafficIncidentsResponse?> GetTrafficIncidentsAsync(Position southwest,
			Position northeast, int zoom, string language,
			string key, CancellationToken cancellationToken = default)
		{
			try
			{
				var url = BuildUrl(southwest, northeast, zoom, language, key);
				var response = await Http.GetAsync(url, cancellationToken);
				// The body is read before the status check so its text can go into the error
				// trace.
				var responseText = await response.Content.ReadAsStringAsync(cancellationToken);

				if (!response.IsSuccessStatusCode)
				{
					System.Diagnostics.Trace.WriteLine(
						$"TrafficApi.GetTrafficIncidentsAsync failed: {response.StatusCode} - {responseText}",
						"Error");
					return null;
				}

				return Parse(responseText);
			}
			catch (OperationCanceledException)
			{
				// Cancellation returns null without a trace entry, unlike other exceptions.
				return null;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine($"TrafficApi.GetTrafficIncidentsAsync failed: {ex}",
					"Error");
				return null;
			}
		}
	}
}
