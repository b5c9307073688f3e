using System.Windows;
using LineChartControl.ViewModels;

namespace DorsaTia.Views {
	/// <summary>
	/// Interaction logic for ElevationProfileView.xaml
	/// </summary>
	public partial class ElevationProfileView : Window {

        public new LineChartViewModel DataContext {
        get { return (LineChartViewModel)base.DataContext; }
        set { base.DataContext = value; }
    }
    public ElevationProfileView() {
        InitializeComponent();
    }

    // we have to override the current data context because the parent creates a new one
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
        // The chart gets the window's LineChartViewModel directly, so a new context created by the
        // parent does not replace it.
        this.lineChart.DataContext = DataContext;
        }
    }
}
