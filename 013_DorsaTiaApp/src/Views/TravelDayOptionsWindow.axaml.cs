/*
 * Shows the travel-day options of a RoutingTravelDayViewModel in a dialog that the view model
 * closes through its CloseRequested callback. The user can drag the window by any area that is not
 * an interactive control.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;
using DorsaTia.App.ViewModels;


namespace DorsaTia.App.Views;

/// <summary>
/// Tages-Optionen-Dialog für Reisetage.
/// </summary>
public partial class TravelDayOptionsWindow : Window
{
    public TravelDayOptionsWindow()
    {
        InitializeComponent();
    }

    public TravelDayOptionsWindow(RoutingTravelDayViewModel vm) : this()
    {
        DataContext = vm;
        // The view model's result is passed to Close, so it becomes the dialog's return value.
        vm.CloseRequested = result => Close(result);
    }

    /// <summary>Fenster über jede Innenfläche verschieben (nicht über interaktiven Elementen).</summary>
    private void OnWindowDragPressed(object? sender, PointerPressedEventArgs e)
    {
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            return;
        }
        if (IsFromInteractiveControl(e.Source as Visual))
        {
            return;
        }

        BeginMoveDrag(e);
    }

    private static bool IsFromInteractiveControl(Visual? source)
    {
        // Walks up the visual parents from the pressed element. A hit on any listed control type
        // means the press belongs to that control. The walk stops at this window, so elements
        // outside it are never checked.
        for (Visual? v = source; v is not null; v = v.GetVisualParent())
        {
            if (v is Button or ComboBox or ComboBoxItem or TextBox or ListBox or ListBoxItem
                or Avalonia.Controls.Primitives.RangeBase or MenuItem or Menu
                or Controls.DateTimePickerControl)
            {
                return true;
            }
            if (v is TravelDayOptionsWindow)
            {
                break;
            }
        }
        return false;
    }
}
