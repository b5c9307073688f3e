/*
 * Keeps the application's list of POI types in memory, filled from the database given to Open,
 * with a separate list of temporary types that are not yet stored. A single shared instance is
 * reached through Current. Open must run before Refresh or CommitTemporaryItems can use the
 * database, and Close detaches it again. Lookups check the stored list first and the temporary
 * list second. The AddType overloads and the GetItemAddIfNotExists overloads create a type when no
 * type with that name is found. New stored types are saved at once, while temporary ones wait for
 * CommitTemporaryItems.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DorsaTia.Extensions;

namespace DorsaTia.Managers
{
	public class POITypeManager
	{
		private DataModel.POIType lastSelectedType;

		private static POITypeManager current;

		private ObservableCollection<DataModel.POIType> items;

		private ObservableCollection<DataModel.POIType> temporaryItems;

		/// <summary>
		/// Resolved lazily from the name saved in settings, else the first item. If Items is empty
		/// it stays null, so the next read tries again. The setter writes the name back to
		/// settings, or null when cleared.
		/// </summary>
		public DataModel.POIType LastSelectedType
		{
			get
			{
				if (lastSelectedType == null)
				{
					if (!string.IsNullOrEmpty(Properties.Settings.Default.LastPOIType))
					{
						lastSelectedType = Items.FirstOrDefault(c => c.Name == Properties.Settings.Default.LastPOIType);
					}

					if (lastSelectedType == null)
					{
						lastSelectedType = Items.FirstOrDefault();
					}
				}
				return lastSelectedType;
			}
			set
			{
				lastSelectedType = value;
				Properties.Settings.Default.LastPOIType = value?.Name;
			}
		}

		/// <summary>
		/// Created on first access; every caller shares this one instance and its lists.
		/// </summary>
		public static POITypeManager Current
		{
			get
			{
				if (current == null)
				{
					current = new POITypeManager();
				}
				return current;
			}
		}

		private DataModel.GpxDataModel DB
		{
			get; 
			set;
		}

		public bool IsOpen
		{
			get;
			private set;
		}

		public ObservableCollection<DataModel.POIType> Items
		{
			get
			{
				if (items == null)
				{
					items = new ObservableCollection<DataModel.POIType>();
				}
				return items;
			}
		}

		public ObservableCollection<DataModel.POIType> TemporaryItems
		{
			get
			{
				if (temporaryItems == null)
				{
					temporaryItems = new ObservableCollection<DataModel.POIType>();
				}
				return temporaryItems;
			}
		}

		/// <summary>
		/// Puts POIType.Empty first, then stored and temporary types together sorted by Name; for
		/// example, stored "Hut" and temporary "Bench" give Empty, Bench, Hut.
		/// </summary>
		public ObservableCollection<DataModel.POIType> GetItemsInludingNullValue()
		{
			var allItems = new List<DataModel.POIType>();
			allItems.AddRange(Items.ToList());
			allItems.AddRange(TemporaryItems.ToList());
			var result = new ObservableCollection<DataModel.POIType>(new[] { DataModel.POIType.Empty });
			result.AddRange(allItems.OrderBy(i => i.Name));
			return result;
		}

		private POITypeManager()
		{
		}

		public void Open(DataModel.GpxDataModel db)
		{
			DB = db;
			IsOpen = true;
			Refresh();
		}

		public void Close()
		{
			IsOpen = false;
			DB = null;
		}

		/// <summary>
		/// Rebuilds Items from DB ordered by Name and refreshes each thumbnail. It does nothing
		/// while closed, and TemporaryItems is left untouched. After an exception, which is only
		/// traced, Items may be partly filled.
		/// </summary>
		public void Refresh()
		{
			if (IsOpen)
			{
				try
				{
					Items.Clear();
					foreach (DataModel.POIType type in DB.POITypes.OrderBy(t => t.Name).ToList())
					{
						type.RefreshThumbnail();
						Items.Add(type);
					}
				}
				catch (Exception ex)
				{
					Trace.WriteLine($"POITypeManager.Refresh failed: {ex}", "Error");
				}
			}
		}

		/// <summary>
		/// A stored type wins over a temporary type with the same name; null when neither list has
		/// it.
		/// </summary>
		public DataModel.POIType GetItem(string name)
		{
			DataModel.POIType result = Items.FirstOrDefault(t => t.Name == name);
			if (result == null)
			{
				result = TemporaryItems.FirstOrDefault(t => t.Name == name);
			}
			return result;
		}

		/// <summary>
		/// Searches and saves through MainViewModel.Current.DB rather than the database passed to
		/// Open. An existing type with that name is returned unchanged. A temporary type is created
		/// but not added to the set; it lives only in TemporaryItems until CommitTemporaryItems.
		/// </summary>
		public DataModel.POIType AddType(string name, bool isTemporaryTypeEnabled= false)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}

			try
			{
				var result = ViewModels.MainViewModel.Current.DB.POITypes.FirstOrDefault(t => t.Name == name);
				if (result != null)
				{
					return result;
				}

				result = ViewModels.MainViewModel.Current.DB.POITypes.Create();
				result.Name = name;
				if (isTemporaryTypeEnabled)
				{
					TemporaryItems.Add(result);
				}
				else
				{
					ViewModels.MainViewModel.Current.DB.POITypes.Add(result);
					ViewModels.MainViewModel.Current.DB.SaveChanges();
				}
				Refresh();
				return result;
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"POITypeManger.AddType failed: {ex}", "Error");
			}
			return null;
		}

		/// <summary>
		/// The icon is copied into the icon folder under its own file name unless a file with that
		/// name is already there, and this happens before the name lookup. ThumbnailName keeps only
		/// the file name, not the source path.
		/// </summary>
		public DataModel.POIType AddType(string name, string iconPath, DataModel.GpxDataModel db)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}

			try
			{
				string iconDestination = Path.Combine(Helpers.PathHelper.GetIconFolder(), Path.GetFileName(iconPath));
				if (!File.Exists(iconDestination))
				{
					File.Copy(iconPath, iconDestination);
				}

				var result = db.POITypes.FirstOrDefault(t => t.Name == name);
				if (result != null)
				{
					return result;
				}

				result = db.POITypes.Create();
				result.Name = name;
				result.ThumbnailName = Path.GetFileName(iconPath);
				db.POITypes.Add(result);
				db.SaveChanges();
				Refresh();
				return result;
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"POITypeManger.AddType failed: {ex}", "Error");
			}
			return null;
		}

		public DataModel.POIType GetItemAddIfNotExists(string textType, bool isTemporaryTypeEnabled = false)
		{
			if (string.IsNullOrEmpty(textType))
			{
				return null;
			}
			var poiType = GetItem(textType);
			if (poiType != null)
			{
				return poiType;
			}
			return AddType(textType, isTemporaryTypeEnabled);
		}

		public DataModel.POIType GetItemAddIfNotExists(string textType, string iconPath, DataModel.GpxDataModel db)
		{
			if (string.IsNullOrEmpty(textType))
			{
				return null;
			}
			var poiType = GetItem(textType);
			if (poiType != null)
			{
				return poiType;
			}
			return AddType(textType, iconPath, db);
		}

		/// <summary>
		/// Needs Open first; with DB null the NullReferenceException is only traced. Temporary
		/// types whose name is already stored are not added but are still cleared from the list.
		/// </summary>
		public void CommitTemporaryItems()
		{
			try
			{

				foreach (var item in TemporaryItems.ToList())
				{
					if (!DB.POITypes.Any(t => t.Name == item.Name))
					{
						DB.POITypes.Add(item);
					}
				}
				TemporaryItems.Clear();
				DB.SaveChanges();
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"POITypeManager CommitTemporaryItems failed: {ex}", "Error");
			}
		}

		internal void ClearTemporaryItems()
		{
			TemporaryItems.Clear();
		}
	}
}
