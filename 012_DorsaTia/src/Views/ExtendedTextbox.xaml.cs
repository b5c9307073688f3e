using System.Windows;
using System.Windows.Controls;

namespace DorsaTia.Views
{
  /// <summary>
  /// Interaction logic for ExtendedTextbox.xaml
  /// </summary>
  public partial class ExtendedTextbox : UserControl
  {
    #region Dependency-Properties

    /// <summary>
    /// identifies the Text Dependency Property
    /// </summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ExtendedTextbox), new PropertyMetadata(null));

    /// <summary>Gets/sets the Text</summary>
    public string Text
    {
      get { return (string)GetValue(TextProperty); }
      set { SetValue(TextProperty, value); }
    }

    #endregion

    #region Constructor

    public ExtendedTextbox() : base()
    {
      InitializeComponent();
    }

    #endregion

    #region Events
    /// <summary>
    /// reset text
    /// </summary>
    private void OnResetText(object sender, RoutedEventArgs e)
    {
      // Reset sets null, not an empty string, so bindings receive a null Text.
      Text = null;
    }
    #endregion
  }
}
