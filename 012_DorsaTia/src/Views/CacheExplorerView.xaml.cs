/*
 * Code-behind for the cache explorer view; DataContext is retyped to CacheExplorerViewModel so
 * callers get the view model without casting.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Views;

/// <summary>
/// Interaktionslogik für CacheExplorerView.xaml
/// </summary>
public partial class CacheExplorerView {
    public new CacheExplorerViewModel DataContext {
        get => (CacheExplorerViewModel)base.DataContext;
        set => base.DataContext = value;
    }

    public CacheExplorerView() {
        InitializeComponent();
    }
}
