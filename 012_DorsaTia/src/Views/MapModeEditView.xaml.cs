using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Settings of one map mode (tile server, base map, caching). MapModesViewModel opens it with
    /// ShowDialog; the view model's commit and cancel commands close it through its actions.
    /// </summary>
    public partial class MapModeEditView : Window
    {
        public MapModeEditView()
        {
            InitializeComponent();

            this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
        }

        public new MapModeEditViewModel DataContext
        {
            get => (MapModeEditViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.FitToScreen();

            if (DataContext != null)
            {
                DataContext.View = this;

                // Commit and cancel call these actions; each closes the dialog with its result.
                DataContext.CloseAction ??= new Action(() =>
                {
                    if (this.IsVisible)
                    {
                        this.DialogResult = true;
                        Close();
                    }
                });

                DataContext.CancelAction ??= new Action(() =>
                {
                    if (this.IsVisible)
                    {
                        this.DialogResult = false;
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
