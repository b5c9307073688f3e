/*
 * Supplies the list and the two merge commands for a popup that merges the currently chosen route
 * with another one. Each time IsOpen becomes true, the OnPropertyChanged override refills Routes
 * from MainViewModel.Routes, keeping only entries that IsOfferableAsMergePartner accepts, so the
 * list reflects the state at the moment of opening. The bound Route is the first operand of every
 * merge and the command parameter is the second; both commands hand that pair to MainViewModel,
 * which performs the merge.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Commands;
using DorsaTia.Contracts;

namespace DorsaTia.ViewModels
{
    public class SelectRoutePopupViewModel : ViewModelBase, IPopupCommandProvider
    {
        private MainViewModel MainViewModel { get; }

        private ObservableCollection<RouteViewModel> routes;

        /// <summary>
        /// Created on first read, so bindings never see null; the same instance is cleared and
        /// refilled rather than replaced, which keeps existing bindings attached to it.
        /// </summary>
        public ObservableCollection<RouteViewModel> Routes
        {
            get
            {
                if (routes == null)
                    routes = new ObservableCollection<RouteViewModel>();
                return routes;
            }
        }

        private RouteViewModel route;

        /// <summary>
        /// The route the merge is applied to; MergeRoutesInsert and MergeRoutesAppend receive it as
        /// their first argument.
        /// </summary>
        public RouteViewModel Route
        {
            get { return route; }
            set
            {
                SetProperty(ref route, value);
            }
        }

        public SelectRoutePopupViewModel(MainViewModel mainViewModel)
        {
            this.MainViewModel = mainViewModel;
        }

        /// <summary>
        /// A route can only serve as a merge partner when it is neither the selected
        /// route nor a route whose GPX file failed to hydrate.
        /// </summary>
        internal static bool IsOfferableAsMergePartner(RouteViewModel route)
        {
            if (route == null)
                return false;
            if (route.IsSelected)
                return false;
            if (route.HasHydrationFailed)
                return false;
            return true;
        }

        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The refill happens only for the IsOpen notification and only when it became true;
            // closing leaves the list as it was.
            if (propertyName == nameof(IsOpen))
            {
                if (IsOpen)
                {
                    Routes.Clear();
                    foreach (var route in MainViewModel.Routes.Where(IsOfferableAsMergePartner))
                    {
                        Routes.Add(route);
                    }
                }
            }

            base.OnPropertyChanged(propertyName);
        }

        private bool isOpen;

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                SetProperty(ref isOpen, value);
            }
        }

        ICommand mergeRouteInsertCommand;

        public ICommand MergeRouteInsertCommand
        {
            // Can always execute; the parameter is cast directly, so a parameter of another type
            // throws and null is passed on as null.
            get { return mergeRouteInsertCommand ?? (mergeRouteInsertCommand = new CommandHandler(route => ExecuteMergeRouteInsertCommand((RouteViewModel)route), () => true)); }
        }

        private void ExecuteMergeRouteInsertCommand(RouteViewModel route)
        {
            MainViewModel.MergeRoutesInsert(Route, route);
        }

        ICommand mergeRouteAppendCommand;

        public ICommand MergeRouteAppendCommand
        {
            get { return mergeRouteAppendCommand ?? (mergeRouteAppendCommand = new CommandHandler(route => ExecuteMergeRouteAppendCommand((RouteViewModel)route), () => true)); }
        }

        private void ExecuteMergeRouteAppendCommand(RouteViewModel route)
        {
            MainViewModel.MergeRoutesAppend(Route, route);
        }

    }
}
