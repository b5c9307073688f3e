/*
 * Holds the state of a weather forecast list along a route: a day-range choice, slider and
 * progress values, and an observable collection of per-point forecasts. Refresh runs
 * UpdateForecast off the calling thread, and Clear empties the collection.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using DorsaTia.Core.Route;
using DorsaTia.Valhalla.Json.Weather;
using static DorsaTia.Data.MySymbols;

namespace DorsaTia.App.ViewModels;

public partial class WeatherForecastViewModel : ObservableObject
{
	[ObservableProperty]
	private bool isFullScreen;


	/// <summary>
	/// Awaiting Task.Run moves UpdateForecast onto the thread pool, so the calling thread is not
	/// blocked while it runs; the generated command is asynchronous.
	/// </summary>
	[RelayCommand]
	public async Task Refresh()
	{
		await Task.Run(UpdateForecast);
	}

	[RelayCommand]
	public void Clear()
	{
		RoutePointForecasts.Clear();
	}

	[ObservableProperty]
	private bool isUpdateAutomaticallyEnabled;

	/// <summary>
	/// Each label is the text from NumberOfDays(n) with its {0} placeholder replaced by 5 or 10;
	/// for example, NumberOfDays(3) with 10 labels the option whose value is 30. Value 0 is the
	/// individual-forecast choice.
	/// </summary>
	public List<WeatherDaysOption> NumberOfDaysOptions { get; } =
	[
		new(Texts.IndividualForecast, 0),
			new(NumberOfDays(1).Replace("{0}", "5"),1),
		new(NumberOfDays(2).Replace("{0}", "5"),2),
		new(NumberOfDays(3).Replace("{0}", "5"),3),
		new(NumberOfDays(4).Replace("{0}", "5"),4),
		new(NumberOfDays(5).Replace("{0}", "5"),5),

		new(NumberOfDays(1).Replace("{0}", "10"),10),
		new(NumberOfDays(2).Replace("{0}", "10"),20),
		new(NumberOfDays(3).Replace("{0}", "10"),30),
		new(NumberOfDays(4).Replace("{0}", "10"),40),
		new(NumberOfDays(5).Replace("{0}", "10"),10*5),

		new(NumberOfDays(1).Replace("{0}", "10"),100),

		new(NumberOfDays(1).Replace("{0}", "10"),1000),
	];


	/// <summary>
	/// The default depends on MyContext.Client at construction time, so Client must be non-null by
	/// then: offline gives the value-0 individual option, and online gives the value-2 option.
	/// </summary>
	[ObservableProperty]
	private WeatherDaysOption selectedDaysOption = MyContext.Client!.GetConnectionState() != ConnectionState.Online ? new(Texts.IndividualForecast, 0) : new(NumberOfDays(2).Replace("{0}", "5"), 2);

	[ObservableProperty]
	public partial string? SelectedDayDisplayText { get; private set; }

	[ObservableProperty]
	public partial int SliderMaximum { get; private set; }

	[ObservableProperty]
	private int selectedDayIndex;

	[ObservableProperty]
	private int progressMaximum;

	[ObservableProperty]
	private int progressValue;

	public ObservableCollection<RoutePointForecast> RoutePointForecasts { get; } = new();
}

public partial class RoutePointForecast : ObservableObject
{
	[ObservableProperty]
	public partial Bitmap? Icon { get; private set; }

	[ObservableProperty]
	public partial string? DateDisplayText { get; private set; }

	[ObservableProperty]
	public partial string? Name { get; private set; }

	[ObservableProperty]
	public partial string? DistanceFromStartDisplayText { get; private set; }

	[ObservableProperty]
	public partial IBrush? ColorBrush { get; private set; }

	[ObservableProperty]
	public partial string? Region { get; private set; }
}
