/*
 * Legend control that only loads its XAML layout.
 */
using Avalonia.Controls;

namespace DorsaTia.App.Views;

public partial class MapOverlayMappingLegend : UserControl
{
    public MapOverlayMappingLegend()
    {
        InitializeComponent();
    }
}
