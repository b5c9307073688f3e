/*
 * Dialog asking the user to write a store review and showing the assembly version. Writing a
 * review tries to open the store page and closes with true; cancelling saves the review flag as
 * false and closes with false.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Properties;

namespace DorsaTia.Views
{
   public partial class RequestReviewDialog : Window
   {
      public static readonly DependencyProperty VersionProperty = DependencyProperty.Register(nameof(Version), typeof(string), typeof(RequestReviewDialog), new PropertyMetadata(string.Empty));

      public string Version
      {
         get => (string) GetValue( VersionProperty);
         set => SetValue( VersionProperty, value);
      }

      public RequestReviewDialog()
      {
         InitializeComponent();
         this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
      }

      private void OnCancel(object sender, RoutedEventArgs e)
      {
         // Clear store review flag!
         // The next time the user may get another offer to review the app.
         Settings.Default.WindowsStoreReviewRequested = false;
         Settings.Default.Save();

         this.DialogResult = false;
         this.Close();
      }

      private void OnWriteReview(object sender, RoutedEventArgs e)
      {
         try
         {
            Process.Start("ms-windows-store://review/?ProductId=YOUR_STORE_PRODUCT_ID");

            // Set and saved only after Process.Start returns; if launching throws, both are
            // skipped and the flag keeps its old value.
            Settings.Default.WindowsStoreReviewRequested = true;
            Settings.Default.Save();
         }
         catch (Exception exception)
         {
            Trace.WriteLine($"{nameof(RequestReviewDialog)}.{nameof(OnWriteReview)}: An error occured: {exception.Message}");
         }

         // Returns true even when the store page could not be opened.
         this.DialogResult = true;
         this.Close();
      }

      private void OnLoaded(object sender, RoutedEventArgs e)
      {
         this.Version = AppVersionHelper.GetAssemblyVersion();

         this.buttonOk.Focus();
      }

      private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         // Only clicks whose source is layoutRoot or the window named this start a drag.
         if ((e.Source as Grid)?.Name == "layoutRoot")
         {
            this.DragMove();
         }
         else if ((e.Source as Window)?.Name == "this")
         {
            this.DragMove();
         }
      }
   }
}
