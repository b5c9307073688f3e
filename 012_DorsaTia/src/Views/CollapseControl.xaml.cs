namespace DorsaTia.Views
{
  using System.Windows;
  using System.Windows.Controls;
  using DorsaTia.ViewModels;

  /// <summary>
  /// Interaction logic for CollapseControl.xaml
  /// </summary>
  public partial class CollapseControl : UserControl
  {

    /// <summary>
    /// Created in the constructor and never replaced; the DataContext setter can still point the
    /// bindings to another object.
    /// </summary>
    private readonly CollapseControlViewModel viewModel;
    /// <summary>
    /// Gets or sets the data context
    /// </summary>
    public new CollapseControlViewModel DataContext
    {
      get
      {
        // A direct cast: assigning any other type through base.DataContext makes this getter
        // throw.
        return (CollapseControlViewModel)base.DataContext;
      }

      set
      {
        base.DataContext = value;
      }
    }

    /// <summary>
    /// Backing store for the <see cref="Orientation"/> property.
    /// </summary>
    public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
  "Orientation",
  typeof(Orientation),
  typeof(CollapseControl),
  new PropertyMetadata(Orientation.Vertical, OnHostPropertyChanged));

    /// <summary>
    /// Gets or sets the orientation of the collapse control header /
    /// content layout. Defaults to <see cref="Orientation.Vertical"/>
    /// (header above content). Can be bound from a parent container,
    /// for example:
    /// <code>View:CollapseControl ... Orientation="{Binding Orientation}"</code>
    /// </summary>
    public Orientation Orientation
    {
      get { return (Orientation)GetValue(OrientationProperty); }
      set { SetValue(OrientationProperty, value); }
    }

    /// <summary>
    /// Backing store for the <see cref="CollapseMessageExternalName"/> property.
    /// </summary>
    public static readonly DependencyProperty CollapseMessageExternalNameProperty = DependencyProperty.Register(
  "CollapseMessageExternalName",
  typeof(string),
  typeof(CollapseControl),
  new PropertyMetadata(null, OnHostPropertyChanged));

    /// <summary>
    /// Gets or sets the external name used when publishing the
    /// expand/collapse message. Can be bound from a parent container,
    /// for example:
    /// <code>View:CollapseControl ... CollapseMessageExternalName="{Binding Name, ElementName=Root}"</code>
    /// </summary>
    public string CollapseMessageExternalName
    {
      get { return (string)GetValue(CollapseMessageExternalNameProperty); }
      set { SetValue(CollapseMessageExternalNameProperty, value); }
    }

    /// <summary>
    /// Create New Instance of the <see cref="CollapseControl"/> class
    /// </summary>
    public CollapseControl()
    {
      // Name, Orientation and the external name still hold their defaults here, so the loaded
      // handler and the change callbacks push the real values later.
      this.viewModel = new CollapseControlViewModel(this.Name, this.Orientation, this.CollapseMessageExternalName);
      // Set before InitializeComponent so the XAML bindings resolve against this view-model from
      // the start.
      base.DataContext = this.viewModel;
      InitializeComponent();
    }

    /// <summary>
    /// The callback can fire while XAML sets a property inside InitializeComponent; the view-model
    /// already exists then, because the constructor creates it first.
    /// </summary>
    private static void OnHostPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as CollapseControl)?.ApplyHostProperties();
    }

    /// <summary>
    /// Name is not a dependency property with a callback here, so loading is the point where its
    /// final value reaches the view-model.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      this.ApplyHostProperties();
    }

    private void ApplyHostProperties()
    {
      // Guards against a callback that runs before the constructor has assigned the view-model.
      if (this.viewModel == null)
      {
        return;
      }
      this.viewModel.Name = this.Name;
      this.viewModel.Orientation = this.Orientation;
      this.viewModel.CollapseMessageExternalName = this.CollapseMessageExternalName;
    }
  }
}
