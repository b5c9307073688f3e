/*
 * Avalonia user control whose constructor only loads its XAML-defined layout via
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace DorsaTia.App.Views;

public partial class TitleBarStatusView : UserControl
{
    public TitleBarStatusView()
    {
        InitializeComponent();
    }
}
