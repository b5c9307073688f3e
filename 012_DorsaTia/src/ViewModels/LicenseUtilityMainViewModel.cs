using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Messages;

namespace DorsaTia.ViewModels
{
  /// <summary>
  /// Hosts the license wizard pages and switches between them through
  /// LicenseUtilityNavigateToMessage.
  /// </summary>
  public class LicenseUtilityMainViewModel : ViewModelBase
  {
    private IWizardPage _currentPageViewModel;

    private ICommand _closeCommand;

    private ICommand _getSupportCommand;

    private ICommand _showOnlineHelpCommand;

    private ICommand _prevPageCommand;

    /// <summary>
    /// Gets the current page view model.
    /// </summary>
    /// <value>The current page view model.</value>
    public IWizardPage CurrentPageViewModel
    {
      get => this._currentPageViewModel;
      set => this.SetProperty(ref this._currentPageViewModel, value);
    }

    /// <summary>
    /// Gets the page view models.
    /// </summary>
    /// <value>The page view models.</value>
    private List<IWizardPage> Pages { get; }

    /// <summary>
    /// Gets or sets the close action.
    /// </summary>
    /// <value>The close action.</value>
    public Action CloseAction { get; set; }

    /// <summary>
    /// Gets or sets the cancel action.
    /// </summary>
    /// <value>The cancel action.</value>
    public Action CancelAction { get; set; }

    /// <summary>
    /// Gets the main view model.
    /// </summary>
    /// <value>The main view model.</value>
    public MainViewModel MainViewModel { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="LicenseUtilityMainViewModel"/> class.
    /// </summary>
    /// <param name="mainViewModel">The main view model.</param>
    public LicenseUtilityMainViewModel(MainViewModel mainViewModel)
    {
      // reset the interims license key
      LicenseManager.Current.InterimsLicenseKey = null;

      // Any interim key left from an earlier dialog is cleared before the pages are created.
      this.MainViewModel = mainViewModel;
      // Every page is created once and reused. Navigation finds a page by its exact runtime type,
      // so each type may appear only once in this list.
      this.Pages = new List<IWizardPage>
      {
        new LicenseUtilityInfoViewModel(this),
        new LicenseUtilityRegisterViewModel(this),
        new LicenseUtilityCheckViewModel(this),
        new LicenseUtilityActivateViewModel(this),
        new LicenseUtilityCredentialsViewModel(this),
        new LicenseUtilityPasswordViewModel(this),
        new LicenseUtilityEmailCredentialsViewModel(this)
      };
      // The first entry must be the info page; InitializeAsync and PrevPageCommand both fall back
      // to it.
      this.CurrentPageViewModel = this.Pages.First();
      Messenger.Default.Register<LicenseUtilityNavigateToMessage>(this, this.OnLicenseUtilityNavigateTo);
    }

    /// <summary>
    /// Commit changes of the dialog.
    /// </summary>
    /// <returns>Task.</returns>
    public async Task CommitChangesAsync()
    {
      // Unregistering stops navigation messages from reaching this dialog after it is committed.
      Messenger.Default.Unregister<LicenseUtilityNavigateToMessage>(this);

      // ensure that token for MapTileService is set if user is pro
      if (!MainViewModel.IsFreeEdition && LicenseManager.Current.TileServiceAuthToken == null)
      {
        await LicenseManager.Current.GetTileServiceAuthTokenAsync(false);
      }

      // refresh license data like TileServer URL and Auth token
      this.MainViewModel.RefreshLicenseData();
    }

    /// <summary>
    /// Initliaze the page with start conditions 
    /// </summary>
    public async Task InitializeAsync()
    {
      this.CurrentPageViewModel = this.Pages.First();
      await this.CurrentPageViewModel.RefreshAsync();
    }

    /// <summary>
    /// Handle navigation request
    /// </summary>
    /// <param name="message"></param>
    private void OnLicenseUtilityNavigateTo(LicenseUtilityNavigateToMessage message)
    {
      // look for target view model
      var targetPage = this.Pages.FirstOrDefault(p => p.GetType() == message.TargetViewModelType);
      if (targetPage != null)
      {
        this.CurrentPageViewModel = targetPage;

        // refresh with target page content
        this.CurrentPageViewModel?.RefreshAsync();
      }
    }

    /// <summary>
    /// Gets the close command.
    /// </summary>
    /// <value>The close command.</value>
    public ICommand CloseCommand =>
      this._closeCommand ?? (this._closeCommand = new CommandHandler(async () => await this.ExecuteCloseCommand(), () => !this.MainViewModel.IsOfflineModeActive));

    /// <summary>
    /// Executes the close command.
    /// </summary>
    private async Task ExecuteCloseCommand()
    {
      // save changes of current page
      this.CurrentPageViewModel?.SaveChanges();
      // If there is an interim key and no valid license, the user may activate it. Answering Yes
      // commits the interim license and returns without closing the dialog or committing changes.
      if (LicenseManager.Current.HasInterimsLicenseKey && !LicenseManager.Current.HasValidLicense)
      {
        if (MessageBoxEx.Show(
              this.View, 
              Properties.Resources.Text_ActivateLicenseOnComputer, 
              Properties.Resources.Text_Question, 
              MessageBoxButton.YesNo, 
              MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
          LicenseManager.Current.CommitInterimsLicense();
          return;
        }
      }

      await this.CommitChangesAsync();
      // CloseAction must be set by the view before the command runs, or this call throws.
      this.CloseAction();
    }

    /// <summary>
    /// Gets the get support command.
    /// </summary>
    /// <value>The get support command.</value>
    public ICommand GetSupportCommand =>
      this._getSupportCommand ?? (this._getSupportCommand = new CommandHandler(() => this.ExecuteGetSupportCommand(), () => true));

    /// <summary>
    /// Executes the get support command.
    /// </summary>
    private void ExecuteGetSupportCommand()
    {
      // try to launch the support website
      HelpManager.DisplayHelpTopic("https://www.routeportal.example/#kontakt");
    }

    /// <summary>
    /// Gets the show online help command.
    /// </summary>
    /// <value>The show online help command.</value>
    [JsonIgnore]
    public ICommand ShowOnlineHelpCommand =>
      this._showOnlineHelpCommand ?? (this._showOnlineHelpCommand = new CommandHandler(() => this.ExecuteShowOnlineHelpCommand(), () => true));

    /// <summary>
    /// Executes the show online help command.
    /// </summary>
    private void ExecuteShowOnlineHelpCommand()
    {
      // try to launch the license utility help website
      HelpManager.DisplayHelpTopic("https://www.routeportal.example/license-utility");
    }

    /// <summary>
    /// Gets the previous page command.
    /// </summary>
    /// <value>The previous page command.</value>
    public ICommand PrevPageCommand =>
      this._prevPageCommand ?? (this._prevPageCommand = new CommandHandler(() => this.ExecutePrevPageCommand(), () => !this.MainViewModel.IsOfflineModeActive && this.CurrentPageViewModel as LicenseUtilityInfoViewModel == null));

    /// <summary>
    /// Executes the previous page command.
    /// </summary>
    private void ExecutePrevPageCommand()
    {
      // save changes of current page
      this.CurrentPageViewModel?.SaveChanges();
      var targetType = this.CurrentPageViewModel.GetPreviousView();
      if (targetType != null)
      {
        // First throws if the previous type is not in Pages, so GetPreviousView may only return
        // registered page types.
        this.CurrentPageViewModel = this.Pages.First(p => p.GetType().Equals(targetType));
      }
      else
      {
        this.CurrentPageViewModel = this.Pages.First();
      }

      // start initialization of the target page
      this.CurrentPageViewModel.RefreshAsync();
    }
  }
}
