/*
 * Mirrors the SurfacePoints of whatever MainWindowViewModel is the DataContext into a private
 * SurfaceBarViewModel that feeds both the bar and its legend, and lets the user refresh the
 * current item's elevation. Each DataContext change moves the PropertyChanged subscription to the
 * new model and reloads the bar. Later SurfacePoints changes reload it, and size changes recompute
 * its widths.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views
{
    /// <summary>
    /// Standalone Inspector view.
    /// </summary>
    public partial class InspectorView : UserControl
    {
        private readonly SurfaceBarViewModel _surfaceBar = new();
        private MainWindowViewModel? _surfaceSource;

        public InspectorView()
        {
            InitializeComponent();
            SurfaceBar.DataContext = _surfaceBar;
            SurfaceLegend.DataContext = _surfaceBar;
            DataContextChanged += (_, _) =>
            {
                // Unsubscribing from the previous model first stops an old model from still
                // driving this bar after a swap.
                if (_surfaceSource != null) _surfaceSource.PropertyChanged -= OnMainPropertyChanged;
                _surfaceSource = Vm;
                if (_surfaceSource != null) _surfaceSource.PropertyChanged += OnMainPropertyChanged;
                LoadSurfaceBar();
            };
        }

        private MainWindowViewModel? Vm => DataContext as MainWindowViewModel;

        private void OnMainPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MainWindowViewModel.SurfacePoints)) LoadSurfaceBar();
        }

        /// <summary>The bar follows the main view model's surface points; a null list clears it.</summary>
        private void LoadSurfaceBar()
        {
            var points = _surfaceSource?.SurfacePoints;
            // Null points set the loading flag and reach Load as null.
            _surfaceBar.IsLoadingSurface = points == null;
            _surfaceBar.Load(points?.ToList()!);
            // Bounds.Width may be zero before first layout; the SizeChanged handler recomputes the
            // widths once the bar is sized.
            _surfaceBar.RecalculateWidths(SurfaceBar.Bounds.Width);
        }

        private void OnSurfaceBarSizeChanged(object? sender, SizeChangedEventArgs e) =>
            _surfaceBar.RecalculateWidths(e.NewSize.Width);

        /// <summary>
        /// Recalculates the elevation of the current item; a failure is
        /// logged and shown in the status text.
        /// </summary>
        private async void OnRefreshClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            var vm = Vm;
            if (vm?.CurrentItem == null) return;
            try { await vm.CalculateElevationForCurrentAsync(); }
            catch (Exception ex)
            {
                DebugLog.Write($"InspectorView.Refresh failed: {ex}");
                // Catching here keeps the exception out of the async void handler, where it would
                // escape to the UI thread.
                vm.StatusText = ex.Message;
            }
        }

    }
}
