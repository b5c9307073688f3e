using System.Windows.Controls;

namespace DorsaTia.Views
{
    /// <summary>
    /// This class shows the TrackDescriptionView view
    /// </summary>
    public partial class TrackDescriptionView : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TrackDescriptionView()
        {
            // Has no code-behind logic; all content comes from the XAML.
            InitializeComponent();
        }
    }
}
