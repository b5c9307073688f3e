/*
 * Holds the settings for one map layer, and the whole object is serialized with Newtonsoft.Json
 * except for CacheFolderPath. Assigning CacheFolderName is the only way CacheFolderPath gets a
 * value, so a deserialized or newly built instance has a path only once a name has been set.
 * CachingMode is the only property that raises PropertyChanged, so bindings to any other property
 * are not refreshed when it changes.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Newtonsoft.Json;
using DorsaTia.Helpers;

namespace DorsaTia.Models
{
    public class CustomMapSettings : System.ComponentModel.INotifyPropertyChanged
    {
        private string cacheFolderName;
        private MapCachingModeEnum cachingMode;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name, so the CachingMode
        /// setter needs to pass no argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Leaves CacheFolderName unset, so no cache path is resolved, and MapLayerOpacity stays 0.
        /// This is the only constructor that sets UserAgent.
        /// </summary>
        public CustomMapSettings()
        {
            this.UserAgent = "user@tour-planner.example";
        }

        /// <summary>
        /// Derives the cache folder from the mode name. For example, MapModeEnum.Road gives a
        /// folder named "Road" under the map cache root, at full opacity.
        /// </summary>
        public CustomMapSettings(MapModeEnum mapModeEnum)
        {
            this.MapModeEnum = mapModeEnum;
            this.CacheFolderName = mapModeEnum.ToString();
            this.MapLayerOpacity = 1;
        }

        public string CacheFolderName
        {
            get => this.cacheFolderName;
            // Every assignment recomputes CacheFolderPath from the map cache root. Path.Combine
            // throws on a null name.
            set
            {
                this.cacheFolderName = value;
                this.CacheFolderPath = PathHelper.EnsureDirectoryExists(Path.Combine(PathHelper.GetMapCache(), this.CacheFolderName));
            }
        }

        public MapModeEnum MapModeEnum { get; internal set; }


        [JsonIgnore]
        public string CacheFolderPath { get; private set; }

        public bool IsEnabled { get; set; }

        public string UriFormat { get; set; }

        public string TileServerUriScheme { get; set; }

        public double MapLayerOpacity { get; set; }

        public Color BackgroundColor { get; set; }

        public BaseMapModeEnum BaseMapMode { get; set; }

        public MapCachingModeEnum CachingMode
        {
            get => this.cachingMode;
            // Raises PropertyChanged only on a real change, so assigning the current value again
            // notifies nobody.
            set
            {
                if (this.cachingMode != value)
                {
                    this.cachingMode = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public string UserAgent { get; set; }

        public string ApiKey { get; set; }

        public bool IsMapLayerLabelsEnabled { get; set; }

    }
}
