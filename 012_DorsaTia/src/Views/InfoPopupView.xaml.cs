/*
 * Hosts an InfoPopupViewModel as a typed DataContext and ties its event subscriptions to the
 * control's life: RegisterEvents runs on Loaded and UnregisterEvents on Unloaded, so the
 * DataContext must be set before loading.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DorsaTia.Helpers;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
   public partial class InfoPopupView : UserControl
   {
      public new InfoPopupViewModel DataContext
      {
         get => (InfoPopupViewModel)base.DataContext;
         set => base.DataContext = value;
      }

      public InfoPopupView()
      {
         this.InitializeComponent();
      }

      private void OnLoaded(object sender, RoutedEventArgs e)
      {
         this.DataContext.RegisterEvents();
      }

      private void OnUnloaded(object sender, RoutedEventArgs e)
      {
         this.DataContext.UnregisterEvents();
      }
   }
}
