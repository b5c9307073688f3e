using System.Windows.Controls;
using DorsaTia.Contracts;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
  /// <summary>
  /// Interaction logic for POIViewGoogleMaps.xaml
  /// </summary>
  public partial class POIViewGoogleMaps : UserControl, IPOIView
  {
    #region Properties

    /// <summary>
    /// A typed view of the inherited DataContext; the cast throws if it holds anything other than a
    /// PoiViewModel.
    /// </summary>
    public new PoiViewModel DataContext { get { return (PoiViewModel)base.DataContext; } set { base.DataContext = value; } }

    #endregion

    #region Constructor

    /// <summary>
    /// constructor of the class
    /// </summary>
    public POIViewGoogleMaps()
    {
      InitializeComponent();
    }

    #endregion
  }
}
