using System.Windows.Controls;
// ReSharper disable UnusedMember.Global

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic
    /// </summary>
    public partial class DescriptionView
    {
        #region Constructors

        /// <summary>
        /// View without code-behind logic; content and bindings come from the XAML.
        /// </summary>
        public DescriptionView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
