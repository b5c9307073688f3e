namespace DorsaTia.Views
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DatabaseViewSearchTextbox.xaml.
    /// </summary>
    public partial class DatabaseViewSearchTextbox : UserControl
    {
        /// <summary>
        /// The is undock button enabled property.
        /// </summary>
        public static readonly DependencyProperty IsUndockButtonEnabledProperty = DependencyProperty.Register(nameof(IsUndockButtonEnabled), typeof(bool), typeof(DatabaseViewSearchTextbox), new PropertyMetadata(true));

        /// <summary>
        /// The is close button enabled property.
        /// </summary>
        public static readonly DependencyProperty IsCloseButtonEnabledProperty = DependencyProperty.Register(nameof(IsCloseButtonEnabled), typeof(bool), typeof(DatabaseViewSearchTextbox), new PropertyMetadata(true));

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseViewSearchTextbox"/> class.
        /// </summary>
        public DatabaseViewSearchTextbox()
        {
            // Builds the XAML tree; both button flags default to true through their metadata, so a
            // host only sets the one it wants turned off.
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets a value indicating whether undock button enabled.
        /// </summary>
        public bool IsUndockButtonEnabled
        {
            // The cast is safe only because the property is registered as bool with a bool
            // default; SetValue with another type throws at run time.
            get => (bool)this.GetValue(IsUndockButtonEnabledProperty);
            set => this.SetValue(IsUndockButtonEnabledProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether close button enabled.
        /// </summary>
        public bool IsCloseButtonEnabled
        {
            // Reads the registered default of true until a binding or setter supplies a value, so
            // an unset flag leaves the close button enabled.
            get => (bool)this.GetValue(IsCloseButtonEnabledProperty);
            set => this.SetValue(IsCloseButtonEnabledProperty, value);
        }
    }
}
