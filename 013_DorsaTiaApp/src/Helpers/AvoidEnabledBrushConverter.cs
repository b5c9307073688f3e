using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Liefert einen weissen Pinsel, wenn der gebundene Wert nicht false ist
/// (eingeschaltet), sonst einen grauen (ausgegraut).
/// </summary>
public sealed class AvoidEnabledBrushConverter : IValueConverter
{
	public static readonly AvoidEnabledBrushConverter Instance = new AvoidEnabledBrushConverter();

	// Weiss = eingeschaltet; Grau = ausgegraut.
	private static readonly IBrush On = Brush.Parse("#FFFFFF");

	private static readonly IBrush Off = Brush.Parse("#808080");

	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
	{
		// Only an actual false greys out; null or non-bool values show white.
		return (value is bool b && !b) ? Off : On;
	}

	public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
	{
		throw new NotSupportedException();
	}
}
