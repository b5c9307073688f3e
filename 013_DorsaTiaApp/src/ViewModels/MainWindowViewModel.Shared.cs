using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DorsaTia.App.Helpers;
using DorsaTia.App.ViewModels.RouteEditor;
using DorsaTia.Core.Maps;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Gemeinsamer Kern des Hauptfenster-ViewModels: die Dienste aus dem Konstruktor, die
/// Einstellungs-Schlüssel, die Rückfragen an das Fenster und die Merker, die sich die
/// übrigen Teile der Klasse teilen.
/// </summary>
public partial class MainWindowViewModel : ViewModelBase
{
	// ------------------------------------------------
	// Dienste (aus dem Konstruktor)
	// ------------------------------------------------

	private readonly ISettingsService _settings;
	private readonly IGeocodingService _geocoding;

	// ------------------------------------------------
	// Einstellungs-Schlüssel. Wo ein Setter OnPropertyChanged(Schlüssel) meldet, ist der
	// Schlüssel zugleich der Name der Eigenschaft.
	// ------------------------------------------------

	private const string PushpinsVisibleKey = "ArePushpinsVisible";
	private const string BreaksVisibleKey = "AreBreaksVisible";
	private const string HeadingLockedKey = "IsHeadingLocked";
	private const string MainMenuVisibleKey = "IsMainMenuVisible";
	private const string ActionButtonGridHeightKey = "ActionButtonGridHeight";
	private const string AnimationSkipFactorKey = "AnimationSkipFactor";
	private const string ElevationMappingActiveKey = "IsElevationMappingActive";
	private const string SpeedMappingActiveKey = "IsSpeedMappingActive";
	private const string AbsoluteElevationMappingKey = "IsAbsoluteElevationMappingEnabled";
	private const string ClipboardMonitorEnabledKey = "IsClipboardMonitorEnabled";
	private const string RegionalOffersEnabledKey = "IsRegionalOffersEnabled";
	// Video-Export: dieselben Schlüssel, unter denen die Video-Optionen speichern.
	private const string VideoFrameRateKey = "VideoFrameRate";
	private const string VideoStillStartKey = "StillImageSecondsStart";
	private const string VideoStillEndKey = "StillimageSecondsEnd";
	private const string VideoBitrateKey = "VideoBitrate";
	private const string VideoBitrateMaxKey = "VideoBitrateMax";
	private const string VideoBufferSizeKey = "VideoBufferSize";

	// ------------------------------------------------
	// Rückfragen an das Fenster (setzt MainWindow beim Öffnen)
	// ------------------------------------------------

	/// <summary>Auswahl Download / Offline-Verwaltung / Abbrechen (Knopf 0, 1, 2).</summary>
	public Func<string, string, Task<MessageBoxChoice>>? ShowOfflineChoiceRequested { get; set; }

	/// <summary>Bestätigung eines Offline-Downloads (Meldung, Titel) → ja/nein.</summary>
	public Func<string, string, Task<bool>>? ShowOfflineDownloadOfferRequested { get; set; }

	/// <summary>Offline-Hinweis als modale Meldung (Meldung, Titel).</summary>
	public Func<string, string, Task>? ShowOfflineInfoRequested { get; set; }

	/// <summary>Hinweisfenster (Titel, Meldung, Einzelheiten).</summary>
	public Action<string, string, string>? HinweisAnzeigen { get; set; }

	// ------------------------------------------------
	// Gemeinsame Merker
	// ------------------------------------------------

	/// <summary>Sperrt die Auswahl-Handler, solange die Häkchen selbst umgesetzt werden.</summary>
	private bool _isResettingCheckboxes;

	/// <summary>Sperrt die Versionierung, solange eine Version zurückgespielt wird.</summary>
	private bool _suppressVersioning;

	/// <summary>Unterdrückt ShowAllRoutesChanged, wenn die Übersicht still umgeschaltet wird.</summary>
	private bool _stummeUebersichtsflagge;

	/// <summary>Verhindert das Zurückschreiben, solange Karte und Einstellungen abgeglichen werden.</summary>
	private bool _syncingToggleToSettings;

	private bool _actionButtonsInitialized;
	private bool _mappingInitialized;
	private bool _shellInitialized;
	private bool _trackRouteVersioningWired;
	private bool _untergrundVerdrahtet;
	private bool _regionalOffersWired;
	private bool _offlineRecalcSubscribed;
	private bool _menueBedingungenAbonniert;
	private bool _mapOverlayWired;
	private bool _loadedHashTagFilterWired;
	private bool _infoseitenWired;
	private bool _clipboardMonitorInitialized;
	private bool _teilenAbonniert;

	// Gespeicherte Werte der Eigenschaften in den übrigen Teilen.
	private GeoLocation? _lastClickedMapLocation;
	private string? _selectedShellHashTag;
	private bool _isSpeedMappingActive;
	private bool _isElevationMappingActive;
	private bool _isClipboardMonitorEnabled;
	private bool _isRangeMarkerVisible;
	private bool _isEditorUndocked;
	private bool _isFullScreen;
	private bool? _hasPoisInDatabase;
	private int _loadedPoisTaken;
	private string? _ffmpegPfadCache;
	private IList<SurfacePoint>? _surfacePoints;
	private Services.RegionalOffers.RegionalOffer? _regionalOffer;

	/// <summary>Sammel-Track der angehakten Tracks; null, sobald sich die Auswahl ändert.</summary>
	private RouteItemViewModel? _cachedAggregateTrack;

	/// <summary>Das Element, das der Editor beim Öffnen geladen hat.</summary>
	private RouteItemViewModel? _editorLoadedItem;

	// Höhenprofil der Schnell-Route: Punkte und Stand (ein neuer Stand verwirft ältere Ergebnisse).
	private List<GeoLocation>? _quickProfilePoints;
	private int _quickProfileVersion;

	// Profilkarte: die vom Routing-Profil gesetzte Kartenart und ob die Ersatzkarte gilt.
	private MapModeDescriptor? _profilKarte;
	private bool _setzeProfilKarte;
	private bool _profilKartenFallbackAktiv;

	// Offline-Neuberechnung, die nach einem Download nachgeholt wird.
	private string? _pendingOfflineRecalcRegionId;
	private Func<Task>? _pendingOfflineRecalcAction;

	// Versionen: zuletzt entferntes Element und die Versionen, die sein Entfernen angelegt hat.
	private RouteItemViewModel? _zuletztEntfernt;
	private List<VersionItemViewModel>? _beimEntfernenEntstanden;

	// Kommentar-Editor: der offene Punkt und sein Kommentar vor der ersten Änderung.
	private EditGpxRoutePointViewModel? _kommentarPunkt;
	private string? _kommentarVorher;

	// Abonnierte Einstellungs-ViewModels (ein ersetztes wird abgemeldet).
	private SettingsViewModel? _infoseitenSettingsVm;
	private SettingsViewModel? _regionalOffersSettingsVm;
}
