using System;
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
        public InspectorView()
        {
            InitializeComponent();
        }

        private MainWindowViewModel? Vm => DataContext as MainWindowViewModel;

        /// <summary>
        /// Recalculates the elevation of the current item; a failure is
        /// logged and shown in the status text.
        /// </summary>
        private async void OnRefreshClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            var vm = Vm;
            // Does nothing when there is no view model yet or nothing is selected.
            if (vm?.CurrentItem == null) return;
            try { await vm.CalculateElevationForCurrentAsync(); }
            catch (Exception ex)
            {
                DebugLog.Write($"InspectorView.Refresh failed: {ex}");
                // The handler is async void, so an exception escaping it would not reach any
                // caller; it is caught and surfaced here instead.
                vm.StatusText = ex.Message;
            }
        }

    }
}
