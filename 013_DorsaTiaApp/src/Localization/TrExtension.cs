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

	public override object ProvideValue(IServiceProvider serviceProvider)
	{
		Binding binding = new Binding
		{
			Source = Loc.Instance,
			Path = "[" + Key + "]",
			Mode = BindingMode.OneWay
		};
		if (!string.IsNullOrEmpty(Prefix))
		{
			// Only set when a prefix is given, so plain bindings carry no converter.
			binding.Converter = new PrefixConverter(Prefix);
		}
		return binding;
	}
}
