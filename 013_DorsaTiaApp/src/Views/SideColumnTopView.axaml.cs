/*
 * Code-behind for the upper tool row of the side list: it loads its XAML layout and routes each
 * button click to a matching method on the shell window returned by MainWindow.ShellOwner. It
 * keeps no state of its own; when no shell owner is found, a handler does nothing.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace DorsaTia.App.Views
{
    public partial class SideColumnTopView : UserControl
    {
        /// <summary>
        /// Commands come from the DataContext of this UserControl through RelativeSource bindings.
        /// Open, track import, save all, close all and share use click handlers.
        /// </summary>
        public SideColumnTopView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the view's XAML into this instance; it runs in the constructor before any control
        /// from the layout is used.
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        // Buttons delegieren über die Shell (MainWindow).
        private void OnUsbImportClick(object? sender, RoutedEventArgs e) =>
            MainWindow.ShellOwner(this)?.ShellUsbImport();

        private void OnShareClick(object? sender, RoutedEventArgs e) =>
            MainWindow.ShellOwner(this)?.ShellShareSelected();

        private void OnSaveAllClick(object? sender, RoutedEventArgs e) =>
            MainWindow.ShellOwner(this)?.ShellSaveAll();

        private void OnCloseAllClick(object? sender, RoutedEventArgs e) =>
            MainWindow.ShellOwner(this)?.ShellCloseAll();

        private void OnAddTrackClick(object? sender, RoutedEventArgs e) =>
            MainWindow.ShellOwner(this)?.ShellAddTrack();

        private void OnInstantSharingImportClick(object? sender, RoutedEventArgs e) =>
            MainWindow.ShellOwner(this)?.ShellInstantSharingImport();

        private void OnInstantSharingExportClick(object? sender, RoutedEventArgs e) =>
            MainWindow.ShellOwner(this)?.ShellInstantSharingExport();

        /// <summary>
        /// Import all and export all only start the shell's work; the handler returns without
        /// waiting for a result.
        /// </summary>
        private void OnImportAllClick(object? sender, RoutedEventArgs e) =>
            MainWindow.ShellOwner(this)?.ShellImportAllAsync();

        private void OnExportAllClick(object? sender, RoutedEventArgs e) =>
            MainWindow.ShellOwner(this)?.ShellExportAllAsync();

        /// <summary>
        /// The button's Tag selects the sharing folder; if the sender is no Control or its Tag is
        /// no string, null is passed on.
        /// </summary>
        private void OnBrowseSharingFolderClick(object? sender, RoutedEventArgs e) =>
            MainWindow.ShellOwner(this)?.ShellBrowseSharingFolder((sender as Control)?.Tag as string);

        /// <summary>
        /// Cleanup takes its target from the Tag the same way, with null as the fallback.
        /// </summary>
        private void OnSharingCleanupClick(object? sender, RoutedEventArgs e) =>
            MainWindow.ShellOwner(this)?.ShellSharingCleanup((sender as Control)?.Tag as string);
    }
}
