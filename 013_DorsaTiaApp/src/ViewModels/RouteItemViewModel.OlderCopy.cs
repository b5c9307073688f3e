/*
 * Keeps the waypoint rows of a route item: a list of details, each with a change-notifying index
 * and read-only latitude, longitude, altitude and distance texts.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.Core.Route;

namespace DorsaTia.App.ViewModels;

public partial class RouteItemViewModel
{
	public List<WaypointDetail> WaypointDetails { get; } = [];
}

public partial class WaypointDetail : ObservableObject
{
	[ObservableProperty]
	private int _index;

	public string? Lat { get; } = null;

	public string? Lon { get; } = null;

	public string? Alt { get; } = null;

	public string? Dist { get; } = null;
}
