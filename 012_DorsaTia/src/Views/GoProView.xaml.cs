/*
 * Modal dialog that shows the remaining credits and lets the user spend one, cancel, open the web
 * shop, compare editions or manage the license. OnLoaded reads the count from CreditsManager into
 * three dependency properties. Only OnBurnCredit sets DialogResult to true, so the caller of
 * ShowDialog can tell whether a credit was spent. The three commands are created lazily and
 * cached. The web commands are disabled in offline mode. The license command opens a further modal
 * window without closing this one.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using System.Threading.Tasks;
using DorsaTia.Helpers;
using DorsaTia.Models;

namespace DorsaTia.Views
{
   public partial class GoProView : Window
   {
      /// <summary>
      /// Each backing field is null until its command property is first read, then holds the one
      /// CommandHandler reused afterwards.
      /// </summary>
      private ICommand proVersusFreeCommand;
      private ICommand openShopCommand;
      private ICommand manageLicenseCommand;

      /// <summary>
      /// Dependency properties so bindings see changes; defaults are 0, empty text and false until
      /// OnLoaded fills them.
      /// </summary>
      public static readonly DependencyProperty NumberOfCreditsProperty = DependencyProperty.Register(nameof(NumberOfCredits), typeof(int), typeof(GoProView), new PropertyMetadata(0));

      public static readonly DependencyProperty NumberOfCreditsDisplayTextProperty = DependencyProperty.Register(nameof(NumberOfCreditsDisplayText), typeof(string), typeof(GoProView), new PropertyMetadata(string.Empty));

      public static readonly DependencyProperty HasCreditsProperty = DependencyProperty.Register(nameof(HasCredits), typeof(bool), typeof(GoProView), new PropertyMetadata(false));

      public int NumberOfCredits
      {
         get => (int) GetValue( NumberOfCreditsProperty);
         set => SetValue( NumberOfCreditsProperty, value);
      }

      public string NumberOfCreditsDisplayText
      {
         get => (string) GetValue( NumberOfCreditsDisplayTextProperty);
         set => SetValue( NumberOfCreditsDisplayTextProperty, value);
      }

      public bool HasCredits
      {
         get => (bool) GetValue( HasCreditsProperty);
         set => SetValue( HasCreditsProperty, value);
      }

      public GoProView()
      {
         InitializeComponent();
         // Passes the saved UIZoomFactor setting to SetScaleFactor for this window right after the
         // XAML is built.
         this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
      }

      /// <summary>
      /// Called when [loaded].
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
      private void OnLoaded(object sender, RoutedEventArgs e)
      {
         // OverrideCursor applies to the whole application, so setting Arrow replaces any override
         // still active when the dialog appears.
         Mouse.OverrideCursor = Cursors.Arrow;

         this.NumberOfCredits = CreditsManager.Current.GetCredits();
         this.NumberOfCreditsDisplayText = $"{Properties.Resources.Text_NumberOfCreditsLeft}: {this.NumberOfCredits}";
         // Only counts from 1 to 100 qualify: 5 gives true, while 0 or 150 give false even though
         // the text still shows the number.
         this.HasCredits = this.NumberOfCredits > 0 && this.NumberOfCredits <= 100;

         this.buttonOpenWebShop.Focus();
      }

      /// <summary>
      /// Called when [burn credit].
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
      private void OnBurnCredit(object sender, RoutedEventArgs e)
      {
         // Spends one credit before closing; this is the only path that sets DialogResult to true.
         CreditsManager.Current.Burn(1);
         this.DialogResult = true;
         this.Close();
      }

      /// <summary>
      /// Called when [cancel].
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
      private void OnCancel(object sender, RoutedEventArgs e)
      {
         // Clears HasCredits for bindings, then closes with false without touching the credit
         // balance.
         this.HasCredits = false;
         this.DialogResult = false;
         this.Close();
      }

      /// <summary>
      /// Called when [mouse left button down].
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="T:System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
      private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         // Only a click whose source is the root grid named layoutRoot or the window named this
         // starts a drag; any other source leaves the window in place.
         if ((e.Source as Grid)?.Name == "layoutRoot")
         {
            this.DragMove();
         }
         else if ((e.Source as Window)?.Name == "this")
         {
            this.DragMove();
         }
      }

      /// <summary>
      /// The can-execute check reads IsOfflineModeActive on each query, so the command is
      /// unavailable while offline mode is on.
      /// </summary>
      public ICommand ProVersusFreeCommand => this.proVersusFreeCommand ?? (this.proVersusFreeCommand = new CommandHandler(() => this.ExecuteProVersusFreeCommand(), () => !MainViewModel.Current.IsOfflineModeActive));

      private void ExecuteProVersusFreeCommand()
      {
         if (UiCulture.CurrentCulture == UiCulture.UiCulture_German)
            ModalBrowserView2.NavigateTo("https://www.routeplanner.example/pro-versus-free");
         else
            ModalBrowserView2.NavigateTo("https://www.routeplanner.example/en/pro-vs-free");
      }

      public ICommand OpenShopCommand => this.openShopCommand ?? (this.openShopCommand = new CommandHandler(() => this.ExecuteOpenShopCommand(), () => !MainViewModel.Current.IsOfflineModeActive));

      private void ExecuteOpenShopCommand()
      {
         OpenShopSystem();
      }

      private void OpenShopSystem()
      {
         try
         {
            // Compares the stored setting with the exact string de-DE, so a culture such as de-AT
            // gets the English shop page.
            if (Settings.Default.CurrentUICulture == "de-DE")
               Process.Start("https://www.routeplanner.example/produkt/pro-edition");
            else
               Process.Start("https://www.routeplanner.example/en/produkt/pro-edition-en");
         }
         catch (Exception exception)
         {
            Trace.WriteLine($"{nameof(GoProView)}.OnGoPro failed: {exception.Message}");
         }

         // Don't close the application.
         this.HasCredits = false;
         // A failed launch is only traced above; the dialog still closes with false, meaning no
         // credit was spent.
         this.DialogResult = false;
         this.Close();
      }

      /// <summary>
      /// Always executable; the async lambda's task is not observed, so ExecuteManageLicenseCommand
      /// catches its own exceptions.
      /// </summary>
      public ICommand ManageLicenseCommand => this.manageLicenseCommand ?? (this.manageLicenseCommand = new CommandHandler(async () => await this.ExecuteManageLicenseCommand(), () => true));

      private async Task ExecuteManageLicenseCommand()
      {
         try
         {
            if (!await LicenseManager.Current.EnsureCloudSericesAreAvailable())
            {
               return;
            }

            // Owned by the main window rather than this dialog; ShowDialog blocks here until the
            // license window closes.
            var view = new LicenseUtilityMainView { Owner = MainViewModel.GetMainWindow() };

            var viewModel = new LicenseUtilityMainViewModel(MainViewModel.Current);

            view.DataContext = viewModel;
            view.ShowDialog();

            // Reevaluate tokens after entering license data.
            if (!MainViewModel.IsFreeEdition && LicenseManager.Current.TileServiceAuthToken != null)
            {
               // Runs only for a non-free edition that already holds a token; with a null token
               // nothing is fetched.
               await LicenseManager.Current.GetTileServiceAuthTokenAsync(false);
            }
         }
         catch (Exception exception)
         {
            // Errors are traced under the Error category, then the exception text is shown in a
            // message box.
            Trace.WriteLine($"{nameof(GoProView)}.{nameof(ExecuteManageLicenseCommand)} failed: {exception.Message}", "Error");

            // Show user
            var message = exception.Message;
            DorsaTia.CustomControls.MessageBoxEx.Show(message, Properties.Resources.Text_Error, MessageBoxButton.OK,
               MessageBoxImage.Hand);
         }
      }
   }
}
