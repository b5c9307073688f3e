/*
 * Gives POIView, an IPOIView, a DataContext typed as PoiViewModel by casting the base value.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
   public partial class POIView : IPOIView
   {
      public new PoiViewModel DataContext
      {
         get => (PoiViewModel)base.DataContext;
         set => base.DataContext = value;
      }

      public POIView()
      {
         this.InitializeComponent();
      }
   }
}
