using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
   public partial class ProgressInfoView : Window
   {
      public new ProgressInfoViewModel DataContext
      {
         get => (ProgressInfoViewModel)base.DataContext;
         set => base.DataContext = value;
      }

      public ProgressInfoView()
      {
         this.InitializeComponent();
         this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
      }

      /// <summary>
      /// Called when [loaded].
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
      private void OnLoaded(object sender, RoutedEventArgs e)
      {
         // Without a DataContext the view model never receives the window reference.
         if (this.DataContext != null)
         {
            // Grab the view:
            this.DataContext.View = this;
         }
      }

      /// <summary>
      /// Handles the Click event of the closeButton control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
      private void closeButton_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            // The flag is raised before closing, so running work checking it can stop even if
            // closing throws.
            ProgressInfoManager.Current.IsCancellationRequested = true;
            // The manager is closed before the window itself is closed.
            ProgressInfoManager.Current.Close(true, nameof(this.closeButton_Click));
            this.Close();
         }
         catch (Exception exception)
         {
            // Errors are only traced, so a failure here can leave the window open.
            Trace.WriteLine($"ProgressInfo.{nameof(this.closeButton_Click)} failed: {exception}", "Error");
         }
      }

      private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         // Only the border, the progress text and the progress bar start a drag, so the close
         // button keeps its click.
         if ((e.Source as Border)?.Name == "layoutRootBorder")
         {
            this.DragMove();
         }
         else if ((e.Source as TextBlock)?.Name == "progressText")
         {
            this.DragMove();
         }
         else if (e.Source is ProgressBar)
         {
            this.DragMove();
         }
      }
   }
}
