/*
 * Code-behind for a single smart folder view; reading DataContext casts to SmartFolderViewModel
 * and throws if another type was assigned.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Views;

/// <summary>
/// Interaktionslogik für SmartFolderView.xaml
/// </summary>
public partial class SmartFolderView {
    public new SmartFolderViewModel DataContext {
        get => (SmartFolderViewModel)base.DataContext;
        set => base.DataContext = value;
    }

    public SmartFolderView() {
        InitializeComponent();
    }
}
