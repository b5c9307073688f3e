namespace DorsaTia.Views
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DatabaseViewToolBar.xaml.
    /// </summary>
    public partial class DatabaseViewToolbar : UserControl
    {
        /// <summary>
        /// The is tiny mode enabled dependency property.
        /// </summary>
        public static readonly DependencyProperty IsTinyModeEnabledProperty = DependencyProperty.Register(nameof(IsTinyModeEnabled), typeof(bool), typeof(DatabaseViewToolbar), new PropertyMetadata(false, OnIsTinyModelEnabledPropertyChanged));

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseViewToolbar"/> class.
        /// </summary>
        public DatabaseViewToolbar()
        {
            // Tiny mode starts off, per the false default in the property metadata.
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets a value indicating whether is tiny mode enabled.
        /// </summary>
        public bool IsTinyModeEnabled
        {
            // Changes made through SetValue or bindings bypass this wrapper and go straight to the
            // change callback, so logic belongs there, not here.
            get => (bool)this.GetValue(IsTinyModeEnabledProperty);
            set => this.SetValue(IsTinyModeEnabledProperty, value);
        }

        /// <summary>
        /// Called when is tine model was changed.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The event.</param>
        private static void OnIsTinyModelEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
