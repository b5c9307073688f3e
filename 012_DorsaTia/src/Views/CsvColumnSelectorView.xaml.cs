namespace DorsaTia.Views
{
  using System.Windows.Controls;
  using DorsaTia.ViewModels;

  /// <summary>
  /// Interaction logic for CsvColumnSelectorView.xaml
  /// </summary>
  public partial class CsvColumnSelectorView : UserControl
  {
    /// <summary>
    /// Gets or sets the data context
    /// </summary>
    public new CsvColumnSelectorViewModel DataContext
    {
      get
      {
        // A direct cast, so a DataContext of any other type throws instead of giving null.
        return (CsvColumnSelectorViewModel)base.DataContext;
      }

      set
      {
        base.DataContext = value;
      }
    }
    /// <summary>
    /// Create New Instance of the <see cref="CsvColumnSelectorView"/>
    /// </summary>
    public CsvColumnSelectorView()
    {
      // The view-model comes only from outside; this constructor assigns none.
      InitializeComponent();
    }
  }
}
