/*
 * Avalonia user control with a bindable boolean styled property; the constructor loads its
 * markup-defined content.
 */
using Avalonia;
using Avalonia.Controls;

namespace DorsaTia.App.Views;

public partial class RoutingAvoidsView : UserControl
{
    /// <summary>
    /// No default is passed at registration, so the value starts as false until a style or binding
    /// sets it.
    /// </summary>
    public static readonly StyledProperty<bool> IsReadonlyProperty =
        AvaloniaProperty.Register<RoutingAvoidsView, bool>(nameof(IsReadonly));

    public bool IsReadonly
    {
        get => GetValue(IsReadonlyProperty);
        set => SetValue(IsReadonlyProperty, value);
    }

    public RoutingAvoidsView()
    {
        InitializeComponent();
    }
}
