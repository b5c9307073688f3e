/*
 * Runs an icon picker window that creates its own view model, lets clicks on colour swatches set
 * the icon's foreground or background brush, and closes with a selection of icon and foreground on
 * OK or with null on cancel.
 */
namespace DorsaTia.App.Views.Database;

using Avalonia.Controls;
using Avalonia.Input;
using DorsaTia.App.ViewModels.Database;

/// <summary>
/// FontAwesomeView.
/// </summary>
public partial class FontAwesomeView : Window
{
    /// <summary>
    /// Relies on the constructor having set the DataContext; any other DataContext type makes this
    /// cast throw.
    /// </summary>
    private FontAwesomeViewModel Vm => (FontAwesomeViewModel)DataContext!;

    /// <summary>
    /// Initializes a new instance of the <see cref="FontAwesomeView"/> class.
    /// </summary>
    public FontAwesomeView()
    {
        InitializeComponent();
        DataContext = new FontAwesomeViewModel();
    }

    private void OnOkClick(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // With no icon chosen, OK does nothing and the window stays open.
        if (Vm.CurrentIcon == null)
            return;

        Close(new FontAwesomeAuswahl(Vm.CurrentIcon, Vm.IconForeground));
    }

    private void OnCancelClick(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        Close(null);
    }

    private void ChooseBrushColor(object? sender, PointerReleasedEventArgs e)
    {
        // Swatches are ellipses whose Fill brush is handed on; a swatch without a fill is ignored.
        if (sender is Avalonia.Controls.Shapes.Ellipse el && el.Fill != null)
        {
            Vm.SetIconForeground(el.Fill);
        }
    }

    private void ChooseBackgroundBrushColor(object? sender, PointerReleasedEventArgs e)
    {
        if (sender is Avalonia.Controls.Shapes.Ellipse el && el.Fill != null)
        {
            Vm.SetIconBackground(el.Fill);
        }
    }

    private void OnIconListPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Eliminate Rezipocal Event Excahnge while Scrolling mess between ScrollBar and Item-Scroll
        e.Handled = true;
    }
}
