/*
 * Holds the state of a pass filter window: checkbox groups for surface, traffic, curviness, type
 * and winter status, elevation and gradient sliders, and a checklist of countries. Each change
 * rebuilds a PassFilter through BuildFilter, hands it to FilterChanged, then asks
 * VisibleCountProvider how many passes match so the statistics line updates. Checkbox changes
 * apply at once, while slider changes are debounced by a 250 ms timer. The suspend flag silences
 * Apply during construction and bulk updates, and Reset and the select-all or select-none commands
 * end with one Apply. Which sections are expanded is kept as bits of one integer, loaded and saved
 * through PassFilterSettings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.Helpers;
using DorsaTia.Offline.Passes;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
    public class PassesManageViewModel : ViewModelBase, IWindowPersistance
    {
        /// <summary>
        /// The section constants are distinct powers of two, so each takes one bit of
        /// expandedSections; Elevation plus Countries is stored as 1 + 128 = 129.
        /// </summary>
        private const int SectionElevation = 1;
        private const int SectionGradient = 2;
        private const int SectionSurface = 4;
        private const int SectionTraffic = 8;
        private const int SectionCurviness = 16;
        private const int SectionType = 32;
        private const int SectionWinter = 64;
        private const int SectionCountries = 128;

        /// <summary>
        /// While true, Apply and ApplyDeferred return without building a filter, so a batch of
        /// property sets raises no callbacks.
        /// </summary>
        private bool suspend;
        /// <summary>
        /// Created on first use by ApplyDeferred and stopped by every Apply, so at most one delayed
        /// run is pending at a time.
        /// </summary>
        private DispatcherTimer applyTimer;
        /// <summary>
        /// One integer backs all eight Is...Expanded properties, one bit per section constant.
        /// </summary>
        private int expandedSections;

        /// <summary>
        /// Receives each rebuilt filter. When it is null, Apply only updates the count.
        /// </summary>
        public Action<PassFilter> FilterChanged { get; set; }

        /// <summary>
        /// Counts the passes that match a filter. When it is null, the visible count is shown as 0.
        /// </summary>
        public Func<PassFilter, int> VisibleCountProvider { get; set; }

        /// <summary>
        /// Only StatsDisplay reads this, and setting it raises no notification. The text picks up a
        /// new value the next time Apply or RefreshStatistics raises StatsDisplay.
        /// </summary>
        public int TotalCount { get; set; }

        public ObservableCollection<PassCountryFilterItemViewModel> Countries { get; private set; }

        string IWindowPersistance.PersistanceName => "PassesManageView";

        /// <summary>
        /// Every category checkbox starts checked. Each setter calls Apply right away, but only
        /// when SetProperty reports that the value actually changed.
        /// </summary>
        private bool surfaceAsphalt = true;

        public bool SurfaceAsphalt
        {
            get
            {
                return surfaceAsphalt;
            }
            set
            {
                if (SetProperty(ref surfaceAsphalt, value))
                {
                    Apply();
                }
            }
        }

        private bool surfaceGravel = true;

        public bool SurfaceGravel
        {
            get
            {
                return surfaceGravel;
            }
            set
            {
                if (SetProperty(ref surfaceGravel, value))
                {
                    Apply();
                }
            }
        }

        private bool surfaceUnpaved = true;

        public bool SurfaceUnpaved
        {
            get
            {
                return surfaceUnpaved;
            }
            set
            {
                if (SetProperty(ref surfaceUnpaved, value))
                {
                    Apply();
                }
            }
        }

        private bool trafficOffRoad = true;

        public bool TrafficOffRoad
        {
            get
            {
                return trafficOffRoad;
            }
            set
            {
                if (SetProperty(ref trafficOffRoad, value))
                {
                    Apply();
                }
            }
        }

        private bool trafficVeryLow = true;

        public bool TrafficVeryLow
        {
            get
            {
                return trafficVeryLow;
            }
            set
            {
                if (SetProperty(ref trafficVeryLow, value))
                {
                    Apply();
                }
            }
        }

        private bool trafficLow = true;

        public bool TrafficLow
        {
            get
            {
                return trafficLow;
            }
            set
            {
                if (SetProperty(ref trafficLow, value))
                {
                    Apply();
                }
            }
        }

        private bool trafficMedium = true;

        public bool TrafficMedium
        {
            get
            {
                return trafficMedium;
            }
            set
            {
                if (SetProperty(ref trafficMedium, value))
                {
                    Apply();
                }
            }
        }

        private bool trafficHigh = true;

        public bool TrafficHigh
        {
            get
            {
                return trafficHigh;
            }
            set
            {
                if (SetProperty(ref trafficHigh, value))
                {
                    Apply();
                }
            }
        }

        private bool trafficVeryHigh = true;

        public bool TrafficVeryHigh
        {
            get
            {
                return trafficVeryHigh;
            }
            set
            {
                if (SetProperty(ref trafficVeryHigh, value))
                {
                    Apply();
                }
            }
        }

        private bool curvinessLow = true;

        public bool CurvinessLow
        {
            get
            {
                return curvinessLow;
            }
            set
            {
                if (SetProperty(ref curvinessLow, value))
                {
                    Apply();
                }
            }
        }

        private bool curvinessMedium = true;

        public bool CurvinessMedium
        {
            get
            {
                return curvinessMedium;
            }
            set
            {
                if (SetProperty(ref curvinessMedium, value))
                {
                    Apply();
                }
            }
        }

        private bool curvinessHigh = true;

        public bool CurvinessHigh
        {
            get
            {
                return curvinessHigh;
            }
            set
            {
                if (SetProperty(ref curvinessHigh, value))
                {
                    Apply();
                }
            }
        }

        private bool typePass = true;

        public bool TypePass
        {
            get
            {
                return typePass;
            }
            set
            {
                if (SetProperty(ref typePass, value))
                {
                    Apply();
                }
            }
        }

        private bool typeWatershed = true;

        public bool TypeWatershed
        {
            get
            {
                return typeWatershed;
            }
            set
            {
                if (SetProperty(ref typeWatershed, value))
                {
                    Apply();
                }
            }
        }

        private bool typeCrux = true;

        public bool TypeCrux
        {
            get
            {
                return typeCrux;
            }
            set
            {
                if (SetProperty(ref typeCrux, value))
                {
                    Apply();
                }
            }
        }

        /// <summary>
        /// Only an option turning on calls Apply, and clearing one calls nothing by itself. When
        /// one option is cleared and another set, the one newly set gives the single Apply.
        /// </summary>
        private bool winterAll = true;

        public bool WinterAll
        {
            get
            {
                return winterAll;
            }
            set
            {
                if (SetProperty(ref winterAll, value) && value)
                {
                    Apply();
                }
            }
        }

        /// <summary>
        /// WinterOpen and WinterClosed start false while WinterAll starts true.
        /// </summary>
        private bool winterOpen;

        public bool WinterOpen
        {
            get
            {
                return winterOpen;
            }
            set
            {
                if (SetProperty(ref winterOpen, value) && value)
                {
                    Apply();
                }
            }
        }

        private bool winterClosed;

        public bool WinterClosed
        {
            get
            {
                return winterClosed;
            }
            set
            {
                if (SetProperty(ref winterClosed, value) && value)
                {
                    Apply();
                }
            }
        }

        private int elevMin;

        public int ElevMin
        {
            get
            {
                return elevMin;
            }
            set
            {
                if (SetProperty(ref elevMin, value))
                {
                    // Moving min past max pulls max up with it: min 3200 against max 3000 sets max
                    // to 3200 as well. The nested ElevMax setter then finds no conflict and only
                    // schedules the same debounced Apply.
                    if (elevMin > ElevMax)
                    {
                        ElevMax = elevMin;
                    }
                    // The Display strings are derived from the fields, so the setters raise their
                    // change notices by hand.
                    OnPropertyChanged(nameof(ElevMinDisplay));
                    // Sliders send many changes in a row. ApplyDeferred restarts a 250 ms timer
                    // each time, so filtering runs once after the movement stops.
                    ApplyDeferred();
                }
            }
        }

        /// <summary>
        /// The slider range starts at 0 to 3000, since elevMin defaults to 0.
        /// </summary>
        private int elevMax = 3000;

        public int ElevMax
        {
            get
            {
                return elevMax;
            }
            set
            {
                if (SetProperty(ref elevMax, value))
                {
                    // The mirror rule lowers min to match when max drops below it, so ElevMin
                    // never exceeds ElevMax after either setter.
                    if (elevMax < ElevMin)
                    {
                        ElevMin = elevMax;
                    }
                    OnPropertyChanged(nameof(ElevMaxDisplay));
                    ApplyDeferred();
                }
            }
        }

        private int gradMin;

        public int GradMin
        {
            get
            {
                return gradMin;
            }
            set
            {
                if (SetProperty(ref gradMin, value))
                {
                    // GradMin has no upper partner to clamp against, and it uses the same
                    // debounced path.
                    OnPropertyChanged(nameof(GradMinDisplay));
                    ApplyDeferred();
                }
            }
        }

        public string ElevMinDisplay => ElevMin.ToString(CultureInfo.CurrentCulture) + " m";

        public string ElevMaxDisplay => ElevMax.ToString(CultureInfo.CurrentCulture) + " m";

        public string GradMinDisplay => GradMin.ToString(CultureInfo.CurrentCulture) + " %";

        private int visibleCount;

        public int VisibleCount
        {
            get
            {
                return visibleCount;
            }
            set
            {
                if (SetProperty(ref visibleCount, value))
                {
                    OnPropertyChanged(nameof(StatsDisplay));
                }
            }
        }

        /// <summary>
        /// Resources.Pass_StatsFormat gets VisibleCount as argument 0 and TotalCount as argument 1.
        /// </summary>
        public string StatsDisplay => string.Format(CultureInfo.CurrentCulture, Resources.Pass_StatsFormat, VisibleCount, TotalCount);

        /// <summary>
        /// The eight Is...Expanded properties have no fields of their own; each one reads and
        /// writes one bit of expandedSections.
        /// </summary>
        public bool IsElevationExpanded
        {
            get
            {
                return IsSectionExpanded(SectionElevation);
            }
            set
            {
                SetSectionExpanded(SectionElevation, value);
            }
        }

        public bool IsGradientExpanded
        {
            get
            {
                return IsSectionExpanded(SectionGradient);
            }
            set
            {
                SetSectionExpanded(SectionGradient, value);
            }
        }

        public bool IsSurfaceExpanded
        {
            get
            {
                return IsSectionExpanded(SectionSurface);
            }
            set
            {
                SetSectionExpanded(SectionSurface, value);
            }
        }

        public bool IsTrafficExpanded
        {
            get
            {
                return IsSectionExpanded(SectionTraffic);
            }
            set
            {
                SetSectionExpanded(SectionTraffic, value);
            }
        }

        public bool IsCurvinessExpanded
        {
            get
            {
                return IsSectionExpanded(SectionCurviness);
            }
            set
            {
                SetSectionExpanded(SectionCurviness, value);
            }
        }

        public bool IsTypeExpanded
        {
            get
            {
                return IsSectionExpanded(SectionType);
            }
            set
            {
                SetSectionExpanded(SectionType, value);
            }
        }

        public bool IsWinterExpanded
        {
            get
            {
                return IsSectionExpanded(SectionWinter);
            }
            set
            {
                SetSectionExpanded(SectionWinter, value);
            }
        }

        public bool IsCountriesExpanded
        {
            get
            {
                return IsSectionExpanded(SectionCountries);
            }
            set
            {
                SetSectionExpanded(SectionCountries, value);
            }
        }

        private bool IsSectionExpanded(int bit)
        {
            // A nonzero AND means the bit is set. With expandedSections at 5, Surface (4) reads
            // true and Gradient (2) reads false.
            return (expandedSections & bit) != 0;
        }

        private void SetSectionExpanded(int bit, bool value)
        {
            // OR sets the bit, and AND with the complement clears it. Collapsing Surface from 5
            // gives 5 & ~4 = 1, which leaves only Elevation.
            int newValue = value ? (expandedSections | bit) : (expandedSections & ~bit);
            // Returning when nothing changed avoids a save and eight notifications when a binding
            // writes back the current state.
            if (newValue == expandedSections)
            {
                return;
            }

            expandedSections = newValue;
            // Each real change is saved at once, and this is what the constructor reads back
            // through LoadExpandedSections.
            PassFilterSettings.SaveExpandedSections(expandedSections);
            // All eight properties share one backing integer, so every one is raised rather than
            // working out which bit moved.
            OnPropertyChanged(nameof(IsElevationExpanded));
            OnPropertyChanged(nameof(IsGradientExpanded));
            OnPropertyChanged(nameof(IsSurfaceExpanded));
            OnPropertyChanged(nameof(IsTrafficExpanded));
            OnPropertyChanged(nameof(IsCurvinessExpanded));
            OnPropertyChanged(nameof(IsTypeExpanded));
            OnPropertyChanged(nameof(IsWinterExpanded));
            OnPropertyChanged(nameof(IsCountriesExpanded));
        }

        private ICommand resetCommand;

        public ICommand ResetCommand => resetCommand ?? (resetCommand=new CommandHandler(() => ExecuteResetCommand(), () => true));

        /// <summary>
        /// Reset writes a fresh default PassFilter into the properties and checks every country
        /// while suspended. It then runs one Apply, so listeners see one change instead of one per
        /// property.
        /// </summary>
        private void ExecuteResetCommand()
        {
            suspend = true;
            ApplyFilterToProperties(new PassFilter());
            foreach (PassCountryFilterItemViewModel item in Countries)
            {
                item.SetCheckedSilently(true);
            }

            suspend = false;
            Apply();
        }

        private ICommand selectAllCountriesCommand;

        public ICommand SelectAllCountriesCommand => selectAllCountriesCommand ?? (selectAllCountriesCommand=new CommandHandler(() => SetAllCountries(true), () => true));

        private ICommand selectNoCountriesCommand;

        public ICommand SelectNoCountriesCommand => selectNoCountriesCommand ?? (selectNoCountriesCommand=new CommandHandler(() => SetAllCountries(false), () => true));

        /// <summary>
        /// Bulk check and uncheck follow the same pattern: silent updates under suspend, then one
        /// Apply. Apply still runs when the list is empty.
        /// </summary>
        private void SetAllCountries(bool value)
        {
            suspend = true;
            foreach (PassCountryFilterItemViewModel item in Countries)
            {
                item.SetCheckedSilently(value);
            }

            suspend = false;
            Apply();
        }

        private ICommand closeCommand;

        public ICommand CloseCommand => closeCommand ?? (closeCommand=new CommandHandler(() => ExecuteCloseCommand(), () => true));

        private void ExecuteCloseCommand()
        {
            // View comes from the base class, and with no view attached the command does nothing.
            if (View != null)
            {
                View.Close();
            }
        }

        public PassesManageViewModel(IReadOnlyDictionary<string, PassCountry> countries, PassFilter initial)
        {
            // The whole constructor runs with suspend set, so setters reached while copying the
            // initial filter trigger no Apply and no callback.
            suspend = true;

            Countries = new ObservableCollection<PassCountryFilterItemViewModel>();
            // A null initial filter is replaced by a new default PassFilter.
            PassFilter source = initial ?? new PassFilter();
            if (countries != null)
            {
                // Countries are listed in order of display name, using the current culture's
                // string ordering.
                IOrderedEnumerable<PassCountry> ordered = countries.Values.OrderBy(c => c.Name, StringComparer.CurrentCulture);
                foreach (PassCountry country in ordered)
                {
                    // A null country set means no restriction, so every country starts checked;
                    // otherwise only the codes in the set start checked.
                    bool isChecked = source.Countries == null || source.Countries.Contains(country.Code);
                    // Each item gets a callback that calls Apply, and that Apply returns early
                    // while suspend is set.
                    Countries.Add(new PassCountryFilterItemViewModel(country.Code, country.Name, country.Color, country.Count, isChecked, () => Apply()));
                }
            }

            ApplyFilterToProperties(source);
            // Section expansion is restored from saved settings, not from the filter.
            expandedSections = PassFilterSettings.LoadExpandedSections();

            suspend = false;
        }

        public PassFilter BuildFilter()
        {
            // Each checked box adds its code to a case-insensitive set, and an unchecked box
            // leaves its code out. Winter takes Open if that is checked, else Closed, else All, so
            // Open wins if both were somehow true.
            PassFilter result = new PassFilter
            {
                Surfaces = new HashSet<string>(StringComparer.OrdinalIgnoreCase),
                Traffic = new HashSet<string>(StringComparer.OrdinalIgnoreCase),
                Curviness = new HashSet<string>(StringComparer.OrdinalIgnoreCase),
                Types = new HashSet<string>(StringComparer.OrdinalIgnoreCase),
                ElevMin = ElevMin,
                ElevMax = ElevMax,
                GradMin = GradMin,
                Winter = WinterOpen ? WinterFilter.Open : (WinterClosed ? WinterFilter.Closed : WinterFilter.All)
            };

            if (SurfaceAsphalt) result.Surfaces.Add("asphalt");
            if (SurfaceGravel) result.Surfaces.Add("gravel");
            if (SurfaceUnpaved) result.Surfaces.Add("unpaved");

            if (TrafficOffRoad) result.Traffic.Add("off_road");
            if (TrafficVeryLow) result.Traffic.Add("very_low");
            if (TrafficLow) result.Traffic.Add("low");
            if (TrafficMedium) result.Traffic.Add("medium");
            if (TrafficHigh) result.Traffic.Add("high");
            if (TrafficVeryHigh) result.Traffic.Add("very_high");

            if (CurvinessLow) result.Curviness.Add("low");
            if (CurvinessMedium) result.Curviness.Add("medium");
            if (CurvinessHigh) result.Curviness.Add("high");

            if (TypePass) result.Types.Add("Pass");
            if (TypeWatershed) result.Types.Add("Wasserscheide");
            if (TypeCrux) result.Types.Add("Knackpunkt");

            // An empty country list and a fully checked one both become null, which the
            // constructor reads back as every country checked. Only a partial selection gives an
            // explicit set: 2 of 5 checked gives a set of those 2 codes, and none checked gives an
            // empty set.
            if (Countries.Count == 0)
            {
                result.Countries = null;
            }
            else if (Countries.All(c => c.IsChecked))
            {
                result.Countries = null;
            }
            else
            {
                result.Countries = new HashSet<string>(Countries.Where(c => c.IsChecked).Select(c => c.Code), StringComparer.OrdinalIgnoreCase);
            }

            return result;
        }

        public void RefreshStatistics()
        {
            // Recomputes the count for the current filter without calling FilterChanged, and it
            // does not check suspend.
            Func<PassFilter, int> provider = VisibleCountProvider;
            VisibleCount = provider == null ? 0 : provider(BuildFilter());
            // Raised again in case VisibleCount stayed the same, since StatsDisplay also depends
            // on TotalCount.
            OnPropertyChanged(nameof(StatsDisplay));
        }

        private void ApplyDeferred()
        {
            // Changes made while suspended are dropped, not queued; a bulk update that set suspend
            // either runs its own Apply or runs none.
            if (suspend)
            {
                return;
            }

            if (applyTimer == null)
            {
                // A DispatcherTimer ticks on the dispatcher of the thread that created it, so the
                // deferred Apply runs on that thread.
                applyTimer = new DispatcherTimer();
                applyTimer.Interval = TimeSpan.FromMilliseconds(250);
                applyTimer.Tick += (s, e) => Apply();
            }

            // Stop then Start restarts the interval, so each new change pushes the tick back:
            // changes at 0, 100 and 200 ms lead to one Apply at about 450 ms.
            applyTimer.Stop();
            applyTimer.Start();
        }

        private void Apply()
        {
            // Stopping first cancels any pending deferred run, so an immediate Apply is not
            // repeated 250 ms later. This happens even while suspended.
            if (applyTimer != null)
            {
                applyTimer.Stop();
            }

            if (suspend)
            {
                return;
            }

            PassFilter filter = BuildFilter();
            // The local copy makes the null check and the call use the same delegate.
            Action<PassFilter> changed = FilterChanged;
            if (changed != null)
            {
                changed(filter);
            }

            Func<PassFilter, int> provider = VisibleCountProvider;
            // The same filter instance that went to FilterChanged is counted, so the listener and
            // the statistics agree.
            VisibleCount = provider == null ? 0 : provider(filter);
            OnPropertyChanged(nameof(StatsDisplay));
        }

        private void ApplyFilterToProperties(PassFilter source)
        {
            // The earlier suspend value is saved and restored. When the constructor or Reset calls
            // this, suspend stays on until that caller clears it.
            bool wasSuspended = suspend;
            suspend = true;

            SurfaceAsphalt = source.Surfaces.Contains("asphalt");
            SurfaceGravel = source.Surfaces.Contains("gravel");
            SurfaceUnpaved = source.Surfaces.Contains("unpaved");

            TrafficOffRoad = source.Traffic.Contains("off_road");
            TrafficVeryLow = source.Traffic.Contains("very_low");
            TrafficLow = source.Traffic.Contains("low");
            TrafficMedium = source.Traffic.Contains("medium");
            TrafficHigh = source.Traffic.Contains("high");
            TrafficVeryHigh = source.Traffic.Contains("very_high");

            CurvinessLow = source.Curviness.Contains("low");
            CurvinessMedium = source.Curviness.Contains("medium");
            CurvinessHigh = source.Curviness.Contains("high");

            TypePass = source.Types.Contains("Pass");
            TypeWatershed = source.Types.Contains("Wasserscheide");
            TypeCrux = source.Types.Contains("Knackpunkt");

            // Exactly one winter flag ends up true, and with suspend on, its setter's Apply
            // returns at once.
            WinterAll = source.Winter == WinterFilter.All;
            WinterOpen = source.Winter == WinterFilter.Open;
            WinterClosed = source.Winter == WinterFilter.Closed;

            // ElevMin is set before ElevMax, and each setter clamps the other. Loading 3500..4000
            // over 0..3000 first lifts max to 3500 along with min, then moves max to 4000, which
            // ends at the requested range.
            ElevMin = source.ElevMin;
            ElevMax = source.ElevMax;
            GradMin = source.GradMin;

            suspend = wasSuspended;
        }
    }
}
