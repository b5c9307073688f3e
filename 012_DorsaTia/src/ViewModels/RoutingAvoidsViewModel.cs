/*
 * Keeps a catalogue of route-avoid options for several routing providers and shows only those that
 * match the selected RoutingType and the profile's travel mode. Items builds the full list once on
 * first read and keeps it in a field. Each later read returns a freshly filtered list, so any
 * check or uncheck made through Items lands on the shared item objects. Checked state leaves as a
 * comma-separated value string through GetValues and is restored through SetValues. It also drives
 * a set of IsEnabled… flags, whose change notifications RefreshIconBar raises whenever an item
 * changes or the routing type switches.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Models;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// The constructor dereferences the routing profile directly, so a non-null profile must be
    /// supplied. It subscribes to the whole catalogue and then runs provider validation once.
    /// </summary>
    public class RoutingAvoidsViewModel : ViewModelBase
    {
        #region Constants

        // Avoid values
        public const string Avoid_Highways = "highways";
        /// <summary>
        /// These strings become each item's Value. GetValues writes them out, and SetValues and the
        /// IsEnabled… properties match them with exact, case-sensitive equality.
        /// </summary>
        public const string Avoid_MinimizeHighways = "minimizeHighways";
        public const string Avoid_Tolls = "tolls";
        public const string Avoid_MinimizeTolls = "minimizeTolls";
        public const string Avoid_Ferry = "ferry";
        public const string Avoid_BorderCrossing = "borderCrossing";
        public const string Avoid_MinimizeUTurn = "minimizeUTurn";
        public const string Avoid_MinimizeDrivingSideTurn = "minimizeDrivingSideTurn";
        public const string Avoid_MinimizeAgainstDrivingSideTurn = "minimizeAgainstDrivingSideTurn";

        public const string Avoid_HERE_Highway = "highway";
        public const string Avoid_HERE_TollRoad = "tollroad";
        public const string Avoid_HERE_Tunnel = "tunnel";
        /// <summary>
        /// This has the same text as Avoid_Ferry, so IsEnabledFerry and IsEnabledFerryHERE test the
        /// same visible items and report the same result.
        /// </summary>
        public const string Avoid_HERE_Ferry = "ferry";

        public const string Avoid_Azure_Motorways = "motorways";
        public const string Avoid_Azure_TollRoads = "tollRoads";
        public const string Avoid_Azure_Ferries = "ferries";
        public const string Avoid_Azure_UnpavedRoads = "unpavedRoads";
        public const string Avoid_Azure_BorderCrossings = "borderCrossings";
        public const string Avoid_Azure_Carpools = "carpools";
        public const string Avoid_Azure_AlreadyUsedRoads = "alreadyUsedRoads";

        #endregion

        #region Fields

        /// <summary>
        /// Master list holding every provider's avoid items, built once by the Items getter.
        /// Outside code only ever receives filtered copies of it.
        /// </summary>
        private List<RoutingAvoidViewModel> items;

        private bool isEnabled;
        private RoutingTypeEnum routingType;

        private ICommand selectAllAvoidsCommand;
        private ICommand clearAllAvoidsCommand;

        #endregion

        #region Properties

        /// <summary>
        /// Becomes true at the end of the first Items build. Until then, Validate(RoutingTypeEnum,
        /// TravelModeEnum) only resets IsEnabled and skips its provider and per-item steps.
        /// </summary>
        private bool IsInitialized { get; set; }

        public RoutingProfileViewModel RoutingProfile { get; }

        /// <summary>
        /// Falls back to Car when no profile is attached. Together with RoutingType, this mode
        /// decides which items Items returns.
        /// </summary>
        public TravelModeEnum CurrentTravelMode => RoutingProfile?.RoutingTravelMode ?? TravelModeEnum.Car;

        public List<RoutingAvoidViewModel> Items
        {
            get
            {
                // The catalogue is built only on first access. Later reads reuse the same item
                // objects, so a checked state survives a switch of provider or mode and shows
                // again when the item becomes visible.
                if (this.items == null)
                {
                    // Each entry gives its provider, the travel modes it applies to, the value
                    // sent out, the display text and an icon file. The same value text can appear
                    // under several providers, such as highways for Bing, BingTruck, Google,
                    // GraphHopper and Valhalla. Those are separate objects, each with its own
                    // checked state.
                    this.items = new List<RoutingAvoidViewModel>();

                    // Bing
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.Bing, new List<TravelModeEnum>() { TravelModeEnum.Car }, Avoid_Highways, Properties.Resources.AvoidItems_AvoidHighways, "RoutingAvoid-Highways.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.Bing, new List<TravelModeEnum>() { TravelModeEnum.Car }, Avoid_MinimizeHighways, Properties.Resources.AvoidItems_MinimizeHighways, "RoutingAvoid-MinimizeHighways.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.Bing, new List<TravelModeEnum>() { TravelModeEnum.Car }, Avoid_Tolls, Properties.Resources.AvoidItems_AvoidTolls, "RoutingAvoid-Tolls.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.Bing, new List<TravelModeEnum>() { TravelModeEnum.Car }, Avoid_MinimizeTolls, Properties.Resources.AvoidItems_MinimizedTolls, "RoutingAvoid-MinimizeTolls.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.Bing, new List<TravelModeEnum>() { TravelModeEnum.Car }, Avoid_Ferry, Properties.Resources.AvoidItems_AvoidFerries, "RoutingAvoid-Ferry.png"));

                    // BingTruck entries apply only to the Truck mode, so RoutingType BingTruck
                    // with any other mode makes Items come back empty.
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.BingTruck, new List<TravelModeEnum>() { TravelModeEnum.Truck }, Avoid_Highways, Properties.Resources.AvoidItems_AvoidHighways, "RoutingAvoid-Highways.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.BingTruck, new List<TravelModeEnum>() { TravelModeEnum.Truck }, Avoid_MinimizeHighways, Properties.Resources.AvoidItems_MinimizeHighways, "RoutingAvoid-MinimizeHighways.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.BingTruck, new List<TravelModeEnum>() { TravelModeEnum.Truck }, Avoid_Tolls, Properties.Resources.AvoidItems_AvoidTolls, "RoutingAvoid-Tolls.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.BingTruck, new List<TravelModeEnum>() { TravelModeEnum.Truck }, Avoid_MinimizeTolls, Properties.Resources.AvoidItems_MinimizedTolls, "RoutingAvoid-MinimizeTolls.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.BingTruck, new List<TravelModeEnum>() { TravelModeEnum.Truck }, Avoid_Ferry, Properties.Resources.AvoidItems_AvoidFerries, "RoutingAvoid-Ferry.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.BingTruck, new List<TravelModeEnum>() { TravelModeEnum.Truck }, Avoid_BorderCrossing, Properties.Resources.AvoidItems_AvoidBorderCrossings, "RoutingAvoid-BorderCrossing.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.BingTruck, new List<TravelModeEnum>() { TravelModeEnum.Truck }, Avoid_MinimizeUTurn, Properties.Resources.AvoidItems_MinimizeUTurns, "RoutingAvoid-Highways.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.BingTruck, new List<TravelModeEnum>() { TravelModeEnum.Truck }, Avoid_MinimizeDrivingSideTurn, Properties.Resources.AvoidItems_MinimizeTurnsToTheDriverSSide, "RoutingAvoid-MinimizeDrivingSideTurn.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.BingTruck, new List<TravelModeEnum>() { TravelModeEnum.Truck }, Avoid_MinimizeAgainstDrivingSideTurn, Properties.Resources.AvoidItems_MinimizeTurnsAgainstTheDriverSSide, "RoutingAvoid-MinimizeAgainstDrivingSideTurn.png"));

                    // Azure
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.Azure, new List<TravelModeEnum>() { TravelModeEnum.Car, TravelModeEnum.Truck, TravelModeEnum.Van, TravelModeEnum.Bus, TravelModeEnum.Motorcycle }, Avoid_Azure_Motorways, Properties.Resources.AvoidItems_AvoidHighways, "RoutingAvoid-Highways.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.Azure, new List<TravelModeEnum>() { TravelModeEnum.Car, TravelModeEnum.Truck, TravelModeEnum.Van, TravelModeEnum.Bus, TravelModeEnum.Motorcycle }, Avoid_Azure_TollRoads, Properties.Resources.AvoidItems_AvoidTolls, "RoutingAvoid-Tolls.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.Azure, new List<TravelModeEnum>() { TravelModeEnum.Car, TravelModeEnum.Truck, TravelModeEnum.Van, TravelModeEnum.Bus, TravelModeEnum.Motorcycle }, Avoid_Azure_Ferries, Properties.Resources.AvoidItems_AvoidFerries, "RoutingAvoid-Ferry.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.Azure, new List<TravelModeEnum>() { TravelModeEnum.Car, TravelModeEnum.Truck, TravelModeEnum.Van, TravelModeEnum.Bus, TravelModeEnum.Motorcycle }, Avoid_Azure_BorderCrossings, Properties.Resources.AvoidItems_AvoidBorderCrossings, "RoutingAvoid-BorderCrossing.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.Azure, new List<TravelModeEnum>() { TravelModeEnum.Car, TravelModeEnum.Truck, TravelModeEnum.Van, TravelModeEnum.Bus, TravelModeEnum.Motorcycle }, Avoid_Azure_Carpools, Properties.Resources.AvoidItems_AvoidCarpools, "RoutingAvoid-Carpool.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.Azure, new List<TravelModeEnum>() { TravelModeEnum.Car, TravelModeEnum.Truck, TravelModeEnum.Van, TravelModeEnum.Bus, TravelModeEnum.Motorcycle }, Avoid_Azure_UnpavedRoads, Properties.Resources.AvoidItems_AvoidUnpavedRoads, "RoutingAvoid-UnpavedRoad.png"));
                    // Only the Motorcycle mode sees this entry, so Azure with Car yields six items
                    // and Azure with Motorcycle yields seven.
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.Azure, new List<TravelModeEnum>() { TravelModeEnum.Motorcycle }, Avoid_Azure_AlreadyUsedRoads, Properties.Resources.AvoidItems_AvoidAlreadyUsedRoads, "RoutingAvoid-AlreadyUsedRoad.png"));

                    // HERE
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.Here, new List<TravelModeEnum>() { TravelModeEnum.Car, TravelModeEnum.Truck, TravelModeEnum.SmallTruck }, Avoid_HERE_Highway, Properties.Resources.AvoidItems_AvoidHighways, "RoutingAvoid-Highways.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.Here, new List<TravelModeEnum>() { TravelModeEnum.Car, TravelModeEnum.Truck, TravelModeEnum.SmallTruck }, Avoid_HERE_TollRoad, Properties.Resources.AvoidItems_AvoidTolls, "RoutingAvoid-Tolls.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.Here, new List<TravelModeEnum>() { TravelModeEnum.Car, TravelModeEnum.Truck, TravelModeEnum.SmallTruck }, Avoid_HERE_Ferry, Properties.Resources.AvoidItems_AvoidFerries, "RoutingAvoid-Ferry.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.Here, new List<TravelModeEnum>() { TravelModeEnum.Car, TravelModeEnum.Truck, TravelModeEnum.SmallTruck }, Avoid_HERE_Tunnel, Properties.Resources.AvoidItems_AvoidTunnels, "RoutingAvoid-Tunnel.png"));

                    // Google
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.Google, new List<TravelModeEnum>() { TravelModeEnum.Car }, Avoid_Highways, Properties.Resources.AvoidItems_AvoidHighways, "RoutingAvoid-Highways.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.Google, new List<TravelModeEnum>() { TravelModeEnum.Car }, Avoid_Tolls, Properties.Resources.AvoidItems_AvoidTolls, "RoutingAvoid-Tolls.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.Google, new List<TravelModeEnum>() { TravelModeEnum.Car }, Avoid_Ferry, Properties.Resources.AvoidItems_AvoidFerries, "RoutingAvoid-Ferry.png"));

                    // GraphHopper
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.GraphHopper, new List<TravelModeEnum>() { TravelModeEnum.Car }, Avoid_Highways, Properties.Resources.AvoidItems_AvoidHighways, "RoutingAvoid-Highways.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.GraphHopper, new List<TravelModeEnum>() { TravelModeEnum.Car }, Avoid_Tolls, Properties.Resources.AvoidItems_AvoidTolls, "RoutingAvoid-Tolls.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.GraphHopper, new List<TravelModeEnum>() { TravelModeEnum.Car }, Avoid_Ferry, Properties.Resources.AvoidItems_AvoidFerries, "RoutingAvoid-Ferry.png"));

                    // Valhalla
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.Valhalla, new List<TravelModeEnum>() { TravelModeEnum.Motorcycle, TravelModeEnum.Car }, Avoid_Highways, Properties.Resources.AvoidItems_AvoidHighways, "RoutingAvoid-Highways.png"));
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.Valhalla, new List<TravelModeEnum>() { TravelModeEnum.Motorcycle, TravelModeEnum.Car }, Avoid_Tolls, Properties.Resources.AvoidItems_AvoidTolls, "RoutingAvoid-Tolls.png"));
                    // Ferry is the only Valhalla entry that also covers Bicycle and Pedestrian, so
                    // Valhalla with Bicycle shows just this one item.
                    this.items.Add(new RoutingAvoidViewModel(this, RoutingTypeEnum.Valhalla, new List<TravelModeEnum>() { TravelModeEnum.Motorcycle, TravelModeEnum.Car, TravelModeEnum.Bicycle, TravelModeEnum.Pedestrian }, Avoid_Ferry, Properties.Resources.AvoidItems_AvoidFerries, "RoutingAvoid-Ferry.png"));

                    this.IsInitialized = true;
                }
                // Filters on the current RoutingType and CurrentTravelMode and builds a new list
                // on every read, so a caller that stores the result holds a snapshot. An item with
                // a null or empty mode list would pass for every mode. Example: Bing with Car
                // gives the five Bing entries, while Bing with Truck gives none.
                return (from i in this.items where i.RoutingType == RoutingType && (i.SupportedTravelModes.IsNullOrEmpty() || i.SupportedTravelModes.Contains(CurrentTravelMode)) select i).ToList();
            }
        }

        /// <summary>
        /// Raises notifications for Items, every icon-bar flag, HasValues and CurrentTravelMode.
        /// This lets bindings re-read them after the profile's mode or other outside state has
        /// changed.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged("Items");
            RefreshIconBar();
            OnPropertyChanged("CurrentTravelMode");
        }

        /// <summary>
        /// Sets IsEnabled from the provider and mode passed in, then copies it onto each item in
        /// Items. The per-item step filters on this object's own RoutingType and CurrentTravelMode,
        /// not on the arguments, so items hidden by that filter keep their earlier IsEnabled.
        /// Example: Azure with Bicycle sets IsEnabled to false.
        /// </summary>
        public void Validate(RoutingTypeEnum routingType, TravelModeEnum routingTravelMode)
        {
            // Starts enabled, so providers without a branch below (Bing, BingTruck, Valhalla) stay
            // enabled for every mode. Calls made before initialization also leave avoids
            // available.
            this.IsEnabled = true;

            // Only do this if the view have been initialized
            if (IsInitialized)
            {
                // Does each provider support avoid?
                if (routingType == RoutingTypeEnum.Azure)
                {
                    //  Does Azure support avoids for the routingTravelMode?
                    if (routingTravelMode == TravelModeEnum.Car ||
                        routingTravelMode == TravelModeEnum.Truck ||
                        routingTravelMode == TravelModeEnum.Van ||
                        routingTravelMode == TravelModeEnum.Bus ||
                        routingTravelMode == TravelModeEnum.Motorcycle)
                    {
                        this.IsEnabled = true;
                    }
                    else
                    {
                        this.IsEnabled = false;
                    }
                }
                else if (routingType == RoutingTypeEnum.Google)
                {
                    //  Does Google support avoids for the routingTravelMode?
                    if (routingTravelMode == TravelModeEnum.Car)
                    {
                        this.IsEnabled = true;
                    }
                    else
                    {
                        this.IsEnabled = false;
                    }
                }
                else if (routingType == RoutingTypeEnum.Here)
                {
                    //  Does HERE support avoids for the routingTravelMode?
                    if (routingTravelMode == TravelModeEnum.Car ||
                        routingTravelMode == TravelModeEnum.SmallTruck ||
                        routingTravelMode == TravelModeEnum.Truck)
                    {
                        this.IsEnabled = true;
                    }
                    else
                    {
                        this.IsEnabled = false;
                    }
                }
                else if (routingType == RoutingTypeEnum.GraphHopper)
                {
                    //  Does GraphHopper support avoids for the routingTravelMode?
                    if (routingTravelMode == TravelModeEnum.Car)
                    {
                        this.IsEnabled = true;
                    }
                    else
                    {
                        this.IsEnabled = false;
                    }
                }

                // Set availability
                this.Items.ToList().ForEach(delegate (RoutingAvoidViewModel a)
                {
                    a.IsEnabled = this.IsEnabled;
                });
            }
        }

        /// <summary>
        /// Keeps exclusive pairs apart by unchecking an item's partner when the item is checked.
        /// The pairs are highways and minimizeHighways, tolls and minimizeTolls, and the two
        /// driving-side turn options. The partner is looked up by value in the visible Items, so a
        /// pair is only enforced within the current provider and mode. Nothing happens when the
        /// item is being unchecked. Example: with Bing and Car, checking minimizeHighways clears a
        /// checked highways item.
        /// </summary>
        public void Validate(RoutingAvoidViewModel routingAvoidViewModel)
        {
            if (routingAvoidViewModel.Value == Avoid_Highways && routingAvoidViewModel.IsChecked)
            {
                // Google, GraphHopper and Valhalla list highways with no minimize option. The Any
                // check lets their highways item be checked when there is no partner to clear.
                if (this.Items.Any(i => i.Value == Avoid_MinimizeHighways))
                {
                    this.Items.First(i => i.Value == Avoid_MinimizeHighways).IsChecked = false;
                }
            }
            if (routingAvoidViewModel.Value == Avoid_MinimizeHighways && routingAvoidViewModel.IsChecked)
            {
                if (this.Items.Any(i => i.Value == Avoid_Highways))
                {
                    this.Items.First(i => i.Value == Avoid_Highways).IsChecked = false;
                }
            }
            if (routingAvoidViewModel.Value == Avoid_Tolls && routingAvoidViewModel.IsChecked)
            {
                if (this.Items.Any(i => i.Value == Avoid_MinimizeTolls))
                {
                    this.Items.First(i => i.Value == Avoid_MinimizeTolls).IsChecked = false;
                }
            }
            if (routingAvoidViewModel.Value == Avoid_MinimizeTolls && routingAvoidViewModel.IsChecked)
            {
                this.Items.First(i => i.Value == Avoid_Tolls).IsChecked = false;
            }
            if (routingAvoidViewModel.Value == Avoid_MinimizeDrivingSideTurn && routingAvoidViewModel.IsChecked)
            {
                if (this.Items.Any(i => i.Value == Avoid_MinimizeAgainstDrivingSideTurn))
                {
                    this.Items.First(i => i.Value == Avoid_MinimizeAgainstDrivingSideTurn).IsChecked = false;
                }
            }
            if (routingAvoidViewModel.Value == Avoid_MinimizeAgainstDrivingSideTurn && routingAvoidViewModel.IsChecked)
            {
                if (this.Items.Any(i => i.Value == Avoid_MinimizeDrivingSideTurn))
                {
                    this.Items.First(i => i.Value == Avoid_MinimizeDrivingSideTurn).IsChecked = false;
                }
            }
        }

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Reading Items here builds the catalogue, but the loop walks the master field. As a
        /// result, every item of every provider is subscribed, not only the visible ones.
        /// </summary>
        public RoutingAvoidsViewModel(RoutingProfileViewModel routingProfile)
        {
            this.RoutingProfile = routingProfile;
            if (this.Items != null)
            {
                foreach (var item in items)
                {
                    item.PropertyChanged += Item_PropertyChanged;
                }
            }

            // Runs while RoutingType still holds its default value, because nothing has assigned
            // it yet. That default therefore decides which items receive the first IsEnabled
            // value.
            Validate(this.RoutingType, this.RoutingProfile.RoutingTravelMode);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Any property change on any item, visible or not, raises the icon-bar flags and HasValues
        /// again.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshIconBar();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Raises one notification per IsEnabled… indicator plus HasValues. These are computed
        /// properties with no backing fields, so bindings only see new values after these calls. A
        /// new indicator property needs its name added to this list.
        /// </summary>
        private void RefreshIconBar()
        {
            OnPropertyChanged("IsEnabledHighways");
            OnPropertyChanged("IsEnabledMinimizeHighways");
            OnPropertyChanged("IsEnabledTolls");
            OnPropertyChanged("IsEnabledMinimizeTolls");
            OnPropertyChanged("IsEnabledFerry");
            OnPropertyChanged("IsEnabledBorderCrossing");
            OnPropertyChanged("IsEnabledMinimizeUTurn");
            OnPropertyChanged("IsEnabledMinimizeDrivingSideTurn");
            OnPropertyChanged("IsEnabledMinimizeAgainstDrivingSideTurn");

            OnPropertyChanged("IsEnabledHighwayHERE");
            OnPropertyChanged("IsEnabledTollRoadHERE");
            OnPropertyChanged("IsEnabledFerryHERE");
            OnPropertyChanged("IsEnabledTunnelHERE");

            OnPropertyChanged("IsEnabledMotorwaysAzure");
            OnPropertyChanged("IsEnabledTollRoadsAzure");
            OnPropertyChanged("IsEnabledFerriesAzure");
            OnPropertyChanged("IsEnabledUnpavedRoadsAzure");
            OnPropertyChanged("IsEnabledBorderCrossingsAzure");
            OnPropertyChanged("IsEnabledCarpoolsAzure");
            OnPropertyChanged("IsEnabledAlreadyUsedRoadsAzure");

            OnPropertyChanged("HasValues");
        }


        /// <summary>
        /// True when at least one visible item is checked. Checked items of other providers or
        /// modes do not count.
        /// </summary>
        public bool HasValues => this.Items?.Any(i => i.IsChecked==true) == true;

        #endregion

        #region Properties

        /// <summary>
        /// Overall availability of avoids for the current provider and mode. Validate writes it and
        /// copies it to each visible item.
        /// </summary>
        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set
            {
                SetProperty(ref isEnabled, value, "IsEnabled");
            }
        }

        /// <summary>
        /// Changing the provider changes which items Items returns. The OnPropertyChanged override
        /// below adds the extra notifications this needs.
        /// </summary>
        public RoutingTypeEnum RoutingType
        {
            get { return this.routingType; }
            set
            {
                SetProperty(ref routingType, value, "RoutingType");
            }
        }

        /// <summary>
        /// When a RoutingType notification passes through, Items and the icon-bar flags are raised
        /// first so bindings re-query the list for the new provider. The RoutingType notification
        /// itself follows. None of the names RefreshIconBar raises equals RoutingType, so those
        /// nested calls never re-enter this branch.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == "RoutingType")
            {
                OnPropertyChanged("Items");
                RefreshIconBar();
            }
            base.OnPropertyChanged(propertyName);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Joins the Value of each checked visible item in catalogue order, with commas and no
        /// spaces. It returns null, not an empty string, when nothing is checked, because result
        /// starts as null and nothing is appended. Example: with Bing and Car, checking ferry and
        /// then highways yields highways,ferry, because highways comes first in the list.
        /// </summary>
        public string GetValues()
        {
            string result = null;
            List<RoutingAvoidViewModel> properties = this.Items.Where(i => i.IsChecked==true).ToList();
            foreach (RoutingAvoidViewModel property in properties)
            {
                result += property.Value;
                // IsLast decides whether a comma follows; every value except the one it reports as
                // final gets one.
                if (!properties.IsLast(property))
                {
                    result += ",";
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces the checked state of the visible items from a comma-separated string, the same
        /// format GetValues produces.
        /// </summary>
        public void SetValues(string csvValues)
        {
            // Clears every visible item before the null check, so passing null still unchecks
            // everything. Items of other providers or modes keep their state.
            this.Items.ForEach(delegate (RoutingAvoidViewModel i) { i.IsChecked = false; });
            if (csvValues == null) return;
            // Empty entries are dropped, so tolls,,ferry gives two parts. Parts are not trimmed,
            // so in tolls, ferry the second part keeps its leading space, matches nothing and is
            // skipped.
            var parts = csvValues.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            for (int index = 0; index < parts.Length; index++)
            {
                var part = parts[index];
                // Matching is exact and limited to visible items. Unknown values, or values that
                // belong only to another provider, are ignored without notice.
                var item = this.Items.FirstOrDefault(i => i.Value == part);
                if (item != null)
                {
                    item.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Builds readable text from each checked visible item's DisplayText, separated by a comma
        /// and a space. Like GetValues, it returns null when nothing is checked. The output is for
        /// display only and cannot be fed back to SetValues, which matches on Value.
        /// </summary>
        public string GetDisplayText()
        {
            string result = null;
            List<RoutingAvoidViewModel> properties = this.Items.Where(i => i.IsChecked==true).ToList();
            foreach (RoutingAvoidViewModel property in properties)
            {
                result += property.DisplayText;
                if (!properties.IsLast(property))
                {
                    result += ", ";
                }
            }
            return result;
        }

        /// <summary>
        /// Same test as HasValues: true when any visible item is checked.
        /// </summary>
        public bool HasAvoids => this.Items.Any(i => i.IsChecked==true);

        /// <summary>
        /// Each indicator below is true when a visible item with that value is checked. Because
        /// Items is filtered, an indicator can only be true for the current provider and mode.
        /// Shared values such as highways answer for whichever provider is current.
        /// </summary>
        public bool IsEnabledHighways => this.Items.Any(i => i.Value == Avoid_Highways && i.IsChecked==true);
        public bool IsEnabledMinimizeHighways => this.Items.Any(i => i.Value == Avoid_MinimizeHighways && i.IsChecked==true);
        public bool IsEnabledTolls => this.Items.Any(i => i.Value == Avoid_Tolls && i.IsChecked==true);
        public bool IsEnabledMinimizeTolls => this.Items.Any(i => i.Value == Avoid_MinimizeTolls && i.IsChecked == true);
        public bool IsEnabledFerry => this.Items.Any(i => i.Value == Avoid_Ferry && i.IsChecked==true);
        public bool IsEnabledBorderCrossing => this.Items.Any(i => i.Value == Avoid_BorderCrossing && i.IsChecked==true);
        public bool IsEnabledMinimizeUTurn => this.Items.Any(i => i.Value == Avoid_MinimizeUTurn && i.IsChecked==true);
        public bool IsEnabledMinimizeDrivingSideTurn => this.Items.Any(i => i.Value == Avoid_MinimizeDrivingSideTurn && i.IsChecked==true);
        public bool IsEnabledMinimizeAgainstDrivingSideTurn => this.Items.Any(i => i.Value == Avoid_MinimizeAgainstDrivingSideTurn && i.IsChecked==true);

        /// <summary>
        /// These compare against the HERE constants. The ferry test shares its text with
        /// IsEnabledFerry, so both turn true together.
        /// </summary>
        public bool IsEnabledHighwayHERE => this.Items.Any(i => i.Value == Avoid_HERE_Highway && i.IsChecked==true);
        public bool IsEnabledTollRoadHERE => this.Items.Any(i => i.Value == Avoid_HERE_TollRoad && i.IsChecked==true);
        public bool IsEnabledFerryHERE => this.Items.Any(i => i.Value == Avoid_HERE_Ferry && i.IsChecked==true);
        public bool IsEnabledTunnelHERE => this.Items.Any(i => i.Value == Avoid_HERE_Tunnel && i.IsChecked==true);

        /// <summary>
        /// Azure values differ in text from the shared ones, so these indicators can only be true
        /// while Azure is the current provider.
        /// </summary>
        public bool IsEnabledMotorwaysAzure => this.Items.Any(i => i.Value == Avoid_Azure_Motorways && i.IsChecked==true);
        public bool IsEnabledTollRoadsAzure => this.Items.Any(i => i.Value == Avoid_Azure_TollRoads && i.IsChecked==true);
        public bool IsEnabledFerriesAzure => this.Items.Any(i => i.Value == Avoid_Azure_Ferries && i.IsChecked==true);
        public bool IsEnabledCarpoolsAzure => this.Items.Any(i => i.Value == Avoid_Azure_Carpools && i.IsChecked==true);
        public bool IsEnabledBorderCrossingsAzure => this.Items.Any(i => i.Value == Avoid_Azure_BorderCrossings && i.IsChecked==true);
        public bool IsEnabledUnpavedRoadsAzure => this.Items.Any(i => i.Value == Avoid_Azure_UnpavedRoads && i.IsChecked==true);
        public bool IsEnabledAlreadyUsedRoadsAzure => this.Items.Any(i => i.Value == Avoid_Azure_AlreadyUsedRoads && i.IsChecked==true);

        #endregion

        #region Commands

        /// <summary>
        /// Created on first read and then cached. The can-execute delegate always returns true, so
        /// the command stays available even when IsEnabled is false.
        /// </summary>
        public ICommand SelectAllAvoidsCommand => this.selectAllAvoidsCommand ?? (this.selectAllAvoidsCommand = new CommandHandler(() => ExecuteSelectAllAvoidsCommand(), () => true));

        private void ExecuteSelectAllAvoidsCommand()
        {
            try
            {
                if (this.Items != null)
                {
                    // Items is already limited to the current RoutingType, so the extra Where
                    // keeps the same items. Only visible ones are checked. This method does not
                    // call Validate(RoutingAvoidViewModel) and sets IsChecked true on both members
                    // of each exclusive pair.
                    this.Items.Where(i => i.RoutingType == this.RoutingType).ToList().ForEach(delegate (RoutingAvoidViewModel i) { i.IsChecked = true; });
                }
                // Raised explicitly after the bulk change so the indicators and HasValues reflect
                // the final state, in addition to the per-item handler's calls.
                RefreshIconBar();
            }
            catch (System.Exception ex)
            {
                // Any exception from the bulk update is shown to the user in an error box instead
                // of reaching the command source.
                MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Cached on first read like the select-all command and likewise always executable.
        /// </summary>
        public ICommand ClearAllAvoidsCommand => this.clearAllAvoidsCommand ?? (this.clearAllAvoidsCommand = new CommandHandler(() => ExecuteClearAllAvoidsCommand(), () => true));

        private void ExecuteClearAllAvoidsCommand()
        {
            try
            {
                if (this.Items != null)
                {
                    // Unchecks only the visible items. Selections stored on other providers' items
                    // survive and show again when that provider is chosen.
                    this.Items.Where(i => i.RoutingType == this.RoutingType).ToList().ForEach(delegate (RoutingAvoidViewModel i) { i.IsChecked = false; });
                }
                RefreshIconBar();
            }
            catch (System.Exception ex)
            {
                // Errors are shown the same way as in the select-all command, so a failed clear
                // leaves whatever items were already unchecked.
                MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        #endregion
    }
}
