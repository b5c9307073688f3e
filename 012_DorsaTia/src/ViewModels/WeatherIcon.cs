/*
 * Holds one weather icon's code, day and night flags and file name, and resolves PathName once in
 * the constructor to the Weather subfolder of the assets folder, so later changes to IconName do
 * not update PathName.
 */
using System.IO;
using DorsaTia.Helpers;

namespace DorsaTia.ViewModels
{
    public class WeatherIcon
    {
        public int IconCode { get; set; }
        public bool Day { get; set; }
        public bool Night { get; set; }
        public string IconName { get; set; }
        public string PathName { get; set; }
        public WeatherIcon(int iconCode, bool day, bool night, string iconName)
        {
            this.IconCode = iconCode;
            this.Day = day;
            this.Night = night;
            this.IconName = iconName;
            this.PathName = Path.Combine(PathHelper.GetAssetsFolder(), "Weather", iconName);
        }
    }
}
