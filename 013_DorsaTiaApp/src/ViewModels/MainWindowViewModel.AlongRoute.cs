using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Pois;
using DorsaTia.Core.Models;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Tankstellen, Ladesäulen und Blitzer entlang der aktuellen Strecke suchen.
/// </summary>
public partial class MainWindowViewModel
{
	[RelayCommand]
	private Task FindGasStationsAlongRoute() => RunAlongRouteSearchAsync(AlongRouteSearchKind.GasStations);

	[RelayCommand]
	private Task FindChargingStationsAlongRoute() => RunAlongRouteSearchAsync(AlongRouteSearchKind.ChargingStations);

	[RelayCommand]
	private Task FindSpeedCamerasAlongRoute() => RunAlongRouteSearchAsync(AlongRouteSearchKind.SpeedCameras);

	/// <summary>
	/// Sucht entlang der aktuellen Route bzw. des aktuellen Tracks (<see cref="CurrentLinePoints"/>)
	/// POIs der Art, legt die Treffer über <see cref="AlongRouteFinder.Commit"/> in der Datenbank an
	/// und zeigt die neu angelegten auf der Karte.
	/// </summary>
	public async Task RunAlongRouteSearchAsync(AlongRouteSearchKind kind)
	{
		IReadOnlyList<GeoLocation> linie = CurrentLinePoints;
		bool istTrack = CurrentItem is { SourceRoute: null };
		// Short lines (few points or under MinDistanceKm) give no meaningful search.
		if (CurrentItem is null || !AlongRouteFinder.IsLongEnough(linie.Count, AlongRouteFinder.LineLengthKm(linie), istTrack))
		{
			StatusText = Loc.Instance[CurrentItem is null ? "Mvm_NoRouteSelected" : "Mvm_RouteTooFewPoints"];
			return;
		}
		var db = Database;
		if (db is null)
			return;

		var finder = new AlongRouteFinder();
		var progress = ProgressInfoManager.Current;
		string text = Loc.Instance[istTrack ? "Progress_SearchingPOIsAlongTheTrack" : "Progress_SearchingPOIsAlongTheRoute"];
		string token = progress.Open(text, 0, 1, 0, nameof(RunAlongRouteSearchAsync));
		List<PoiImportItem> treffer;
		try
		{
			Action<int, int> fortschritt = (n, alle) => progress.Report(text, n, alle, token);
			Func<bool> abgebrochen = () => progress.IsCancellationRequested;
			treffer = kind switch
			{
				AlongRouteSearchKind.GasStations => await finder.FindGasStationsAsync(linie, SelectedVehicle, fortschritt, abgebrochen, progress.Token),
				AlongRouteSearchKind.ChargingStations => await finder.FindChargingStationsAsync(linie, SelectedVehicle, fortschritt, abgebrochen, progress.Token),
				_ => await finder.FindSpeedCamerasAsync(linie, db, abgebrochen, progress.Token),
			};
		}
		catch (OperationCanceledException)
		{
			return;
		}
		finally
		{
			await progress.CloseAsync(token);
		}

		var ergebnis = AlongRouteFinder.Commit(db, kind, treffer);
		if (ergebnis.Created.Count > 0)
		{
			InvalidateHasPois();
			AddPoisToMap(ergebnis.Created);
			ArePoisVisibleOnMap = true;
		}
		// Without any hit, an online failure is reported instead of the empty result.
		StatusText = ergebnis.Total == 0 && finder.LastOnlineFailure is { } fehler
			? fehler.Message
			: string.Format(Loc.Instance["Mvm_AlongRouteResult"], AlongRouteFinder.CategoryNameFor(kind), ergebnis.Created.Count, ergebnis.SkippedDuplicates);
	}

	/// <summary>
	/// Zentriert die Karte auf die Koordinaten ("Gehe zu Koordinaten"), mit der Zoomstufe, die
	/// auch die Suche für einen einzelnen Ort nimmt.
	/// </summary>
	public void RequestFlyTo(double latitude, double longitude) =>
		RequestCenterAndZoom(new GeoLocation(latitude, longitude), 13);
}
