/*
 * Code-behind for the point-of-interest category selector control. It only loads its XAML and
 * gives typed access to a POICategorySelectorViewModel DataContext.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

using DorsaTia.ViewModels;

namespace DorsaTia.Views;

/// <summary>
/// Interaction logic for POICategorySelectorView.xaml
/// </summary>
[SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression")]
[SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "<Ausstehend>")]
public partial class POICategorySelectorView: UserControl
{
  #region ViewModel

  /// <summary>
  /// The cast throws InvalidCastException if another type is assigned, and it passes null through
  /// as null.
  /// </summary>
  new public POICategorySelectorViewModel DataContext
  {
    get
    {
      return (POICategorySelectorViewModel)base.DataContext;
    }
    set
    {
      base.DataContext = value;
    }
  }

  #endregion

  #region Constructors and Destructor

  public POICategorySelectorView()
  {
    InitializeComponent();
  }

  #endregion
}
