/*
 * Shows the lower tool row of the side list and adapts it to routes or tracks. Construction, every
 * ListKind change and attaching to the visual tree run Apply, which hides the route-only tools for
 * tracks, swaps tooltips and rebinds the version buttons to DataContext members named for the
 * current kind. Clicks go to the shell found through MainWindow.ShellOwner.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using DorsaTia.App.Localization;

namespace DorsaTia.App.Views
{
    /// <summary>
    /// Mitte-unten der Liste: Routentools (Auto-Shaping, Infos, +) und
    /// Versionieren des ausgewählten Eintrags. Daten und Befehle kommen vom Shell-
    /// DataContext; „Teilen“ hängt am gewählten Eintrag der Liste.
    /// </summary>
    public partial class SideColumnBottomView : UserControl
    {
        /// <summary>
        /// Defaults to "Routes", so a view without ListKind behaves as the route list.
        /// </summary>
        public static readonly StyledProperty<string> ListKindProperty =
            AvaloniaProperty.Register<SideColumnBottomView, string>(nameof(ListKind), "Routes");

        public string ListKind
        {
            get => GetValue(ListKindProperty);
            set => SetValue(ListKindProperty, value);
        }

        /// <summary>
        /// Any value but "Tracks", ignoring case, counts as routes, null and empty included:
        /// "tracks" gives false, "Foo" gives true.
        /// </summary>
        private bool IsRoutes =>
            !string.Equals(ListKind, "Tracks", StringComparison.OrdinalIgnoreCase);

        public SideColumnBottomView()
        {
            InitializeComponent();
            Apply();
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == ListKindProperty)
            {
                Apply();
            }
        }

        /// <summary>
        /// Applying again on attach sets tooltips and bindings whether ListKind was set before or
        /// after the view entered the tree.
        /// </summary>
        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            Apply();
        }

        // Versionieren für Tracks wie für Routen: der Shell-DataContext
        // liefert je nach ListKind die passenden Befehle und Schalter. Nur
        // die Routentools (RouteOnlyTools) bleiben Routen vorbehalten.
        private void Apply()
        {
            // Named controls may still be null when ListKind changes early; Apply then does
            // nothing and a later call does the work.
            if (RouteOnlyTools == null)
            {
                return;
            }

            RouteOnlyTools.IsVisible = IsRoutes;
            ToolTip.SetTip(VersionsButton, Loc.Instance[IsRoutes ? "Sh_Tooltip_RouteVersions" : "Sh_Tooltip_TrackVersions"]);
            ToolTip.SetTip(ShareButton, Loc.Instance[IsRoutes ? "Sh_Tooltip_ShareRoute" : "Sh_Tooltip_ShareTrack"]);
            BindeFassungsKnoepfe();
        }

        private void BindeFassungsKnoepfe()
        {
            if (VersionsButton == null || UndoButton == null || RedoButton == null)
            {
                return;
            }

            // With ListKind "Tracks" the paths become OpenTrackVersionsCommand,
            // UndoTrackChangesCommand, RedoTrackChangesCommand and IsTrackVersioningEnabled.
            var prefix = IsRoutes ? "Route" : "Track";
            VersionsButton.Bind(Button.CommandProperty, new Binding("Open" + prefix + "VersionsCommand"));
            UndoButton.Bind(Button.CommandProperty, new Binding("Undo" + prefix + "ChangesCommand"));
            RedoButton.Bind(Button.CommandProperty, new Binding("Redo" + prefix + "ChangesCommand"));
            foreach (var knopf in new[] { VersionsButton, UndoButton, RedoButton })
            {
                // FallbackValue true keeps the buttons visible when the DataContext lacks the
                // switch.
                knopf.Bind(IsVisibleProperty, new Binding("Is" + prefix + "VersioningEnabled")
                {
                    FallbackValue = true
                });
            }

            // Orange while the versions view is open, white when the path is missing.
            VersionsButton.Bind(TemplatedControl.ForegroundProperty,
                new Binding("Is" + prefix + "VersionsViewVisible")
                {
                    Converter = OrangeWennOffen,
                    FallbackValue = Brushes.White
                });
        }

        /// <summary>
        /// Maps true to orange and false to white; one shared static instance, but each conversion
        /// makes a new brush.
        /// </summary>
        private static readonly IValueConverter OrangeWennOffen =
            new FuncValueConverter<bool, IBrush>(offen => offen
                ? new SolidColorBrush(Color.Parse("#FFFFA500"))
                : new SolidColorBrush(Color.Parse("#FFFFFFFF")));

        /// <summary>
        /// Each click handler does nothing when no shell owner is found.
        /// </summary>
        private void OnCycleShapingClick(object? sender, RoutedEventArgs e) =>
            MainWindow.ShellOwner(this)?.ShellCycleShaping();

        private void OnInfoSitesClick(object? sender, RoutedEventArgs e) =>
            MainWindow.ShellOwner(this)?.ShellInfoSites();

        private void OnNewRouteClick(object? sender, RoutedEventArgs e) =>
            MainWindow.ShellOwner(this)?.ShellNewRoute();

        /// <summary>
        /// Passes the current mode so the shell shares the selected route or track.
        /// </summary>
        private void OnShareItemClick(object? sender, RoutedEventArgs e) =>
            MainWindow.ShellOwner(this)?.ShellShareListItem(IsRoutes);
    }
}
