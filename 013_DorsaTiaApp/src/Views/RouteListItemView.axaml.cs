/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using Avalonia.Controls;

namespace DorsaTia.App.Views;

public partial class RouteListItemView : UserControl
{
    public RouteListItemView()
    {
        InitializeComponent();
    }
}
