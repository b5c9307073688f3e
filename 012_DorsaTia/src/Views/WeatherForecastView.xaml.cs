using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Weather along the current route. MainViewModel.WeatherForecast creates this window once with
    /// its view model; the window follows the view model's IsVisible (shown while true, hidden
    /// when false) and hides instead of closing, so the same window is shown again.
    /// </summary>
    public partial class WeatherForecastView : Window
    {
        public WeatherForecastView()
        {
            InitializeComponent();

            this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is WeatherForecastViewModel oldViewModel)
            {
                oldViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            }

            if (e.NewValue is WeatherForecastViewModel viewModel)
            {
                viewModel.PropertyChanged += OnViewModelPropertyChanged;
                viewModel.CloseAction ??= new Action(() => Hide());
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(WeatherForecastViewModel.IsVisible) && sender is WeatherForecastViewModel viewModel)
            {
                if (viewModel.IsVisible)
                {
                    Show();
                    this.FitToScreen();
                }
                else
                {
                    Hide();
                }
            }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // The view model keeps this window, so closing it only hides it.
            e.Cancel = true;
            if (DataContext is WeatherForecastViewModel viewModel)
            {
                viewModel.IsVisible = false;
            }
            Hide();
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is Grid grid && grid.Name == "layoutRoot")
            {
                DragMove();
            }
        }
    }
}
