/*
 * Wraps one POICategory for data binding and adds a POI usage count, a checkbox flag and a lazily
 * loaded icon. There are three constructors: one for a blank category, one for a category owned by
 * a POICategoriesViewModel, and one for a category loaded from a GpxDataModel whose POIs are
 * counted up front. When IsChecked is announced and a parent exists, the parent is refreshed and a
 * POICategoryChangedMessage is broadcast before the normal notification goes out.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Linq;
using System.Windows.Media.Imaging;
using DorsaTia.DataModel;
using DorsaTia.Messages;

namespace DorsaTia.ViewModels
{
    public class POICategoryViewModel : ViewModelBase
    {
        #region POICategory
        private POICategory poiCategory;

        public POICategory POICategory
        {
            get { return poiCategory; }
            set { SetProperty(ref poiCategory, value); }
        }
        #endregion

        #region UsageCount
        private int usageCount;
        public int UsageCount
        {
            get { return usageCount; }
            set { SetProperty(ref usageCount, value); }
        }
        #endregion

        #region IsChecked
        private bool isChecked;
        /// <summary>
        /// set this property if you use checkboxes next to category names
        /// </summary>
        public bool IsChecked
        {
            get { return isChecked; }
            set { SetProperty(ref isChecked, value); }
        }
        #endregion

        #region ThumbnailName

        public string ThumbnailName
        {
            // There is no backing field, so reads and writes go straight to the wrapped category
            // and the setter raises the change notification by hand.
            get { return POICategory.ThumbnailName; }
            set
            {
                POICategory.ThumbnailName = value;
                OnPropertyChanged("ThumbnailName");
            }
        }
        #endregion

        #region Icon

        private BitmapImage icon;
        public BitmapImage Icon
        {
            get
            {
                // The icon is loaded on first read and cached. If the icon manager returns null,
                // the cache stays empty and the next read asks the manager again.
                return icon ??= Managers.POIIconManager.Current.TryGetCategoryIcon(POICategory);
            }
        }
        public void RefreshIcon()
        {
            // Clearing the cache and then raising Icon makes bindings read the getter again, which
            // reloads the icon from the icon manager.
            icon = null;
            OnPropertyChanged(nameof(Icon));
        }
        #endregion

        public POICategoryViewModel()
        {
            POICategory = new POICategory();
        }

        private POICategoriesViewModel Parent { get; }

        public POICategoryViewModel(POICategoriesViewModel parent, POICategory poiCategory)
        {
            Parent = parent;
            POICategory = poiCategory;
        }

        public override void OnPropertyChanged(string propertyName)
        {
            // Parent.Refresh runs and the message is sent before the base notification, so
            // PropertyChanged subscribers find the parent already refreshed.
            if(propertyName == "IsChecked" && Parent != null)
            {
                Parent.Refresh();
                Messenger.Default.Send(new POICategoryChangedMessage(this));
            }
            base.OnPropertyChanged(propertyName);
        }

        public POICategoryViewModel(GpxDataModel db, POICategory category)
        {
            POICategory = category;
            icon = Managers.POIIconManager.Current.TryGetCategoryIcon(POICategory);
            // Counts the POIs whose POICategoryId matches this category's Id; a category with no
            // POIs gets 0.
            UsageCount = db.POIs.Count(p => p.POICategoryId == category.Id);
        }

        public override string ToString()
        {
            // The null-conditional access lets this run with a null POICategory, which prints an
            // empty Id and Name.
            return $"ID:{POICategory?.Id} Name:{POICategory?.Name} IsChecked:{IsChecked}";
        }
    }

}
