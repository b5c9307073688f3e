using System.Windows.Controls;

namespace DorsaTia.Views
{
    /// <summary>
    /// Attribution of the active map provider, shown in the map's logo overlay. CustomMap builds a
    /// new one with a MapLogoViewModel as DataContext on every map mode change.
    /// </summary>
    public partial class MapLogoView : UserControl
    {
        public MapLogoView()
        {
            InitializeComponent();
        }
    }
}
