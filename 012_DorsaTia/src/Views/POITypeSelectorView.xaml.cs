/*
 * Code-behind for the point-of-interest type selector control. It loads its XAML and exposes the
 * DataContext as a POITypeSelectorViewModel.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

using DorsaTia.ViewModels;

namespace DorsaTia.Views;

/// <summary>
/// Interaction logic for POITypeSelectorView.xaml
/// </summary>
[SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression")]
[SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "<Ausstehend>")]
public partial class POITypeSelectorView: UserControl
{
  #region ViewModel

  /// <summary>
  /// The cast fails with InvalidCastException for any other DataContext type, and a null
  /// DataContext comes back as null.
  /// </summary>
  public POITypeSelectorViewModel DataContext
  {
    get
    {
      return (POITypeSelectorViewModel)base.DataContext;
    }
    set
    {
      base.DataContext = value;
    }
  }

  #endregion

  #region Constructors and Destructor

  public POITypeSelectorView()
  {
    InitializeComponent();
  }

  #endregion
}
