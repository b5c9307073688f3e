using System.Windows.Controls;

namespace DorsaTia.Views
{
    /// <summary>
    /// This class shows the RouteDescriptionView view
    /// </summary>
    public partial class RouteDescriptionView : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RouteDescriptionView()
        {
            // Has no code-behind logic; all content comes from the XAML.
            InitializeComponent();
        }
    }
}
