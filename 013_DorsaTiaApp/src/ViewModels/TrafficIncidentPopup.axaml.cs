/*
 * Turns a traffic incident point into localized strings that a popup can bind to. SetIncident
 * fills every observable field in one pass. It uses the two static lookups to map the incident's
 * icon code and kind to labels, and both lookups fall back to the unknown label for unlisted
 * values. A field is left null when its source is missing, unparsable or not positive, so the view
 * can hide it.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.Api.AzureMaps;
using DorsaTia.App.Localization;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;

namespace DorsaTia.App.ViewModels;

public partial class TrafficIncidentPopupViewModel : ObservableObject
{
	[ObservableProperty]
	private string? _category;
	[ObservableProperty]
	private string? _delayMagnitude;
	[ObservableProperty]
	private string? _cause;
	[ObservableProperty]
	private string? _details;
	[ObservableProperty]
	private string? _roadNumber;
	[ObservableProperty]
	private string? _roadFrom;
	[ObservableProperty]
	private string? _roadTo;
	[ObservableProperty]
	private string? _length;
	[ObservableProperty]
	private string? _delay;
	[ObservableProperty]
	private string? _startDate;
	[ObservableProperty]
	private string? _endDate;
	[ObservableProperty]
	private string? _locationDisplayText;

	public GeoLocation? Location { get; private set; }

	public void SetIncident(Poi incident)
	{
		Category = GetCategoryDisplayText((CategoryEnum)incident.IconCode);
		var magnitude = (DelayMagnitudeEnum)incident.Kind;
		// Kind is cast to the enum and only positive values get a label, so zero or negative
		// leaves DelayMagnitude null.
		DelayMagnitude = (int)magnitude > 0
		? GetDelayMagnitudeDisplayText(magnitude)
		: null;
		Cause = incident.Description;
		Details = incident.Cause;
		// Each road part is shown as a localized label, a colon and the value; a null value yields
		// null, but an empty string still produces a labelled line.
		RoadNumber = incident.RoadNumber is null ? null : Loc.Instance["Traffic_Road"] + ": " + incident.RoadNumber;
		RoadFrom = incident.From is null ? null : Loc.Instance["Traffic_From"] + ": " + incident.From;
		RoadTo = incident.To is null ? null : Loc.Instance["Traffic_To"] + ": " + incident.To;
		// The raw length is divided by 1000 before formatting, so 2500 reaches KurzeDistanz as
		// 2.5.
		Length = incident.Length > 0 ? Loc.Instance["Traffic_Length"] + ": " + Einheiten.KurzeDistanz(incident.Length / 1000d) : null;
		Delay = incident.DelayMagnitude > 0 ? $"{Loc.Instance["Traffic_Delay"]}: {incident.DelayMagnitude/60} {Loc.Instance["Traffic_Minutes"]}" : null;
		// TryParse uses the current culture, and a null or unparsable time leaves the date null.
		StartDate = DateTime.TryParse(incident.StartTime, out var startDate) ? startDate.ToShortDateString() : null;
		EndDate = DateTime.TryParse(incident.EndTime, out var endDate) ? endDate.ToShortDateString() : null;
		if (incident.Location is not null)
		{
			// Y is passed as the first argument and X as the second; the display text then reads
			// them back as latitude and longitude.
			Location = new GeoLocation(incident.Location.Y, incident.Location.X);
			// The format forces at least two integer digits and five decimals with a dot, so 8.5
			// becomes "08.50000".
			var latitude = Location.Latitude.ToString("0,0.00000", CultureInfo.InvariantCulture);
			var longitude = Location.Longitude.ToString("0,0.00000", CultureInfo.InvariantCulture);
			LocationDisplayText = latitude + ", " + longitude;
		}
		else
		{
			// Cleared explicitly so a reused view model does not keep the previous incident's
			// position.
			Location = null;
			LocationDisplayText = null;
		}
	}

	/// <summary>
	/// Values outside the four listed members, including zero, map to the unknown label.
	/// </summary>
	public static string GetDelayMagnitudeDisplayText(DelayMagnitudeEnum delayMagnitude)
	{
		return delayMagnitude switch
		{
			DelayMagnitudeEnum.Minor => Loc.Instance["Traffic_Minor"],
			DelayMagnitudeEnum.Moderate => Loc.Instance["Traffic_Moderate"],
			DelayMagnitudeEnum.Major => Loc.Instance["Traffic_Major"],
			DelayMagnitudeEnum.Indefinite => Loc.Instance["Traffic_Indefinite"],
			_ => Loc.Instance["Traffic_Unknown"],
		};
	}

	public static string GetCategoryDisplayText(CategoryEnum category)
	{
		return category switch
		{
			CategoryEnum.Accident => Loc.Instance["Traffic_Accident"],
			CategoryEnum.Fog => Loc.Instance["Traffic_Fog"],
			CategoryEnum.DangerousConditions => Loc.Instance["Traffic_DangerousConditions"],
			CategoryEnum.Rain => Loc.Instance["Traffic_Rain"],
			CategoryEnum.Ice => Loc.Instance["Traffic_Ice"],
			CategoryEnum.Jam => Loc.Instance["Traffic_Jam"],
			CategoryEnum.LaneClosed => Loc.Instance["Traffic_LaneClosed"],
			CategoryEnum.RoadClosed => Loc.Instance["Traffic_RoadClosed"],
			CategoryEnum.RoadWorks => Loc.Instance["Traffic_Roadwork"],
			CategoryEnum.Wind => Loc.Instance["Traffic_Wind"],
			CategoryEnum.Flooding => Loc.Instance["Traffic_Flooding"],
			CategoryEnum.Detour => Loc.Instance["Traffic_Detour"],
			CategoryEnum.Cluster => Loc.Instance["Traffic_Cluster"],
			CategoryEnum.BrokenDownVehicle => Loc.Instance["Traffic_BrokenDownVehicle"],
			_ => Loc.Instance["Traffic_Unknown"],
		};
	}
}
