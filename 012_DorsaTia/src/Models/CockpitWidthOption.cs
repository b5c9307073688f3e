/*
 * Lists the selectable cockpit width settings, each pairing an enum value with an enabled flag, a
 * width and localized display text, in one shared list built on first access.
 */
namespace DorsaTia.Models
{
    using System.Collections.Generic;
    using DorsaTia.Properties;

    public class CockpitWidthOption
    {
        /// <summary>
        /// Backing field for WidthOptions; it stays null until the first read, after which the same
        /// list instance is returned every time.
        /// </summary>
        private static List<CockpitWidthOption>? widthOptions;
        public static List<CockpitWidthOption> WidthOptions => widthOptions ??= new List<CockpitWidthOption>()
        {
            new CockpitWidthOption(CockpitWidthEnum.Off, false, 0, Resources.ComboBoxItem_DisplayCockpitOFF),
            new CockpitWidthOption(CockpitWidthEnum.Small, true, 400, Resources.ComboBoxItem_DisplayCockpitSMALL),
            new CockpitWidthOption(CockpitWidthEnum.Medium, true, 800, Resources.ComboBoxItem_DisplayCockpitMEDIUM),
            new CockpitWidthOption(CockpitWidthEnum.Standard, true, 1000, Resources.ComboBoxItem_DisplayCockpitSTANDARD),
            new CockpitWidthOption(CockpitWidthEnum.Large, true, 1280, Resources.ComboBoxItem_DisplayCockpitLARGE),
            new CockpitWidthOption(CockpitWidthEnum.Superwide, true, 1600, Resources.ComboBoxItem_DisplayCockpitSUPERWIDE)
        };

        public CockpitWidthEnum OptionEnum { get; }

        public bool IsEnabled { get; }

        public double Width { get; }

        public string DisplayText { get; }

        public CockpitWidthOption(CockpitWidthEnum optionEnum, bool isEnabled, double width, string displayText)
        {
            this.OptionEnum = optionEnum;
            this.IsEnabled = isEnabled;
            this.Width = width;
            this.DisplayText = displayText;
        }
    }
}
