/*
 * Hosts the route refinement dialog, binding a RoutingRefineViewModel and letting it close the
 * window with a bool result. Pressing the left button on any non-interactive area drags the
 * window, while presses that start inside controls such as buttons or text boxes keep their normal
 * behaviour.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views
{
    public partial class RefineRouteWindow : Window, IWindowPersistance
    {
        public string PersistanceName { get => "RefineRouteView"; }

        public RefineRouteWindow()
        {
            InitializeComponent();
            WindowPositionManager.Current.Attach(this);
        }

        public RefineRouteWindow(RoutingRefineViewModel vm)
            : this()
        {
            DataContext = vm;

            // The bool passed by the view model becomes the result of ShowDialog for whoever
            // opened this window.
            vm.CloseRequested = (bool result) => Close(result);             
        }

        private void OnWindowDragPressed(object? sender, PointerPressedEventArgs e)
        {
            // Right and middle presses never start a move.
            if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                return;
            }

            // Buttons and other interactive controls must keep their clicks.
            if (IsFromInteractiveControl(e.Source as Avalonia.Visual))
            {
                return;
            }

            BeginMoveDrag(e);
        }

        private static bool IsFromInteractiveControl(Avalonia.Visual? source)
        {
            var visual = source;
            // Walks up the visual tree from the pressed element and stops at the window. An
            // ancestor match counts too, so a TextBlock inside a Button still returns true.
            while (visual is not null && visual is not RefineRouteWindow)
            {
                if (visual is Button or ComboBox or ComboBoxItem or TextBox or ListBox or ListBoxItem or
                    Avalonia.Controls.Primitives.RangeBase or MenuItem or Menu or NumericUpDown)
                {
                    return true;
                }
                visual = visual.GetVisualParent();
            }
            return false;
        }

        private void OnCloseClick(object? sender, RoutedEventArgs e)
        {
            Close(false);
        }
    }
}
