/*
 * Builds the visual for one row of the route list: a DockPanel that hosts a RouteListItemView and
 * carries a context menu of route actions. BuildRouteListItem adds every menu item through
 * AddMenuItem, so the menu shows items in the order they are created. Each header comes from
 * TrExtension and is applied through ApplyValue, which either binds or sets the value depending on
 * what the extension returns. Commands and most visibility flags are bound by ViewModelBinding to
 * the DataContext of the ListBox that contains the row, while a few items take their visibility
 * from LevelExtension instead. The icon helpers share one font name and one brush.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using DorsaTia.App.Localization;

namespace DorsaTia.App.Views
{
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : global::Avalonia.Controls.Window
    {
        /// <summary>
        /// Font family used to draw the escaped glyph strings that BuildRouteListItem passes to
        /// CreateSymbolIcon.
        /// </summary>
        private const string SymbolFontName = "Segoe MDL2 Assets";
        /// <summary>
        /// Being immutable, this single brush instance is shared by the icon of every menu item in
        /// every row.
        /// </summary>
        private static readonly IBrush MenuIconBrush = new ImmutableSolidColorBrush(0xFFFFA500);

        /// <summary>
        /// Called once per row; serviceProvider is passed on to the markup extensions that produce
        /// translated headers and level-based visibility.
        /// </summary>
        private Control BuildRouteListItem(IServiceProvider serviceProvider)
        {
            // The panel gets a background brush so pointer input over its empty area is hit-tested
            // by the panel, letting drag and context requests start anywhere in the row.
            var panel = new DockPanel
            {
                Margin = new Thickness(2, 1, 2, 1),
                Background = new ImmutableSolidColorBrush(0x00FFFFFF)
            };
            panel.ContextRequested += OnListItemContextRequested;
            panel.PointerPressed += OnListItemDragStart;

            // Each row gets its own ContextMenu instance, and its items appear in the same order
            // as the AddMenuItem calls below.
            var menu = new ContextMenu();
            panel.ContextMenu = menu;

            var removeAllExceptThis = AddMenuItem(menu, "Menu_RemoveAllExceptThis", CreateSymbolIcon("\uE107"), serviceProvider);
            // This command is read from the list's view model via ViewModelBinding, not from the
            // row's own DataContext.
            removeAllExceptThis.Bind(MenuItem.CommandProperty, ViewModelBinding("RoutesList.RemoveAllExceptThisCommand"));

            var editRoute = AddMenuItem(menu, "Menu_EditRoute", CreateSymbolIcon("\uE104"), serviceProvider);
            editRoute.Click += OnEditRouteClick;
            // An item whose IsVisible binding yields false is hidden, so the menu contents change
            // with view-model state such as CanEditRoute.
            editRoute.Bind(Visual.IsVisibleProperty, ViewModelBinding("CanEditRoute"));

            var closeEditor = AddMenuItem(menu, "Menu_CloseRouteEditor", CreateSymbolIcon("\uE109"), serviceProvider);
            closeEditor.Click += OnCloseEditorClick;
            closeEditor.Bind(Visual.IsVisibleProperty, ViewModelBinding("IsRouteEditorVisible"));

            // The text icon is drawn larger than the symbol icons, and its negative top margin
            // shifts it upward within the icon slot.
            var manageHashtags = AddMenuItem(menu, "Mn_ManageHashtags", new TextBlock
            {
                Text = "#",
                FontSize = 24,
                Foreground = MenuIconBrush,
                Margin = new Thickness(0, -8, 0, 0)
            }, serviceProvider);
            manageHashtags.Click += OnManageRouteHashTagsClick;
            // Here visibility comes from LevelExtension with the level name "Expert" rather than
            // from a view-model property, so this item is governed by that extension's result.
            SetLevelVisibility(manageHashtags, "Expert", serviceProvider);

            var mergeRoute = AddMenuItem(menu, "Tr_MergeWithAnotherRoute", CreateSymbolIcon("\uE104"), serviceProvider);
            mergeRoute.Click += OnMergeRouteClick;
            mergeRoute.Bind(Visual.IsVisibleProperty, ViewModelBinding("CanMergeRoute"));

            var convertToTrack = AddMenuItem(menu, "Menu_ConvertRouteToTrack", CreateSymbolIcon("\uE72D"), serviceProvider);
            convertToTrack.Bind(MenuItem.CommandProperty, ViewModelBinding("ConvertRouteToTrackCommand"));

            var convertAllToTracks = AddMenuItem(menu, "Menu_ConvertAllRoutesToTracks", CreateSymbolIcon("\uE72D"), serviceProvider);
            convertAllToTracks.Bind(MenuItem.CommandProperty, ViewModelBinding("ConvertAllRoutesToTracksCommand"));

            var reverseRoute = AddMenuItem(menu, "Menu_ReverseRoute", CreateSymbolIcon("\uE1CA"), serviceProvider);
            reverseRoute.Bind(MenuItem.CommandProperty, ViewModelBinding("RoutesList.ReverseSelectedCommand"));

            var renameRoute = AddMenuItem(menu, "Menu_RenameRoute", CreateSymbolIcon("\uE087"), serviceProvider);
            renameRoute.Click += OnRenameRouteClick;

            var duplicate = AddMenuItem(menu, "Menu_Duplicate", CreateSymbolIcon("\uE8F2"), serviceProvider);
            duplicate.Bind(MenuItem.CommandProperty, ViewModelBinding("RoutesList.DuplicateSelectedCommand"));

            var splitIntoDays = AddMenuItem(menu, "Rt_Menu_SplitIntoTravelingDays", CreateSymbolIcon("\uE8C6"), serviceProvider);
            splitIntoDays.Click += OnSplitIntoTravelingDaysClick;
            splitIntoDays.Bind(Visual.IsVisibleProperty, ViewModelBinding("CanSplitIntoTravelingDays"));

            var routingOverlay = AddMenuItem(menu, "Mn_CreateRoutingOverlay", CreateSymbolIcon("\uE81E"), serviceProvider);
            routingOverlay.Click += OnCreateRoutingOverlayClick;
            routingOverlay.Bind(Visual.IsVisibleProperty, ViewModelBinding("CanCreateRoutingOverlay"));

            var exportRoute = AddMenuItem(menu, "Menu_ExportRoute", CreateSymbolIcon("\uE105"), serviceProvider);
            exportRoute.Click += OnExportRouteDialogClick;
            SetLevelVisibility(exportRoute, "Advanced", serviceProvider);

            var exportAllRoutes = AddMenuItem(menu, "Tr_ExportAllRoutes", CreateSymbolIcon("\uEA35"), serviceProvider);
            exportAllRoutes.Click += OnExportAllRoutesClick;
            exportAllRoutes.Bind(Visual.IsVisibleProperty, ViewModelBinding("HasMultipleRoutes"));

            var changeColor = AddMenuItem(menu, "Menu_ChangeColor", CreateSymbolIcon("\uE2B1"), serviceProvider);
            changeColor.Click += OnChangeRouteColorClick;

            var resetColor = AddMenuItem(menu, "Menu_ResetColor", CreateSymbolIcon("\uE2B1"), serviceProvider);
            resetColor.Click += OnResetRouteColorClick;

            var gpxPreview = AddMenuItem(menu, "Tr_GpxPreview", CreateSymbolIcon("\uE179"), serviceProvider);
            gpxPreview.Click += OnGpxPreviewClick;
            SetLevelVisibility(gpxPreview, "Expert", serviceProvider);

            // Letter icons use per-letter margins, so each letter is nudged separately within the
            // icon slot.
            var openInGoogleMaps = AddMenuItem(menu, "Tr_OpenInGoogleMaps", CreateLetterIcon("G", new Thickness(0, -2, 0, 0)), serviceProvider);
            openInGoogleMaps.Click += OnOpenInGoogleMapsClick;
            openInGoogleMaps.Bind(Visual.IsVisibleProperty, ViewModelBinding("HasRouteCenterPoint"));

            var openInKurviger = AddMenuItem(menu, "Tr_OpenInKurviger", CreateLetterIcon("K", new Thickness(-2, -2, 2, 0)), serviceProvider);
            openInKurviger.Click += OnOpenInKurvigerClick;
            openInKurviger.Bind(Visual.IsVisibleProperty, ViewModelBinding("HasRouteCenterPoint"));

            var openInMapChannels = AddMenuItem(menu, "Tr_OpenInMapChannels", CreateLetterIcon("M", new Thickness(-2, -2, 0, 0)), serviceProvider);
            openInMapChannels.Click += OnOpenInMapChannelsClick;
            // negate: true routes the value through BoolConverters.Not, so the item shows while
            // Settings.IsMapChannelsHidden is false.
            openInMapChannels.Bind(Visual.IsVisibleProperty, ViewModelBinding("Settings.IsMapChannelsHidden", negate: true));

            var openInTomTom = AddMenuItem(menu, "Tr_OpenInTomTom", CreateLetterIcon("T", new Thickness(-2, -2, 2, 0)), serviceProvider);
            openInTomTom.Click += OnOpenInTomTomClick;
            openInTomTom.Bind(Visual.IsVisibleProperty, ViewModelBinding("HasRouteCenterPoint"));

            var addToDatabase = AddMenuItem(menu, "MenuItem_AddRouteToLocalGPXDatabase", CreateSymbolIcon("\uE16C"), serviceProvider);
            addToDatabase.Click += OnAddRouteToDatabaseClick;
            addToDatabase.Bind(Visual.IsVisibleProperty, ViewModelBinding("CanAddRouteToDatabase"));

            var addAllToDatabase = AddMenuItem(menu, "MenuItem_AddAllToTheLocalGPXDatabase", CreateSymbolIcon("\uE16C"), serviceProvider);
            addAllToDatabase.Click += OnAddAllRoutesToDatabaseClick;
            addAllToDatabase.Bind(Visual.IsVisibleProperty, ViewModelBinding("CanAddAllRoutesToDatabase"));

            var createPoiSnapshot = AddMenuItem(menu, "MenuItem_CreatePOISnapshot", CreateSymbolIcon("\uE1CF"), serviceProvider);
            createPoiSnapshot.Click += OnCreatePoiSnapshotClick;
            createPoiSnapshot.Bind(Visual.IsVisibleProperty, ViewModelBinding("CanCreatePoiSnapshot"));

            var readPoiSnapshot = AddMenuItem(menu, "MenuItem_ReadPOISnapshot", CreateSymbolIcon("\uE1CF"), serviceProvider);
            readPoiSnapshot.Click += OnReadPoiSnapshotClick;
            readPoiSnapshot.Bind(Visual.IsVisibleProperty, ViewModelBinding("CanReadPoiSnapshot"));

            // The separator sets the last two items, description editing and upload, apart from
            // the route actions above it.
            menu.Items.Add(new Separator());

            var editDescription = AddMenuItem(menu, "Menu_EditDescription", CreateSymbolIcon("\uE8A5"), serviceProvider);
            editDescription.Click += OnEditDescriptionClick;

            var uploadToCloud = AddMenuItem(menu, "Menu_UploadToCloud", CreateSymbolIcon("\uE753"), serviceProvider);
            uploadToCloud.Click += OnUploadRouteToCloudClick;
            // With negate: true the upload item is visible only while IsDropBoxAuthenticated is
            // false.
            uploadToCloud.Bind(Visual.IsVisibleProperty, ViewModelBinding("IsDropBoxAuthenticated", negate: true));

            // The row view is added after the menu setup and is the panel's only child.
            panel.Children.Add(new RouteListItemView());
            return panel;
        }

        /// <summary>
        /// Creates a MenuItem, appends it to the menu, and sets its header from TrExtension and its
        /// icon; the item is returned so the caller can attach Click handlers or bindings.
        /// </summary>
        private static MenuItem AddMenuItem(ContextMenu menu, string headerKey, TextBlock icon, IServiceProvider serviceProvider)
        {
            var item = new MenuItem();
            menu.Items.Add(item);
            // ProvideValue may return either a binding or a plain value, and ApplyValue handles
            // both cases.
            ApplyValue(item, HeaderedSelectingItemsControl.HeaderProperty, new TrExtension(headerKey).ProvideValue(serviceProvider));
            item.Icon = icon;
            return item;
        }

        private static void SetLevelVisibility(MenuItem item, string level, IServiceProvider serviceProvider)
        {
            // The result of LevelExtension replaces any IsVisible value, so an item should use
            // either this or a ViewModelBinding on IsVisible, not both.
            ApplyValue(item, Visual.IsVisibleProperty, new LevelExtension(level).ProvideValue(serviceProvider));
        }

        /// <summary>
        /// Lets markup-extension results be used from code: a binding result is attached with Bind,
        /// so the property keeps following its source, and any other value is stored once with
        /// SetValue.
        /// </summary>
        private static void ApplyValue(AvaloniaObject target, AvaloniaProperty property, object? value)
        {
            if (value is IBinding binding)
            {
                target.Bind(property, binding);
            }
            else
            {
                target.SetValue(property, value);
            }
        }

        /// <summary>
        /// Builds a binding on the nearest ListBox ancestor, with the path prefixed by
        /// "DataContext.". For example, "RoutesList.ReverseSelectedCommand" becomes
        /// "DataContext.RoutesList.ReverseSelectedCommand" on that ListBox. When negate is true,
        /// BoolConverters.Not flips the result, so true becomes false.
        /// </summary>
        private static Binding ViewModelBinding(string path, bool negate = false)
        {
            return new Binding("DataContext." + path)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ListBox),
                    // The menu opens in its own popup: only the logical tree leads back to the list.
                    Tree = TreeType.Logical
                },
                Converter = negate ? BoolConverters.Not : null
            };
        }

        /// <summary>
        /// Symbol icons use the shared symbol font at size 16 and the shared icon brush, with no
        /// margin.
        /// </summary>
        private static TextBlock CreateSymbolIcon(string glyph)
        {
            return new TextBlock
            {
                FontFamily = new FontFamily(SymbolFontName),
                Text = glyph,
                FontSize = 16,
                Foreground = MenuIconBrush
            };
        }

        /// <summary>
        /// Letter icons use Arial at size 22, which is larger than the symbol icons, so the caller
        /// passes a margin to position each letter.
        /// </summary>
        private static TextBlock CreateLetterIcon(string letter, Thickness margin)
        {
            return new TextBlock
            {
                FontFamily = new FontFamily("Arial"),
                Text = letter,
                FontSize = 22,
                Foreground = MenuIconBrush,
                Margin = margin
            };
        }
    }
}
