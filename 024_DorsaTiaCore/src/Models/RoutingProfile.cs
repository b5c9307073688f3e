/*
 * Holds one routing profile as read from and written to JSON with System.Text.Json. The ordered
 * properties fix the layout of the written JSON, and unknown fields are kept in ExtraData.
 * FileName derives a file name from GUID, while IsValidateSuccess and GetDisplayName only read the
 * stored fields.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DorsaTia.Core.Models
{
    public class RoutingProfile
    {
        /// <summary>
        /// JsonPropertyOrder sets the order in which properties are written, here 1 to 33 following
        /// the declaration order.
        /// </summary>
        [JsonPropertyOrder(1)]
        public int? SortingId { get; set; }

        /// <summary>
        /// True only when DisplayName, Icon and RoutingDistanceUnit are all non-null and non-empty,
        /// so a blank Icon alone makes it false. The value is computed on each read, so it reflects
        /// later edits.
        /// </summary>
        [JsonPropertyOrder(2)]
        public bool IsValidateSuccess
        {
            get
            {
                return !string.IsNullOrEmpty(this.DisplayName) &&
                       !string.IsNullOrEmpty(this.Icon) &&
                       !string.IsNullOrEmpty(this.RoutingDistanceUnit);
            }
        }

        /// <summary>
        /// Nullable, so JSON without this field leaves it null rather than 0, which lets callers
        /// tell "not set" apart from 0.
        /// </summary>
        [JsonPropertyOrder(3)]
        public int? MapMode { get; set; }

        [JsonPropertyOrder(4)]
        public bool? IsRouterSpecificMapEnabled { get; set; }

        [JsonPropertyOrder(5)]
        public string GUID { get; set; }

        [JsonPropertyOrder(6)]
        public string DisplayName { get; set; }

        [JsonPropertyOrder(7)]
        public string DisplayName_en_GB { get; set; }

        [JsonPropertyOrder(8)]
        public string DisplayName_en_US { get; set; }

        [JsonPropertyOrder(9)]
        public string DisplayName_fr_FR { get; set; }

        [JsonPropertyOrder(10)]
        public string DisplayName_de_DE { get; set; }

        [JsonPropertyOrder(11)]
        public string DisplayName_es_ES { get; set; }

        [JsonPropertyOrder(12)]
        public string DisplayName_it_IT { get; set; }

        [JsonPropertyOrder(13)]
        public string DisplayName_nl_NL { get; set; }

        [JsonPropertyOrder(14)]
        public string DisplayName_pt_PT { get; set; }

        [JsonPropertyOrder(15)]
        public string DisplayName_zh_CN { get; set; }

        [JsonPropertyOrder(16)]
        public string DisplayName_ru_RU { get; set; }

        [JsonPropertyOrder(17)]
        public string DisplayName_ja_JP { get; set; }

        [JsonPropertyOrder(18)]
        public string DisplayName_ro_RO { get; set; }
  
        /// <summary>
        /// Enum-like settings here and below are stored as plain ints, so the JSON holds numbers
        /// and an out-of-range number is read without error.
        /// </summary>
        [JsonPropertyOrder(19)]
        public int RoutingType { get; set; }

        [JsonPropertyOrder(20)]
        public string RoutingTypeDisplayText { get; set; }

        [JsonPropertyOrder(21)]
        public string Description { get; set; }

        [JsonPropertyOrder(22)]
        public string Icon { get; set; }

        [JsonPropertyOrder(23)]
        public string IconSource { get; set; }

        [JsonPropertyOrder(24)]
        public int RoutingOptimizations { get; set; }

        [JsonPropertyOrder(25)]
        public string RoutingAvoids { get; set; }

        [JsonPropertyOrder(26)]
        public int RoutingTravelMode { get; set; }

        [JsonPropertyOrder(27)]
        public string RoutingDistanceUnit { get; set; }

        [JsonPropertyOrder(28)]
        public int RoutingAverageDrivingSpeed { get; set; }

        [JsonPropertyOrder(29)]
        public int RoutingPreferenceEnum { get; set; }

        [JsonPropertyOrder(30)]
        public bool IsSnapToRoadEnabled { get; set; }

        [JsonPropertyOrder(31)]
        public bool IsProcessWarningsEnabled { get; set; }

        [JsonPropertyOrder(32)]
        public bool IsCreateItineraryEnabled { get; set; }

        [JsonPropertyOrder(33)]
        public bool HasUserDefinedAverageSpeed { get; set; }

        /// <summary>
        /// Any JSON property with no matching member is collected here on read and written back on
        /// write. Fields this class does not declare therefore survive a load and save.
        /// </summary>
        [JsonExtensionData]
        public Dictionary<string, JsonElement>? ExtraData { get; set; }

        /// <summary>
        /// Ignored by the serializer. A GUID of "abc" gives "abc.json", and a null or empty GUID
        /// gives null.
        /// </summary>
        [JsonIgnore]
        public string FileName
        {
            get
            {
                if (!string.IsNullOrEmpty(GUID))
                    return GUID + ".json";

                return null;
            }
        }

        /// <summary>
        /// Expects a culture written with an underscore, such as "de_DE"; "de-DE" or "de" matches
        /// no case and gives DisplayName. Only null falls back, so an empty localized name is
        /// returned as the empty string.
        /// </summary>
        public string GetDisplayName(string cultureWithUnderscore)
        {
            switch (cultureWithUnderscore)
            {
                case "en_GB":
                    return DisplayName_en_GB ?? DisplayName;
                case "en_US":
                    return DisplayName_en_US ?? DisplayName;
                case "fr_FR":
                    return DisplayName_fr_FR ?? DisplayName;
                case "de_DE":
                    return DisplayName_de_DE ?? DisplayName;
                case "es_ES":
                    return DisplayName_es_ES ?? DisplayName;
                case "it_IT":
                    return DisplayName_it_IT ?? DisplayName;
                case "nl_NL":
                    return DisplayName_nl_NL ?? DisplayName;
                case "pt_PT":
                    return DisplayName_pt_PT ?? DisplayName;
                case "zh_CN":
                    return DisplayName_zh_CN ?? DisplayName;
                case "ru_RU":
                    return DisplayName_ru_RU ?? DisplayName;
                case "ja_JP":
                    return DisplayName_ja_JP ?? DisplayName;
                case "ro_RO":
                    return DisplayName_ro_RO ?? DisplayName;
                default:
                    return DisplayName;
            }
        }
    }
}
