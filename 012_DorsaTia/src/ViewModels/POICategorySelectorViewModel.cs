/*
 * Backs a dialog for picking a POI category. The constructor refreshes the icon, type and category
 * managers, then fills POICategories and preselects the category passed in. The list is rebuilt
 * from POICategoryManager.Current.Items with a blank placeholder first, but only when the main
 * view model's database holds any categories; otherwise it stays empty. The edit command opens a
 * modal editor owned by the same window, and the refresh command rebuilds the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;


using DorsaTia.Commands;
using DorsaTia.DataModel;
using DorsaTia.Managers;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
 public class POICategorySelectorViewModel:ViewModelBase
 {
  #region Private Fields

  private ObservableCollection<POICategory> poiCategories;
  private POICategory currentPOICategory;
  /// <summary>
  /// A single placeholder instance is reused on every rebuild, so the same object stands for "no
  /// category" each time.
  /// </summary>
  private POICategory EmptyCategory { get; set; } = new POICategory();
  private MainViewModel MainViewModel { get; set; }

  #endregion Private Fields

  #region Public Constructors

  public POICategorySelectorViewModel(Window owner, MainViewModel mainViewModel, POICategory poiCategory)
  {
   this.Owner = owner;
   this.MainViewModel = mainViewModel;
   // The managers are refreshed before the list is built, so RefreshPOICategories copies current
   // items rather than stale ones.
   POIIconManager.Current.RefreshAllIcons();
   POITypeManager.Current.Refresh();
   POICategoryManager.Current.Refresh();
   this.RefreshPOICategories(this.MainViewModel);
   // The preselection is applied after the list is filled.
   this.CurrentPOICategory = poiCategory;
  }

  #endregion Public Constructors

  #region Private Properties

  private Window Owner { get; }

  #endregion Private Properties

  #region Public Properties

  public ObservableCollection<POICategory> POICategories
  {
   get
   {
    // One collection instance is created lazily and then only cleared and refilled, so bound views
    // keep the same reference across refreshes.
    if ( this.poiCategories == null)
    {
     this.poiCategories = new ObservableCollection<POICategory>();
    }
    return this.poiCategories;
   }
  }

  public POICategory CurrentPOICategory
  {
   get
   {
    return this.currentPOICategory;
   }
   set
   {
    this.SetProperty(ref this.currentPOICategory, value);
   }
  }

  #region EditCategoryCommand

  private ICommand editCategoryCommand;

  public ICommand EditCategoryCommand
  {
   get { return this.editCategoryCommand ?? (this.editCategoryCommand = new CommandHandler(new Action(() => this.ExecuteEditCategoryCommand()), new Func<bool>(() => this.CanExecuteEditCategoryCommand()))); }
  }

  /// <summary>
  /// Determines whether the edit category command can execute.
  /// </summary>
  /// <returns>
  /// <c>true</c> if the edit category command can execute; otherwise, <c>false</c>.
  /// </returns>
  private bool CanExecuteEditCategoryCommand()
  {
   return true;
  }

  /// <summary>
  /// Executes the edit category command.
  /// </summary>
  private void ExecuteEditCategoryCommand()
  {
   // The editor receives MainViewModel.Current rather than the injected view model, and it runs
   // modally. This list is not rebuilt when the editor closes; RefreshPOICategoriesCommand does
   // that.
   POICategoryEditView poiCategoryWindow = new POICategoryEditView() {Owner =  this.Owner, DataContext = new POICategoryEditViewModel(MainViewModel.Current, null) };
   poiCategoryWindow.ShowDialog();
  }

  #endregion EditCategoryCommand

  private void RefreshPOICategories(MainViewModel mainViewModel)
  {
   this.POICategories.Clear();
   // The emptiness check reads the database collection, while the entries themselves come from the
   // category manager.
   if (this.MainViewModel.DB.POICategories.Any() == true)
   {
    this.POICategories.Add(this.EmptyCategory);
    foreach (POICategory category in POICategoryManager.Current.Items)
    {
     this.POICategories.Add(category);
    }
   }
  }

  #region RefreshPOICategoriesCommand

  private ICommand refreshPOICategoriesCommand;

  public ICommand RefreshPOICategoriesCommand
  {
   get { return this.refreshPOICategoriesCommand ?? (this.refreshPOICategoriesCommand = new CommandHandler(new Action(() => this.ExecuteRefreshPOICategoriesCommand()), new Func<bool>(() => this.CanExecuteRefreshPOITypesCommand()))); }
  }

  /// <summary>
  /// Determines whether the refresh POI types command can execute.
  /// </summary>
  /// <returns>
  /// <c>true</c> if the refresh POI types command can execute; otherwise, <c>false</c>.
  /// </returns>
  private bool CanExecuteRefreshPOITypesCommand()
  {
      return true;
  }

  /// <summary>
  /// Executes the refresh POI types command.
  /// </summary>
  private void ExecuteRefreshPOICategoriesCommand()
  {
   // Any exception is caught and ignored, so a failed rebuild can leave the list cleared or only
   // partly filled.
   try
   {
    this.RefreshPOICategories(this.MainViewModel);
   }
   catch (Exception)
   {
   }
  }

  #endregion RefreshPOICategoriesCommand

  #endregion Public Properties
 }
}
