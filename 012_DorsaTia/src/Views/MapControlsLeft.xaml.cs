namespace DorsaTia.Views
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    using GalaSoft.MvvmLight.Messaging;

    using DorsaTia.Helpers;
    using DorsaTia.Managers;
    using DorsaTia.Messages;
    using DorsaTia.ViewModels;

    /// <summary>
    /// Interaction logic for MapControlsLeft.xaml.
    /// </summary>
    public partial class MapControlsLeft : UserControl
    {
        #region Properties

        /// <summary>
        /// The parent name property.
        /// </summary>
        public static readonly DependencyProperty ParentNameProperty = DependencyProperty.Register(
            nameof(ParentName),
            typeof(string),
            typeof(MapControlsLeft),
            new PropertyMetadata(null));

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="MapControlsLeft"/> class.
        /// </summary>
        public MapControlsLeft()
        {
            // The default messenger holds this registration for the control's lifetime; no
            // unregister is shown here.
            this.InitializeComponent();

            // Register to messages
            Messenger.Default.Register<MapSizeChangedMessage>(this, this.OnMapSizeChanged);
        }

        /// <summary>
        /// Gets or sets the parent name.
        /// </summary>
        public string ParentName
        {
            get => (string)this.GetValue(ParentNameProperty);
            set => this.SetValue(ParentNameProperty, value);
        }

        /// <summary>
        /// Called when map size was changed.
        /// </summary>
        /// <param name="message">The message.</param>
        private void OnMapSizeChanged(MapSizeChangedMessage message)
        {
            // Check input
            if (message.ParentName != this.ParentName)
            {
                // Several map views share the message, so only the one whose parent name matches
                // reacts; a null name on both sides also matches.
                return;
            }
            // Ignores size changes raised by anything other than a Bing map.
            if (!(message.Args.Source is Microsoft.Maps.MapControl.WPF.Map map))
            {
                return;
            }

            // Below 370 units of map height the side buttons are hidden instead of being clipped.
            if (map.ActualHeight < 370)
            {
                this.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Called when export track was right clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arg.</param>
        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The menu is rebuilt on every right press, before the button opens it, so it reflects
            // the current export settings.
            if (e.ChangedButton == MouseButton.Right)
            {
                this.CreateContextMenu();
            }
        }

        /// <summary>
        /// Create context menu for export route button.
        /// </summary>
        private void CreateContextMenu()
        {
            try
            {
                if (this.DataContext == null)
                {
                    // Without a data context the menu is left as it was.
                    return;
                }

                // Add context menu
                ContextMenu contextMenu = this.buttonExportCurrentRoute.ContextMenu;

                // With no export settings at all, the old items stay in the menu.
                if (ExportRouteManager.Current.SettingsList.Any())
                {
                    // Remove existing context menu items
                    if (contextMenu.Items.OfType<MenuItem>().Any())
                    {
                        // The first menu item is kept as a fixed entry and every later one is
                        // removed before rebuilding, so items are not duplicated.
                        foreach (MenuItem menuItem in contextMenu.Items.OfType<MenuItem>().Skip(1).ToList())
                        {
                            contextMenu.Items.Remove(menuItem);
                        }
                    }

                    // Add context menu item for all enabled routes
                    foreach (ExportRouteSettings settings in ExportRouteManager.Current.SettingsList.Where(s => s.IsEnabled))
                    {
                        CreateContextMenuIcon(contextMenu, settings);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only traced, leaving the menu partly rebuilt.
                Trace.WriteLine($"MapControlsLeft.OnLoaded failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Create a icons from list.
        /// </summary>
        /// <param name="contextMenu">The context menu.</param>
        /// <param name="settings">The export route settings.</param>
        private static void CreateContextMenuIcon(ContextMenu contextMenu, ExportRouteSettings settings)
        {
            try
            {
                // Check input
                if (settings == null || string.IsNullOrEmpty(settings.DisplayName))
                {
                    // Settings without a display name get no menu entry.
                    return;
                }

                // Create context menu item
                MenuItem menuItem = new MenuItem();
                // The header reads as "Name (FMT)", built from the display name and the format
                // short name.
                menuItem.Header = settings.DisplayName + " (" + settings.ExportFormatShortName + ")";

                // Create icon
                string iconText = !string.IsNullOrEmpty(settings.ExportRouteTargetIcon) ? settings.ExportRouteTargetIcon : "\xE122";
                menuItem.Icon = new TextBlock()
                {
                    Text = iconText,
                    FontFamily = new FontFamily("Segoe MDL2 Assets"),
                    FontSize = 16 * MainViewModel.Current.UIZoomFactor,
                    Foreground = new SolidColorBrush(ColorHelper.FromHexString("#FFA500")),
                    Margin = new Thickness(0, -3, 0, 0)
                };

                menuItem.FontFamily = new FontFamily("Segoe UI");
                menuItem.FontSize = 20 * MainViewModel.Current.UIZoomFactor;
                menuItem.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                // The GUID travels in Tag and is sent on click as a string, so the export request
                // names the target by its identifier.
                menuItem.Tag = settings.GUID;
                menuItem.Click += (a, b) =>
                {
                    try
                    {
                        Messenger.Default.Send(new ExportRouteRequestMessage((string)menuItem.Tag));
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"MapControlsLeft.CreateContextMenu.Click failed: {ex}", "Error");
                    }
                };

                // Add menu item
                contextMenu.Items.Add(menuItem);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MapControlsLeft.CreateContextMenuIcon failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Called when long click button context opening.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arg.</param>
        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                // Scale context menu item icon size
                var items = (sender as Button).ContextMenu.Items;
                // Font and height scale with the saved zoom factor; e.g. at 1.5 the font becomes
                // 30 and the item height 51.
                foreach (MenuItem menuItem in items.OfType<MenuItem>())
                {
                    menuItem.FontSize = 20 * Properties.Settings.Default.UIZoomFactor;
                    menuItem.Height = 34 * Properties.Settings.Default.UIZoomFactor;
                    // Items built here use a TextBlock icon, so this margin applies only to Image
                    // icons.
                    if (menuItem.Icon is Image icon)
                    {
                        icon.Margin = new Thickness(2);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MapControlsLeft.OnContextMenuOpening failed: {ex}", "Error");
            }
        }
    }
}
