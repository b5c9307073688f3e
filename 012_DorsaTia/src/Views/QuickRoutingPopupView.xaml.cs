namespace DorsaTia.Views
{
    using System.Windows.Controls;
    using DorsaTia.ViewModels;

    /// <summary>
    /// Represents a popup view for quick routing.
    /// </summary>
    public partial class QuickRoutingPopupView : UserControl
    {
        /// <summary>
        /// Gets or sets the view model which holds the view data.
        /// </summary>
        public QuickRoutingPopupViewModel DataContext
        {
            get
            {
                // The cast throws if the base DataContext holds another non-null type. A null
                // context returns null.
                return (QuickRoutingPopupViewModel)base.DataContext;
            }

            set
            {
                // This property hides the inherited DataContext, so writing through base keeps WPF
                // binding inheritance working.
                base.DataContext = value;
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public QuickRoutingPopupView()
        {
            this.InitializeComponent();
        }
    }
}
