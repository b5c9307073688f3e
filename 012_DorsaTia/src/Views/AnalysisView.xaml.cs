/*
 * Code-behind for an analysis view: it exposes its data context as AnalysisViewModel, copies its
 * own visibility into that view model, and supplies a refresh callback that redraws the speed and
 * elevation charts only while the view is visible.
 */
using System.Windows;
using System.Windows.Controls;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    public partial class AnalysisView : UserControl
    {
        public new AnalysisViewModel DataContext
        {
            get { return (AnalysisViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        public AnalysisView()
        {
            this.InitializeComponent();
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null)
            {
                this.DataContext.IsVisible = e.NewValue != null && ((bool)e.NewValue);
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null && this.DataContext.RefreshAction == null)
            {
                // The callback is set only while it is empty, so the first view to see a given
                // view model keeps it; IsVisible is checked each time the callback runs, not when
                // it is created.
                this.DataContext.RefreshAction = () => {
                    if (this.IsVisible)
                    {
                        this.speedDistanceChart.Refresh();
                        this.elevationDistanceChart.Refresh();
                    }
                };
            }
        }
    }
}
