using Avalonia.Data;
using Avalonia.Markup.Xaml;
using DorsaTia.App.Services;

namespace DorsaTia.App.Localization;

/// <summary>
/// Wie LevelExtension, aber invertiert – true, wenn das Level NICHT das angegebene ist.
/// </summary>
public class NotLevelExtension : MarkupExtension
{
	public string Level { get; set; } = "Expert";

	public NotLevelExtension()
	{
	}

	public NotLevelExtension(string level)
	{
		Level = level;
	}

	public override object ProvideValue(IServiceProvider serviceProvider)
	{
		// Same binding as LevelExtension, with the value inverted by NotConverter.
		return new Binding
		{
			Source = UserProfileService.Instance,
			Path = UserProfileService.PropertyNameFor(Level),
			Converter = NotConverter.Instance,
			Mode = BindingMode.OneWay
		};
	}
}
