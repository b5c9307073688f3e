namespace DorsaTia.Views
{
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;

  /// <summary>
  /// Interaction logic for CustomCheckBox.xaml
  /// </summary>
  public partial class CustomCheckBox : UserControl
  {
    /// <summary>
    /// Dependency property for CheckBox IsChecked property
    /// </summary>
    public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(DorsaTia.Views.CustomCheckBox), new FrameworkPropertyMetadata() { BindsTwoWayByDefault = true });

    /// <summary>
    /// Dependency property for CheckBox nullable IsChecked property
    /// </summary>
    public static readonly DependencyProperty IsCheckedNullableProperty = DependencyProperty.Register("IsCheckedNullable", typeof(bool?), typeof(DorsaTia.Views.CustomCheckBox), new FrameworkPropertyMetadata() { BindsTwoWayByDefault = true });

    /// <summary>
    /// Dependency property for CheckBox Text property
    /// </summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(CustomCheckBox), new PropertyMetadata(null));
    /// <summary>
    /// Dependency property for CheckBox IsThreeState property
    /// </summary>
    public static readonly DependencyProperty IsThreeStateProperty = DependencyProperty.Register("IsThreeState", typeof(bool), typeof(CustomCheckBox), new PropertyMetadata(false));
    /// <summary>
    /// Gets or Sets IsChecked property of internal <see cref="CheckBox"/> control
    /// </summary>
    public bool IsChecked
    {
      // A binding that writes back two-way needs its source to accept a bool.
      get { return (bool)GetValue(IsCheckedProperty); }
      set { SetValue(IsCheckedProperty, value); }
    }

    /// <summary>
    /// Gets or Sets nullable IsChecked property of internal <see cref="CheckBox"/> control
    /// </summary>
    public bool? IsCheckedNullable
    {
      // IsChecked and IsCheckedNullable are separate values; the handler below changes only one of
      // them, depending on IsThreeState.
      get { return (bool?)GetValue(IsCheckedNullableProperty); }
      set { SetValue(IsCheckedNullableProperty, value); }
    }

    /// <summary>
    /// Gets or sets label text to display along with check box
    /// </summary>
    public string Text
    {
      get { return (string)GetValue(TextProperty); }
      set { SetValue(TextProperty, value); }
    }

    /// <summary>
    /// Gets or sets whether the check box cycles through three states
    /// </summary>
    public bool IsThreeState
    {
      get { return (bool)GetValue(IsThreeStateProperty); }
      set { SetValue(IsThreeStateProperty, value); }
    }

    /// <summary>
    /// Create New Instance of the <see cref="CustomCheckBox"/> class
    /// </summary>
    public CustomCheckBox()
    {
      InitializeComponent();
    }

    private void OnCheckedChanged(object sender, MouseButtonEventArgs e)
    {
      // The three-state cycle runs true, then false, then null, then back to true.
      if (this.IsThreeState)
      {
        // All three checks read the same value and each sets a new value, so exactly one branch
        // runs per click.
        if (this.IsCheckedNullable == true)
        {
          this.IsCheckedNullable = false;
        }
        else if (this.IsCheckedNullable == false)
        {
          this.IsCheckedNullable = null;
        }
        else if (this.IsCheckedNullable == null)
        {
          this.IsCheckedNullable = true;
        }
      }
      else
      {
        // In two-state mode only IsChecked changes; IsCheckedNullable keeps its value.
        this.IsChecked = !this.IsChecked;
      }
    }
  }
}
