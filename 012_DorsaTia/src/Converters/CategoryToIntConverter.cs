/*
 * Converts a DatabaseCategoryEnum value to its int and back. Any other input becomes -1 going
 * forward and null going back.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DorsaTia.Models;

namespace DorsaTia.Converters
{
    public class CategoryToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DatabaseCategoryEnum databaseCategory)
            {
                return (int)databaseCategory;
            }
            return -1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int v)
            {
                // The cast accepts any int, so values that match no named member are not rejected.
                return (DatabaseCategoryEnum)v;
            }
            return null;
        }
    }
}
