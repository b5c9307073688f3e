/*
 * Holds the settings for finding points of interest near a route and keeps them in the application
 * settings between sessions. The constructor restores the checked POI types, the checked
 * categories and the clean-map flag. OnViewChanged restores the search type and the hash tag
 * selection, and OnViewClosing writes those two back. The child view models for types, categories
 * and hash tags are created on first access and then reused, so the constructor's restore calls
 * are what first create the type and category models. POISearchDistance has no field: it reads and
 * writes its setting directly and saves on each change, while the other writes only change the
 * in-memory settings object.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Messages;
using System;
using System.Collections.Generic;

namespace DorsaTia.ViewModels
{
    public class FindPOIsAlongRouteViewModel : ViewModelBase
    {
        private bool isFindPOIsInMapSectionEnabled;
        private bool isCleanMapEnabled;
        private POITypesViewModel poiTypesViewModel;
        private POICategoriesViewModel poiCategoriesViewModel;
        private Dictionary<double, string> poiSearchDistanceList;
        private HashTagSelectorViewModel hashTagSelectorViewModel;
        /// <summary>
        /// Starts as TypeAnCategory, the first enum value, until OnViewChanged loads the stored
        /// search type.
        /// </summary>
        private SearchTypeEnum searchType;

        public FindPOIsAlongRouteViewModel()
        {
            //restore previous settings
            POITypesViewModel.SetCheckedTypesAsCSV(Properties.Settings.Default.POIFinderTypesCSV);
            POICategoriesViewModel.SetCheckedCategoriesAsCSV(Properties.Settings.Default.POIFinderCategoriesCSV);
            // Goes through the property setter, which writes the value straight back to the same
            // setting it was read from.
            IsCleanMapEnabled = Properties.Settings.Default.POIFinderIsCleanMapEnabled;
        }

        /// <summary>
        /// Called when the view becomes active
        /// </summary>
        public override void OnViewChanged(System.Windows.Window view)
        {
            SearchType = (SearchTypeEnum)Properties.Settings.Default.FindPOIsAlongTrackOrRouteSearchType;
            // Tags are read before the saved selection is applied. The selection is one settings
            // string, the same form that SelectedHashTags hands back when the view closes.
            HashTagSelectorViewModel.ReadHashTags();
            HashTagSelectorViewModel.SelectHashTags(Properties.Settings.Default.FindPOIsHashTagList);

            base.OnViewChanged(view);
        }

        protected override void OnViewClosing(object sender, EventArgs e)
        {
            // These assignments change Settings.Default in memory only; within this class, Save is
            // called only by the POISearchDistance setter.
            Properties.Settings.Default.FindPOIsHashTagList = HashTagSelectorViewModel.SelectedHashTags;
            // The enum is stored as its int value, so TypeAnCategory is kept as 0 and HashTag as
            // 1.
            Properties.Settings.Default.FindPOIsAlongTrackOrRouteSearchType = (int)SearchType;

            base.OnViewClosing(sender, e);
        }

        /// <summary>
        /// A read-only pass-through to the hash tag selector's current selection.
        /// </summary>
        public string FindPOIsHashTagList => HashTagSelectorViewModel.SelectedHashTags;

        public bool IsFindPOIsInMapSectionEnabled
        {
            get { return isFindPOIsInMapSectionEnabled; }
            set { SetProperty(ref isFindPOIsInMapSectionEnabled, value); }
        }

        public bool IsCleanMapEnabled
        {
            get { return isCleanMapEnabled; }
            set
            {
                SetProperty(ref isCleanMapEnabled, value);
                // Reads the field after SetProperty, so the setting mirrors whatever value the
                // property now holds.
                Properties.Settings.Default.POIFinderIsCleanMapEnabled = isCleanMapEnabled;
            }
        }

        /// <summary>
        /// Gets the poi types viewmodel
        /// </summary>
        public POITypesViewModel POITypesViewModel
        {
            get
            {
                // Created on the first get and reused afterwards. The constructor's restore call
                // is that first access, so the instance exists from construction onward.
                if (poiTypesViewModel == null)
                {
                    poiTypesViewModel = new POITypesViewModel();
                }

                return poiTypesViewModel;
            }
        }

        /// <summary>
        /// Gets the poi categories viewmodel
        /// </summary>
        public POICategoriesViewModel POICategoriesViewModel
        {
            get
            {
                // Created lazily in the same way as the types model, first reached by the
                // constructor.
                if (poiCategoriesViewModel == null)
                {
                    poiCategoriesViewModel = new POICategoriesViewModel();
                }

                return poiCategoriesViewModel;
            }
        }

        /// <summary>
        /// A list of distances to select from to search for POI beyond the end of a route
        /// </summary>
        public Dictionary<double, string> POISearchDistanceList
        {
            get
            {
                if (poiSearchDistanceList == null)
                {
                    // Keys are the same distances in kilometres and values are their labels in
                    // metres: key 0.025 shows as "25" plus the localized metre word, and 100.000
                    // shows as "100000". The dictionary is built once, so its labels keep the
                    // resource text read at first access.
                    poiSearchDistanceList = new Dictionary<double, string>
                    {
                        { 0.025, "25 " + Properties.Resources.Text_Metre },
                        { 0.050, "50 " + Properties.Resources.Text_Metre },
                        { 0.100, "100 " + Properties.Resources.Text_Metre },
                        { 0.200, "200 " + Properties.Resources.Text_Metre },
                        { 0.500, "500 " + Properties.Resources.Text_Metre },
                        { 1.000, "1000 " + Properties.Resources.Text_Metre },
                        { 2.000, "2000 " + Properties.Resources.Text_Metre },
                        { 5.000, "5000 " + Properties.Resources.Text_Metre },
                        { 10.000, "10000 " + Properties.Resources.Text_Metre },
                        { 20.000, "20000 " + Properties.Resources.Text_Metre },
                        { 50.000, "50000 " + Properties.Resources.Text_Metre },
                        { 100.000, "100000 " + Properties.Resources.Text_Metre }
                    };
                }

                return poiSearchDistanceList;
            }
        }

        public double POISearchDistance
        {
            // Has no backing field; each get reads the setting.
            get => Properties.Settings.Default.POISearchDistance;
            set
            {
                Properties.Settings.Default.POISearchDistance = value;
                // Saved to disk on every set, before the change notice is raised.
                Properties.Settings.Default.Save();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the hash tag selector viewmodel
        /// </summary>
        public HashTagSelectorViewModel HashTagSelectorViewModel
        {
            get
            {
                if (hashTagSelectorViewModel == null)
                {
                    // Built from the static MainViewModel.Current as it is at the moment of first
                    // access.
                    hashTagSelectorViewModel = new HashTagSelectorViewModel(MainViewModel.Current);
                }

                return hashTagSelectorViewModel;
            }
        }

        /// <summary>
        /// Gets the current search type
        /// </summary>
        public SearchTypeEnum SearchType
        {
            get => searchType;
            set
            {
                SetProperty(ref searchType, value);
                // SearchTypeIndex has no field of its own, so its change notice is raised here for
                // bindings that use the index.
                OnPropertyChanged(nameof(SearchTypeIndex));
            }
        }

        /// <summary>
        /// Gets the search type as an int
        /// </summary>
        public int SearchTypeIndex
        {
            get => (int)SearchType;
            // Casts without a range check: 1 becomes HashTag, while an int such as 5 yields an
            // enum value with no named member.
            set => SearchType = (SearchTypeEnum)value;
        }

        #region Nested classes

        /// <summary>
        /// Values are persisted as ints in settings, so reordering or inserting members would
        /// change the meaning of stored values.
        /// </summary>
        public enum SearchTypeEnum
        {
            TypeAnCategory,
            HashTag,
        }

        #endregion
    }
}
