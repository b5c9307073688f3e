/*
 * Code-behind for the database view. It passes the view's height to the view model, clears the
 * current category's selection on Escape, and refreshes one of three data grids when asked. It
 * subscribes to RefreshDatabaseItemMessage on the MVVM Light default messenger in its load handler
 * and unsubscribes in its unload handler, so refresh requests reach it only while it is loaded.
 * Each message picks a grid by the simple name of the type it carries.
 */
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using Application = System.Windows.Application;
using Cursors = System.Windows.Input.Cursors;

namespace DorsaTia.Views
{
    public partial class DatabaseView
    {
        public DatabaseViewModel DataContext { get => (DatabaseViewModel)base.DataContext; set => base.DataContext = value; }

        public DatabaseView()
        {
            this.InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Register<RefreshDatabaseItemMessage>(this, OnRefreshDatabaseItem);
        }

        private void OnUnLoaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister<RefreshDatabaseItemMessage>(this);
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (DataContext != null)
            {
                // The height is copied only while the view is visible, so size changes while it is
                // hidden leave the view model's Height unchanged.
                if (this.IsVisible)
                {
                    DataContext.Height = this.ActualHeight;
                }
            }
        }

        private void OnDataGridKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Only the selection list of the category now shown is cleared, and then the map
                // is reinitialised. Any other category, or a null context, does nothing.
                switch (DataContext?.SelectedCategory)
                {
                    case DatabaseCategoryEnum.Tracks:
                        DataContext?.SelectedTracks.Clear();
                        DataContext?.InitMap();
                        break;
                    case DatabaseCategoryEnum.Routes:
                        DataContext?.SelectedRoutes.Clear();
                        DataContext?.InitMap();
                        break;
                    case DatabaseCategoryEnum.POIs:
                        DataContext?.SelectedPOIs.Clear();
                        DataContext?.InitMap();
                        break;
                }
            }
        }

        public void OnRefreshDatabaseItem(RefreshDatabaseItemMessage message)
        {
            // Matches on the short type name. For example, a message whose Type is a class named
            // Route refreshes the routes grid; any other name is ignored.
            switch (message.Type.Name)
            {
                case "Track":
                    CustomDataGridTracks.Items.Refresh();
                    break;
                case "Route":
                    CustomDataGridRoutes.Items.Refresh();
                    break;
                case "POI":
                    CustomDataGridPOIs.Items.Refresh();
                    break;

            }
        }
    }
}
