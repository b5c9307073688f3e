namespace DorsaTia.Views
{
    using System.Windows.Controls;
    using DorsaTia.ViewModels;

    /// <summary>
    /// Represents a view which shows quick routing information.
    /// </summary>
    public partial class QuickRoutingInfoView : UserControl
    {
        /// <summary>
        /// Gets or sets the view model which holds the view data.
        /// </summary>
        public QuickRoutingInfoViewModel DataContext
        {
            // The cast throws InvalidCastException if the base DataContext holds any other
            // non-null type. A null context returns null.
            get
            {
                return (QuickRoutingInfoViewModel)base.DataContext;
            }

            set
            {
                // This property hides FrameworkElement.DataContext rather than overriding it, so
                // writing through base keeps WPF inheritance and bindings working.
                base.DataContext = value;
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public QuickRoutingInfoView()
        {
            this.InitializeComponent();
        }
    }
}
