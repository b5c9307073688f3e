/*
 * Fetches daily weather forecasts from the Azure Maps weather service for a single location or for
 * every point of a route. GetWeatherAlongRoute walks the route points and calls
 * GetWeatherAtLocation for each, which builds the request URI and hands it to GetResultAsync to
 * download and deserialize the JSON into a ServiceResponse. Progress goes out as ProgressMessage
 * through the MvvmLight messenger, and failures are traced and turned into null or a partial list.
 */
using Microsoft.Maps.MapControl.WPF;
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DorsaTia.AzureMaps.Api.WeatherForecastRespose;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.Helpers
{
    public class AzureMapsWeatherHelper
    {
        /// <summary>
        /// Points whose forecast comes back null are skipped; an exception ends the loop but still
        /// returns the forecasts gathered so far.
        /// </summary>
        public static async Task<List<RoutePointForeast>> GetWeatherAlongRoute(MainViewModel mainViewModel, RouteViewModel routeViewModel, int numberOfDays)
        {
            List<RoutePointForeast> result = new List<RoutePointForeast>();
            try
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new ProgressMessage(routeViewModel.RoutePoints.Count, 0));
                int progressValue = 1;
                // The ToList snapshot keeps the loop stable if RoutePoints changes during the
                // awaits.
                foreach (var point in routeViewModel.RoutePoints.ToList())
                {
                    // Progress runs 1 to Count: a route of 3 points sends 0, then 1, 2, 3.
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new ProgressMessage(routeViewModel.RoutePoints.Count, progressValue++));
                    var forecast = await GetWeatherAtLocation(mainViewModel.Parent, point.GetLocation(), numberOfDays);
                    if (forecast != null)
                    {
                        result.Add(new RoutePointForeast(point, forecast));
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("AzureMapsWeatherHelper.GetWeatherAlongRoute failed: {0}", ex), "Error");
            }
            finally
            {
                // The parameterless message is sent on success and on failure alike.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new ProgressMessage());
            }
            return result;
        }

        public static async Task<ServiceResponse> GetWeatherAtLocation(Window parent, Location location, int numberOfDays)
        {
            try
            {
                // https://docs.microsoft.com/en-us/rest/api/maps/weather/getdailyforecast
                string unit = Properties.Settings.Default.CurrentDistanceUnit == (int)DistanceUnitEnum.Kilometres ? "metric" : "imperial";
                var azureMapsApiKey = ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.AzureMaps);
                // Query is the formatted location, duration is numberOfDays, language is the UI
                // culture's ISO code, and the key comes from ApiKeyManager.
                var searchResult = await GetResultAsync(new Uri("https://atlas.microsoft.com/weather/forecast/daily/json?api-version=1.1&query=" + location.ToFormattedString() + "&unit=" + unit + string.Format("&duration={0}", numberOfDays) + "&language=" + UiCulture.CurrentCulture.ISOCode + "&subscription-key=" + azureMapsApiKey));
                return searchResult;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("AzureMapsWeatherHelper.GetWeatherAtLocation failed: {0}", ex), "Error");
            }
            return null;
        }

        private static async Task<ServiceResponse> GetResultAsync(Uri uri)
        {
            HttpClient client = new HttpClient();
            // The body is read whatever the HTTP status; an empty body gives null, and any other
            // text is passed to JsonConvert.
            using (Stream s = await (await client.GetAsync(uri)).Content.ReadAsStreamAsync())
            {
                string jsonString = new StreamReader(s).ReadToEnd();
                if (string.IsNullOrEmpty(jsonString))
                    return null;
                else
                    return JsonConvert.DeserializeObject<ServiceResponse>(jsonString);

            }
        }
    }
}
