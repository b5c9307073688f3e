namespace DorsaTia.Views
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for DatabaseViewButtons.xaml
  /// </summary>
  public partial class DatabaseViewButtons : UserControl
  {
    /// <summary>
    /// Dependency property for the undock button visibility
    /// </summary>
    public static readonly DependencyProperty IsButtonUndockVisibleProperty = DependencyProperty.Register(name: "IsButtonUndockVisible", propertyType: typeof(bool), ownerType: typeof(DatabaseViewButtons), typeMetadata: new PropertyMetadata(defaultValue: false, propertyChangedCallback: new PropertyChangedCallback(OnIsButtonUndockVisiblePropertyChanged)));
    /// <summary>
    /// Gets or sets whether the undock button is visible
    /// </summary>
    public bool IsButtonUndockVisible
    {
      get
      {
        // Defaults to false, so the undock button stays hidden until a host sets this.
        return (bool)this.GetValue(IsButtonUndockVisibleProperty);
      }

      set
      {
        this.SetValue(IsButtonUndockVisibleProperty, value);
      }
    }
    /// <summary>
    /// Called when is button undock visible changes
    /// </summary>
    private static void OnIsButtonUndockVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }
    /// <summary>
    /// Defaults to false, so the close button stays hidden unless a host turns it on.
    /// </summary>
    public static readonly DependencyProperty IsButtonCloseVisibleProperty = DependencyProperty.Register(name: "IsButtonCloseVisible", propertyType: typeof(bool), ownerType: typeof(DatabaseViewButtons), typeMetadata: new PropertyMetadata(defaultValue: false, propertyChangedCallback: new PropertyChangedCallback(OnIsButtonCloseVisiblePropertyChanged)));
    public bool IsButtonCloseVisible
    {
      get
      {
        // The registered change callback does nothing, so this value reaches the view only through
        // XAML bindings.
        return (bool)this.GetValue(IsButtonCloseVisibleProperty);
      }

      set
      {
        this.SetValue(IsButtonCloseVisibleProperty, value);
      }
    }
    private static void OnIsButtonCloseVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }
    /// <summary>
    /// Create New Instance of the <see cref="DatabaseViewButtons"/> class
    /// </summary>
    public DatabaseViewButtons()
    {
      // The buttons' visibility comes from the two properties above through the XAML; the
      // constructor sets nothing else.
      InitializeComponent();
    }
  }
}
