/*
 * Backs a window that lists tracks and routes kept on the cloud service and acts on them. A static
 * Show pings the service first, and only a successful ping builds the view and this view model.
 * The Tracks and Routes collections are shared by every loader, which clears and refills them. The
 * IsSearchActive flag, kept in application settings, decides whether they hold the results of
 * GetMyTracksAsync and GetMyRoutesAsync or of a search, and which commands may run. Single items
 * and whole lists can be sorted, edited, deleted, made private or public, previewed, or imported
 * into MainViewModel's lists or database, after their GPX file has been downloaded to a local
 * cache. Messenger subscriptions made in the constructor reload a list when GPX items change and
 * are removed when the view closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// View model of the online management window. ViewModelBase supplies View, SetProperty and the
    /// view lifecycle overrides used below. IWindowPersistance provides the name under which
    /// PersistWindowPosition stores the window position at shutdown.
    /// </summary>
    public class OnlineManagementViewModel : ViewModelBase, IWindowPersistance
    {
        /// <summary>
        /// Backing fields of the lazily created Tracks and Routes lists. In this class they are
        /// read only inside those getters, so they are never used while null.
        /// </summary>
        ObservableCollection<OnlineTrackViewModel> tracks;
        ObservableCollection<OnlineRouteViewModel> routes;
        bool isViewEnabled;
        /// <summary>
        /// Free text from the search box. ExecuteRunSearchCommand reads it and treats a leading '#'
        /// as a hashtag search, and RunSearchCore uses it as name, user name or sharing token
        /// depending on the search type.
        /// </summary>
        string searchParameters;
        /// <summary>
        /// When true, a combined search is limited to the area the main map currently shows.
        /// </summary>
        bool isMapBounds;
        /// <summary>
        /// Tri-state filters for the combined search, passed to SearchParameters as they are, null
        /// included. ClearSearch resets both to null.
        /// </summary>
        bool? isRoundTrip;
        bool? isMountainous;
        /// <summary>
        /// Visibility flag and text of the description panel. ExecuteDisplayDescriptionCommand sets
        /// both.
        /// </summary>
        bool isDescriptionVisible;
        string currentDescription;
        /// <summary>
        /// The persistence name is the title of the attached view, so it is null while no view is
        /// attached.
        /// </summary>
        string IWindowPersistance.PersistanceName => this.View?.Title;

        /// <summary>
        /// Entry point of the window, run as async void, so callers cannot await it and every
        /// exception has to be handled inside. The cursor and progress display are reset in the
        /// finally on every path.
        /// </summary>
        public static async void Show()
        {
            try
            {
                // The wait cursor and the progress display cover the service ping, which can take
                // up to the 30 second bound passed to TimeoutAfter.
                Mouse.OverrideCursor = Cursors.Wait;
                // Progress range 0 to 4, starting at 1. The last argument names this caller, and
                // each Close in this method passes the same name.
                ProgressInfoManager.Current.Open(MainViewModel.GetMainWindow(), 0, 4, 1, Resources.Text_ConnectingCloudServices, null, nameof(Show));
                System.Threading.Thread.Sleep(200);
                // An exception from Ping or from the TimeoutAfter wrapper skips the rest of the
                // try and goes to the catch, which shows its message instead of opening the
                // window.
                bool isTDServicesAvailable = await CloudManager.Current.Ping(true).TimeoutAfter(TimeSpan.FromSeconds(30));
                // The progress display is closed before a message box or the window appears. The
                // finally closes it again under the same name.
                ProgressInfoManager.Current.Close(false, nameof(Show));
                Mouse.OverrideCursor = Cursors.Arrow;
                // Only a successful ping creates the window. The view model receives
                // MainViewModel.Current, and the main window becomes the owner. Show is modeless,
                // so this method returns while the window stays open.
                if (isTDServicesAvailable)
                {
                    OnlineManagementView view = new OnlineManagementView();
                    OnlineManagementViewModel viewModel = new OnlineManagementViewModel(MainViewModel.Current);
                    view.Owner = MainViewModel.GetMainWindow();
                    view.DataContext = viewModel;
                    view.Show();
                }
                else
                {
                    // A ping that returns false gets a fixed error text instead of an exception
                    // message.
                    MessageBoxEx.Show(MainViewModel.GetMainWindow(), Resources.Error_ServicesNotAvailable, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                // The cursor is reset here before the modal message box, because the finally only
                // runs after the box is closed.
                Mouse.OverrideCursor = Cursors.Arrow;
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs after success, failure and exceptions alike, so the wait cursor and the
                // progress display never outlive this method.
                Mouse.OverrideCursor = Cursors.Arrow;
                ProgressInfoManager.Current.Close(false, nameof(Show));
            }
        }

        /// <summary>
        /// Invoked by ExecuteCloseCommand to close the window. It must be assigned before that
        /// command runs.
        /// </summary>
        public Action CloseAction { get; set; }

        #region Constructors

        /// <summary>
        /// Main window's view model. Imports, previews, the free-edition check and the map bounds
        /// for a combined search all go through it.
        /// </summary>
        public MainViewModel MainViewModel { get; }
        public OnlineManagementViewModel(MainViewModel mainViewModel)
        {
            this.MainViewModel = mainViewModel;
            // The view starts enabled. In this class only the constructor sets this property.
            this.IsViewEnabled = true;
            // Both subscriptions are removed in OnViewClosed. Until then a shutdown request saves
            // the window position, and a change to GPX items reloads the matching list.
            Messenger.Default.Register<ApplicationShutdownRequestMessage>(this, OnApplicationShutdownRequest);
            Messenger.Default.Register<GpxItemsChangedMessage>(this, OnGpxItemsChanged);
        }

        /// <summary>
        /// Saves the window position under the persistence name, which is the view's title.
        /// </summary>
        void OnApplicationShutdownRequest(ApplicationShutdownRequestMessage message)
        {
            this.PersistWindowPosition();
        }

        /// <summary>
        /// Reloads only the list that matches the changed item type. An unsupported type throws
        /// NotImplementedException, and the catch turns it into a trace entry. GetMyTracks and
        /// GetMyRoutes return early in search mode or the free edition, so in those cases the
        /// message has no visible effect.
        /// </summary>
        void OnGpxItemsChanged(GpxItemsChangedMessage message)
        {
            try
            {
                switch (message.ItemType)
                {
                    case GpxItemType.Track:
                        this.GetMyTracks();
                        break;
                    case GpxItemType.Route:
                        this.GetMyRoutes();
                        break;
                    default:
                        throw new NotImplementedException($"GpxItemType not supported: {message.ItemType}");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.OnGpxItemsChanged failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Runs the first load when a view is attached. Only if the current View is visible, search
        /// mode loads the country and hashtag pick lists, and otherwise the own tracks and routes
        /// are fetched. Errors are traced, and the base call still runs.
        /// </summary>
        public override void OnViewChanged(Window view)
        {
            try
            {
                if (this.View?.IsVisible ?? false)
                {
                    if (this.IsSearchActive)
                    {
                        this.GetSearchMetaData();
                    }
                    else
                    {
                        this.GetMyTracksAndRoutes();
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.OnViewChanged failed: {ex}", "Error");
            }

            // The loaders are async void and return at their first await, so their requests may
            // still be running when the base handling runs.
            base.OnViewChanged(view);
        }

        /// <summary>
        /// Unregisters both message types so a closed window no longer reacts to shutdown requests
        /// or GPX changes, then lets the base class finish closing.
        /// </summary>
        protected override void OnViewClosed(object sender, EventArgs e)
        {
            Messenger.Default.Unregister<ApplicationShutdownRequestMessage>(this);
            Messenger.Default.Unregister<GpxItemsChangedMessage>(this);

            base.OnViewClosed(sender, e);
        }

        /// <summary>
        /// Every change notification for IsSearchActive also reloads the search metadata.
        /// GetSearchMetaData returns at once when search has just been switched off, so only
        /// turning search on fetches data.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(this.IsSearchActive))
            {
                this.GetSearchMetaData();
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Fills the Countries and HashTags pick lists for the combined search. Both are cleared
        /// and rebuilt only when the service returns data, so a null result keeps the previous
        /// lists. A non-empty list starts with a placeholder that lets the user pick no value, then
        /// holds the entries sorted by name. For example, countries Italy and Austria become null,
        /// Austria, Italy. An empty list from the service leaves the collection empty, without the
        /// placeholder.
        /// </summary>
        async void GetSearchMetaData()
        {
            if (this.IsSearchActive == false)
            {
                return;
            }

            try
            {
                var data = await CloudManager.Current.GetSearchMetaData();
                if (data != null)
                {
                    this.Countries.Clear();
                    if (data.Countries?.Any() ?? false)
                    {
                        // The null placeholder lets the user pick no country. Country?.Name then
                        // sends null for the country.
                        this.Countries.Add(null);
                        foreach (var item in data.Countries.OrderBy(c => c.Name))
                        {
                            this.Countries.Add(item);
                        }
                    }

                    this.HashTags.Clear();
                    if (data.HashTags?.Any() ?? false)
                    {
                        // For hashtags the placeholder is an empty string, because the collection
                        // holds strings.
                        this.HashTags.Add(string.Empty);
                        foreach (var item in data.HashTags.OrderBy(t => t))
                        {
                            this.HashTags.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only traced, and no message is shown to the user.
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.RefreshSearchMetaData failed: {ex}", "Error");
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Created on first access and kept for the lifetime of the view model. Every loader clears
        /// and refills this same instance, so bindings to it stay attached.
        /// </summary>
        public ObservableCollection<OnlineTrackViewModel> Tracks
        {
            get
            {
                if (this.tracks == null)
                {
                    this.tracks = new ObservableCollection<OnlineTrackViewModel>();
                }
                return this.tracks;
            }
        }

        /// <summary>
        /// Same lazy creation as Tracks. All route loaders and searches reuse this one instance.
        /// </summary>
        public ObservableCollection<OnlineRouteViewModel> Routes
        {
            get
            {
                if (this.routes == null)
                {
                    this.routes = new ObservableCollection<OnlineRouteViewModel>();
                }
                return this.routes;
            }
        }

        /// <summary>
        /// Enabled state of the view, set to true in the constructor.
        /// </summary>
        public bool IsViewEnabled
        {
            get { return this.isViewEnabled; }
            set { this.SetProperty(ref this.isViewEnabled, value, nameof(this.IsViewEnabled)); }
        }

        /// <summary>
        /// Backed by Settings.Default instead of a field, so a new view model starts in whatever
        /// mode that setting holds. The change notification is raised only on a real change, and
        /// the OnPropertyChanged override turns it into a metadata reload.
        /// </summary>
        public bool IsSearchActive
        {
            get { return Settings.Default.IsOnlineSearchActive; }
            set
            {
                if (Settings.Default.IsOnlineSearchActive != value)
                {
                    Settings.Default.IsOnlineSearchActive = value;
                    this.OnPropertyChanged(nameof(this.IsSearchActive));
                }
            }
        }

        /// <summary>
        /// Raises a change only when the value differs, through SetProperty. The search commands
        /// read it when they run.
        /// </summary>
        public string SearchParameters
        {
            get { return this.searchParameters; }
            set { this.SetProperty(ref this.searchParameters, value, nameof(this.SearchParameters)); }
        }

        /// <summary>
        /// Read only by the CombinedSearch branch of RunSearchCore.
        /// </summary>
        public bool IsMapBounds
        {
            get { return this.isMapBounds; }
            set { this.SetProperty(ref this.isMapBounds, value, nameof(this.IsMapBounds)); }
        }

        public bool? IsRoundTrip
        {
            get { return this.isRoundTrip; }
            set { this.SetProperty(ref this.isRoundTrip, value, nameof(this.IsRoundTrip)); }
        }

        public bool? IsMountainous
        {
            get { return this.isMountainous; }
            set { this.SetProperty(ref this.isMountainous, value, nameof(this.IsMountainous)); }
        }

        /// <summary>
        /// Set to true by ExecuteDisplayDescriptionCommand. Nothing in this class sets it back to
        /// false.
        /// </summary>
        public bool IsDescriptionVisible
        {
            get { return this.isDescriptionVisible; }
            set { this.SetProperty(ref this.isDescriptionVisible, value, nameof(this.IsDescriptionVisible)); }
        }

        public string CurrentDescription
        {
            get { return this.currentDescription; }
            set { this.SetProperty(ref this.currentDescription, value, nameof(this.CurrentDescription)); }
        }

        /// <summary>
        /// Loads both lists. Each call runs until its first await and returns, so the two requests
        /// overlap. The catch here only sees exceptions thrown before either call reaches that
        /// point.
        /// </summary>
        void GetMyTracksAndRoutes()
        {
            try
            {
                this.GetMyTracks();
                this.GetMyRoutes();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.GetMyTracksAndRoutes failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Replaces Tracks with the items from GetMyTracksAsync. It does nothing in the free
        /// edition or while search is active, so a reload never overwrites search results. The list
        /// is cleared before the request, so it stays empty when the reply is null or has no
        /// TrackInfos. Errors close the progress display, are traced and are shown in a message
        /// box.
        /// </summary>
        async void GetMyTracks()
        {
            try
            {
                if (MainViewModel.IsFreeEdition)
                {
                    return;
                }
                if (this.IsSearchActive)
                {
                    return;
                }

                // Progress range 0 to 100 at 25, keyed by this method's name. The finally closes
                // it on every path, including the early returns above.
                ProgressInfoManager.Current.Open(this.View, 0, 100, 25, Resources.Progress_RefreshActive, null, nameof(GetMyTracks));
                // Cleared before the await, so the user sees an empty list while the request runs.
                this.Tracks.Clear();
                var data = await CloudManager.Current.GetMyTracksAsync();
                if (data != null)
                {
                    if (data.TrackInfos?.Any() ?? false)
                    {
                        foreach (var item in data.TrackInfos)
                        {
                            // Each TrackInfo is wrapped in its own OnlineTrackViewModel in the
                            // order the service returns them. No sorting is applied here.
                            this.Tracks.Add(new OnlineTrackViewModel(item));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close(false, nameof(GetMyTracks));
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.GetMyTracks failed: {ex}", "Error");
                MessageBoxEx.Show(this.View, Resources.Error_AnErrorOccured + " " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(GetMyTracks));
            }
        }

        /// <summary>
        /// Same flow as GetMyTracks, but for routes. The two guards are checked in the other order,
        /// with the same result.
        /// </summary>
        async void GetMyRoutes()
        {
            try
            {
                if (this.IsSearchActive)
                {
                    return;
                }
                if (MainViewModel.IsFreeEdition)
                {
                    return;
                }

                ProgressInfoManager.Current.Open(this.View, 0, 100, 25, Resources.Progress_RefreshActive, null, nameof(GetMyRoutes));
                this.Routes.Clear();
                var data = await CloudManager.Current.GetMyRoutesAsync();
                if (data != null)
                {
                    if (data.RouteInfos?.Any() ?? false)
                    {
                        foreach (var item in data.RouteInfos)
                        {
                            this.Routes.Add(new OnlineRouteViewModel(item));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close(false, nameof(GetMyRoutes));
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.GetMyRoutes failed: {ex}", "Error");
                MessageBoxEx.Show(this.View, Resources.Error_AnErrorOccured + " " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(GetMyRoutes));
            }
        }
        #endregion

        #region TrackSorting

        /// <summary>
        /// Enum value and display text pairs taken from OnlineTrackSortingCriteria.Criteria, for
        /// the sort picker.
        /// </summary>
        public Dictionary<OnlineTrackSortingCriteriaEnum, string> TrackSortingCriterias
        {
            get
            {
                return OnlineTrackSortingCriteria.Criteria;
            }
        }

        /// <summary>
        /// Stored as an int in application settings and cast back on read. The setter raises a
        /// change every time but does not re-sort, so sorting happens only through
        /// SortTracksCommand.
        /// </summary>
        public OnlineTrackSortingCriteriaEnum SelectedTrackSorting
        {
            get
            {
                return (OnlineTrackSortingCriteriaEnum)Settings.Default.SelectedOnlineTrackSortingCriteria;
            }
            set
            {
                Settings.Default.SelectedOnlineTrackSortingCriteria = (int)value;
                this.OnPropertyChanged(nameof(this.SelectedTrackSorting));
            }
        }

        /// <summary>
        /// Starts false, so the first sort command flips it to true and sorts ascending.
        /// </summary>
        bool isTrackSortOrderAscending;

        public bool IsTrackSortOrderAscending
        {
            get { return this.isTrackSortOrderAscending; }
            set { this.SetProperty(ref this.isTrackSortOrderAscending, value, nameof(this.IsTrackSortOrderAscending)); }
        }

        ICommand sortTracksCommand;

        public ICommand SortTracksCommand
        {
            // The command parameter is cast to string on the way in, so a non-string parameter
            // fails the cast. Each execution reverses the current direction and sorts by the
            // selected criterion.
            get { return this.sortTracksCommand ?? (this.sortTracksCommand = new CommandHandler(direction => this.ExecuteSortTracksCommand((string)direction), () => { return true; })); }
        }

        void ExecuteSortTracksCommand(string direction)
        {
            this.IsTrackSortOrderAscending = !this.IsTrackSortOrderAscending;
            this.UpdateTrackSorting(this.SelectedTrackSorting, this.IsTrackSortOrderAscending);
        }

        /// <summary>
        /// Reorders Tracks in place in two steps. First the ordered query is enumerated completely,
        /// writing 0, 1, 2 and so on into each item's SortingId in query order. Only then is the
        /// collection sorted by those ids. Because the query reads lazily from Tracks itself,
        /// numbering all items before any is moved keeps the enumeration off a collection that is
        /// being rearranged. For example, names C, A, B ascending get A=0, B=1, C=2 and end in that
        /// order.
        /// </summary>
        void UpdateTrackSorting(OnlineTrackSortingCriteriaEnum selectedTrackSorting, bool isAscending)
        {
            try
            {
                IOrderedEnumerable<OnlineTrackViewModel> query = null;
                switch (selectedTrackSorting)
                {
                    case OnlineTrackSortingCriteriaEnum.Name:
                        // OrderBy and OrderByDescending are stable, so items with equal keys keep
                        // their current relative order.
                        query = isAscending ? this.Tracks.OrderBy(t => t.Name) : this.Tracks.OrderByDescending(t => t.Name);
                        break;
                    case OnlineTrackSortingCriteriaEnum.Difficulty:
                        query = isAscending ? this.Tracks.OrderBy(t => t.Difficulty) : this.Tracks.OrderByDescending(t => t.Difficulty);
                        break;
                    case OnlineTrackSortingCriteriaEnum.Date:
                        query = isAscending ? this.Tracks.OrderBy(t => t.CreatedAt) : this.Tracks.OrderByDescending(t => t.CreatedAt);
                        break;
                    case OnlineTrackSortingCriteriaEnum.Duration:
                        query = isAscending ? this.Tracks.OrderBy(t => t.Duration) : this.Tracks.OrderByDescending(t => t.Duration);
                        break;
                    case OnlineTrackSortingCriteriaEnum.Distance:
                        query = isAscending ? this.Tracks.OrderBy(t => t.Distance) : this.Tracks.OrderByDescending(t => t.Distance);
                        break;
                    case OnlineTrackSortingCriteriaEnum.Curviness:
                        query = isAscending ? this.Tracks.OrderBy(t => t.Curviness) : this.Tracks.OrderByDescending(t => t.Curviness);
                        break;
                    case OnlineTrackSortingCriteriaEnum.Mountainousness:
                        query = isAscending ? this.Tracks.OrderBy(t => t.Mountainousness) : this.Tracks.OrderByDescending(t => t.Mountainousness);
                        break;
                    case OnlineTrackSortingCriteriaEnum.IsRoundTrip:
                        query = isAscending ? this.Tracks.OrderBy(t => t.IsRoundTrip) : this.Tracks.OrderByDescending(t => t.IsRoundTrip);
                        break;
                    case OnlineTrackSortingCriteriaEnum.IsMountainous:
                        query = isAscending ? this.Tracks.OrderBy(t => t.IsMountainous) : this.Tracks.OrderByDescending(t => t.IsMountainous);
                        break;
                }
                // A criterion missing from the switch leaves query null, and the list stays as it
                // is.
                if (query != null)
                {
                    int sortingId = 0;
                    foreach (var item in query)
                    {
                        item.SortingId = sortingId++;
                    }
                    // CompareHelperInt compares the int ids. Each item keeps its SortingId
                    // afterwards, and the next sort overwrites it.
                    this.Tracks.Sort(t => t.SortingId, new CompareHelperInt());
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Write($"OnlineManagementViewModel.UpdateTrackSorting failed: {ex}", "Error");
            }
        }

        #endregion

        #region RouteSorting

        /// <summary>
        /// Route sorting mirrors track sorting. The criteria come from
        /// OnlineRouteSortingCriteria.Criteria.
        /// </summary>
        public Dictionary<OnlineRouteSortingCriteriaEnum, string> RouteSortingCriterias
        {
            get
            {
                return OnlineRouteSortingCriteria.Criteria;
            }
        }

        /// <summary>
        /// Stored as an int in its own settings entry, separate from the track sorting. The setter
        /// raises a change but does not re-sort.
        /// </summary>
        public OnlineRouteSortingCriteriaEnum SelectedRouteSorting
        {
            get
            {
                return (OnlineRouteSortingCriteriaEnum)Settings.Default.SelectedOnlineRouteSortingCriteria;
            }
            set
            {
                Settings.Default.SelectedOnlineRouteSortingCriteria = (int)value;
                this.OnPropertyChanged(nameof(this.SelectedRouteSorting));
            }
        }

        /// <summary>
        /// Starts false, so the first route sort is ascending. It is independent of the track
        /// direction.
        /// </summary>
        bool isRouteSortOrderAscending;

        public bool IsRouteSortOrderAscending
        {
            get { return this.isRouteSortOrderAscending; }
            set { this.SetProperty(ref this.isRouteSortOrderAscending, value, nameof(this.IsRouteSortOrderAscending)); }
        }

        ICommand sortRoutesCommand;

        public ICommand SortRoutesCommand
        {
            get { return this.sortRoutesCommand ?? (this.sortRoutesCommand = new CommandHandler(direction => this.ExecuteSortRoutesCommand((string)direction), () => { return true; })); }
        }

        /// <summary>
        /// Reverses the route sort direction and applies the selected route criterion.
        /// </summary>
        void ExecuteSortRoutesCommand(string direction)
        {
            this.IsRouteSortOrderAscending = !this.IsRouteSortOrderAscending;
            this.UpdateRouteSorting(this.SelectedRouteSorting, this.IsRouteSortOrderAscending);
        }

        /// <summary>
        /// Same two-step scheme as UpdateTrackSorting: number the routes in query order, then sort
        /// the collection by those ids. An unknown criterion leaves Routes unchanged.
        /// </summary>
        void UpdateRouteSorting(OnlineRouteSortingCriteriaEnum selectedRouteSorting, bool isAscending)
        {
            try
            {
                IOrderedEnumerable<OnlineRouteViewModel> query = null;
                switch (selectedRouteSorting)
                {
                    case OnlineRouteSortingCriteriaEnum.Name:
                        query = isAscending ? this.Routes.OrderBy(t => t.Name) : this.Routes.OrderByDescending(t => t.Name);
                        break;
                    case OnlineRouteSortingCriteriaEnum.Difficulty:
                        query = isAscending ? this.Routes.OrderBy(t => t.Difficulty) : this.Routes.OrderByDescending(t => t.Difficulty);
                        break;
                    case OnlineRouteSortingCriteriaEnum.Date:
                        query = isAscending ? this.Routes.OrderBy(t => t.CreatedAt) : this.Routes.OrderByDescending(t => t.CreatedAt);
                        break;
                    case OnlineRouteSortingCriteriaEnum.Duration:
                        query = isAscending ? this.Routes.OrderBy(t => t.Duration) : this.Routes.OrderByDescending(t => t.Duration);
                        break;
                    case OnlineRouteSortingCriteriaEnum.Distance:
                        query = isAscending ? this.Routes.OrderBy(t => t.Distance) : this.Routes.OrderByDescending(t => t.Distance);
                        break;
                    case OnlineRouteSortingCriteriaEnum.Curviness:
                        query = isAscending ? this.Routes.OrderBy(t => t.Curviness) : this.Routes.OrderByDescending(t => t.Curviness);
                        break;
                    case OnlineRouteSortingCriteriaEnum.Mountainousness:
                        query = isAscending ? this.Routes.OrderBy(t => t.Mountainousness) : this.Routes.OrderByDescending(t => t.Mountainousness);
                        break;
                    case OnlineRouteSortingCriteriaEnum.IsRoundTrip:
                        query = isAscending ? this.Routes.OrderBy(t => t.IsRoundTrip) : this.Routes.OrderByDescending(t => t.IsRoundTrip);
                        break;
                    case OnlineRouteSortingCriteriaEnum.IsMountainous:
                        query = isAscending ? this.Routes.OrderBy(t => t.IsMountainous) : this.Routes.OrderByDescending(t => t.IsMountainous);
                        break;
                }
                if (query != null)
                {
                    int sortingId = 0;
                    foreach (var item in query)
                    {
                        item.SortingId = sortingId++;
                    }
                    this.Routes.Sort(t => t.SortingId, new CompareHelperInt());
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Write($"OnlineManagementViewModel.UpdateRouteSorting failed: {ex}", "Error");
            }
        }

        #endregion

        #region SearchCommands

        ICommand runSearchCommand;

        public ICommand RunSearchCommand
        {
            // The parameter is cast to SearchTypesEnum, so the view must pass a value of that enum
            // type.
            get { return this.runSearchCommand ?? (this.runSearchCommand = new CommandHandler(searchType => this.ExecuteRunSearchCommand((SearchTypesEnum)searchType), () => { return true; })); }
        }

        /// <summary>
        /// Any search other than CombinedSearch whose text starts with '#' becomes a hashtag
        /// search. For example, '#alps' sent as a name search runs as HashTag. CombinedSearch keeps
        /// its type and takes its hashtag filter from the HashTag picker instead.
        /// </summary>
        void ExecuteRunSearchCommand(SearchTypesEnum searchType)
        {
            try
            {
                if ((searchType != SearchTypesEnum.CombinedSearch) && !string.IsNullOrEmpty(this.SearchParameters) && this.SearchParameters.StartsWith("#"))
                {
                    searchType = SearchTypesEnum.HashTag;
                }
                this.RunSearchCore(searchType, this.SearchParameters);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ExecuteRunSearchCommand failed: {ex}", "Error");
                MessageBoxEx.Show(this.View, Resources.Error_AnErrorOccured + " " + ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Clears both result lists, fills a SearchParameters object according to the search type,
        /// validates it, and fills the lists with the returned tracks and routes. The lists are
        /// cleared before validation, so an invalid search leaves them empty. Any exception,
        /// including the NotSupportedException for an unknown type, is traced and reported with the
        /// services-not-available text.
        /// </summary>
        async void RunSearchCore(SearchTypesEnum searchType, string searchName)
        {
            try
            {
                this.Tracks.Clear();
                this.Routes.Clear();
                var searchParms = new SearchParameters { SearchType = searchType };
                switch (searchType)
                {
                    case SearchTypesEnum.Name:
                        searchParms.Name = searchName;
                        break;
                    case SearchTypesEnum.HashTag:
                        // Every '#' is removed, not only the leading one: '#alps' becomes 'alps'
                        // and '#a#b' becomes 'ab'.
                        searchParms.HashTag = searchName.Replace("#", "");
                        break;
                    case SearchTypesEnum.UserName:
                        searchParms.UserName = searchName;
                        break;
                    case SearchTypesEnum.SharingToken:
                        searchParms.SharingToken = searchName;
                        break;
                    case SearchTypesEnum.CombinedSearch:
                        // A combined search takes the text as the name and adds the filters chosen
                        // in the window. A null country or distance band sends null for that
                        // field, and the tri-state flags are passed as they are.
                        searchParms.Name = searchName;
                        searchParms.UserName = searchType == SearchTypesEnum.UserName ? searchName : null;
                        searchParms.Country = this.Country?.Name;
                        searchParms.Difficulty = (int)this.Difficulty == 0 ? (int?)0 : (int)this.Difficulty;
                        searchParms.DistanceLowerBound = this.Distance?.LowerBound;
                        searchParms.DistanceUpperBound = this.Distance?.UpperBound;
                        searchParms.IsRoundTrip = this.IsRoundTrip;
                        searchParms.IsMountainous = this.IsMountainous;
                        searchParms.HashTag = this.HashTag;
                        // The map bounds come from the main map's current bounding rectangle.
                        // South and north become minimum and maximum latitude, and west and east
                        // become minimum and maximum longitude.
                        if (this.IsMapBounds)
                        {
                            searchParms.MapBounds = new DorsaTia.Core.Gpx.GpxBounds
                            {
                                MinLatitude = this.MainViewModel.Map.BoundingRectangle.South,
                                MaxLatitude = this.MainViewModel.Map.BoundingRectangle.North,
                                MinLongitude = this.MainViewModel.Map.BoundingRectangle.West,
                                MaxLongitude = this.MainViewModel.Map.BoundingRectangle.East
                            };
                        }
                        break;
                    default:
                        throw new NotSupportedException();
                }
                // IsValid belongs to SearchParameters. An invalid set shows a hint and returns,
                // with both lists already empty.
                if (!searchParms.IsValid)
                {
                    MessageBoxEx.Show(this.View, Resources.Error_InvalidSearchParameters, Resources.Text_Hint, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                var data = await CloudManager.Current.RunSearchAsync(searchParms);
                if (data != null)
                {
                    // Tracks and routes from one reply go into their own lists. A null reply or
                    // missing part leaves that list empty.
                    if (data.TrackInfos?.Any() ?? false)
                    {
                        foreach (var item in data.TrackInfos)
                        {
                            this.Tracks.Add(new OnlineTrackViewModel(item));
                        }
                    }
                    if (data.RouteInfos?.Any() ?? false)
                    {
                        foreach (var item in data.RouteInfos)
                        {
                            this.Routes.Add(new OnlineRouteViewModel(item));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.RunSearchCore failed: {ex}", "Error");
                MessageBoxEx.Show(this.View, Resources.Error_TDServicesNotAvailable, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        ICommand toggleSearchCommand;

        public ICommand ToggleSearchCommand
        {
            get { return this.toggleSearchCommand ?? (this.toggleSearchCommand = new CommandHandler(() => this.ExecuteToggleSearchCommand(), () => { return true; })); }
        }

        /// <summary>
        /// Flips the mode. When search is turned on, the property's change notification reloads the
        /// metadata, but the result lists are left as they are.
        /// </summary>
        void ExecuteToggleSearchCommand()
        {
            this.IsSearchActive = !this.IsSearchActive;
        }

        ICommand activateSearchCommand;

        public ICommand ActivateSearchCommand
        {
            get { return this.activateSearchCommand ?? (this.activateSearchCommand = new CommandHandler(() => this.ExecuteActivateSearchCommand(), () => { return true; })); }
        }

        /// <summary>
        /// Switches to search mode and empties both lists, so own items do not stay visible among
        /// search inputs.
        /// </summary>
        void ExecuteActivateSearchCommand()
        {
            this.IsSearchActive = true;
            this.Tracks.Clear();
            this.Routes.Clear();
        }

        ICommand deActivateSearchCommand;

        public ICommand DeActivateSearchCommand
        {
            get { return this.deActivateSearchCommand ?? (this.deActivateSearchCommand = new CommandHandler(() => this.ExecuteDeActivateSearchCommand(), () => { return true; })); }
        }

        /// <summary>
        /// The flag must be false before the reload, because GetMyTracks and GetMyRoutes return
        /// without loading while search is active.
        /// </summary>
        void ExecuteDeActivateSearchCommand()
        {
            this.IsSearchActive = false;
            this.GetMyTracksAndRoutes();
        }

        ICommand clearSearchCommand;

        public ICommand ClearSearchCommand
        {
            get { return this.clearSearchCommand ?? (this.clearSearchCommand = new CommandHandler(() => this.ExecuteClearSearchCommand(), () => { return true; })); }
        }

        /// <summary>
        /// Resets every search input and filter to its empty value and empties both lists. The
        /// search mode itself is not changed.
        /// </summary>
        void ExecuteClearSearchCommand()
        {
            this.SearchParameters = null;
            this.Difficulty = DifficultyEnum.Unknown;
            this.HashTag = null;
            this.Country = null;
            this.Distance = null;
            this.IsRoundTrip = null;
            this.IsMountainous = null;
            this.IsMapBounds = false;
            this.Tracks.Clear();
            this.Routes.Clear();
        }

        ICommand deleteRouteCommand;

        public ICommand DeleteRouteCommand
        {
            // Can execute only while search is off, like editing and changing privacy. The
            // parameter must be an OnlineRouteViewModel.
            get { return this.deleteRouteCommand ?? (this.deleteRouteCommand = new CommandHandler(route => this.ExecuteDeleteRouteCommand((OnlineRouteViewModel)route), () => { return !this.IsSearchActive; })); }
        }

        /// <summary>
        /// Deletes on the service first, and removes the route locally only when DeleteRouteAsync
        /// returns true. A false result shows an error and keeps the route. A route not contained
        /// in Routes is ignored without a request.
        /// </summary>
        async void ExecuteDeleteRouteCommand(OnlineRouteViewModel route)
        {
            try
            {
                if (this.Routes.Contains(route))
                {
                    ProgressInfoManager.Current.Open(this.View, 0, 100, 35, Resources.Progress_DeletingRoute, null, nameof(ExecuteDeleteRouteCommand));
                    if (await CloudManager.Current.DeleteRouteAsync(route))
                    {
                        this.Routes.Remove(route);
                    }
                    else
                    {
                        MessageBoxEx.Show(this.View, Resources.Error_FailedToDeleteRoute, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteDeleteRouteCommand));
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ExecuteDeleteRouteCommand failed: {ex}", "Error");
                MessageBoxEx.Show(this.View, Resources.Error_DeleteRouteFailed + ": " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteDeleteRouteCommand));
            }
        }

        ICommand deleteTrackCommand;

        public ICommand DeleteTrackCommand
        {
            // Same rule as DeleteRouteCommand: it can execute only while search is off.
            get { return this.deleteTrackCommand ?? (this.deleteTrackCommand = new CommandHandler(track => this.ExecuteDeleteTrackCommand((OnlineTrackViewModel)track), () => { return !this.IsSearchActive; })); }
        }

        /// <summary>
        /// Track version of the delete flow. The local list changes only after the service
        /// confirms.
        /// </summary>
        async void ExecuteDeleteTrackCommand(OnlineTrackViewModel track)
        {
            try
            {
                if (this.Tracks.Contains(track))
                {
                    ProgressInfoManager.Current.Open(this.View, 0, 100, 35, Resources.Progress_DeletingTrack, null, nameof(ExecuteDeleteTrackCommand));
                    if (await CloudManager.Current.DeleteTrackAsync(track))
                    {
                        this.Tracks.Remove(track);
                    }
                    else
                    {
                        MessageBoxEx.Show(this.View, Resources.Error_FailedToDeleteTrack, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteDeleteTrackCommand));
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ExecuteDeleteTrackCommand failed: {ex}", "Error");
                MessageBoxEx.Show(this.View, Resources.Error_DeleteTrackFailed + ": " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteDeleteTrackCommand));
            }
        }

        ICommand importTrackCommand;

        public ICommand ImportTrackCommand
        {
            get { return this.importTrackCommand ?? (this.importTrackCommand = new CommandHandler(track => this.ExecuteImportTrackCommand((OnlineTrackViewModel)track), () => { return true; })); }
        }

        /// <summary>
        /// Imports one track into the main map's track list without its own progress display.
        /// ImportTrackCore traces its own exceptions rather than passing them up.
        /// </summary>
        async void ExecuteImportTrackCommand(OnlineTrackViewModel track)
        {
            try
            {
                await this.ImportTrackCore(track, false);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(this.View, Resources.Error_ImportTrackFailed + ": " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Downloads the GPX file if it is not yet cached. If the cached file then exists, every
        /// track in it becomes a TrackViewModel added to MainViewModel.Tracks. Each new track
        /// becomes the only selected one and gets the next free sorting id. With existing ids 3 and
        /// 7, the first track gets 8 and a second track from the same file gets 9, because the
        /// first one is already added. All exceptions, including a failed download, end in the
        /// trace log.
        /// </summary>
        async System.Threading.Tasks.Task ImportTrackCore(OnlineTrackViewModel track, bool displayProgress = false)
        {
            try
            {
                if (!track.IsCachedLocally)
                {
                    await this.DownloadTrackFromAzureStorage(track, displayProgress);
                }
                // Checked again after the download, so the file is read only when the download
                // left a cached copy.
                if (track.IsCachedLocally)
                {
                    var items = GpxHelper.ReadGpxTracksFromGpxFile(track.CachedFilename);
                    foreach (var item in items)
                    {
                        // Clears the selection on every iteration, so after a file with several
                        // tracks only the last one added stays selected.
                        TrackViewModel.ClearSelection(this.MainViewModel.Tracks);
                        // With no tracks in the main list the base is 0, so the first import gets
                        // sorting id 1.
                        int maxSortingId = this.MainViewModel.Tracks.Any() ? this.MainViewModel.Tracks.Select(r => r.SortingId).Max() : 0;
                        TrackViewModel viewModel = new TrackViewModel(maxSortingId + 1, track.CreatedAt, null, item.Segments.FirstOrDefault(), item, ColorHelper.GetNewTrackColor(this.MainViewModel.Tracks), null);
                        viewModel.IsSelected = true;
                        viewModel.GpxSourceFilePath = track.CachedFilename;
                        // Metrics are computed before the add, so the list never holds a track
                        // without them.
                        await viewModel.CalculateMetrics();
                        this.MainViewModel.Tracks.Add(viewModel);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ImportTrackCommandCore failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Like ImportTrackCore, but stores each track in the database instead of the map list.
        /// Tracks get sorting id 0 and the color at index 0. Metrics are computed only when
        /// Difficulty is still null. After UpdateIdentifier, a track whose Identifier already
        /// exists in MainViewModel.DB.Tracks is skipped, so importing the same results twice adds
        /// nothing new.
        /// </summary>
        async System.Threading.Tasks.Task ImportTrackIntoDatabaseCore(OnlineTrackViewModel track, bool displayProgress = false)
        {
            try
            {
                if (!track.IsCachedLocally)
                {
                    await this.DownloadTrackFromAzureStorage(track, displayProgress);
                }
                if (track.IsCachedLocally)
                {
                    var items = GpxHelper.ReadGpxTracksFromGpxFile(track.CachedFilename);
                    foreach (var item in items)
                    {
                        TrackViewModel viewModel = new TrackViewModel(0, track.CreatedAt, null, item.Segments.FirstOrDefault(), item, ColorHelper.GetColor(0), null);
                        if (viewModel.Difficulty == null)
                        {
                            await viewModel.CalculateMetrics();
                        }
                        // The identifier must be updated before the duplicate check, which
                        // compares it against every stored track.
                        await viewModel.UpdateIdentifier();
                        if (!this.MainViewModel.DB.Tracks.Any(t => t.Identifier == viewModel.Identifier))
                        {
                            this.MainViewModel.AddTrackToDatabaseCore(viewModel.GUID, viewModel);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ImportTrackCommandCore failed: {ex}", "Error");
            }
        }

        ICommand importRouteCommand;

        public ICommand ImportRouteCommand
        {
            get { return this.importRouteCommand ?? (this.importRouteCommand = new CommandHandler(route => this.ExecuteImportRouteCommand((OnlineRouteViewModel)route), () => { return true; })); }
        }

        /// <summary>
        /// Imports one route into the main map's route list. ImportRouteCore traces its own
        /// exceptions.
        /// </summary>
        async void ExecuteImportRouteCommand(OnlineRouteViewModel route)
        {
            try
            {
                await this.ImportRouteCore(route, false);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(this.View, Resources.Error_ImportRouteFailed + ": " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Counterpart of ImportTrackCore for routes. Each route in the file becomes the selected
        /// RouteViewModel with the next sorting id and a new route color. Metrics are computed only
        /// when HasRouteMetrics is false. When the file contains route objects, its path is also
        /// queued in POIImportQueue.
        /// </summary>
        async System.Threading.Tasks.Task ImportRouteCore(OnlineRouteViewModel route, bool displayProgress = false)
        {
            try
            {
                if (!route.IsCachedLocally)
                {
                    await this.DownloadRouteFromAzureStorage(route, displayProgress);
                }
                if (route.IsCachedLocally)
                {
                    var items = GpxHelper.ReadGpxRoutesFromGpxFile(route.CachedFilename);
                    foreach (var item in items)
                    {
                        RouteViewModel.ClearSelection(this.MainViewModel.Routes);
                        int maxSortingId = this.MainViewModel.Routes.Any() ? this.MainViewModel.Routes.Select(r => r.SortingId).Max() : 0;
                        RouteViewModel viewModel = new RouteViewModel(maxSortingId + 1, item, null, null, ColorHelper.GetNewRouteColor(this.MainViewModel.Routes));
                        viewModel.IsSelected = true;
                        if (!viewModel.HasRouteMetrics)
                        {
                            await viewModel.CalculateMetricsAsync();
                        }
                        this.MainViewModel.Routes.Add(viewModel);
                    }
                    // The file is inspected a second time for its object types. Only a file that
                    // contains routes is queued for the POI import.
                    if (GpxHelper.GetObjectTypesFromGpxFile(route.CachedFilename).Contains(DorsaTia.Core.Gpx.GpxObjectType.Route))
                    {
                        var mainViewModel = this.MainViewModel;
                        // The add runs through the dispatcher of MainViewModel.Parent, and Invoke
                        // waits until it is done. If MainViewModel, Parent or its dispatcher is
                        // null, nothing is queued.
                        mainViewModel?.Parent?.Dispatcher?.Invoke(() => 
                        {
                            mainViewModel.POIImportQueue.Add(route.CachedFilename);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ImportRouteCore failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Stores each route of the file in the database as a new element, unless a route with the
        /// same Identifier already exists there. Routes get sorting id 0 and no color.
        /// </summary>
        async System.Threading.Tasks.Task ImportRouteIntoDatabaseCore(OnlineRouteViewModel route, bool displayProgress = false)
        {
            try
            {
                if (!route.IsCachedLocally)
                {
                    await this.DownloadRouteFromAzureStorage(route, displayProgress);
                }
                if (route.IsCachedLocally)
                {
                    var items = GpxHelper.ReadGpxRoutesFromGpxFile(route.CachedFilename);
                    foreach (var item in items)
                    {
                        RouteViewModel viewModel = new RouteViewModel(0, item, null, null, null);
                        // UpdateIdentifier is called synchronously here, so Identifier is set
                        // before the duplicate check on the next line.
                        viewModel.UpdateIdentifier();
                        if (!this.MainViewModel.DB.Routes.Any(r => r.Identifier == viewModel.Identifier) )
                        {
                            // InsertAsNewElement is the action passed for every route that passes
                            // the duplicate check.
                            await this.MainViewModel.AddRouteToDatabaseCoreAsync(viewModel.GUID, viewModel, new AddRouteToDatabaseAction(AddItemToDatabaseActionEnum.InsertAsNewElement));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ImportRouteIntoDatabaseCore failed: {ex}", "Error");
            }
        }

        ICommand previewTrackCommand;

        public ICommand PreviewTrackCommand
        {
            get { return this.previewTrackCommand ?? (this.previewTrackCommand = new CommandHandler(track => this.ExecutePreviewTrackCommand((OnlineTrackViewModel)track), () => { return true; })); }
        }

        /// <summary>
        /// Reads only track data from the cached file into local collections and hands them to
        /// MainViewModel.PreviewTracks. Nothing is added to the main lists. A failed download is
        /// rethrown by DownloadTrackFromAzureStorage and shown here. A file without tracks gives an
        /// error message.
        /// </summary>
        async void ExecutePreviewTrackCommand(OnlineTrackViewModel track)
        {
            try
            {
                if (!track.IsCachedLocally)
                {
                    await this.DownloadTrackFromAzureStorage(track);
                }
                if (track.IsCachedLocally)
                {
                    ObservableCollection<TrackViewModel> tracks = new ObservableCollection<TrackViewModel>();
                    ObservableCollection<RouteViewModel> routes = new ObservableCollection<RouteViewModel>();
                    await GpxHelper.ReadGpxFileAsync(track.CachedFilename, tracks, routes, GpxDataTypeEnum.Track);
                    if (tracks.Any())
                    {
                        this.MainViewModel.PreviewTracks(tracks.ToList());
                    }
                    else
                    {
                        MessageBoxEx.Show(this.View, Resources.Error_AnErrorOccured + " " + Resources.Error_TheCurrentTrackIsNotValid, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ExecutePreviewTrackCommand failed: {ex}", "Error");
                MessageBoxEx.Show(this.View, Resources.Error_AnErrorOccured + " " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Asks CloudManager for the item's download info and lets AzureStorageHelper fetch the
        /// file. Callers afterwards check IsCachedLocally rather than a return value. A null info
        /// throws InvalidOperationException. Every exception is traced and rethrown, so callers
        /// decide how to report it.
        /// </summary>
        async System.Threading.Tasks.Task DownloadTrackFromAzureStorage(OnlineTrackViewModel track, bool displayProgress = false)
        {
            try
            {
                if (displayProgress)
                {
                    // With displayProgress, the progress range is 0 to 3, starting at 1, with one
                    // step after the download info arrives. The finally closes it only when it was
                    // opened.
                    ProgressInfoManager.Current.Open(this.View, 0, 3, 1, Resources.Progress_DownloadingTrack, null, nameof(DownloadTrackFromAzureStorage));
                }
                var item = await CloudManager.Current.GetDownloadTrackInfo(track);
                if (item == null)
                {
                    throw new InvalidOperationException($"Track not found");
                }
                if (displayProgress)
                {
                    ProgressInfoManager.Current.IncrementProgress(nameof(DownloadTrackFromAzureStorage));
                }
                await AzureStorageHelper.DownloadTrack(item);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.DownloadTrackFromAzureStorage failed: {ex}", "Error");
                throw ex;
            }
            finally
            {
                if (displayProgress)
                {
                    ProgressInfoManager.Current.Close(false, nameof(DownloadTrackFromAzureStorage));
                }
            }
        }

        /// <summary>
        /// Route version of the download, with the same progress steps, the same null check and the
        /// same rethrow.
        /// </summary>
        async System.Threading.Tasks.Task DownloadRouteFromAzureStorage(OnlineRouteViewModel route, bool displayProgress = false)
        {
            try
            {
                if (displayProgress)
                {
                    ProgressInfoManager.Current.Open(this.View, 0, 3, 1, Resources.Progress_DownloadingRoute, null, nameof(DownloadRouteFromAzureStorage));
                }
                var item = await CloudManager.Current.GetDownloadRouteInfo(route);
                if (item == null)
                {
                    throw new InvalidOperationException($"Route not found");
                }
                if (displayProgress)
                {
                    ProgressInfoManager.Current.IncrementProgress(nameof(DownloadRouteFromAzureStorage));
                }
                await AzureStorageHelper.DownloadRoute(item);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.DownloadRouteFromAzureStorage failed: {ex}", "Error");
                throw ex;
            }
            finally
            {
                if (displayProgress)
                {
                    ProgressInfoManager.Current.Close(false, nameof(DownloadRouteFromAzureStorage));
                }
            }
        }

        ICommand editTrackCommand;

        public ICommand EditTrackCommand
        {
            // Can execute only while search is off, like the other editing commands.
            get { return this.editTrackCommand ?? (this.editTrackCommand = new CommandHandler(track => this.ExecuteEditTrackCommand((OnlineTrackViewModel)track), () => { return !this.IsSearchActive; })); }
        }

        /// <summary>
        /// Opens a modal dialog prefilled with name, description and hashtags. Cancel, or a result
        /// with all three values unchanged, does nothing. Otherwise the new values are written to
        /// the item and sent with UpdateTrackAsync. On success the item is fetched again by ItemId,
        /// and a new view model replaces the old one at the same index, so the list shows the
        /// server's state. A failed step or an empty reply ends in the error message.
        /// </summary>
        async void ExecuteEditTrackCommand(OnlineTrackViewModel track)
        {
            try
            {
                bool success = false;
                EditOnlineTrackDialog editDlg = new EditOnlineTrackDialog() { TrackName = track.Name, Description = track.Description, HashTags = track.HashTags };
                editDlg.Owner = this.View;
                if (editDlg.ShowDialog() == true)
                {
                    if ((editDlg.TrackName == track.Name) && (editDlg.Description == track.Description) && (editDlg.HashTags == track.HashTags))
                    {
                        return;
                    }
                    track.Name = editDlg.TrackName;
                    track.Description = editDlg.Description;
                    track.HashTags = editDlg.HashTags;
                    if (await CloudManager.Current.UpdateTrackAsync(track))
                    {
                        var response = await CloudManager.Current.GetMyTrackByItemIdAsync(track.ItemId);
                        if (response != null)
                        {
                            if (response.TrackInfos?.Any() ?? false)
                            {
                                // Only the first entry of the reply is used, wrapped in a fresh
                                // view model.
                                var updatedTrackViewModel = new OnlineTrackViewModel(response.TrackInfos.First());
                                var index = this.Tracks.IndexOf(track);
                                // Removing and inserting at the same index keeps the track's
                                // position in the list.
                                this.Tracks.RemoveAt(index);
                                this.Tracks.Insert(index, updatedTrackViewModel);
                                success = true;
                            }
                        }
                    }
                    if (!success)
                    {
                        MessageBoxEx.Show(this.View, Resources.Error_AnErrorOccured + " " + Resources.Error_UpdatingTheTrackFailed, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ExecuteEditTrackCommand failed: {ex}", "Error");
                MessageBoxEx.Show(this.View, Resources.Error_AnErrorOccured + " " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        ICommand editRouteCommand;

        public ICommand EditRouteCommand
        {
            get { return this.editRouteCommand ?? (this.editRouteCommand = new CommandHandler(track => this.ExecuteEditRouteCommand((OnlineRouteViewModel)track), () => { return !this.IsSearchActive; })); }
        }

        /// <summary>
        /// Same flow for routes, except the old entry is found by ItemId instead of by reference. A
        /// route no longer in the list counts as a failure and shows the error message.
        /// </summary>
        async void ExecuteEditRouteCommand(OnlineRouteViewModel route)
        {
            try
            {
                bool success = false;
                EditOnlineRouteDialog editDlg = new EditOnlineRouteDialog() { RouteName = route.Name, Description = route.Description, HashTags = route.HashTags };
                editDlg.Owner = this.View;
                if (editDlg.ShowDialog() == true)
                {
                    if ((editDlg.RouteName == route.Name) && (editDlg.Description == route.Description) && (editDlg.HashTags == route.HashTags))
                    {
                        return;
                    }
                    route.Name = editDlg.RouteName;
                    route.Description = editDlg.Description;
                    route.HashTags = editDlg.HashTags;
                    if (await CloudManager.Current.UpdateRouteAsync(route))
                    {
                        var response = await CloudManager.Current.GetMyRouteByItemIdAsync(route.ItemId);
                        if (response != null)
                        {
                            if (response.RouteInfos?.Any() ?? false)
                            {
                                var updatedRouteViewModel = new OnlineRouteViewModel(response.RouteInfos.First());
                                var index = this.Routes.FindIndex(r => r.ItemId == updatedRouteViewModel.ItemId);
                                if (index >= 0)
                                {
                                    this.Routes.RemoveAt(index);
                                    this.Routes.Insert(index, updatedRouteViewModel);
                                    success = true;
                                }
                            }
                        }
                    }
                    if (!success)
                    {
                        MessageBoxEx.Show(this.View, Resources.Error_AnErrorOccured + " " + Resources.Error_UpdatingTheRouteFailed, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ExecuteEditRouteCommand failed: {ex}", "Error");
                MessageBoxEx.Show(this.View, Resources.Error_AnErrorOccured + " " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        ICommand setTrackPrivateCommand;

        public ICommand SetTrackPrivateCommand
        {
            get { return this.setTrackPrivateCommand ?? (this.setTrackPrivateCommand = new CommandHandler(track => this.ExecuteSetTrackPrivateCommand((OnlineTrackViewModel)track), () => { return !this.IsSearchActive; })); }
        }

        /// <summary>
        /// Makes one track private. The shared helper updates the local flag only after the service
        /// confirms.
        /// </summary>
        void ExecuteSetTrackPrivateCommand(OnlineTrackViewModel track)
        {
            this.UpdateTrackPrivacy(track, true);
        }

        ICommand setTrackPublicCommand;

        public ICommand SetTrackPublicCommand
        {
            get { return this.setTrackPublicCommand ?? (this.setTrackPublicCommand = new CommandHandler(track => this.ExecuteSetTrackPublicCommand((OnlineTrackViewModel)track), () => { return !this.IsSearchActive; })); }
        }

        void ExecuteSetTrackPublicCommand(OnlineTrackViewModel track)
        {
            this.UpdateTrackPrivacy(track, false);
        }

        /// <summary>
        /// Changes privacy on the service, and copies it to the local item only when the call
        /// returns true. A false result changes nothing and shows no message. Exceptions are traced
        /// and shown.
        /// </summary>
        async void UpdateTrackPrivacy(OnlineTrackViewModel track, bool isPrivate)
        {
            try
            {
                if (await CloudManager.Current.UpdateTrackPrivacy(track, isPrivate))
                {
                    track.IsPrivate = isPrivate;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.UpdateTrackPrivacy failed: {ex}", "Error");
                MessageBoxEx.Show(this.View, Resources.Error_AnErrorOccured + " " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        ICommand setRoutePrivateCommand;

        public ICommand SetRoutePrivateCommand
        {
            get { return this.setRoutePrivateCommand ?? (this.setRoutePrivateCommand = new CommandHandler(route => this.ExecuteSetRoutePrivateCommand((OnlineRouteViewModel)route), () => { return !this.IsSearchActive; })); }
        }

        void ExecuteSetRoutePrivateCommand(OnlineRouteViewModel route)
        {
            this.UpdateRoutePrivacy(route, true);
        }

        ICommand setRoutePublicCommand;

        public ICommand SetRoutePublicCommand
        {
            get { return this.setRoutePublicCommand ?? (this.setRoutePublicCommand = new CommandHandler(route => this.ExecuteSetRoutePublicCommand((OnlineRouteViewModel)route), () => { return !this.IsSearchActive; })); }
        }

        void ExecuteSetRoutePublicCommand(OnlineRouteViewModel route)
        {
            this.UpdateRoutePrivacy(route, false);
        }

        /// <summary>
        /// Route counterpart of UpdateTrackPrivacy, with the same rule of updating the local flag
        /// only after the service confirms.
        /// </summary>
        async void UpdateRoutePrivacy(OnlineRouteViewModel route, bool isPrivate)
        {
            try
            {
                if (await CloudManager.Current.UpdateRoutePrivacy(route, isPrivate))
                {
                    route.IsPrivate = isPrivate;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.UpdateRoutePrivacy failed: {ex}", "Error");
                MessageBoxEx.Show(this.View, Resources.Error_AnErrorOccured + " " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        ICommand previewRouteCommand;

        public ICommand PreviewRouteCommand
        {
            get { return this.previewRouteCommand ?? (this.previewRouteCommand = new CommandHandler(route => this.ExecutePreviewRouteCommand((OnlineRouteViewModel)route), () => { return true; })); }
        }

        /// <summary>
        /// Reads only route data from the cached file into local collections. Selections in both
        /// main lists are cleared, and only the first route of the file is previewed on the map. A
        /// file without routes gives an error message, and download failures are shown here.
        /// </summary>
        async void ExecutePreviewRouteCommand(OnlineRouteViewModel route)
        {
            try
            {
                if (!route.IsCachedLocally)
                {
                    await this.DownloadRouteFromAzureStorage(route);
                }
                if (route.IsCachedLocally)
                {
                    ObservableCollection<TrackViewModel> tracks = new ObservableCollection<TrackViewModel>();
                    ObservableCollection<RouteViewModel> routes = new ObservableCollection<RouteViewModel>();
                    await GpxHelper.ReadGpxFileAsync(route.CachedFilename, tracks, routes, GpxDataTypeEnum.Route);
                    if (routes.Any())
                    {
                        TrackViewModel.ClearSelection(this.MainViewModel.Tracks);
                        RouteViewModel.ClearSelection(this.MainViewModel.Routes);
                        this.MainViewModel.PreviewRouteOnMap(routes.First());
                    }
                    else
                    {
                        MessageBoxEx.Show(this.View, Resources.Error_AnErrorOccured + " " + Resources.Error_CurrentRouteNotValid, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ExecutePreviewRouteCommand failed: {ex}", "Error");
                MessageBoxEx.Show(this.View, Resources.Error_AnErrorOccured + " " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        ICommand refreshTracksCommand;

        public ICommand RefreshTracksCommand
        {
            get { return this.refreshTracksCommand ?? (this.refreshTracksCommand = new CommandHandler(() => this.ExecuteRefreshTracksCommand(), () => { return !this.IsSearchActive; })); }
        }

        /// <summary>
        /// GetMyTracks handles its own errors and returns early in search mode. This catch only
        /// covers exceptions thrown before its first await.
        /// </summary>
        void ExecuteRefreshTracksCommand()
        {
            try
            {
                this.GetMyTracks();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ExecuteRefreshTracksCommand failed: {ex}", "Error");
            }
        }

        ICommand setAllTracksPublicCommand;

        public ICommand SetAllTracksPublicCommand
        {
            get { return this.setAllTracksPublicCommand ?? (this.setAllTracksPublicCommand = new CommandHandler(() => this.ExecuteSetAllTracksPublicCommand(), () => { return !this.IsSearchActive; })); }
        }

        /// <summary>
        /// Changes every track on the service in one call, then reloads the list to show the new
        /// state. The progress display is closed before GetMyTracks, which opens its own under its
        /// own name. Errors are only traced.
        /// </summary>
        async void ExecuteSetAllTracksPublicCommand()
        {
            try
            {
                ProgressInfoManager.Current.Open(this.View, 0, 4, 1, Resources.Progress_UpdatingData, null, nameof(ExecuteSetAllTracksPublicCommand));
                await CloudManager.Current.UpdateAllTracksPrivacy(false);
                ProgressInfoManager.Current.Close(false, nameof(ExecuteSetAllTracksPublicCommand));
                this.GetMyTracks();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ExecuteSetAllTracksPublicCommand failed: {ex}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteSetAllTracksPublicCommand));
            }
        }

        ICommand setAllTracksPrivateCommand;

        public ICommand SetAllTracksPrivateCommand
        {
            get { return this.setAllTracksPrivateCommand ?? (this.setAllTracksPrivateCommand = new CommandHandler(() => this.ExecuteSetAllTracksPrivateCommand(), () => { return !this.IsSearchActive; })); }
        }

        /// <summary>
        /// Same flow as the public variant, with true for private.
        /// </summary>
        async void ExecuteSetAllTracksPrivateCommand()
        {
            try
            {
                ProgressInfoManager.Current.Open(this.View, 0, 4, 1, Resources.Progress_UpdatingData, null, nameof(ExecuteSetAllTracksPrivateCommand));
                await CloudManager.Current.UpdateAllTracksPrivacy(true);
                ProgressInfoManager.Current.Close(false, nameof(ExecuteSetAllTracksPrivateCommand));
                this.GetMyTracks();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ExecuteSetAllTracksPrivateCommand failed: {ex}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteSetAllTracksPrivateCommand));
            }
        }

        ICommand refreshRoutesCommand;

        public ICommand RefreshRoutesCommand
        {
            get { return this.refreshRoutesCommand ?? (this.refreshRoutesCommand = new CommandHandler(() => this.ExecuteRefreshRoutesCommand(), () => { return !this.IsSearchActive; })); }
        }

        void ExecuteRefreshRoutesCommand()
        {
            try
            {
                this.GetMyRoutes();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ExecuteRefreshRoutesCommand failed: {ex}", "Error");
            }
        }

        ICommand setAllRoutesPublicCommand;

        public ICommand SetAllRoutesPublicCommand
        {
            get { return this.setAllRoutesPublicCommand ?? (this.setAllRoutesPublicCommand = new CommandHandler(() => this.ExecuteSetAllRoutesPublicCommand(), () => { return !this.IsSearchActive; })); }
        }

        /// <summary>
        /// Route version: one service call for all routes, then a reload through GetMyRoutes after
        /// closing this progress display.
        /// </summary>
        async void ExecuteSetAllRoutesPublicCommand()
        {
            try
            {
                ProgressInfoManager.Current.Open(this.View, 0, 4, 1, Resources.Progress_UpdatingData, null, nameof(ExecuteSetAllRoutesPublicCommand));
                await CloudManager.Current.UpdateAllRoutesPrivacy(false);
                ProgressInfoManager.Current.Close(false, nameof(ExecuteSetAllRoutesPublicCommand));
                this.GetMyRoutes();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ExecuteSetAllRoutesPublicCommand failed: {ex}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteSetAllRoutesPublicCommand));
            }
        }

        ICommand setAllRoutesPrivateCommand;

        public ICommand SetAllRoutesPrivateCommand
        {
            get { return this.setAllRoutesPrivateCommand ?? (this.setAllRoutesPrivateCommand = new CommandHandler(() => this.ExecuteSetAllRoutesPrivateCommand(), () => { return !this.IsSearchActive; })); }
        }

        /// <summary>
        /// Same as the route public variant, with true for private.
        /// </summary>
        async void ExecuteSetAllRoutesPrivateCommand()
        {
            try
            {
                ProgressInfoManager.Current.Open(this.View, 0, 4, 1, Resources.Progress_UpdatingData, null, nameof(ExecuteSetAllRoutesPrivateCommand));
                await CloudManager.Current.UpdateAllRoutesPrivacy(true);
                ProgressInfoManager.Current.Close(false, nameof(ExecuteSetAllRoutesPrivateCommand));
                this.GetMyRoutes();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ExecuteSetAllRoutesPrivateCommand failed: {ex}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteSetAllRoutesPrivateCommand));
            }
        }

        ICommand deleteAllTracksCommand;

        public ICommand DeleteAllTracksCommand
        {
            // Can execute only while search is off and Tracks has at least one entry.
            get { return this.deleteAllTracksCommand ?? (this.deleteAllTracksCommand = new CommandHandler(() => this.ExecuteDeleteAllTracksCommand(), () => { return !this.IsSearchActive && this.Tracks.Any(); })); }
        }

        /// <summary>
        /// Asks for confirmation first, and only OK continues. On failure the list is reloaded from
        /// the service, so it shows whatever remains there, and an error is shown. On success the
        /// list is emptied without a reload.
        /// </summary>
        async void ExecuteDeleteAllTracksCommand()
        {
            try
            {
                if (MessageBoxEx.Show(this.View, Resources.Hint_DeletingAllTracksCannotBeUndone, Resources.Text_Caution, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    ProgressInfoManager.Current.Open(this.View, 0, 100, 25, Resources.Progress_DeletingAllTracks, null, nameof(ExecuteDeleteAllTracksCommand));
                    var success = await CloudManager.Current.DeleteAllTracksAsync();
                    if (success == false)
                    {
                        this.GetMyTracks();
                        MessageBoxEx.Show(this.View, Resources.Error_DeleteAllTracks, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    this.Tracks.Clear();
                }
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteDeleteAllTracksCommand));
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ExecuteDeleteAllTracksCommand failed: {ex}", "Error");
                MessageBoxEx.Show(this.View, Resources.Error_DeleteAllTracks, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteDeleteAllTracksCommand));
            }
        }

        ICommand deleteAllRoutesCommand;

        public ICommand DeleteAllRoutesCommand
        {
            get { return this.deleteAllRoutesCommand ?? (this.deleteAllRoutesCommand = new CommandHandler(() => this.ExecuteDeleteAllRoutesCommand(), () => { return !this.IsSearchActive && this.Routes.Any(); })); }
        }

        /// <summary>
        /// Route counterpart of the delete-all flow: confirm, one service call, reload on failure,
        /// empty the list on success.
        /// </summary>
        async void ExecuteDeleteAllRoutesCommand()
        {
            try
            {
                if (MessageBoxEx.Show(this.View, Resources.Hint_DeletingAllRoutesCannotBeUndone, Resources.Text_Caution, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    ProgressInfoManager.Current.Open(this.View, 0, 100, 25, Resources.Progress_DeletingAllRoutes, null, nameof(ExecuteDeleteAllRoutesCommand));
                    var success = await CloudManager.Current.DeleteAllRoutesAsync();
                    if (success == false)
                    {
                        this.GetMyRoutes();
                        MessageBoxEx.Show(this.View, Resources.Error_DeleteAllRoutes, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    this.Routes.Clear();
                }
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteDeleteAllRoutesCommand));
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ExecuteDeleteAllRoutesCommand failed: {ex}", "Error");
                MessageBoxEx.Show(this.View, Resources.Error_DeleteAllRoutes, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteDeleteAllRoutesCommand));
            }
        }

        ICommand importAllTracksCommand;

        public ICommand ImportAllTracksCommand
        {
            // Available only in search mode, the opposite of the edit, delete and privacy
            // commands.
            get { return this.importAllTracksCommand ?? (this.importAllTracksCommand = new CommandHandler(() => this.ExecuteImportAllTracksCommand(), () => { return this.IsSearchActive; })); }
        }

        /// <summary>
        /// Imports every listed search result into the main map, one after another. The progress
        /// range is five steps per track and advances by one before each import. A cancel request
        /// is checked before each item and stops the loop. ImportTrackCore traces its own failures,
        /// so one bad track does not stop the rest. Tracks must not change during the loop, because
        /// a modified collection makes the foreach throw, which ends in the catch.
        /// </summary>
        async void ExecuteImportAllTracksCommand()
        {
            try
            {
                if (this.Tracks.Any())
                {
                    ProgressInfoManager.Current.Open(this.View, 0, this.Tracks.Count * 5, 0, Resources.Progress_ImportingTracks, null, nameof(ExecuteImportAllTracksCommand));
                    foreach (var item in this.Tracks)
                    {
                        ProgressInfoManager.Current.IncrementProgress(nameof(ExecuteImportAllTracksCommand));
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            break;
                        }
                        await this.ImportTrackCore(item);
                    }
                }
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteImportAllTracksCommand));
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ExecuteImportAllTracksCommand failed: {ex}", "Error");
                MessageBoxEx.Show(this.View, Resources.Error_ImportTrackFailed + ": " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteImportAllTracksCommand));
            }
        }

        ICommand importAllTracksIntoDatabaseCommand;

        public ICommand ImportAllTracksIntoDatabaseCommand
        {
            get { return this.importAllTracksIntoDatabaseCommand ?? (this.importAllTracksIntoDatabaseCommand = new CommandHandler(() => this.ExecuteImportAllTracksIntoDatabaseCommand(), () => { return this.IsSearchActive; })); }
        }

        /// <summary>
        /// Same loop as the map import, but stores each track in the database and skips duplicates.
        /// The progress range here is one step per track.
        /// </summary>
        async void ExecuteImportAllTracksIntoDatabaseCommand()
        {
            try
            {
                if (this.Tracks.Any())
                {
                    ProgressInfoManager.Current.Open(this.View, 0, this.Tracks.Count, 0, Resources.Progress_ImportingTracks, null, nameof(ExecuteImportAllTracksIntoDatabaseCommand));
                    foreach (var item in this.Tracks)
                    {
                        ProgressInfoManager.Current.IncrementProgress(nameof(ExecuteImportAllTracksIntoDatabaseCommand));
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            break;
                        }
                        await this.ImportTrackIntoDatabaseCore(item);
                    }
                }
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteImportAllTracksIntoDatabaseCommand));
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ExecuteImportAllTracksIntoDatabaseCommand failed: {ex}", "Error");
                MessageBoxEx.Show(this.View, Resources.Error_ImportTrackFailed + ": " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteImportAllTracksIntoDatabaseCommand));
            }
        }

        ICommand importAllRoutesCommand;

        public ICommand ImportAllRoutesCommand
        {
            get { return this.importAllRoutesCommand ?? (this.importAllRoutesCommand = new CommandHandler(() => this.ExecuteImportAllRoutesCommand(), () => { return this.IsSearchActive; })); }
        }

        /// <summary>
        /// Route version of the import loop. The progress range is four steps per route, with one
        /// step before each import.
        /// </summary>
        async void ExecuteImportAllRoutesCommand()
        {
            try
            {
                if (this.Routes.Any())
                {
                    ProgressInfoManager.Current.Open(this.View, 0, this.Routes.Count * 4, 0, Resources.Progress_ImportingRoutes, null, nameof(ExecuteImportAllRoutesCommand));
                    foreach (var item in this.Routes)
                    {
                        ProgressInfoManager.Current.IncrementProgress(nameof(ExecuteImportAllRoutesCommand));
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            break;
                        }
                        await this.ImportRouteCore(item);
                    }
                }
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteImportAllRoutesCommand));
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ExecuteImportAllRoutesCommand failed: {ex}", "Error");
                MessageBoxEx.Show(this.View, Resources.Error_ImportRouteFailed + ": " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteImportAllRoutesCommand));
            }
        }

        ICommand importAllRoutesIntoDatabaseCommand;

        public ICommand ImportAllRoutesIntoDatabaseCommand
        {
            get { return this.importAllRoutesIntoDatabaseCommand ?? (this.importAllRoutesIntoDatabaseCommand = new CommandHandler(() => this.ExecuteImportAllRoutesIntoDatabaseCommand(), () => { return this.IsSearchActive; })); }
        }

        /// <summary>
        /// Stores each listed route in the database through ImportRouteIntoDatabaseCore, with the
        /// same cancel check before each item.
        /// </summary>
        async void ExecuteImportAllRoutesIntoDatabaseCommand()
        {
            try
            {
                if (this.Routes.Any())
                {
                    ProgressInfoManager.Current.Open(this.View, 0, this.Routes.Count * 4, 0, Resources.Progress_ImportingRoutes, null, nameof(ExecuteImportAllRoutesIntoDatabaseCommand));
                    foreach (var item in this.Routes)
                    {
                        ProgressInfoManager.Current.IncrementProgress(nameof(ExecuteImportAllRoutesIntoDatabaseCommand));
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            break;
                        }
                        await this.ImportRouteIntoDatabaseCore(item);
                    }
                }
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteImportAllRoutesIntoDatabaseCommand));
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ExecuteImportAllRoutesIntoDatabaseCommand failed: {ex}", "Error");
                MessageBoxEx.Show(this.View, Resources.Error_ImportRouteFailed + ": " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteImportAllRoutesIntoDatabaseCommand));
            }
        }

        ICommand copyCharingTokenCommand;

        public ICommand CopySharingTokenCommand
        {
            get { return this.copyCharingTokenCommand ?? (this.copyCharingTokenCommand = new CommandHandler(token => this.ExecuteCopySharingTokenCommand((string)token), () => { return !this.IsSearchActive; })); }
        }

        /// <summary>
        /// Copies the token to the clipboard and shows it as the caption of the confirmation
        /// message. Clipboard errors are only traced.
        /// </summary>
        void ExecuteCopySharingTokenCommand(string token)
        {
            try
            {
                System.Windows.Clipboard.SetText(token);
                MessageBoxEx.Show(this.View, Resources.Text_SharingTokenCopiedToClipboard, token , MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ExecuteRefreshRoutesCommand failed: {ex}", "Error");
            }
        }

        ICommand copySharingUrlCommand;

        public ICommand CopySharingUrlCommand
        {
            get { return this.copySharingUrlCommand ?? (this.copySharingUrlCommand = new CommandHandler(token => this.ExecuteCopySharingUrlCommand((string)token), () => { return !this.IsSearchActive; })); }
        }

        /// <summary>
        /// Copies a download link built from a fixed service address with the token appended. The
        /// message mentions a route when any listed route carries this token, and a track
        /// otherwise.
        /// </summary>
        void ExecuteCopySharingUrlCommand(string token)
        {
            try
            {
                System.Windows.Clipboard.SetText("https://cloudservice.example/api/Sharing/Download?Token=" + token);
                if (this.Routes.Any(t => t.SharingToken == token))
                {
                    MessageBoxEx.Show(this.View, Resources.Hint_RouteSharingLinkCopiedToClipboard, token, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBoxEx.Show(this.View, Resources.Hint_TrackSharingLinkCopiedToClipboard, token, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ExecuteCopySharingUrlCommand failed: {ex}", "Error");
            }
        }

        ICommand displayDescriptionCommand;

        public ICommand DisplayDescriptionCommand
        {
            get { return this.displayDescriptionCommand ?? (this.displayDescriptionCommand = new CommandHandler(description => this.ExecuteDisplayDescriptionCommand((string)description), () => { return true; })); }
        }

        /// <summary>
        /// Puts the text in place before making the panel visible, so the panel never shows the
        /// previous description.
        /// </summary>
        void ExecuteDisplayDescriptionCommand(string description)
        {
            try
            {
                this.CurrentDescription = description;
                this.IsDescriptionVisible = true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OnlineManagementViewModel.ExecuteDisplayDescriptionCommand failed: {ex}", "Error");
            }
        }

        ICommand closeCommand;

        public ICommand CloseCommand
        {
            get { return this.closeCommand ?? (this.closeCommand = new CommandHandler(() => this.ExecuteCloseCommand(), () => { return true; })); }
        }

        /// <summary>
        /// Closes the preview window of the main view model first, then the window itself through
        /// CloseAction, which must be set.
        /// </summary>
        void ExecuteCloseCommand()
        {
            this.MainViewModel.TrackOrRouteInfoPreview.Close();
            this.CloseAction.Invoke();
        }

        ICommand showTermsOfUseCommand;

        public ICommand ShowTermsOfUseCommand
        {
            get { return this.showTermsOfUseCommand ?? (this.showTermsOfUseCommand = new CommandHandler(() => this.ExecuteShowTermsOfUseCommand(), () => { return true; })); }
        }

        /// <summary>
        /// Opens the fixed terms-of-use page through HelpManager.
        /// </summary>
        void ExecuteShowTermsOfUseCommand()
        {
            HelpManager.DisplayHelpTopic("https://www.tour-planner.example/nutzungsbedingungen");
        }

        ICommand showOnlineHelpCommand;

        public ICommand ShowOnlineHelpCommand
        {
            get { return this.showOnlineHelpCommand ?? (this.showOnlineHelpCommand = new CommandHandler(() => this.ExecuteShowOnlineHelpCommand(), () => { return true; })); }
        }

        /// <summary>
        /// Opens the fixed help page of the online window through HelpManager.
        /// </summary>
        void ExecuteShowOnlineHelpCommand()
        {
            HelpManager.DisplayHelpTopic("https://www.tour-planner.example/online-management");
        }

        #region Search Parameters

        Dictionary<DifficultyEnum, string> difficulties;

        /// <summary>
        /// Built once. Unknown maps to a null label and is the value ClearSearch resets the
        /// selection to.
        /// </summary>
        public Dictionary<DifficultyEnum, string> Difficulties
        {
            get
            {
                if (this.difficulties == null)
                {
                    this.difficulties = new Dictionary<DifficultyEnum, string>
                    {
                        { DifficultyEnum.Unknown, null },
                        { DifficultyEnum.Beginner, Resources.Text_Beginner },
                        { DifficultyEnum.Easy, Resources.Text_Easy },
                        { DifficultyEnum.Medium, Resources.Text_Medium },
                        { DifficultyEnum.Advanced, Resources.Text_Advanced },
                        { DifficultyEnum.Pro, Resources.Text_Pro }
                    };
                }
                return this.difficulties;
            }
        }

        DifficultyEnum difficulty;

        /// <summary>
        /// Selected difficulty for the combined search.
        /// </summary>
        public DifficultyEnum Difficulty
        {
            get { return this.difficulty; }
            set { this.SetProperty(ref this.difficulty, value, nameof(this.Difficulty)); }
        }

        ObservableCollection<string> hashTags;

        /// <summary>
        /// Pick list of hashtags. GetSearchMetaData fills it, with an empty string first when there
        /// are entries.
        /// </summary>
        public ObservableCollection<string> HashTags
        {
            get
            {
                if (this.hashTags == null)
                {
                    this.hashTags = new ObservableCollection<string>();
                }
                return this.hashTags;
            }
        }

        string hashTag;

        /// <summary>
        /// Selected hashtag for the combined search. It is sent as is, without the '#' removal used
        /// for text searches.
        /// </summary>
        public string HashTag
        {
            get { return this.hashTag; }
            set { this.SetProperty(ref this.hashTag, value, nameof(this.HashTag)); }
        }
        ObservableCollection<CountryMetaData> countries;

        /// <summary>
        /// Pick list of countries. GetSearchMetaData fills it, with a null entry first when there
        /// are entries.
        /// </summary>
        public ObservableCollection<CountryMetaData> Countries
        {
            get
            {
                if (this.countries == null)
                {
                    this.countries = new ObservableCollection<CountryMetaData>();
                }
                return this.countries;
            }
        }

        CountryMetaData country;

        /// <summary>
        /// Only Country?.Name is sent, so both no selection and the leading null entry send no
        /// country.
        /// </summary>
        public CountryMetaData Country
        {
            get { return this.country; }
            set { this.SetProperty(ref this.country, value, nameof(this.Country)); }
        }

        ObservableCollection<DistanceItem> distanceList;

        /// <summary>
        /// Built once: a leading null for no distance filter, then 50 km bands from 0 to 500, and a
        /// last band from 500 to 100000 labelled '&gt;500 km'.
        /// </summary>
        public ObservableCollection<DistanceItem> DistanceList
        {
            get
            {
                if (this.distanceList == null)
                {
                    this.distanceList = new ObservableCollection<DistanceItem>
                    {
                        null,
                        new DistanceItem(0, 50, "0 - 50 km"),
                        new DistanceItem(50, 100, "50 - 100 km"),
                        new DistanceItem(100, 150, "100 - 150 km"),
                        new DistanceItem(150, 200, "150 - 200 km"),
                        new DistanceItem(200, 250, "200 - 250 km"),
                        new DistanceItem(250, 300, "250 - 300 km"),
                        new DistanceItem(300, 350, "300 - 350 km"),
                        new DistanceItem(350, 400, "350 - 400 km"),
                        new DistanceItem(400, 450, "400 - 450 km"),
                        new DistanceItem(450, 500, "450 - 500 km"),
                        new DistanceItem(500, 100000, ">500 km")
                   };
                }
                return this.distanceList;
            }
        }

        DistanceItem distance;

        /// <summary>
        /// The selected band's LowerBound and UpperBound become the distance filter of a combined
        /// search. A null band sends null for both.
        /// </summary>
        public DistanceItem Distance
        {
            get { return this.distance; }
            set { this.SetProperty(ref this.distance, value, nameof(this.Distance)); }
        }
        #endregion
        #endregion
    }
}
