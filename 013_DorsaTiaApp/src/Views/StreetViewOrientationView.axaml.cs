/*
 * Keeps the HeadingGlyph rotated to the view model's AngleForGlyph and tells the view model when a
 * slider thumb drag starts and ends. On each DataContext change it moves its PropertyChanged
 * subscription to the new view model and reapplies the rotation.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using DorsaTia.App.Controls;
using DorsaTia.App.Helpers;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

public partial class StreetViewOrientationView : UserControl
{
    private StreetViewOrientationViewModel? _vm;

    public StreetViewOrientationView()
    {
        InitializeComponent();

        // Bracket each thumb drag on the slider with the view model's BeginDrag and EndDrag.
        AngleSlider.AddHandler(Thumb.DragStartedEvent, OnThumbDragStarted, RoutingStrategies.Tunnel);
        AngleSlider.AddHandler(Thumb.DragCompletedEvent, OnThumbDragCompleted, RoutingStrategies.Tunnel);
        DataContextChanged += OnDataContextChanged;
    }

    // ========== PRIVATE ==========

    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        // Unhook the old view model first so it no longer drives this view once replaced.
        if (_vm is not null) _vm.PropertyChanged -= OnVmPropertyChanged;
        _vm = DataContext as StreetViewOrientationViewModel;
        if (_vm is not null) _vm.PropertyChanged += OnVmPropertyChanged;
        // Apply at once; with no matching view model the glyph falls back to 0 degrees.
        UpdateGlyphRotation();
    }

    private void OnVmPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only Angle and AngleForGlyph changes refresh the rotation; other properties are ignored.
        if (e.PropertyName is nameof(StreetViewOrientationViewModel.AngleForGlyph)
            or nameof(StreetViewOrientationViewModel.Angle))
            UpdateGlyphRotation();
    }

    private void UpdateGlyphRotation()
    {
        // When AufDemUiFaden.Sicher returns false the method stops here; it is handed this same
        // method.
        if (!AufDemUiFaden.Sicher(UpdateGlyphRotation)) return;
        if (HeadingGlyph is null) return;
        HeadingGlyph.RenderTransform = new RotateTransform(_vm?.AngleForGlyph ?? 0);
    }

    private void OnThumbDragStarted(object? sender, VectorEventArgs e) => _vm?.BeginDrag();
    private void OnThumbDragCompleted(object? sender, VectorEventArgs e) => _vm?.EndDrag();
}
