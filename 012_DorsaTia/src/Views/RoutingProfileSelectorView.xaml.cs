/*
 * Fills the selector button's context menu with one item per routing profile of the view model,
 * building items lazily on each mouse press and skipping any profile already listed. Clicking an
 * item does not change anything here; it sends a request message tagged with the route point and
 * profile GUIDs. Each time the menu opens, item fonts and heights are rescaled by the UI zoom
 * factor. Loading registers the view model's events, and unloading unregisters them and detaches
 * the view model.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Messages;
using DorsaTia.ViewModels;
using Image = System.Windows.Controls.Image;

namespace DorsaTia.Views
{
    #region RoutingProfileSelectorView

    /// <summary>
    /// Interaction logic for RoutingProfileSelectorView.xaml
    /// </summary>
    public partial class RoutingProfileSelectorView
    {
        /// <summary>
        /// Typed view of the element's DataContext; null passes through, but any object of another
        /// type makes the getter throw InvalidCastException.
        /// </summary>
        public RoutingProfileSelectorViewModel DataContext
        {
            get => (RoutingProfileSelectorViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        public RoutingProfileSelectorView()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Without a view model there is nothing to register, so the call is skipped.
            DataContext?.RegisterEvents();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            DataContext?.UnregisterEvents();
            // Clearing the view model after unregistering means a later load without a newly
            // assigned view model registers nothing.
            DataContext = null;
        }

        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Items are built on every press, before the button shows its menu; repeated presses
            // only add profiles that are not listed yet.
            CreateContextMenu();
        }

        private void CreateContextMenu()
        {
            try
            {
                // The menu itself must come from XAML; this code only adds items to it.
                if (DataContext == null || selectorButton.ContextMenu is null)
                {
                    return;
                }
                var contextMenu = selectorButton.ContextMenu;
                // create all menu items if necessary
                if (DataContext.RoutingProfiles != null && DataContext.RoutingProfiles.Any())
                {
                    foreach (var profile in DataContext.RoutingProfiles)
                    {
                        CreateContextMenuIcon(contextMenu, profile, DataContext.RoutePoint);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"RoutingProfileSelectorView.OnLoaded failed: {ex}", "Error");
            }
        }

        private static void CreateContextMenuIcon(ContextMenu contextMenu, RoutingProfileViewModel profile, EditGpxRoutePointViewModel routePoint)
        {
            try
            {
                // Duplicates are detected by header text, so two profiles with the same
                // DisplayName yield a single item.
                if (contextMenu.Items.Cast<MenuItem>().ToList().Any(i => i.Header as string == profile.DisplayName))
                {
                    return;
                }
                var item = new MenuItem();
                item.Header = profile.DisplayName;
                var i = new Image();
                // IconPath must be an absolute URI; a relative path throws, the catch logs it, and
                // that profile gets no item.
                var source = new BitmapImage(new Uri(profile.IconPath, UriKind.Absolute));
                i.Source = source;
                item.Icon = i;
                // For example, a zoom factor of 1.5 gives a font size of 36; OnContextMenuOpening
                // recomputes this before display.
                item.FontSize = 24 * MainViewModel.Current.UIZoomFactor;
                item.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
                // The tag is fixed when the item is first created, and because existing items are
                // never rebuilt, it keeps the route point GUID from that moment.
                item.Tag = new RoutingProfileReference(routePoint.GUID, profile.GUID);
                item.Click += (object a, RoutedEventArgs b) =>
                {
                    // The profile change is left to whoever handles this message on the default
                    // messenger.
                    Messenger.Default.Send(new ChangeRoutingProfileRequestMessage((RoutingProfileReference)item.Tag));
                };
                contextMenu.Items.Add(item);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"RoutingProfileSelectorView.CreateContextMenuIcon failed: {ex}", "Error");
            }
        }

        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                // update zoom factors
                foreach (var item in ((Button)sender).ContextMenu.Items.OfType<MenuItem>())
                {
                    // Sizes are reapplied on every opening from the saved settings; a factor of
                    // 1.25 gives font size 30 and height 42.5.
                    item.FontSize = 24 * DorsaTia.Properties.Settings.Default.UIZoomFactor;
                    item.Height = 34 * DorsaTia.Properties.Settings.Default.UIZoomFactor;
                    if (item.Icon is Image icon)
                    {
                        icon.Margin = new Thickness(2);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"RoutingProfileSelectorView.OnContextMenuOpening failed: {ex}", "Error");
            }
        }

        private void UserControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Keeps the inner button's enabled state in step with the control's own.
            selectorButton.IsEnabled = (bool)e.NewValue;
        }
    }

    #endregion RoutingProfileSelectorView
}
