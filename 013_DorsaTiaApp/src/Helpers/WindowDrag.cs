using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.VisualTree;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Fenster ohne Titelleiste am Inhalt verschieben: ein Linksklick auf ein Element mit
/// <c>WindowDrag.Enable="True"</c> startet das Ziehen seines Fensters, solange er nicht auf einem
/// bedienbaren Steuerelement (Schaltfläche, Eingabefeld, Liste …) landet.
/// </summary>
public static class WindowDrag
{
    /// <summary>Ziehen am Element schalten.</summary>
    public static readonly AttachedProperty<bool> EnableProperty =
        AvaloniaProperty.RegisterAttached<Control, bool>("Enable", typeof(WindowDrag), false);

    static WindowDrag()
    {
        // Unhook first so setting the value twice never doubles the handler.
        EnableProperty.Changed.AddClassHandler<Control>((element, args) =>
        {
            element.PointerPressed -= OnPointerPressed;
            if (args.NewValue is true)
                element.PointerPressed += OnPointerPressed;
        });
    }

    /// <summary>Ziehen am Element schalten.</summary>
    public static void SetEnable(Control element, bool value)
    {
        element.SetValue(EnableProperty, value);
    }

    /// <summary>Ziehen am Element geschaltet lesen.</summary>
    public static bool GetEnable(Control element)
    {
        return element.GetValue(EnableProperty);
    }

    /// <summary>
    /// Ob der Klick auf einem bedienbaren Steuerelement (oder in ihm) liegt; dann bekommt das
    /// Steuerelement den Klick und das Fenster wird nicht gezogen. Die Suche endet am Fenster.
    /// </summary>
    public static bool IsOnInteractiveControl(object? source)
    {
        for (var v = source as Visual; v != null && v is not Window; v = v.GetVisualParent())
        {
            // Button also covers toggle buttons, check boxes and radio buttons; RangeBase covers
            // sliders and scroll bars.
            if (v is Button or ComboBox or ComboBoxItem or TextBox or ListBox or ListBoxItem
                or RangeBase or MenuItem or Menu or Thumb or Calendar or DatePicker or TimePicker)
            {
                return true;
            }
        }

        return false;
    }

    private static void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is not Control element)
            return;
        if (!e.GetCurrentPoint(element).Properties.IsLeftButtonPressed)
            return;
        if (IsOnInteractiveControl(e.Source))
            return;
        if (TopLevel.GetTopLevel(element) is not Window fenster)
            return;
        // A maximized or full-screen window is not moved.
        if (fenster.WindowState != WindowState.Normal)
            return;
        fenster.BeginMoveDrag(e);
    }
}
