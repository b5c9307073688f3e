/*
 * Decides an element's visibility from several bound bools. With parameter "OR" it collapses when
 * any of them is true. Otherwise it collapses when any is false, so the element stays visible only
 * if all are true.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DorsaTia.Converters
{
    class InvertedMultiBooleanToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool conditionMet = false;
            var paramAsString = (string)parameter;
            // The comparison is exact and case-sensitive, and a null parameter takes the all-true
            // rule.
            bool useOrCondition = paramAsString == "OR";
            // OfType skips unset or non-bool entries instead of throwing, so {true, UnsetValue}
            // counts as just {true}. When no bools remain, the result is Visible.
            var list = values?.OfType<bool>().ToList();

            if (list == null || list.Count == 0)
            {
                return Visibility.Visible;
            }

            if (useOrCondition)
            {
                conditionMet = list.Any(b => b);
            }
            else
            {
                // Example: {true, false} without "OR" contains a false entry, so the element
                // collapses, while {true, true} stays visible.
                conditionMet = list.Any(b => !b);
            }

            if (conditionMet)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
