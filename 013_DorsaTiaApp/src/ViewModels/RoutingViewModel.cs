/*
 * Holds the routing state behind a directions view: the registered providers, the loaded profiles,
 * the chosen profile and provider, and the maneuvers of the last route. Loading profiles restores
 * the saved selection. Each profile change saves its GUID, checks the license for the profile's
 * routing type and switches SelectedProvider to the provider registered under the matching name.
 * CalculateRoute builds RoutingOptions from the selected profile and merges in the view's avoid
 * toggles. It then calls the provider and turns the result, or any error, into RoutingStatus text,
 * the maneuver list and the RouteCalculated event. Providers must be registered before profiles
 * are loaded, or the restored profile finds no provider.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.Core.Routing;
using DorsaTia.Core.Services;
using System.Collections.ObjectModel;
using DorsaTia.Api.Valhalla;
using DorsaTia.App.Localization;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Models;
using DorsaTia.Valhalla;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// ViewModel for routing/directions. Provides distance and travel time calculation.
/// </summary>
public partial class RoutingViewModel : ViewModelBase
{
    /// <summary>
    /// Filled only through RegisterProvider. Lookups match on provider Name, so if two providers
    /// share a name the first one registered wins.
    /// </summary>
    public ObservableCollection<IRoutingProvider> Providers { get; } = [];
    /// <summary>
    /// Rebuilt after each successful calculation and left as it was when a calculation fails or is
    /// refused.
    /// </summary>
    public ObservableCollection<ManeuverItem> Maneuvers { get; } = [];
    public ObservableCollection<RoutingProfile> Profiles { get; } = [];

    /// <summary>
    /// Raised only after RoutingStatus and Maneuvers have been updated for a successful route.
    /// </summary>
    public event Action<RouteResult>? RouteCalculated;

    public event Action<RoutingProfile>? PremiumProfilAbgelehnt;

    [ObservableProperty]
    private IRoutingProvider? _selectedProvider;

    [ObservableProperty]
    private bool _isCalculating;

    [ObservableProperty]
    private string _routingStatus = "";

    /// <summary>
    /// Merged with the profile's own avoid settings by OR at calculation time, so this toggle can
    /// add an avoidance but never remove one that the profile sets.
    /// </summary>
    [ObservableProperty]
    private bool _avoidTolls;

    [ObservableProperty]
    private bool _avoidHighways;

    [ObservableProperty]
    private RoutingProfile? _selectedRoutingProfile;

    /// <summary>
    /// Null until LoadProfiles runs; while it is null, profile changes are not saved.
    /// </summary>
    private ISettingsService? _settings;
    private bool _ladeGerade;

    /// <summary>
    /// <c>true</c>, wenn der Routing-Typ des zuletzt gewählten Profils mit der
    /// aktuellen Lizenz nicht erlaubt ist. Solange das so ist, meldet das Rechnen
    /// den Tarif-Hinweis statt eine Route zu berechnen.
    /// </summary>
    public bool IstProfilGesperrt { get; private set; }

    /// <summary>
    /// Wird ausgelöst, wenn das Rechnen wegen eines gesperrten Profil-Typs oder
    /// eines nicht lizenzierten Anbieters abgelehnt wurde.
    /// </summary>
    public event Action? ProRechnenGesperrt;

    /// <summary>
    /// Baut die Routenoptionen fuer einen <i>bestimmten</i> Profil-Eintrag; wird von
    /// <see cref="BuildRoutingOptions()"/> (hier: <see cref="SelectedRoutingProfile"/>)
    /// und von ausserhalb dieser Klasse genutzt.
    /// </summary>
    public RoutingOptions BuildRoutingOptions(RoutingProfile? p)
    {
        // With no profile the options are plain car routing, and every other setting keeps its
        // default.
        if (p == null) return new RoutingOptions { TravelMode = TravelMode.Car };

        // Lower-cased so the substring tests below match any casing. They test the whole string,
        // so "ferr" matches both "ferry" and "ferries".
        string avoids = (p.RoutingAvoids ?? "").ToLowerInvariant();
        // The profile stores these as ints, and the casts accept any number, so an undefined value
        // falls through to the default arms of the switches below.
        TravelModeEnum tm = (TravelModeEnum)p.RoutingTravelMode;
        RoutingOptimizationEnum opt = (RoutingOptimizationEnum)p.RoutingOptimizations;
        RoutingPreferenceEnum pref = (RoutingPreferenceEnum)p.RoutingPreferenceEnum;
        // Only the Valhalla type counts as integrated. It alone can get PreferUnpaved and
        // PreferMinorRoads and the IntegratedRoutingCosting pass at the end.
        bool integrated = p.RoutingType == (int)RoutingTypeEnum.Valhalla;
        // A scratch object: ApplyTo fills it from the comma-separated avoid entries, using the
        // Motorcycle context for Allanex and Car otherwise. Only its unpaved and minor-road flags
        // are copied out below.
        var valhalla = new ValhallaRouteOptions();
        ValhallaPreferenceRules.ApplyTo(valhalla,
            (p.RoutingAvoids ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries),
            opt == RoutingOptimizationEnum.Allanex
                ? ValhallaPreferenceContext.Motorcycle
                : ValhallaPreferenceContext.Car);

        // Worked cases: Distance or Shortest gives Shortest, and every other optimization, Allanex
        // included, gives Fastest. A Valhalla profile with WindingnessNormal gets Low. A
        // non-Valhalla Thrilling profile with WindingnessLow gets None and with any preference
        // except High gets Low. HikingDifficulty is 3 for Hiking alone.
        var o = new RoutingOptions
        {
            TravelMode = MapTravelMode(tm),
            AvoidHighways = avoids.Contains("motorway") || avoids.Contains("highway"),
            AvoidTolls = avoids.Contains("toll"),
            AvoidFerries = avoids.Contains("ferr"),
            AvoidUnpaved = valhalla.AvoidUnpaved,
            PreferUnpaved = integrated && valhalla.PreferUnpaved,
            PreferMinorRoads = integrated && valhalla.PreferMinorRoads,
            Optimization = opt is RoutingOptimizationEnum.Distance or RoutingOptimizationEnum.Shortest
                ? RouteOptimization.Shortest : RouteOptimization.Fastest,
            RawOptimization = opt,
            // ThreeToOne always yields Curvy. Integrated routing maps Curves to Low and Other to
            // Curvy. Other types use windingness only for ShortRoute or Roundabout, where Fast maps to
            // None and the rest to Low; everything else gets None.
            Windingness = opt == RoutingOptimizationEnum.Allanex
                ? RouteWindingness.Curvy
                : p.RoutingType == (int)RoutingTypeEnum.Valhalla
                    ? pref switch
                    {
                        RoutingPreferenceEnum.WindingnessNormal => RouteWindingness.Low,
                        RoutingPreferenceEnum.WindingnessHigh => RouteWindingness.Curvy,
                        _ => RouteWindingness.None
                    }
                    : opt is RoutingOptimizationEnum.Thrilling or RoutingOptimizationEnum.ThrillingIgnoreTraffic
                        ? pref switch
                        {
                            RoutingPreferenceEnum.WindingnessLow => RouteWindingness.None,
                            RoutingPreferenceEnum.WindingnessHigh => RouteWindingness.Curvy,
                            _ => RouteWindingness.Low
                        }
                        : RouteWindingness.None,
            Allanex = opt == RoutingOptimizationEnum.Allanex,
            PreferScenic = opt == RoutingOptimizationEnum.Allanex && pref == RoutingPreferenceEnum.Scenic,
            BicycleType = tm switch { TravelModeEnum.MountainBike => RouteBicycleType.Mountain, TravelModeEnum.RacingBike => RouteBicycleType.Road, _ => RouteBicycleType.Default },
            HikingDifficulty = tm == TravelModeEnum.Hiking ? 3 : 0,
        };
        // Non-integrated options are returned as built. Integrated ones are passed with the
        // profile to IntegratedRoutingCosting.Apply, and its result is returned instead.
        return integrated ? IntegratedRoutingCosting.Apply(o, p) : o;
    }

    public void RegisterProvider(IRoutingProvider provider)
    {
        Providers.Add(provider);
        // The first provider registered becomes the selection only if none is set yet; later
        // registrations leave it alone.
        SelectedProvider ??= provider;
    }

    /// <summary>
    /// Loads profiles and restores the last-selected one from settings.
    /// </summary>
    public void LoadProfiles(IReadOnlyList<RoutingProfile> profiles, ISettingsService settings)
    {
        _settings = settings;
        // Clearing first makes a repeated load replace the list rather than append to it.
        Profiles.Clear();
        foreach (var p in profiles) Profiles.Add(p);
        // The same key that OnSelectedRoutingProfileChanged writes.
        string? savedGuid = settings.Get<string>("SelectedRoutingProfileGuid");
        _ladeGerade = true;
        // Falls back to the first profile when the saved GUID is missing or matches none, and to
        // null when the list is empty. A value that differs from the current one runs
        // OnSelectedRoutingProfileChanged, which saves the chosen GUID.
        try { SelectedRoutingProfile = Profiles.FirstOrDefault(p => p.GUID == savedGuid) ?? Profiles.FirstOrDefault(); }
        finally { _ladeGerade = false; }
    }

    /// <summary>
    /// Mappt den Profil-RoutingType auf die registrierte Provider-Instanz, die ihn
    /// rechnen kann. Gibt <c>null</c> zurueck, wenn die Lizenz den Typ nicht erlaubt
    /// oder kein passender Provider registriert ist.
    /// </summary>
    public IRoutingProvider? ResolveProviderFor(RoutingProfile? profile)
    {
        if (profile == null) return null;
        // The license is checked before the name lookup, so a disallowed type returns null even
        // when its provider is registered.
        if (!ProFeatures.IsRoutingTypeAllowed((RoutingTypeEnum)profile.RoutingType)) return null;
        string? name = ProviderNameFor(profile.RoutingType);
        if (name == null) return null;
        return Providers.FirstOrDefault(p => p.Name == name);
    }

    /// <summary>
    /// Der erste registrierte Anbieter fuer einen der ohne Lizenz freien Routing-Typen
    /// (<see cref="PremiumDienste.OhneLizenz"/>), oder <c>null</c>, wenn keiner vorhanden ist.
    /// </summary>
    public IRoutingProvider? FreierErsatzAnbieter()
    {
        // The order of PremiumDienste.OhneLizenz decides which free provider wins. Types without a
        // provider name or without a registered provider are skipped.
        foreach (var type in PremiumDienste.OhneLizenz)
        {
            string? name = ProviderNameFor((int)type);
            if (name == null) continue;
            IRoutingProvider? provider = Providers.FirstOrDefault(p => p.Name == name);
            if (provider is not null) return provider;
        }
        return null;
    }

    /// <summary>
    /// A LizenzgeschuetzterAnbieter decides for itself through DarfRechnen. Any other provider's
    /// name is matched back to a routing type. Bing, BingTruck and Azure all map to "AzureMaps", so
    /// the first of these in enum order decides for that name. A name that no type maps to is
    /// allowed.
    /// </summary>
    public static bool DarfAnbieterRechnen(IRoutingProvider? provider)
    {
        if (provider is null) return false;
        if (provider is LizenzgeschuetzterAnbieter gate) return gate.DarfRechnen;
        foreach (RoutingTypeEnum type in Enum.GetValues<RoutingTypeEnum>())
        {
            if (ProviderNameFor((int)type) == provider.Name)
                return DorsaTia.Core.Licensing.ProFeatures.IsRoutingTypeAllowed(type);
        }
        return true;
    }

    /// <summary>Name des Providers, der einen Routing-Typ rechnet.</summary>
    private static string? ProviderNameFor(int routingType) => (RoutingTypeEnum)routingType switch
    {
        RoutingTypeEnum.Bing or RoutingTypeEnum.BingTruck or RoutingTypeEnum.Azure => "AzureMaps",
        RoutingTypeEnum.Here => "HERE",
        RoutingTypeEnum.Google => "GoogleMaps",
        RoutingTypeEnum.GraphHopper => "GraphHopper",
        RoutingTypeEnum.Valhalla => "ValhallaOffline",
        RoutingTypeEnum.AsTheCrowFlies => "CrowFlies",
        _ => null,
    };

    /// <summary>
    /// Derives routing options from the selected profile.
    /// </summary>
    public RoutingOptions BuildRoutingOptions() => BuildRoutingOptions(SelectedRoutingProfile);

    /// <summary>
    /// Mappt den Verkehrsmodus eines Profils auf den Routing-Verkehrsmodus.
    /// </summary>
    public static TravelMode MapTravelMode(TravelModeEnum mode) => mode switch
    {
        TravelModeEnum.Truck or TravelModeEnum.Van => TravelMode.Truck,
        TravelModeEnum.Bus => TravelMode.Transit,
        TravelModeEnum.Bicycle or TravelModeEnum.RacingBike or TravelModeEnum.MountainBike => TravelMode.Bicycle,
        TravelModeEnum.Pedestrian or TravelModeEnum.Hiking => TravelMode.Pedestrian,
        TravelModeEnum.Motorcycle => TravelMode.Motorcycle,
        _ => TravelMode.Car,
    };

    /// <summary>
    /// The GUID is saved before the license check, so a locked profile is still remembered as the
    /// selection. When the type is locked, or allowed but without a registered provider,
    /// SelectedProvider keeps its previous value. In the locked case CalculateRoute refuses through
    /// IstProfilGesperrt, and in the other the status names the missing provider.
    /// </summary>
    partial void OnSelectedRoutingProfileChanged(RoutingProfile? value)
    {
        if (_settings != null && value != null)
        {
            _settings.Set<string>("SelectedRoutingProfileGuid", value.GUID);
            _settings.Save();
        }
        if (value == null) return;

        if (!ProFeatures.IsRoutingTypeAllowed((RoutingTypeEnum)value.RoutingType))
        {
            IstProfilGesperrt = true;
            return;
        }
        IstProfilGesperrt = false;

        string? name = ProviderNameFor(value.RoutingType);
        // The license check inside ResolveProviderFor has already passed here, so null means no
        // registered provider carries the name, or the type has no name.
        IRoutingProvider? provider = ResolveProviderFor(value);
        if (provider != null)
        {
            SelectedProvider = provider;
            return;
        }
        if (name != null)
            RoutingStatus = string.Format(Loc.Instance["Routing_ProviderForProfileUnavailable"], name);
    }

    /// <summary>
    /// The toolkit generates an async command from this method, which takes the waypoint list as
    /// its parameter.
    /// </summary>
    [RelayCommand]
    private async Task CalculateRoute(IReadOnlyList<GeoLocation>? waypoints)
    {
        // A missing provider and fewer than two waypoints get the same hint, and no calculation
        // runs.
        if (SelectedProvider == null || waypoints == null || waypoints.Count < 2)
        {
            RoutingStatus = Loc.Instance["Aivm_NeedWaypoints"];
            return;
        }

        // Gesperrter Profil-Typ oder nicht lizenzierter Anbieter: Tarif-Hinweis statt Rechnen.
        if (IstProfilGesperrt || !DarfAnbieterRechnen(SelectedProvider))
        {
            string gm = Loc.Instance["Premium_RoutingMessage"];
            RoutingStatus = gm;
            ProRechnenGesperrt?.Invoke();
            return;
        }

        // Reset in the finally block, so the flag clears after success and after every caught
        // error.
        IsCalculating = true;
        RoutingStatus = string.Format(Loc.Instance["Aivm_Calculating"], SelectedProvider.DisplayName);
        try
        {
            var opts = BuildRoutingOptions();
            // Copies the record with the two flags ORed. For example, a profile that avoids tolls
            // keeps avoiding them while the toggle is off.
            var effectiveOptions = opts with
            {
                AvoidTolls = opts.AvoidTolls || AvoidTolls,
                AvoidHighways = opts.AvoidHighways || AvoidHighways,
            };
            RouteResult result = await SelectedProvider.CalculateRouteAsync(waypoints, effectiveOptions);
            // The distance is passed in kilometres. Hours are truncated from TotalHours and
            // minutes come from the Minutes component, so 95 minutes shows as 1 and 35.
            RoutingStatus = string.Format(Loc.Instance["Aivm_RouteResult"],
                Einheiten.Distanz(result.DistanceMeters / 1000d, 2),
                (int)result.Duration.TotalHours,
                result.Duration.Minutes);
            // The offline Valhalla provider reports whether its last calculation fell back, and a
            // note is then added to the status.
            if (SelectedProvider is ValhallaOfflineRoutingProvider valhalla && valhalla.LastCalculationUsedFallback)
                RoutingStatus += " – " + Loc.Instance["Routing_HereFallbackUsed"];

            Maneuvers.Clear();
            // Each maneuver distance is converted from metres to kilometres before
            // Einheiten.KurzeDistanz formats it.
            foreach (var m in result.Maneuvers)
                Maneuvers.Add(new ManeuverItem(m.Instruction, Einheiten.KurzeDistanz(m.DistanceMeters / 1000d)));

            RouteCalculated?.Invoke(result);
        }
        catch (ValhallaEngineUnavailableException)
        {
            // The Valhalla-specific exceptions are caught ahead of the general one so that each
            // gets its own message. On any failure, Maneuvers and RouteCalculated are left
            // untouched.
            RoutingStatus = Loc.Instance["Routing_ValhallaEngineUnavailable"];
        }
        catch (ValhallaNoRouteException)
        {
            RoutingStatus = Loc.Instance["Routing_ValhallaNoRouteForRegion"];
        }
        catch (ValhallaWaypointLimitException ex)
        {
            // The text is built by MainWindowViewModel helpers from the exception and followed by
            // their hint.
            RoutingStatus = MainWindowViewModel.WegpunktGrenzeText(ex) + " " + MainWindowViewModel.WegpunktGrenzeHinweis();
        }
        catch (Exception ex)
        {
            // Any other exception shows its own message inside the localized error text.
            RoutingStatus = string.Format(Loc.Instance["Aivm_RoutingError"], ex.Message);
        }
        finally
        {
            IsCalculating = false;
        }
    }
}

/// <summary>Eine Fahranweisung mit formatierter Teilstrecke.</summary>
public record ManeuverItem(string Instruction, string DistText);
