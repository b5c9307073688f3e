/*
 * Chooses a Dock side from a width, using a parameter of the form
 * "breakpoint|dockBelow|dockAtOrAbove". Widths strictly below the breakpoint take the second entry
 * and all others take the third. DockFromString maps the chosen name to a Dock value.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using DorsaTia.Models;

namespace DorsaTia.Converters
{
    public class WidthToDockingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed double, because any other type throws on this unboxing
            // cast.
            double width = (double)value;
            string[] parameters = ((string)parameter).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            // The breakpoint parses with the invariant culture, so "600.5" means the same under
            // any UI culture.
            double breakpoint = double.Parse(parameters[0], CultureInfo.InvariantCulture);
            // Example: "800|Top|Left" gives Top at width 799 and Left at 800.
            if (width < breakpoint)
            {
                return this.DockFromString(parameters[1]);
            }
            else
            {
                return this.DockFromString(parameters[2]);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private Dock DockFromString(string dock)
        {
            // Matching is exact and case-sensitive, so an unknown name such as "left" falls back
            // to Top.
            switch (dock)
            {
                case "Top":
                    return Dock.Top;
                case "Left":
                    return Dock.Left;
                case "Right":
                    return Dock.Right;
                case "Bottom":
                    return Dock.Bottom;
                default:
                    return Dock.Top;
            }
        }
    }
}
