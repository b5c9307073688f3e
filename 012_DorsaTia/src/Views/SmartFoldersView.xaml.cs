/*
 * Code-behind for the smart folder list. It shows a horizontal resize cursor over the grid
 * splitter. When a SmartFoldersViewModel arrives as DataContext, it gives the view model a
 * callback that scrolls the list to the selected folder.
 */
using System.Windows;
using System.Windows.Input;
using DorsaTia.ViewModels;

namespace DorsaTia.Views;

/// <summary>
/// Interaktionslogik für SmartFoldersView.xaml
/// </summary>
public partial class SmartFoldersView {
    public new SmartFoldersViewModel DataContext {
        get => (SmartFoldersViewModel)base.DataContext;
        set => base.DataContext = value;
    }

    public SmartFoldersView() {
        InitializeComponent();
    }

    void GridSplitter_MouseEnter( object sender, MouseEventArgs e ) {
        Mouse.OverrideCursor = Cursors.SizeWE;
    }

    void GridSplitter_MouseLeave( object sender, MouseEventArgs e ) {
        Mouse.OverrideCursor = Cursors.Arrow;
    }

    void OnDataContextChanged( object sender, DependencyPropertyChangedEventArgs e ) {
        // The callback is attached only if none is set yet, so repeated DataContext changes, or
        // another view that attached first, leave it as it is.
        if (DataContext == null || DataContext.SelectedFolderChanged != null)
            return;

        DataContext.SelectedFolderChanged  =  () => {
            // Scrolling is skipped while the view is hidden.
            if (IsVisible)
                folderListView.ScrollIntoView( DataContext.SelectedFolder );
        };
    }
}
