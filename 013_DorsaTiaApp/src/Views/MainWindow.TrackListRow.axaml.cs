/*
 * Builds in code the visual tree for one row of the track list: a dock panel that holds the row
 * view and carries a context menu of track actions. Each menu item gets a localized header and
 * sometimes a level-based visibility from markup extensions, an icon, and either a command binding
 * or a Click handler on the owning MainWindow. The service provider passed to Build serves two
 * purposes: it locates the root MainWindow, and it is wrapped by TrackRowValueTarget so each
 * extension sees the menu item and property it is filling. Command and visibility bindings resolve
 * against the DataContext of the nearest ListBox ancestor, not against the row's own data item.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using DorsaTia.App.Localization;

#pragma warning disable SAP007, MA0026

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    private partial class TrackRowTemplate
    {
        public static object Build(IServiceProvider serviceProvider)
        {
            // The root object must be a MainWindow, or the cast throws InvalidCastException. If
            // the provider returns no IRootObjectProvider, the RootObject access throws
            // NullReferenceException, despite the null-forgiving operator.
            var window = (MainWindow)((IRootObjectProvider)serviceProvider.GetService(typeof(IRootObjectProvider))!).RootObject;

            // A non-null Background makes the empty parts of the panel hit-testable, so
            // right-clicks and drag starts register anywhere in the row, not only over the row's
            // text.
            var panel = new DockPanel
            {
                Margin = new Thickness(2, 1, 2, 1),
                Background = new ImmutableSolidColorBrush(16777215u),
            };
            // Both row gestures go to the window's handlers, so every row built from this template
            // shares one context-request and drag-start logic.
            panel.ContextRequested += window.OnListItemContextRequested;
            panel.PointerPressed += window.OnListItemDragStart;

            var menu = new ContextMenu();
            panel.ContextMenu = menu;
            // The style class lets styles select this menu apart from other context menus, and the
            // offsets shift it slightly away from the pointer.
            menu.Classes.Add("td8-trackzeile");
            menu.Opacity = 0.95;
            menu.HorizontalOffset = 5;
            menu.VerticalOffset = 5;

            // Items appear in the menu in the order they are created here, because
            // AddTrackRowMenuItem appends each one as it is built.
            var selectAll = AddTrackRowMenuItem(menu, serviceProvider, "Menu_SelectAll", TrackRowSymbolIcon("\ue179"));
            selectAll.Bind(MenuItem.CommandProperty, TrackRowListBinding("TrackList.SelectAllCommand"));

            var unselectAll = AddTrackRowMenuItem(menu, serviceProvider, "Menu_UnselectAll", TrackRowSymbolIcon("\ue179"));
            unselectAll.Bind(MenuItem.CommandProperty, TrackRowListBinding("TrackList.UnselectAllCommand"));

            var removeAllExceptThis = AddTrackRowMenuItem(menu, serviceProvider, "Menu_RemoveAllExceptThis", TrackRowSymbolIcon("\ue107"));
            removeAllExceptThis.Bind(MenuItem.CommandProperty, TrackRowListBinding("TrackList.RemoveAllExceptThisCommand"));

            var editTrack = AddTrackRowMenuItem(menu, serviceProvider, "Menu_EditTrack", TrackRowSymbolIcon("\ue104"));
            editTrack.Click += window.OnEditTrackClick;
            // The item is shown while no editor is open (IsEditorClosed) and its sibling while
            // the track editor is open (IsTrackEditorVisible), so the close item stays hidden
            // until there is an editor to close.
            editTrack.Bind(Visual.IsVisibleProperty, TrackRowListBinding("IsEditorClosed"));

            var closeEditor = AddTrackRowMenuItem(menu, serviceProvider, "Menu_CloseTrackEditor", TrackRowSymbolIcon("\ue104"));
            closeEditor.Click += window.OnCloseEditorClick;
            closeEditor.Bind(Visual.IsVisibleProperty, TrackRowListBinding("IsTrackEditorVisible"));

            // Letter icons are plain text; the negative top margin pulls the large character up so
            // it lines up with the symbol icons.
            var manageHashtags = AddTrackRowMenuItem(menu, serviceProvider, "Mn_ManageHashtags", TrackRowLetterIcon("#", 24, -8, null));
            manageHashtags.Click += window.OnManageTrackHashTagsClick;
            // Only the user level decides this item's visibility; no view model property is bound
            // to IsVisible here.
            SetTrackRowLevelVisibility(manageHashtags, serviceProvider, "Advanced");

            var convertTrack = AddTrackRowMenuItem(menu, serviceProvider, "Menu_ConvertTrackToRoute", TrackRowSymbolIcon("\ue72d"));
            convertTrack.Bind(MenuItem.CommandProperty, TrackRowListBinding("ConvertTrackToRouteCommand"));

            var convertAllTracks = AddTrackRowMenuItem(menu, serviceProvider, "Menu_ConvertAllTracksToRoutes", TrackRowSymbolIcon("\ue72d"));
            convertAllTracks.Bind(MenuItem.CommandProperty, TrackRowListBinding("ConvertAllTracksToRoutesCommand"));

            var mergeChecked = AddTrackRowMenuItem(menu, serviceProvider, "MenuItem_MergeSelectedTracks", TrackRowSymbolIcon("\ue71b"));
            mergeChecked.Bind(MenuItem.CommandProperty, TrackRowListBinding("MergeCheckedTracksCommand"));

            var reverseTrack = AddTrackRowMenuItem(menu, serviceProvider, "Menu_ReverseTrack", TrackRowSymbolIcon("\ue1ca"));
            reverseTrack.Bind(MenuItem.CommandProperty, TrackRowListBinding("TrackList.ReverseSelectedCommand"));

            var renameTrack = AddTrackRowMenuItem(menu, serviceProvider, "Menu_RenameTrack", TrackRowSymbolIcon("\ue087"));
            renameTrack.Click += window.OnRenameTrackClick;

            var duplicate = AddTrackRowMenuItem(menu, serviceProvider, "Menu_Duplicate", TrackRowSymbolIcon("\ue8f2"));
            duplicate.Bind(MenuItem.CommandProperty, TrackRowListBinding("TrackList.DuplicateSelectedCommand"));

            var calculateElevation = AddTrackRowMenuItem(menu, serviceProvider, "Tr_CalculateElevation", TrackRowSymbolIcon("\ue9d9"));
            calculateElevation.Click += window.OnCalculateElevationClick;
            // Visibility follows the view model flag, while the Click handler still runs on the
            // window.
            calculateElevation.Bind(Visual.IsVisibleProperty, TrackRowListBinding("IsElevationCalculationAllowed"));

            var removeElevation = AddTrackRowMenuItem(menu, serviceProvider, "Tr_RemoveElevation", TrackRowSymbolIcon("\ue9d9"));
            removeElevation.Click += window.OnRemoveElevationClick;
            // Removing elevation has no view model condition, only the user-level gate.
            SetTrackRowLevelVisibility(removeElevation, serviceProvider, "Expert");

            var routingOverlay = AddTrackRowMenuItem(menu, serviceProvider, "Mn_CreateRoutingOverlay", TrackRowSymbolIcon("\ue81e"));
            routingOverlay.Click += window.OnCreateRoutingOverlayClick;
            routingOverlay.Bind(Visual.IsVisibleProperty, TrackRowListBinding("IsRoutingOverlayCreationAllowed"));

            var changeColor = AddTrackRowMenuItem(menu, serviceProvider, "Menu_ChangeColor", TrackRowSymbolIcon("\ue2b1"));
            changeColor.Click += window.OnChangeTrackColorClick;

            var resetColor = AddTrackRowMenuItem(menu, serviceProvider, "Menu_ResetColor", TrackRowSymbolIcon("\ue2b1"));
            resetColor.Click += window.OnResetTrackColorClick;

            var gpxPreview = AddTrackRowMenuItem(menu, serviceProvider, "Tr_GpxPreview", TrackRowSymbolIcon("\ue179"));
            gpxPreview.Click += window.OnGpxPreviewClick;
            SetTrackRowLevelVisibility(gpxPreview, serviceProvider, "Expert");

            var openInGoogleMaps = AddTrackRowMenuItem(menu, serviceProvider, "Tr_OpenInGoogleMaps", TrackRowLetterIcon("G", 22, -4, "Arial"));
            openInGoogleMaps.Click += window.OnOpenInGoogleMapsClick;
            // The two online items share one flag, so they are always shown or hidden together.
            openInGoogleMaps.Bind(Visual.IsVisibleProperty, TrackRowListBinding("IsOnlineAllowed"));

            var openInTomTom = AddTrackRowMenuItem(menu, serviceProvider, "Tr_OpenInTomTom", TrackRowLetterIcon("T", 22, -4, "Arial"));
            openInTomTom.Click += window.OnOpenInTomTomClick;
            openInTomTom.Bind(Visual.IsVisibleProperty, TrackRowListBinding("IsOnlineAllowed"));

            var addToDatabase = AddTrackRowMenuItem(menu, serviceProvider, "MenuItem_AddToLocalGPXDatabase", TrackRowSymbolIcon("\ue16c"));
            addToDatabase.Click += window.OnAddTrackToDatabaseClick;
            addToDatabase.Bind(Visual.IsVisibleProperty, TrackRowListBinding("IsLocalGpxDatabaseAllowed"));

            var addAllToDatabase = AddTrackRowMenuItem(menu, serviceProvider, "MenuItem_AddAllToTheLocalGPXDatabase", TrackRowSymbolIcon("\ue16c"));
            addAllToDatabase.Click += window.OnAddAllTracksToDatabaseClick;
            addAllToDatabase.Bind(Visual.IsVisibleProperty, TrackRowListBinding("IsAddAllTracksToDatabaseAllowed"));

            // With DockPanel's default LastChildFill, this only child fills the whole row inside
            // the margin.
            panel.Children.Add(new TrackListItemView());

            return panel;
        }

        /// <summary>
        /// Creates the item, appends it to the menu, asks TrExtension for the header value with
        /// this item and HeaderProperty as its target, and then either binds or sets that value.
        /// Icons are assigned directly.
        /// </summary>
        private static MenuItem AddTrackRowMenuItem(ContextMenu menu, IServiceProvider serviceProvider, string headerKey, Control icon)
        {
            var item = new MenuItem();
            menu.Items.Add(item);
            var header = new TrExtension(headerKey).ProvideValue(new TrackRowValueTarget(serviceProvider, item, HeaderedSelectingItemsControl.HeaderProperty));
            SetOrBindTrackRowValue(item, HeaderedSelectingItemsControl.HeaderProperty, header);
            item.Icon = icon;
            return item;
        }

        private static void SetTrackRowLevelVisibility(MenuItem item, IServiceProvider serviceProvider, string level)
        {
            // LevelExtension may return a binding, so visibility can change later with the user
            // level, or a fixed value. SetOrBindTrackRowValue handles both cases.
            var isVisible = new LevelExtension(level).ProvideValue(new TrackRowValueTarget(serviceProvider, item, Visual.IsVisibleProperty));
            SetOrBindTrackRowValue(item, Visual.IsVisibleProperty, isVisible);
        }

        /// <summary>
        /// An extension result that is an IBinding is attached so it keeps updating. Anything else,
        /// including a plain string header or a bool, is stored once as a local value. A null value
        /// is stored as null.
        /// </summary>
        private static void SetOrBindTrackRowValue(AvaloniaObject target, AvaloniaProperty property, object? value)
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
        /// The source found is the ListBox control itself, so the path must go through its
        /// DataContext. For example, "TrackList.SelectAllCommand" becomes
        /// "DataContext.TrackList.SelectAllCommand" on the nearest ListBox. The search walks
        /// logical parents because a context menu opens in a popup with its own visual root, so a
        /// visual-tree search from the item would not reach the list.
        /// </summary>
        private static Binding TrackRowListBinding(string viewModelPath) => new("DataContext." + viewModelPath)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ListBox),
                Tree = TreeType.Logical,
            },
        };

        /// <summary>
        /// All symbol icons share one icon font and size. Their foreground colour is the same as
        /// the one used by TrackRowLetterIcon.
        /// </summary>
        private static TextBlock TrackRowSymbolIcon(string glyph) => new()
        {
            FontFamily = new FontFamily("Segoe MDL2 Assets"),
            Text = glyph,
            FontSize = 16,
            Foreground = new ImmutableSolidColorBrush(4294944000u),
        };

        private static TextBlock TrackRowLetterIcon(string text, double fontSize, double topMargin, string? fontFamily)
        {
            var icon = new TextBlock
            {
                Text = text,
                FontSize = fontSize,
                Foreground = new ImmutableSolidColorBrush(4294944000u),
                Margin = new Thickness(0, topMargin, 0, 0),
            };
            // A null family leaves the TextBlock on its inherited font; the letter icons above
            // pass one for "G" and "T" but not for "#".
            if (fontFamily != null)
            {
                icon.FontFamily = new FontFamily(fontFamily);
            }
            return icon;
        }

        /// <summary>
        /// Answers requests for IProvideValueTarget with itself and passes every other service
        /// request to the wrapped provider. Extensions therefore keep access to the real root
        /// object and other services, while seeing the menu item and property they are filling as
        /// their target.
        /// </summary>
        private sealed class TrackRowValueTarget : IServiceProvider, IProvideValueTarget
        {
            private readonly IServiceProvider _inner;

            public TrackRowValueTarget(IServiceProvider inner, object targetObject, object targetProperty)
            {
                _inner = inner;
                TargetObject = targetObject;
                TargetProperty = targetProperty;
            }

            public object TargetObject { get; }

            public object TargetProperty { get; }

            public object? GetService(Type serviceType) =>
                serviceType == typeof(IProvideValueTarget) ? this : _inner.GetService(serviceType);
        }
    }
}
