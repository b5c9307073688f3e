using Avalonia.Controls;

namespace DorsaTia.App.Views.Pois
{
    /// <summary>
    /// POI detail toolbar with the actions for the shown POI.
    /// </summary>
    public partial class PoiDetailToolbar : UserControl
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public PoiDetailToolbar()
        {
            // Loads the XAML, which binds every button to the DataContext by name at runtime,
            // since compiled bindings are off.
            InitializeComponent();
        }
    }
}
