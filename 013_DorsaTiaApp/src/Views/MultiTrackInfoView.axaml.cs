/*
 * Code-behind for a user control whose constructor only loads its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DorsaTia.App.Views;

public partial class MultiTrackInfoView : UserControl
{
    public MultiTrackInfoView()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
