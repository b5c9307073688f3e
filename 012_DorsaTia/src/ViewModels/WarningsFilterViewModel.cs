/*
 * Builds one filter entry for each distinct warning type in a shared warnings collection and keeps
 * the warnings' checks in step with those entries through the MVVM Light messenger. A
 * WarningFilterChangedMessage checks or unchecks every warning of the named type, saves the
 * checked types to the WarningsFilterValues setting, broadcasts a WarningsFilterChangedMessage and
 * refreshes the count. A ClearWarningsMessage rebuilds the entries. The entries match the warnings
 * only as of the last RefreshFilter.
 */
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Messages;
using DorsaTia.Properties;
using Settings = DorsaTia.Properties.Settings;

namespace DorsaTia.ViewModels
{
    public class WarningsFilterViewModel : ViewModelBase
    {
        private ObservableCollection<WarningFilterItemViewModel> filterItems;

        /// <summary>
        /// The collection must be non-null, because RefreshFilter runs right away and enumerates
        /// it. Handlers are registered after that first build, on the default messenger with this
        /// object as recipient.
        /// </summary>
        public WarningsFilterViewModel(ObservableCollection<WarningViewModel> warnings)
        {
            Warnings = warnings;
            RefreshFilter();

            Messenger.Default.Register<WarningFilterChangedMessage>(this, OnWarningsFilterChanged);
            Messenger.Default.Register<ClearWarningsMessage>(this, OnClearWarnings);
        }

        /// <summary>
        /// The order matters: warnings are updated and the setting is saved before
        /// WarningsFilterChangedMessage goes out, so listeners see the new state. This object
        /// registers only for WarningFilterChangedMessage, so the broadcast does not call this
        /// handler again.
        /// </summary>
        private void OnWarningsFilterChanged(WarningFilterChangedMessage message)
        {
            //filter the warnings
            if (Warnings != null && Warnings.Any())
            {
                // Every warning of the type takes the message's state, not only the first one.
                foreach(WarningViewModel warning in Warnings.Where(w=>w.WarningType == message.WarningType))
                {
                    warning.IsChecked = message.IsChecked;
                }
            }
            
            //persist
            Settings.Default.WarningsFilterValues = GetCheckedTypesAsCSV();

            //notify others
            Messenger.Default.Send(new WarningsFilterChangedMessage());

            //refresh own count
            OnPropertyChanged(nameof(FilteredWarningsCount));
        }

        private void OnClearWarnings(ClearWarningsMessage message)
        {
            RefreshFilter();
        }

        #region Properties

        /// <summary>
        /// Holds the caller's collection by reference; changes made by the caller show up in the
        /// count, but the filter entries change only on RefreshFilter.
        /// </summary>
        private ObservableCollection<WarningViewModel> Warnings { get; }

        public ObservableCollection<WarningFilterItemViewModel> FilterItems
        {
            get
            {
                if(filterItems == null)
                {
                    filterItems = new ObservableCollection<WarningFilterItemViewModel>();
                }
                return filterItems;
            }
        }

        public string FilteredWarningsCount
        {
            get
            {
                // Example: five warnings with three checked give "3/5"; a null or empty collection
                // gives an empty string.
                if(Warnings != null && Warnings.Any())
                {
                    int totalCount = Warnings.Count();
                    int checkedCount = Warnings.Count(w => w.IsChecked);
                    return $"{checkedCount}/{totalCount}";
                }

                return string.Empty;
            }
        }

        #endregion

        /// <summary>
        /// FilterItems is cleared and refilled in place, so bindings keep the same collection
        /// object.
        /// </summary>
        public void RefreshFilter()
        {
            string csv = Settings.Default.WarningsFilterValues;

            FilterItems.Clear();

            // Warnings with no type are skipped, and each type is added once in first-seen order,
            // so types A, B, A give two entries.
            foreach (WarningViewModel warning in Warnings.Where(w=>w.WarningType.HasValue).ToList())
            {
                if (!FilterItems.Any(w=>w.WarningType == warning.WarningType.Value))
                {
                    FilterItems.Add(new WarningFilterItemViewModel(warning.WarningType.Value));
                }
            }

            // Raised because the rebuild may follow a change in the warnings.
            OnPropertyChanged(nameof(FilteredWarningsCount));
        }

        /// <summary>
        /// Joins the string form of each checked entry's WarningType. Returns null with no entries,
        /// and an empty string when none is checked.
        /// </summary>
        public string GetCheckedTypesAsCSV()
        {
            if(FilterItems != null && FilterItems.Any())
            {
                return string.Join(",", FilterItems.Where(t => t.IsChecked).Select(t => t.WarningType.ToString()).ToArray());
            }
            return null;
        }

        /// <summary>
        /// Unlike the getter, this works on the warnings, not on the filter entries. All warnings
        /// are unchecked, then each name checks the first warning whose WarningType text equals it.
        /// Empty pieces are dropped and unknown names are ignored.
        /// </summary>
        public void SetCheckedTypesAsCSV(string csv)
        {
            Warnings.ToList().ForEach(t => t.IsChecked = false);
            if (!string.IsNullOrEmpty(csv))
            {
                var parts = csv.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts != null && parts.Any())
                {
                    foreach (var part in parts)
                    {
                        var wi = Warnings.FirstOrDefault(t => t.WarningType.ToString() == part);
                        if(wi != null)
                        {
                            wi.IsChecked = true;
                        }
                    }
                }
                else
                {
                    // Reached only when the split leaves nothing, such as ","; the whole string is
                    // then tried as one type name.
                    var wi = Warnings.FirstOrDefault(t => t.WarningType.ToString() == csv);
                    if (wi != null)
                    {
                        wi.IsChecked = true;
                    }
                }
            }
        }

        #region SelectAllCommand

        private ICommand selectAllTypesCommand;
        public ICommand SelectAllTypesCommand => selectAllTypesCommand ?? (selectAllTypesCommand = new Commands.CommandHandler(() => ExecuteSelectAllTypesCommand(), () => true));
        private void ExecuteSelectAllTypesCommand()
        {
            try
            {
                if (FilterItems != null && FilterItems.Any())
                {
                    // These commands change only the filter entries; the warnings themselves are
                    // not touched here.
                    FilterItems.ToList().ForEach(i => i.IsChecked = true);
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
        public ICommand UnSelectAllTypesCommand => unSelectAllTypesCommand ?? (unSelectAllTypesCommand = new Commands.CommandHandler(() => ExecuteUnSelectAllTypesCommand(), () => true));
        private void ExecuteUnSelectAllTypesCommand()
        {
            try
            {
                if (FilterItems != null && FilterItems.Any())
                {
                    FilterItems.ToList().ForEach(i => i.IsChecked = false);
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
