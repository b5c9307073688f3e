/*
 * Turns a free-text address or a "lat,lon" string into a latitude/longitude pair using the Azure
 * Maps search REST endpoints. Both ResolveAsync overloads first try TryParseGeoLocation, then
 * query the POI search and, if that yields nothing usable, the address search. They return the
 * first routable point of the chosen result, or else its position. The unbiased overload picks the
 * highest service score and throws when nothing is found. The biased overload centres requests on
 * an approximate point, ranks results through SelectBestByDistance and GetDistanceKm, and falls
 * back to that point on any failure.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DorsaTia.AzureMaps.Api;
using AddressSearchResponse = DorsaTia.AzureMaps.Api.AddressSearchResponse;
using DorsaTia.Managers;

using System.Globalization;

namespace DorsaTia.Routing
{
	public class LocationResolverAzureMaps
	{
		/// <summary>
		/// Shared by every request made through this instance.
		/// </summary>
		private readonly HttpClient httpClient = new HttpClient();

		/// <summary>
		/// Resolves with no location bias, and in each search the result with the highest Score
		/// wins. Throws ArgumentException on blank input and Exception when neither search gives a
		/// result with a position; HTTP and JSON errors propagate to the caller.
		/// </summary>
		public async Task<Tuple<double, double>> ResolveAsync(string address)
		{
			if (string.IsNullOrWhiteSpace(address))
				throw new ArgumentException("Address cannot be empty.", nameof(address));

			// Input such as "40.4,-3.7" is returned directly, without any request.
			if (TryParseGeoLocation(address, out double lat, out double lon))
				return Tuple.Create(lat, lon);

			string subscriptionKey =
				ApiKeyManager.Current
					.GetApiKeyByType(
						ApiKeyType.AzureMaps);

			string poiUrl =
				"https://atlas.microsoft.com/search/poi/json" +
				"?api-version=1.0" +
				"&subscription-key=" + Uri.EscapeDataString(subscriptionKey) +
				"&query=" + Uri.EscapeDataString(address);

			string poiJson =
				await httpClient.GetStringAsync(
					poiUrl);

			AddressSearchResponse.ServiceResponse poiResponse =
				JsonConvert.DeserializeObject<
					AddressSearchResponse.ServiceResponse>(poiJson);

			// Results may be null or empty; the null-conditional chain then yields null, which
			// sends control on to the address search below.
			AddressSearchResponse.Result poiResult =
				poiResponse?.Results
					?.OrderByDescending(r => r.Score)
					.FirstOrDefault();

			if (poiResult != null &&
				poiResult.Position != null)
			{
				// A routable point is preferred over the display position, and only the first one
				// is used.
				if (poiResult.RoutablePoints != null &&
					poiResult.RoutablePoints.Any())
				{
					return Tuple.Create(
						poiResult.RoutablePoints.First().Lat,
						poiResult.RoutablePoints.First().Lon);
				}

				return Tuple.Create(
					poiResult.Position.Lat,
					poiResult.Position.Lon);
			}

			string addressUrl =
				"https://atlas.microsoft.com/search/address/json" +
				"?api-version=1.0" +
				"&subscription-key=" + Uri.EscapeDataString(subscriptionKey) +
				"&query=" + Uri.EscapeDataString(address);

			string addressJson =
				await httpClient.GetStringAsync(
					addressUrl);

			AddressSearchResponse.ServiceResponse addressResponse =
				JsonConvert.DeserializeObject<
					AddressSearchResponse.ServiceResponse>(addressJson);

			AddressSearchResponse.Result addressResult =
				addressResponse?.Results
					?.OrderByDescending(r => r.Score)
					.FirstOrDefault();

			if (addressResult == null ||
				addressResult.Position == null)
			{
				throw new Exception("No results found.");
			}

			if (addressResult.RoutablePoints != null &&
				addressResult.RoutablePoints.Any())
			{
				return Tuple.Create(
					addressResult.RoutablePoints.First().Lat,
					addressResult.RoutablePoints.First().Lon);
			}

			return Tuple.Create(
				addressResult.Position.Lat,
				addressResult.Position.Lon);
		}

		/// <summary>
		/// Biased overload that does not throw for failed lookups. Any exception, including the
		/// blank-address ArgumentException, is traced as a warning and the approximate point itself
		/// is returned. The approximate point is also returned when both searches come back empty.
		/// </summary>
		public async Task<Tuple<double, double>> ResolveAsync(
			string address,
			double approxLat,
			double approxLon)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(address))
					throw new ArgumentException("Address cannot be empty.", nameof(address));

				if (TryParseGeoLocation(address, out double lat, out double lon))
					return Tuple.Create(lat, lon);

				// POI results take priority; the address search runs only when this returns null.
				Tuple<double, double> poiResult = await ResolvePoiAsync(
					address,
					approxLat,
					approxLon);

				if (poiResult != null)
					return poiResult;

				Tuple<double, double> addressResult = await ResolveAddressAsync(
					address,
					approxLat,
					approxLon);

				if (addressResult != null)
					return addressResult;
			}
			catch (Exception ex)
			{
				Trace.WriteLine(
					$"LocationResolverAzureMaps.ResolveAsync: No result found, using default location: {ex.Message}", "Warning");
			}

			return new Tuple<double, double>(
				approxLat,
				approxLon);
		}

		private async Task<Tuple<double, double>> ResolvePoiAsync(
			string query,
			double approxLat,
			double approxLon)
		{
			string subscriptionKey =
				ApiKeyManager.Current
					.GetApiKeyByType(
						ApiKeyType.AzureMaps);

			// Requests are centred on the approximate point with radius 20000 and restricted to
			// countrySet ES. Coordinates are formatted with the invariant culture, so the decimal
			// separator is a dot whatever the thread culture.
			string requestUrl =
				"https://atlas.microsoft.com/search/poi/json" +
				"?api-version=1.0" +
				"&subscription-key=" + Uri.EscapeDataString(subscriptionKey) +
				"&query=" + Uri.EscapeDataString(query) +
				"&lat=" +
					approxLat.ToString(
						CultureInfo.InvariantCulture) +
				"&lon=" +
					approxLon.ToString(
						CultureInfo.InvariantCulture) +
				"&radius=20000" +
				"&countrySet=ES";

			string json =
				await httpClient.GetStringAsync(
					requestUrl);

			AddressSearchResponse.ServiceResponse response =
				JsonConvert.DeserializeObject<
					AddressSearchResponse.ServiceResponse>(json);

			AddressSearchResponse.Result result =
				SelectBestByDistance(
					response,
					approxLat,
					approxLon);

			// Null makes ResolveAsync fall through to the next search or to the approximate point.
			if (result == null)
				return null;

			if (result.RoutablePoints != null &&
				result.RoutablePoints.Any())
			{
				return Tuple.Create(
					result.RoutablePoints.First().Lat,
					result.RoutablePoints.First().Lon);
			}

			return Tuple.Create(
				result.Position.Lat,
				result.Position.Lon);
		}

		/// <summary>
		/// Same flow as ResolvePoiAsync but against the address search endpoint, with the same
		/// centre, radius and country filter.
		/// </summary>
		private async Task<Tuple<double, double>> ResolveAddressAsync(
			string query,
			double approxLat,
			double approxLon)
		{
			string subscriptionKey =
				ApiKeyManager.Current
					.GetApiKeyByType(
						ApiKeyType.AzureMaps);

			string requestUrl =
				"https://atlas.microsoft.com/search/address/json" +
				"?api-version=1.0" +
				"&subscription-key=" + Uri.EscapeDataString(subscriptionKey) +
				"&query=" + Uri.EscapeDataString(query) +
				"&lat=" + approxLat.ToString(CultureInfo.InvariantCulture) +
				"&lon=" + approxLon.ToString(CultureInfo.InvariantCulture) +
				"&radius=20000" +
				"&countrySet=ES";

			string json =
				await httpClient.GetStringAsync(
					requestUrl);

			AddressSearchResponse.ServiceResponse response =
				JsonConvert.DeserializeObject<
					AddressSearchResponse.ServiceResponse>(json);

			AddressSearchResponse.Result result =
				SelectBestByDistance(
					response,
					approxLat,
					approxLon);

			if (result == null)
				return null;

			if (result.RoutablePoints != null &&
				result.RoutablePoints.Any())
			{
				return Tuple.Create(
					result.RoutablePoints.First().Lat,
					result.RoutablePoints.First().Lon);
			}

			return Tuple.Create(
				result.Position.Lat,
				result.Position.Lon);
		}

		/// <summary>
		/// Ranks results that have a Position by Score*100 minus 10 points per kilometre from the
		/// approximate point. For example, score 0.9 at 3 km gives 90-30=60 and score 0.5 at 0.5 km
		/// gives 50-5=45, so the first wins. Each extra kilometre is offset only by 0.1 more Score.
		/// Returns null for a null or empty list or when no result has a position.
		/// </summary>
		private AddressSearchResponse.Result SelectBestByDistance(
			AddressSearchResponse.ServiceResponse response,
			double approxLat,
			double approxLon)
		{
			if (response?.Results == null ||
				!response.Results.Any())
			{
				return null;
			}

			return response.Results
				.Where(r => r.Position != null)
				.Select(r =>
				{
					double azureScore = r.Score * 100;

					double distanceKm =
						GetDistanceKm(
							approxLat,
							approxLon,
							r.Position.Lat,
							r.Position.Lon);

					// Lower distance = better
					double finalScore =
						azureScore -
						(distanceKm * 10);

					return new
					{
						Result = r,
						Score = finalScore
					};
				})
				.OrderByDescending(x => x.Score)
				.FirstOrDefault()
				?.Result;
		}

		/// <summary>
		/// Great-circle distance by the haversine formula on a sphere of radius 6371 km, with
		/// inputs in degrees. Two points one degree of latitude apart on the same meridian give
		/// about 111.2 km.
		/// </summary>
		private double GetDistanceKm(
			double lat1,
			double lon1,
			double lat2,
			double lon2)
		{
			double dLat =
				ToRad(lat2 - lat1);

			double dLon =
				ToRad(lon2 - lon1);

			// a is the squared half-chord between the points; c below turns it into the angular
			// distance in radians.
			double a =
				Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
				Math.Cos(ToRad(lat1)) *
				Math.Cos(ToRad(lat2)) *
				Math.Sin(dLon / 2) *
				Math.Sin(dLon / 2);

			double c =
				2 * Math.Atan2(
					Math.Sqrt(a),
					Math.Sqrt(1 - a));

			// Earth radius in km
			return 6371 * c;
		}

		private double ToRad(double deg)
		{
			return deg * Math.PI / 180.0;
		}

		/// <summary>
		/// Alternative ranking that adds weighted bonuses: 100*Score, 50*MatchConfidence.Score, 25
		/// for any routable point, 20 for Type "POI" (case-insensitive), and 30 when the
		/// lower-cased query appears inside the freeform address or street name. For example, score
		/// 0.8, confidence 1.0 and a routable POI give 80+50+25+20=175 before any text bonus.
		/// </summary>
		private AddressSearchResponse.Result SelectBestResult(
			AddressSearchResponse.ServiceResponse response,
			string originalQuery)
		{
			if (response?.Results == null ||
				!response.Results.Any())
			{
				return null;
			}

			originalQuery =
				originalQuery.ToLowerInvariant();

			return response.Results
				.Where(r => r.Position != null)
				.Select(r =>
				{
					double weightedScore = 0.0;

					// Base Azure score
					weightedScore +=
						r.Score * 100;

					// Prefer strong match confidence
					if (r.MatchConfidence != null)
					{
						weightedScore +=
							r.MatchConfidence.Score * 50;
					}

					// Prefer routable entrances
					if (r.RoutablePoints != null &&
						r.RoutablePoints.Any())
					{
						weightedScore += 25;
					}

					// Prefer POIs over plain addresses
					if (!string.IsNullOrEmpty(r.Type) &&
						r.Type.Equals(
							"POI",
							StringComparison.OrdinalIgnoreCase))
					{
						weightedScore += 20;
					}

					// Bonus if textual match is strong
					if (r.Address != null)
					{
						string freeform =
							r.Address.FreeformAddress
								?.ToLowerInvariant() ?? "";

						string street =
							r.Address.StreetName
								?.ToLowerInvariant() ?? "";

						// Containment runs one way only: the query "main st" matches "12 main st",
						// but a query longer than the address text never matches.
						if (freeform.Contains(originalQuery) ||
							street.Contains(originalQuery))
						{
							weightedScore += 30;
						}
					}

					return new
					{
						Result = r,
						WeightedScore = weightedScore
					};
				})
				.OrderByDescending(x => x.WeightedScore)
				.ToList()
				.FirstOrDefault()
				?.Result;
		}

		/// <summary>
		/// Accepts exactly one comma-separated pair parsed with the invariant culture, so decimals
		/// must use a dot. "40.4,-3.7" succeeds, while "40,4,-3,7" splits into four parts and
		/// fails. NumberStyles.Float permits surrounding whitespace, a sign and exponents, so
		/// "40.4, -3.7" also parses. When a range check fails, the outputs keep the parsed values
		/// rather than zero.
		/// </summary>
		public static bool TryParseGeoLocation(
			string input,
			out double latitude,
			out double longitude)
		{
			latitude = 0;
			longitude = 0;

			if (string.IsNullOrWhiteSpace(input))
				return false;

			string[] parts = input.Split(',');

			if (parts.Length != 2)
				return false;

			if (!double.TryParse(
					parts[0],
					NumberStyles.Float,
					CultureInfo.InvariantCulture,
					out latitude))
			{
				return false;
			}

			if (!double.TryParse(
					parts[1],
					NumberStyles.Float,
					CultureInfo.InvariantCulture,
					out longitude))
			{
				return false;
			}

			// Basic latitude validation
			if (latitude < -90 || latitude > 90)
				return false;

			// Basic longitude validation
			if (longitude < -180 || longitude > 180)
				return false;

			// Both bounds checks above are inclusive, so latitude 90 and longitude -180 are
			// accepted.
			return true;
		}
	}
}
