/*
 * Puts a fixed prefix and a space before the bound value's text, e.g. "Total:" and 5 give "Total:
 * 5"; a null value leaves a trailing space. Works in one direction only.
 */
using Avalonia.Data.Converters;
using System.Globalization;

namespace DorsaTia.App.Localization;

internal sealed class PrefixConverter : IValueConverter
{
	private readonly string _prefix;

	public PrefixConverter(string prefix)
	{
		_prefix = prefix;
	}

	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		return $"{_prefix} {value}";
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotSupportedException();
	}
}
