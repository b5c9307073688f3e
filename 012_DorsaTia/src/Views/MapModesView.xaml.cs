using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// List of the map modes (enable, edit, activate). MapModesViewModel.ManageMaps opens it with
    /// ShowDialog; the view model's close command saves the custom modes and closes it through
    /// CloseAction.
    /// </summary>
    public partial class MapModesView : Window
    {
        public MapModesView()
        {
            InitializeComponent();

            this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
        }

        public new MapModesViewModel DataContext
        {
            get => (MapModesViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.FitToScreen();

            if (DataContext != null)
            {
                DataContext.CloseAction = new Action(() =>
                {
                    if (this.IsVisible)
                    {
                        Close();
                    }
                });
            }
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
