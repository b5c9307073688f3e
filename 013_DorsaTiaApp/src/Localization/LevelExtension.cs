using Avalonia.Data;
using Avalonia.Markup.Xaml;
using DorsaTia.App.Services;

namespace DorsaTia.App.Localization;

/// <summary>
/// XAML-Markup, das einen UI-Bereich an den Erfahrungsgrad des Nutzers bindet:
/// true, wenn das aktuelle Level dem angegebenen entspricht.
/// </summary>
public class LevelExtension : MarkupExtension
{
	public string Level { get; set; } = "Beginner";

	public LevelExtension()
	{
	}

	public LevelExtension(string level)
	{
		Level = level;
	}

	public override object ProvideValue(IServiceProvider serviceProvider)
	{
		// The level name picks the profile property to bind to; how it is mapped is decided by
		// PropertyNameFor.
		return new Binding
		{
			Source = UserProfileService.Instance,
			Path = UserProfileService.PropertyNameFor(Level),
			Mode = BindingMode.OneWay
		};
	}
}
