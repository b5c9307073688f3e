/*
 * Lets one route segment, the row view model in DataContext, pick its routing profile, either
 * through a button or through a context menu that is rebuilt each time it opens. Neither path
 * changes anything itself. Both look up the route editor view model and run its commands with the
 * row's GUID. The editor is searched for on every access, so the control works wherever it is
 * placed under an editor or under the main window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.VisualTree;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using Avalonia.Metadata;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.RouteEditor;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Views
{
    public partial class RoutingProfileSelectorView : UserControl
    {
        public RoutingProfileSelectorView()
        {
            InitializeComponent();
        }

        // Der Abschnitt, dessen Profil hier bearbeitet wird.
        EditGpxRoutePointViewModel Zeile => DataContext as EditGpxRoutePointViewModel;

        // Der Editor wird über die Eltern ermittelt, zuletzt über das Fenster.
        RouteEditorViewModel Editor
        {
            get
            {
                // Walks the Parent chain upward, checking both view model types on each ancestor
                // before moving on, so the nearest ancestor that carries either one wins.
                for (var o = Parent; o != null; o = o.Parent)
                {
                    if (o is Control c && c.DataContext is RouteEditorViewModel re) return re;
                    if (o is Control mv && mv.DataContext is MainWindowViewModel mw) return mw.RouteEditor;
                }
                // Used only when no ancestor matched; yields null unless the visual root is a
                // Window whose DataContext is the main window view model.
                return (this.GetVisualRoot() as Window)?.DataContext is MainWindowViewModel mwv ? mwv.RouteEditor : null;
            }
        }

        // Klick auf den Knopf wechselt das Profil des Abschnitts.
        void OnProfileButtonClick(object sender, RoutedEventArgs e)
        {
            // Both properties re-evaluate on each access, and Editor walks the tree, so they are
            // read once into locals.
            var zeile = Zeile;
            var editor = Editor;
            if (zeile == null || editor == null) return;
            // Checking CanExecute first means a command that is currently disabled is skipped
            // silently instead of being forced to run.
            if (editor.ChangeRoutingProfileCommand.CanExecute(zeile.GUID))
                editor.ChangeRoutingProfileCommand.Execute(zeile.GUID);
        }

        // Vor dem Aufklappen werden die Einträge aus der Profilliste gebaut.
        void OnMenuOpening(object sender, CancelEventArgs e)
        {
            var zeile = Zeile;
            var editor = Editor;
            // Without a row, an editor or the named menu, the menu keeps its previous items.
            if (zeile == null || editor == null || ProfileMenu == null) return;

            var l = Loc.Instance;
            // The two reset entries always come first, and each gets its own freshly loaded
            // no-profile icon.
            var eintraege = new List<Control>
            {
                Eintrag(l["Re_ResetAllRoutingProfiles"], KeinProfilSymbol(),
                    () => editor.ResetAllRoutingProfilesCommand.Execute(null)),
                Eintrag(l["Re_ResetOnlyThisRoutingProfile"], KeinProfilSymbol(),
                    () => editor.ResetCurrentRoutingProfileCommand.Execute(zeile.GUID)),
            };
            foreach (var p in editor.RoutingProfiles)
            {
                // Each click builds "row|profile" from the two GUIDs, for example row GUID A and
                // profile GUID B give "A|B".
                var guid = p.GUID;
                // An empty Icon gives a null bitmap, so Eintrag adds no image to that entry.
                eintraege.Add(Eintrag(RoutingProfileItemViewModel.ResolveDisplayName(p),
                    string.IsNullOrEmpty(p.Icon) ? null : Services.Routing.RoutingProfileImages.Icon(p.Icon),
                    () => editor.SetRoutingProfileCommand.Execute($"{zeile.GUID}|{guid}")));
            }
            // Replacing the whole item list on every opening keeps the menu in step with the
            // editor's current profile list.
            ProfileMenu.ItemsSource = eintraege;
        }

        /// <summary>
        /// Builds one styled menu item; the icon is set only for a non-null bitmap, and clicking
        /// runs the given action with no arguments.
        /// </summary>
        static MenuItem Eintrag(string kopf, Bitmap symbol, Action tun)
        {
            var mi = new MenuItem { Header = kopf, FontSize = 24, Height = 34, Foreground = Brushes.White };
            if (symbol != null)
                mi.Icon = new Image { Source = symbol, Width = 16, Height = 16, Margin = new Thickness(2) };
            mi.Click += (_, _) => tun();
            return mi;
        }

        static Bitmap KeinProfilSymbol()
        {
            // Any failure to open or decode the asset returns null, so the reset entries appear
            // without an icon and opening the menu does not fail.
            try { return new Bitmap(AssetLoader.Open(new Uri("avares://DorsaTia.App/Assets/No-Routing-Profile.png"))); }
            catch { return null; }
        }
    }
}
