using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Platform;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Garage;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Wegpunkt anhängen, Untergrund je Profilpunkt und das Fahrzeug aus der Garage.
/// </summary>
public partial class MainWindowViewModel
{
	// ------------------------------------------------
	// Wegpunkt ans Ende der ausgewählten Route
	// ------------------------------------------------

	/// <summary>
	/// Hängt den Ort als neuen Via-Punkt an die ausgewählte Route an und rechnet das letzte
	/// Teilstück neu; ohne ausgewählte Route wird am Ort eine neue Route begonnen.
	/// </summary>
	public async Task AppendPointToCurrentRouteAsync(GeoLocation loc, string? pointName = null, string? poiGuid = null)
	{
		var item = RoutesList.SelectedItem;
		if (item?.SourceRoute is null)
		{
			StartNewRouteAt(loc, pointName, poiGuid);
			return;
		}

		// Das bisherige Ende wird vor dem Anhängen festgehalten, damit eine dort anliegende
		// verbundene Route nachgezogen werden kann.
		var altesEnde = VerbundeneRoutenKontakt(item, amAnfang: false);
		item.SourceRoute.RoutePoints.Add(new GpxRoutePoint
		{
			Latitude = loc.Latitude,
			Longitude = loc.Longitude,
			Elevation = loc.Altitude,
			IsViaPoint = true,
			Name = pointName,
			PoiGuid = poiGuid,
		});
		item.RebuildFromSource();
		UpdateMapRoutesRequested?.Invoke();

		// Erst ab zwei echten Wegpunkten gibt es ein letztes Teilstück zu rechnen.
		int anzahl = item.RealWaypointFullIndices.Count;
		if (anzahl >= 2)
		{
			await RecalculateSingleSegmentAsync(anzahl - 2);
		}
		StatusText = string.Format(Loc.Instance["Mw_WaypointAdded"], loc);
		await VerbundeneRoutenNachEndpunktAenderungAsync(item, altesEnde, amAnfang: false);
		RecordVersion(item);
	}

	// ------------------------------------------------
	// Untergrund je Punkt des Höhenprofils
	// ------------------------------------------------

	private CancellationTokenSource? _untergrundAbbruch;

	/// <summary>Bricht einen laufenden Untergrund-Abruf ab.</summary>
	private void CancelSurfaceResolve()
	{
		lock (SurfaceResolveLock)
		{
			_untergrundAbbruch?.Cancel();
			_untergrundAbbruch = null;
		}
	}

	/// <summary>
	/// Ermittelt den Untergrund für die Punkte des Höhenprofils und legt ihn in
	/// <see cref="SurfacePoints"/> ab. Findet sich nichts, meldet <see cref="SurfaceResolveFailed"/> es.
	/// Ein neuer Abruf bricht den vorigen ab.
	/// </summary>
	private async Task ResolveSurfacesAsync()
	{
		var punkte = ElevationProfile.Locations;
		if (punkte == null || punkte.Count < 2)
			return;

		CancellationTokenSource abbruch = new();
		lock (SurfaceResolveLock)
		{
			_untergrundAbbruch?.Cancel();
			_untergrundAbbruch = abbruch;
		}

		try
		{
			string ordner = DesktopPlatformService.SurfaceDataFolderOf(new DesktopPlatformService().GetAppDataFolder(), true);
			var ergebnis = await SurfaceResolver.ResolveAsync(punkte, ordner, abbruch.Token);
			// Ein Ergebnis für ein inzwischen ersetztes Profil wird verworfen.
			if (abbruch.IsCancellationRequested || !ReferenceEquals(punkte, ElevationProfile.Locations))
				return;
			if (ergebnis.Count == 0)
			{
				SurfaceResolveFailed?.Invoke();
				return;
			}
			SurfacePoints = ergebnis;
		}
		catch (OperationCanceledException)
		{
			// Abgebrochen: ein neuerer Abruf oder ein neues Profil folgt.
		}
		catch (Exception ex)
		{
			DebugLog.Write($"{nameof(MainWindowViewModel)}.{nameof(ResolveSurfacesAsync)} failed: {ex}");
			SurfaceResolveFailed?.Invoke();
		}
		finally
		{
			lock (SurfaceResolveLock)
			{
				if (ReferenceEquals(_untergrundAbbruch, abbruch))
					_untergrundAbbruch = null;
			}
			abbruch.Dispose();
		}
	}

	// ------------------------------------------------
	// Fahrzeug (Garage)
	// ------------------------------------------------

	private GarageService? _garage;

	/// <summary>Die Garage der Anwendung, sobald das Fenster das Fahrzeug-Modul verdrahtet hat.</summary>
	public GarageService? Garage => _garage;

	/// <summary>Meldung an den Benutzer aus dem Fahrzeug-Modul; das Fenster setzt sie.</summary>
	public Func<string, Task>? ShowVehicleMessageAsync { get; set; }

	/// <summary>Bittet das Fenster, die Garage zu öffnen.</summary>
	public event Action? OpenGarageRequested;

	/// <summary>Das aktive Fahrzeug der Garage, oder null.</summary>
	public Vehicle? SelectedVehicle => _garage?.SelectedVehicle;

	/// <summary>Der Anzeigename des aktiven Fahrzeugs in der Oberflächensprache.</summary>
	public string SelectedVehicleName =>
		SelectedVehicle?.LocalizedDisplayName(Loc.Instance.Culture.TwoLetterISOLanguageName) ?? string.Empty;

	/// <summary>Hängt das ViewModel an die Garage (<see cref="GarageService.Current"/>). Einmalig.</summary>
	public void WireVehicleViewModel()
	{
		if (_garage != null)
			return;
		_garage = GarageService.Current;
		_garage.SelectedVehicleChanged += _ => RefreshVehicleDisplay();
		_garage.VehiclesChanged += RefreshVehicleDisplay;
		RefreshVehicleDisplay();
	}

	/// <summary>Meldet Fahrzeug und Namen neu, etwa nach einer Umbenennung in der Garage.</summary>
	public void RefreshVehicleDisplay()
	{
		OnPropertyChanged(nameof(Garage));
		OnPropertyChanged(nameof(SelectedVehicle));
		OnPropertyChanged(nameof(SelectedVehicleName));
	}

	[RelayCommand]
	private void NextVehicle() => _garage?.JumpToVehicle(true);

	[RelayCommand]
	private void PreviousVehicle() => _garage?.JumpToVehicle(false);

	/// <summary>Öffnet die Garage über das Fenster.</summary>
	[RelayCommand]
	private void OpenGarage() => OpenGarageRequested?.Invoke();

	// ------------------------------------------------
	// Farbe und Blitzer-Suche
	// ------------------------------------------------

	/// <summary>Gibt dem ausgewählten Track die Farbe (#RRGGBB).</summary>
	public void SetTrackColor(string hex)
	{
		var item = TrackList.SelectedItem;
		if (item == null)
			return;
		item.ColorHex = hex;
		UpdateMapRoutesRequested?.Invoke();
	}

	/// <summary>Gibt der ausgewählten Route die Farbe (#RRGGBB).</summary>
	public void SetRouteColor(string hex)
	{
		var item = RoutesList.SelectedItem;
		if (item == null)
			return;
		item.ColorHex = hex;
		UpdateMapRoutesRequested?.Invoke();
	}

	/// <summary>Blitzer-Suche entlang der Route an (Einstellung "IsSpeedCameraFinderEnabled").</summary>
	public bool IsSpeedCameraFinderEnabled
	{
		get => _settings.Get("IsSpeedCameraFinderEnabled", true);
		set
		{
			if (IsSpeedCameraFinderEnabled == value)
				return;
			_settings.Set("IsSpeedCameraFinderEnabled", value);
			_settings.Save();
			OnPropertyChanged(nameof(IsSpeedCameraFinderEnabled));
		}
	}
}
