/*
 * Keeps a checkable list of POI types and converts the checked type names to and from a
 * comma-separated string. The list is filled once from POITypeManager. Refresh rebuilds CSVValues
 * from the checked types, and the OnPropertyChanged override writes each new CSVValues into the
 * POIFinderTypesCSV setting, with no switch to turn that off. SetCheckedTypesAsCSV restores checks
 * from such a string, while GetCheckedTypesAsCSV builds one on demand without touching CSVValues.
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
    public class POITypesViewModel : ViewModelBase
    {
        private ObservableCollection<POITypeViewModel> types;

        public ObservableCollection<POITypeViewModel> Types
        {
            get
            {
                // Built on first read only; types added to the manager afterwards are not picked
                // up by this getter.
                if (types == null)
                {
                    types = new ObservableCollection<POITypeViewModel>();
                    foreach(DataModel.POIType t in POITypeManager.Current.Items)
                    {
                        types.Add(new POITypeViewModel(this, t));
                    }
                }
                return types;
            }
        }
        

        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Each change notification for CSVValues rewrites the setting, including every
            // intermediate step of Refresh.
            if(propertyName == nameof(CSVValues))
            {
                DorsaTia.Properties.Settings.Default.POIFinderTypesCSV = CSVValues;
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

        public void Refresh()
        {
            // From null the string grows piece by piece through the setter: checked "Hotel" and
            // "Museum" give "Hotel", "Hotel,", then "Hotel,Museum". With nothing checked it stays
            // null, and no callback runs afterwards.
            CSVValues = null;
            var typesList = Types.Where(t => t.IsChecked).ToList();

            foreach (POITypeViewModel t in typesList)
            {
                CSVValues += t.POIType.Name;
                // The comma is left out after the element IsLast reports, so no separator trails
                // the last name.
                if (!typesList.IsLast(t))
                {
                    CSVValues += ",";
                }
            }
            
        }

        /// <summary>
        /// Returns null when there are no types, and an empty string when types exist but none is
        /// checked.
        /// </summary>
        public string GetCheckedTypesAsCSV()
        {
            if (Types.Any())
            {
                return string.Join(",", Types.Where(t => t.IsChecked).Select(t => t.POIType.Name).ToArray());
            }
            return null;
        }

        public void SetCheckedTypesAsCSV(string csv)
        {
            // All checks are cleared first, so a null or empty string leaves every type unchecked.
            Types.ToList().ForEach(t => t.IsChecked = false);
            if (!string.IsNullOrEmpty(csv))
            {
                // Empty pieces are dropped and the rest are matched exactly, including case and
                // spaces; names with no matching type are ignored.
                var parts = csv.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts != null && parts.Any())
                {
                    foreach (var part in parts)
                    {
                        var poit = Types.FirstOrDefault(t => t.POIType.Name == part);
                        if(poit != null)
                        {
                            poit.IsChecked = true;
                        }
                    }
                }
                else
                {
                    // Reached only when the split leaves nothing, such as ",,"; the whole string
                    // is then tried as one name.
                    var poit = Types.FirstOrDefault(t => t.POIType.Name == csv);
                    if (poit != null)
                    {
                        poit.IsChecked = true;
                    }
                }
            }
        }

        #region SelectAllCommand

        private ICommand selectAllTypesCommand;
        public ICommand SelectAllTypesCommand => selectAllTypesCommand ?? (selectAllTypesCommand = new CommandHandler(() => ExecuteSelectAllTypesCommand(), () => true));
        private void ExecuteSelectAllTypesCommand()
        {
            try
            {
                if (Types != null)
                {
                    // The loop runs over a ToList snapshot, and errors are shown in a message box
                    // rather than thrown.
                    Types.ToList().ForEach(i=> i.IsChecked = true);
                }
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        #endregion

        #region UnSelectAllCommand

        private ICommand unSelectAllTypesCommand;
        public ICommand UnSelectAllTypesCommand => unSelectAllTypesCommand ?? (unSelectAllTypesCommand = new CommandHandler(() => ExecuteUnSelectAllTypesCommand(), () => true));
        private void ExecuteUnSelectAllTypesCommand()
        {
            try
            {
                if (Types != null)
                {
                    Types.ToList().ForEach(i => i.IsChecked = false);
                }
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        #endregion
    }
}
