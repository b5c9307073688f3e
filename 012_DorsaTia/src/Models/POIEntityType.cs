/*
 * Holds the catalogue of point-of-interest categories, read once from POICategories.json in the
 * user settings folder. In that file, categories are grouped under language ISO codes, and only
 * the group for the current UI culture is kept. The Items getter fills a static cache on first use
 * and returns a filtered copy when the power-search filter setting is on. The id and name lookups
 * search the unfiltered cache, so Items has to be read before them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using DorsaTia.Helpers;

namespace DorsaTia.Models
{
    public class POIEntityType
    {
        private static List<POIEntityType> items;

        public const string CategoryIdSpeedCamera = "SpeedCamera";
        public const string CategoryIdEVCharging = "700-7600-0322";
        public const string CategoryIdGasStation = "700-7600-0000";
        public const string CategoryIdRestaurant = "100-1000-0000";
        public const string CategoryIdHotel = "500-5000-0000";
        public const string CategoryIdMountainPasses = "350-3510-0237";

        /// <summary>
        /// With the filter on, an id survives if it has no dash, ends in -0000, or is the
        /// mountain-pass or EV-charging id. For example, SpeedCamera and 500-5000-0000 stay, while
        /// 100-1000-0001 is dropped. Without the filter the cached list itself is returned, so any
        /// change a caller makes to it persists.
        /// </summary>
        public static List<POIEntityType> Items
        {
            get
            {
                if (items == null)
                {
                    // The cache is assigned before the read. A missing file, an unknown language
                    // or a parse error therefore leaves an empty list, and the file is not read
                    // again during the process.
                    items = new List<POIEntityType>();
                    try
                    {
                        var categoriesPath = Path.Combine(PathHelper.GetUserSettingsFolder(), "POICategories.json");
                        if (File.Exists(categoriesPath))
                        {
                            // Language file was found
                            var categoriesList = JsonConvert.DeserializeObject<Dictionary<string, List<POIEntityType>>>(File.ReadAllText(categoriesPath));
                            // Deserialization yields null when the file holds only JSON null.
                            if (categoriesList != null)
                            {
                                // This language is supported - add its categories
                                if (categoriesList.Any(i => i.Key == UiCulture.CurrentCulture.ISOCode))
                                {
                                    var poiCategories = categoriesList.FirstOrDefault(i => i.Key == UiCulture.CurrentCulture.ISOCode).Value;
                                    if (poiCategories != null)
                                    {
                                        items.AddRange(poiCategories);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        Trace.WriteLine("Reading the POI categories failed!", "Error");
                    }
                }

                // Return the language filtered, or default POI categories
                if (Properties.Settings.Default.IsPowerSearchCategoryFilterActive)
                {
                    // These we allow - the rest will be filtered out:
                    // "700-7600-0000" - Fuel stations
                    // "700-7600-0322" - EV charging station
                    // "100-1000-0000" - Restaurants
                    // "500-5000-0000" - Hotels
                    return items.Where(i => !i.CategoryId.Contains("-") || i.CategoryId.EndsWith("-0000") || i.CategoryId == POIEntityType.CategoryIdMountainPasses || i.CategoryId == POIEntityType.CategoryIdEVCharging).ToList();
                }

                // No filter - return all categories
                return items;
            }
        }

        public static string GetCategoryId(string categoryName)
        {
            // The first match wins if names repeat, and null is returned when none matches.
            return items.FirstOrDefault(i => i.CategoryName == categoryName)?.CategoryId;
        }

        public static string GetCategoryName(string categoryId)
        {
            // Same search in the other direction, also over the unfiltered cache.
            return items.FirstOrDefault(i => i.CategoryId == categoryId)?.CategoryName;
        }

        #region Properties

        public string CategoryId { get; }
        public string CategoryName { get; }
        public string DisplayText { get; }
        public string Description { get; }

        [JsonIgnore]
        public string EntityName => CategoryName;
        #endregion

        #region Constructor

        /// <summary>
        /// The properties have no setters, so Json.NET builds these objects through this
        /// constructor by matching its parameter names to the JSON keys.
        /// </summary>
        public POIEntityType(string categoryId, string categoryName, string description, string displayText = null)
        {
            CategoryId = categoryId;
            CategoryName = categoryName;
            Description = description;
            // A null or empty displayText falls back to CategoryName.
            if (!string.IsNullOrEmpty(displayText))
            {
                DisplayText = displayText;
                return;
            }

            DisplayText = CategoryName;
        }
        #endregion
    }
}
