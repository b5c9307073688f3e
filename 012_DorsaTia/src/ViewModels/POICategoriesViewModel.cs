/*
 * Keeps a checkable list of point-of-interest categories and converts the checked category names
 * to and from a comma-separated string. The list is filled once from POICategoryManager. Refresh
 * rebuilds CSVValues from the checks and then runs RefreshAction. The OnPropertyChanged override
 * copies each new CSVValues into the POIFinderCategoriesCSV setting while
 * IsPersistCSVValuesEnabled is true. SetCheckedCategoriesAsCSV turns a stored string back into
 * checks, and GetCheckedCategoriesAsCSV builds the string on demand without touching CSVValues.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Properties;
using Settings = DorsaTia.Properties.Settings;


namespace DorsaTia.ViewModels
{
    public class POICategoriesViewModel : ViewModelBase
    {
        /// <summary>
        /// Callback run at the end of Refresh, after CSVValues holds the new string; when it is
        /// null, nothing is called.
        /// </summary>
        public Action RefreshAction { get; set; }

        private ObservableCollection<POICategoryViewModel> categories;

        public ObservableCollection<POICategoryViewModel> Categories
        {
            get
            {
                // The list is built on first read only, so categories added to the manager
                // afterwards are not picked up by this getter.
                if (categories == null)
                {
                    categories = new ObservableCollection<POICategoryViewModel>();
                    foreach(DataModel.POICategory c in POICategoryManager.Current.Items)
                    {
                        categories.Add(new POICategoryViewModel(this, c));
                    }
                }
                return categories;
            }
        }
        
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Persistence hangs on the change notification, so any path that raises it for
            // CSVValues rewrites the setting, including each step of Refresh. With
            // IsPersistCSVValuesEnabled false the value changes only in memory.
            if(propertyName == nameof(CSVValues))
            {
                if (IsPersistCSVValuesEnabled)
                {
                    DorsaTia.Properties.Settings.Default.POIFinderCategoriesCSV = CSVValues;
                }
            }
            base.OnPropertyChanged(propertyName);
        }

        private string csvValues;
        public string CSVValues
        {
            get => csvValues;
            set
            {
                SetProperty(ref csvValues, value);
            }
        }

        /// <summary>
        /// Defaults to true, so the setting is written unless a caller switches this off first.
        /// </summary>
        private bool isPersistCSVValuesEnabled = true;
        public bool IsPersistCSVValuesEnabled
        {
            get => isPersistCSVValuesEnabled;
            set
            {
                SetProperty(ref isPersistCSVValuesEnabled, value);
            }
        }

        public void Refresh()
        {
            // Starting from null, the string grows through the setter one piece at a time: checked
            // "Food" and "Fuel" give "Food", then "Food,", then "Food,Fuel". With nothing checked
            // CSVValues stays null rather than empty.
            CSVValues = null;
            // Checked categories with no underlying POICategory are skipped, because the loop
            // below reads their name.
            var cats = Categories.Where(c => c.IsChecked && c.POICategory != null).ToList();
            if(cats != null)
            {
                foreach (var c in cats)
                {
                    CSVValues += c.POICategory.Name;
                    // The comma is left out after the element IsLast reports, so no separator
                    // trails the last name.
                    if (!cats.IsLast(c))
                    {
                        CSVValues += ",";
                    }
                }
            }

            // Runs after the string is complete, so the callback always sees the finished value.
            if(RefreshAction != null)
            {
                RefreshAction();
            }
            
        }
        

        /// <summary>
        /// Returns null when there are no categories at all, but an empty string when categories
        /// exist and none is checked. For example, checked "Food" and "Fuel" give "Food,Fuel".
        /// </summary>
        public string GetCheckedCategoriesAsCSV()
        {
            if (Categories.Any())
            {
                return string.Join(",", Categories.Where(t => t.IsChecked).Select(t => t.POICategory.Name).ToArray());
            }
            return null;
        }

        public void SetCheckedCategoriesAsCSV(string csv)
        {
            // Every check is cleared first, so a null or empty string leaves nothing checked.
            Categories.ToList().ForEach(t => t.IsChecked = false);
            if (!string.IsNullOrEmpty(csv))
            {
                // Empty pieces are dropped, so "Food,,Fuel" gives two names. Spaces are kept, so
                // "Food, Fuel" looks for " Fuel" and finds nothing. Matching is exact and
                // case-sensitive, and unknown names are ignored.
                var parts = csv.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts != null && parts.Any())
                {
                    foreach (var part in parts)
                    {
                        var poic = Categories.FirstOrDefault(t => t.POICategory.Name == part);
                        if (poic != null)
                        {
                            poic.IsChecked = true;
                        }
                    }
                }
                else
                {
                    // Reached only when the split leaves nothing, as for ",,"; the whole string is
                    // then tried as one name.
                    var poic = Categories.FirstOrDefault(t => t.POICategory.Name == csv);
                    if (poic != null)
                    {
                        poic.IsChecked = true;
                    }
                }
            }
        }

        #region SelectAllCommand

        private ICommand selectAllCategoriesCommand;
        public ICommand SelectAllCategoriesCommand => selectAllCategoriesCommand ?? (selectAllCategoriesCommand = new CommandHandler(() => ExecuteSelectAllCategoriesCommand(), () => true));
        private void ExecuteSelectAllCategoriesCommand()
        {
            try
            {
                if (Categories != null)
                {
                    // The loop runs over a ToList snapshot, and any exception is shown in a
                    // message box instead of propagating.
                    Categories.ToList().ForEach(i => i.IsChecked = true);
                }
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        #endregion

        #region UnSelectAllCommand

        private ICommand unSelectAllCategoriesCommand;
        public ICommand UnSelectAllCategoriesCommand => unSelectAllCategoriesCommand ?? (unSelectAllCategoriesCommand = new CommandHandler(() => ExecuteUnSelectAllCategoriesCommand(), () => true));
        private void ExecuteUnSelectAllCategoriesCommand()
        {
            try
            {
                if (Categories != null)
                {
                    Categories.ToList().ForEach(i => i.IsChecked = false);
                }
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        #endregion

        /// <summary>
        /// Returns the new item, or null when the argument is null or a category with the same Id
        /// is already listed. Reading Categories here also triggers the first load.
        /// </summary>
        public POICategoryViewModel AddCategory(DataModel.POICategory poiCategory)
        {
            POICategoryViewModel cat = null;
            if(poiCategory != null)
            {
                if(!Categories.Any(c=> c.POICategory.Id == poiCategory.Id))
                {
                    cat = new POICategoryViewModel(this, poiCategory);
                    Categories.Add(cat);
                }
            }
            return cat;
        }
    }
}
