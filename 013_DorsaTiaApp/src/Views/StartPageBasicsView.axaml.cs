namespace DorsaTia.App.Views
{
    using Avalonia.Controls;
    using Avalonia.Markup.Xaml;

    /// <summary>
    /// Startpage view.
    /// </summary>
    public partial class StartPageBasicsView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StartPageBasicsView"/> class.
        /// </summary>
        public StartPageBasicsView()
        {
            // Loads the paired XAML, which builds the grid of sample buttons; without it the view
            // stays empty.
            this.InitializeComponent();
        }
    }
}
