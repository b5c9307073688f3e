/*
 * One-way converter that builds a localization key from the converter parameter, used as a prefix,
 * plus the bound value's text, and returns Loc.Instance's entry for that key.
 */
using Avalonia.Data.Converters;
using System.Globalization;

namespace DorsaTia.App.Localization;

public sealed class LocKeyConverter : IValueConverter
{
	public static readonly LocKeyConverter Instance = new LocKeyConverter();

	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		string valueText = value?.ToString();
		// Null values, and values whose text is empty, skip the lookup and pass through unchanged.
		if (string.IsNullOrEmpty(valueText))
		{
			return value;
		}
		string prefix = parameter?.ToString() ?? string.Empty;
		// With parameter "Sort_" and value Distance, the key is "Sort_Distance". A null parameter
		// adds no prefix.
		string key = prefix + valueText;
		return Loc.Instance[key];
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotSupportedException();
	}
}
