/*
 * Keeps one process-wide dialog window and its view model for the itinerary items of a route, and
 * creates both lazily. Open stores the main view model, refills the items and shows the window.
 * Close drops both objects so the next Open builds new ones.
 */
using System.Windows;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;
using DorsaTia.Views;

namespace DorsaTia.Managers
{
    public class ItineraryItemsManager
    {
        #region Private Members

        private MainViewModel MainViewModel { get; set; }
        private ItineraryItemsDialogView itineraryItemsDialogView;
        private ItineraryItemsDialogViewModel itineraryItemsDialogViewModel;

        #endregion

        #region Public Members

        public bool IsOpen { get; set; }
        
        public ItineraryItemsDialogView ItineraryItemsDialogView
        {
            get
            {
                if (itineraryItemsDialogView == null)
                {
                    itineraryItemsDialogView = new ItineraryItemsDialogView();
                    // Needs MainViewModel, which only Open sets. A Parent that is not a Window
                    // makes this cast throw.
                    itineraryItemsDialogView.Owner = (Window)MainViewModel.Parent;
                    itineraryItemsDialogView.DataContext = ItineraryItemsDialogViewModel;
                }
                return itineraryItemsDialogView;
            }
        }

        public ItineraryItemsDialogViewModel ItineraryItemsDialogViewModel
        {
            get
            {
                if (itineraryItemsDialogViewModel == null)
                {
                    itineraryItemsDialogViewModel = new ItineraryItemsDialogViewModel(MainViewModel);
                }
                return itineraryItemsDialogViewModel;
            }
        }

        public static ItineraryItemsManager Current
        {
            get
            {
                if (current == null)
                    current = new ItineraryItemsManager();
                return current;
            }
        }

        #endregion

        #region Construtors

        private ItineraryItemsManager()
        {

        }

        #endregion

        public void Open(MainViewModel mainViewModel, RouteViewModel route)
        {
            this.MainViewModel = mainViewModel;
            // Items are cleared first, so a null or invalid route leaves the dialog empty instead
            // of showing the previous route.
            ItineraryItemsDialogViewModel.ItineraryItems.Clear();

            if (route?.IsValid == true)
                ItineraryItemsDialogViewModel.RefreshItineraryItems(route);

            if (!IsOpen)
                IsOpen = true;

            // A window that is not loaded, for example one already closed, is dropped and rebuilt
            // by the getter before showing; the view model is kept. On the very first Open the new
            // window is not loaded yet, so it is rebuilt once more, which does no harm.
            if (ItineraryItemsDialogView.IsLoaded)
            {
                ItineraryItemsDialogView.Show();
            }
            else
            {
                itineraryItemsDialogView = null;
                ItineraryItemsDialogView.Show();
            }

            // Setting Topmost on and then off brings the window to the front without leaving it
            // always on top.
            ItineraryItemsDialogView.Topmost = true;
            ItineraryItemsDialogView.Topmost = false;

        }

        public void Close()
        {
            // When IsOpen is false nothing happens, even if a window still exists.
            if (IsOpen)
            {
                IsOpen = false;
                ItineraryItemsDialogView.Close();
                itineraryItemsDialogView = null;
                itineraryItemsDialogViewModel = null;
            }
        }

        private static ItineraryItemsManager current;

    }
}
