/*
 * Inverts a bool in both binding directions; any non-bool input, including null, gives true from
 * Convert and false from ConvertBack.
 */
using Avalonia.Data.Converters;
using System.Globalization;

namespace DorsaTia.App.Localization;

internal sealed class NotConverter : IValueConverter
{
	public static readonly NotConverter Instance = new NotConverter();

	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (!(value is bool a))
		{
			return true;
		}
		return !a;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (!(value is bool a))
		{
			return false;
		}
		return !a;
	}
}
