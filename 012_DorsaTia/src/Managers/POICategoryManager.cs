/*
 * Keeps an in-memory, name-ordered list of point-of-interest categories loaded from the database.
 * It also keeps a second list of categories that exist only in memory until they are committed.
 * Open stores the database context and fills Items through Refresh, and Close drops the context,
 * after which Refresh does nothing. Lookups check Items first and then TemporaryItems. The add
 * methods create a category only when no database row has that name, then reload Items. The
 * selected category is remembered by name in application settings and resolved lazily against
 * Items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Media;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Managers
{
    public class POICategoryManager
    {
        /// <summary>
        /// Cached result of the settings lookup; while it is null, it is resolved again on the next
        /// read.
        /// </summary>
        private POICategory lastSelectedCategory;
        private static POICategoryManager current;
        private ObservableCollection<POICategory> items;
        private ObservableCollection<POICategory> temporaryItems;

        public POICategory LastSelectedCategory
        {
            get
            {
                // Resolves from the stored settings name and falls back to the first item. If
                // Items is empty the result stays null, and resolution is tried again on each
                // read.
                if (lastSelectedCategory == null)
                {
                    if (!string.IsNullOrEmpty(Settings.Default.LastPOICategory))
                    {
                        lastSelectedCategory = Items.FirstOrDefault(c => c.Name == Settings.Default.LastPOICategory);
                    }

                    if (lastSelectedCategory == null)
                    {
                        lastSelectedCategory = Items.FirstOrDefault();
                    }
                }

                return lastSelectedCategory;
            }
            set
            {
                lastSelectedCategory = value;
                // Only the name goes to settings, so the category is later found again by name. A
                // null value stores null, and the getter then falls back to the first item.
                Settings.Default.LastPOICategory = value?.Name;
            }
        }

        /// <summary>
        /// Single shared instance, created on first access; the private constructor prevents any
        /// other instance.
        /// </summary>
        public static POICategoryManager Current
        {
            get
            {
                if (current == null)
                {
                    current = new POICategoryManager();
                }

                return current;
            }
        }

        private GpxDataModel DB { get; set; }

        public bool IsOpen { get; set; }

        public ObservableCollection<POICategory> Items
        {
            get
            {
                if (items == null)
                {
                    items = new ObservableCollection<POICategory>();
                }

                return items;
            }
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        public ObservableCollection<POICategory> TemporaryItems
        {
            get
            {
                if (temporaryItems == null)
                {
                    temporaryItems = new ObservableCollection<POICategory>();
                }

                return temporaryItems;
            }
        }

        private void TemporaryItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Builds a new collection on each call: POICategory.Empty first, then persisted and
        /// temporary categories merged and sorted by name. For example, Items {Park, Cafe} and
        /// temporary {Bar} give Empty, Bar, Cafe, Park. Changing the result does not change Items
        /// or TemporaryItems.
        /// </summary>
        public ObservableCollection<POICategory> GetItemsInludingNullValue()
        {
            var allCategories = new List<POICategory>();
            allCategories.AddRange(Items.ToList());
            allCategories.AddRange(TemporaryItems.ToList());

            var list = new ObservableCollection<POICategory>() { POICategory.Empty };
            list.AddRange(allCategories.OrderBy(i => i.Name));
            return list;
        }

        private POICategoryManager()
        {
        }

        /// <summary>
        /// Must be called before Refresh or CommitTemporaryItems can use the database, and it loads
        /// Items at once.
        /// </summary>
        public void Open(GpxDataModel db)
        {
            this.DB = db;

            IsOpen = true;
            Refresh();
        }

        public void Close()
        {
            // TemporaryItems is not cleared here, so uncommitted categories survive a close and
            // reopen.
            this.DB = null;
            IsOpen = false;
        }

        public void Refresh()
        {
            if (IsOpen)
            {
                try
                {
                    // Items is cleared before the query, so if the query throws, the list is left
                    // empty or partly filled and the error is only traced. TemporaryItems is never
                    // touched by a refresh.
                    this.Items.Clear();

                    foreach (var poiCategory in this.DB.POICategories.OrderBy(i => i.Name).ToList())
                    {
                        poiCategory.RefreshThumbnail();

                        this.Items.Add(poiCategory);
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"POICategoryManager.Refresh failed: {ex}", "Error");
                }
            }
        }

        public POICategory GetItemByName(string name)
        {
            // Persisted categories win over temporary ones with the same name, and null is
            // returned when neither list matches.
            var poiCategory = this.Items.FirstOrDefault(c => c.Name == name);

            if (poiCategory == null)
            {
                poiCategory = TemporaryItems.FirstOrDefault(c => c.Name == name);
            }

            return poiCategory;
        }

        public string GetNameById(int id)
        {
            var poiCategory = this.Items.FirstOrDefault(c => c.Id == id);

            if (poiCategory == null)
            {
                poiCategory = TemporaryItems.FirstOrDefault(c => c.Id == id);
            }

            return poiCategory?.Name;
        }

        /// <summary>
        /// Looks up and saves through MainViewModel.Current.DB, not the context passed to Open. An
        /// existing row with the same name is returned unchanged and the temporary flag is ignored.
        /// A new temporary category is created but not added to the context, so it becomes a row
        /// only through CommitTemporaryItems.
        /// </summary>
        public POICategory AddCategory(string name, bool isTemporaryCategoryEnabled = false)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            try
            {
                var poiCategory = MainViewModel.Current.DB.POICategories.FirstOrDefault(t => t.Name == name);
                if (poiCategory != null)
                {
                    return poiCategory;
                }

                poiCategory = MainViewModel.Current.DB.POICategories.Create();
                poiCategory.Name = name;

                if (isTemporaryCategoryEnabled)
                {
                    TemporaryItems.Add(poiCategory);
                }
                else
                {
                    MainViewModel.Current.DB.POICategories.Add(poiCategory);
                    MainViewModel.Current.DB.SaveChanges();
                }

                // Refresh reloads Items from the database, so a saved category appears there in
                // name order, while a temporary one stays only in TemporaryItems.
                Refresh();

                return poiCategory;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"POICategoryManger.AddCategory failed: {ex}", "Error");
            }

            return null;
        }

        /// <summary>
        /// Uses the given context for lookup and save. The icon is copied into the icon folder
        /// before the name check, so it is copied even when the category already exists. An
        /// existing file with the same name is kept, not overwritten, and only the file name is
        /// stored as ThumbnailName.
        /// </summary>
        public POICategory AddCategory(string name, string iconPath, GpxDataModel db)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            try
            {
                var destinationFilename = Path.Combine(PathHelper.GetIconFolder(), Path.GetFileName(iconPath));
                if (!File.Exists(destinationFilename))
                {
                    File.Copy(iconPath, destinationFilename);
                }

                var poiCategory = db.POICategories.FirstOrDefault(t => t.Name == name);
                if (poiCategory != null)
                {
                    return poiCategory;
                }

                poiCategory = db.POICategories.Create();
                poiCategory.Name = name;
                poiCategory.ThumbnailName = Path.GetFileName(iconPath);

                db.POICategories.Add(poiCategory);

                db.SaveChanges();

                Refresh();

                return poiCategory;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"POICategoryManger.AddCategory failed: {ex}", "Error");
            }

            return null;
        }

        public POICategory GetItemAddIfNotExists(string category, bool isTemporaryCategoryEnabled = false)
        {
            if (string.IsNullOrEmpty(category))
            {
                return null;
            }

            // The in-memory lists are checked first, so a name already in Items or TemporaryItems
            // never reaches the database; otherwise AddCategory does its own database check.
            var poiCategory = GetItemByName(category);
            if (poiCategory != null)
            {
                return poiCategory;
            }

            return AddCategory(category, isTemporaryCategoryEnabled);
        }

        public POICategory GetItemAddIfNotExists(string category, string iconPath, GpxDataModel db)
        {
            if (string.IsNullOrEmpty(category))
            {
                return null;
            }

            var poiCategory = GetItemByName(category);
            if (poiCategory != null)
            {
                return poiCategory;
            }

            return AddCategory(category, iconPath, db);
        }

        /// <summary>
        /// The color comes from the category's position in Items, so index 0 gives black, and the
        /// third item (index 2) gets ColorHelper.GetColor(2). The Any check matches by Id, while
        /// IndexOf uses the collection's equality on the instance itself; a -1 result also gives
        /// black.
        /// </summary>
        public Color GetColorByCategory(POICategory poiCategory)
        {
            if (poiCategory != null && Items.Any(i => i.Id == poiCategory.Id))
            {
                var index = Items.IndexOf(poiCategory);
                if (index > 0)
                {
                    return ColorHelper.GetColor(index);
                }
            }

            return System.Windows.Media.Color.FromRgb(0, 0, 0);
        }

        /// <summary>
        /// Adds each temporary category whose name has no database row yet. The list is cleared
        /// before SaveChanges, so if saving throws, the temporary categories are no longer held
        /// here. Items is not reloaded; call Refresh to see the committed categories.
        /// </summary>
        public void CommitTemporaryItems()
        {
            try
            {
                foreach (var item in TemporaryItems.ToList())
                {
                    if (!DB.POICategories.Any(t => t.Name == item.Name))
                    {
                        DB.POICategories.Add(item);
                    }
                }

                TemporaryItems.Clear();

                DB.SaveChanges();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"POICategoryManager CommitTemporaryItems failed: {ex}", "Error");
            }
        }

        internal void ClearTemporaryItems()
        {
            TemporaryItems.Clear();
        }
    }
}
