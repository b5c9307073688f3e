namespace DorsaTia.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ExportRoutePreviewITN.xaml.
    /// </summary>
    public partial class ExportRoutePreviewITN : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExportRoutePreviewITN"/> class.
        /// </summary>
        public ExportRoutePreviewITN()
        {
            // Only loads the XAML; the preview takes its content from whatever data context the
            // host assigns.
            this.InitializeComponent();
        }
    }
}
