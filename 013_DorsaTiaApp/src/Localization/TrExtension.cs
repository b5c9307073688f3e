using Avalonia;
using Avalonia.Data;
using Avalonia.Markup.Xaml;

namespace DorsaTia.App.Localization;

public class TrExtension : MarkupExtension
{
	/// <summary>
	/// Optionaler Prefix, der durch ein Leerzeichen getrennt vor die Übersetzung gesetzt wird.
	/// </summary>
	public string? Prefix { get; set; }

	public string Key { get; set; } = string.Empty;

	public TrExtension()
	{
	}

	public TrExtension(string key)
	{
		Key = key;
	}

	/// <summary>
	/// Übersetzung als Formatvorlage: {0} wird durch den Wert der Bindung ersetzt
	/// (z. B. <c>{l:Tr Sh_Tooltip_SyncAllCount, {Binding SyncDownstreamCount}}</c>).
	/// </summary>
	public TrExtension(string key, BindingBase argument)
	{
		Key = key;
		Argument = argument;
	}

	/// <summary>Optionale Bindung, deren Wert in die Übersetzung eingesetzt wird.</summary>
	public BindingBase? Argument { get; set; }

	public override object ProvideValue(IServiceProvider serviceProvider)
	{
		Binding binding = new Binding
		{
			Source = Loc.Instance,
			Path = "[" + Key + "]",
			Mode = BindingMode.OneWay
		};
		if (Argument is not null)
		{
			// Text and argument are combined whenever either changes (language switch or new value).
			return new MultiBinding
			{
				Bindings = { binding, Argument },
				Converter = new FormatConverter(Prefix),
				Mode = BindingMode.OneWay
			};
		}
		if (!string.IsNullOrEmpty(Prefix))
		{
			// Only set when a prefix is given, so plain bindings carry no converter.
			binding.Converter = new PrefixConverter(Prefix);
		}
		return binding;
	}
}

/// <summary>
/// Setzt den Wert der Argument-Bindung in die Übersetzung ein; eine Übersetzung, die keine gültige
/// Formatvorlage ist, wird unverändert gezeigt.
/// </summary>
internal sealed class FormatConverter : Avalonia.Data.Converters.IMultiValueConverter
{
	private readonly string? _prefix;

	public FormatConverter(string? prefix)
	{
		_prefix = prefix;
	}

	public object? Convert(IList<object?> values, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
	{
		var vorlage = values.Count > 0 ? values[0] as string ?? string.Empty : string.Empty;
		var wert = values.Count > 1 && values[1] is not UnsetValueType ? values[1] : null;
		string text;
		try
		{
			text = string.Format(culture, vorlage, wert);
		}
		catch (FormatException)
		{
			text = vorlage;
		}
		return string.IsNullOrEmpty(_prefix) ? text : $"{_prefix} {text}";
	}
}
