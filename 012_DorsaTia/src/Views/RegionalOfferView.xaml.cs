using System.Windows.Controls;
using DorsaTia.Messages;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaktionslogik für RegionalOfferView.xaml
    /// </summary>
    public partial class RegionalOfferView : UserControl
    {
        /// <summary>
        /// Typed access to the inherited DataContext; it throws InvalidCastException if another
        /// type was assigned.
        /// </summary>
        public new RegionalOfferViewModel DataContext
        {
            get { return (RegionalOfferViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegionalOfferView"/> class.
        /// </summary>
        public RegionalOfferView()
        {
            InitializeComponent();
        }
    }
}
