using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.Data;

namespace DorsaTia.App.ViewModels.HashTags
{
   /// <summary>
   /// Manages a multi-select list of hashtags. Supports:
   ///   • loading from multiple sources (comma-separated strings)
   ///   • adding new hashtags with deduplication
   ///   • select / unselect all
   ///   • filtering the displayed list by a search string
   ///   • raising SelectionChanged so hosts can react
   /// </summary>
   public partial class HashTagSelectorViewModel : ViewModelBase
   {
      private readonly TdDatabase _db;

      public HashTagSelectorViewModel(TdDatabase db)
      {
         _db = db;
      }

      // ── collections ───────────────────────────────────────────────────────

      private readonly ObservableCollection<HashTagItemViewModel> _all = new();

      /// <summary>The full master list — use this when reporting back to a model.</summary>
      public ObservableCollection<HashTagItemViewModel> HashTagItems => _all;

      /// <summary>The list currently shown in the UI (respects the filter).</summary>
      public ObservableCollection<HashTagItemViewModel> FilteredHashTagItems { get; } = new();

      // ── observable properties ─────────────────────────────────────────────

      [ObservableProperty]
      [NotifyPropertyChangedFor(nameof(HasSelection), nameof(SelectedCount))]
      private string _selectedHashTags = string.Empty;

      [ObservableProperty]
      private string _newHashTags = string.Empty;

      [ObservableProperty]
      private string _hashTagFilter = string.Empty;

      [ObservableProperty]
      private bool _canAddHashTag = true;

      /// <summary>
      /// Typing a new tag also filters the list, so matching existing tags show up as the user
      /// types.
      /// </summary>
      partial void OnNewHashTagsChanged(string value)
      {
         HashTagFilter = value;
      }

      partial void OnHashTagFilterChanged(string value)
      {
         ApplyFilter();
      }

      // ── derived properties ───────────────────────────────────────────────

      public bool HasSelection => !string.IsNullOrEmpty(SelectedHashTags);

      public int SelectedCount => _all.Count(i => i.IsChecked);

      /// <summary>Returns the currently checked hashtags as a flat list.</summary>
      public List<string> SelectedHashTagList =>
         _all.Where(i => i.IsChecked).Select(i => i.HashTag).ToList();

      // ── event ────────────────────────────────────────────────────────────

      public event Action? SelectionChanged;

      // ── loading ───────────────────────────────────────────────────────────

      /// <summary>
      /// Clears and repopulates from an optional set of
      /// comma-separated source strings.
      /// </summary>
      public void ReadHashTags(IEnumerable<string> loadedHashTagSources = null)
      {
         // Drops each old item's callback before clearing, so items still held elsewhere cannot
         // trigger selection updates on this view model after they leave the list.
         foreach (var item in _all)
            item.CheckedChanged = null;

         _all.Clear();

         // Duplicates are matched ignoring case, and the first spelling wins. Given sources come
         // before the database, so their spelling wins over stored tags.
         if (loadedHashTagSources != null)
            foreach (var source in loadedHashTagSources)
               foreach (var tag in HashTagHelper.Parse(source))
                  if (!_all.Any(i => string.Equals(i.HashTag, tag, StringComparison.OrdinalIgnoreCase)))
                     AddSorted(new HashTagItemViewModel(tag, false));

         if (_db != null)
            foreach (var tag in HashTagHelper.CollectAll(_db))
               if (!_all.Any(i => string.Equals(i.HashTag, tag, StringComparison.OrdinalIgnoreCase)))
                  AddSorted(new HashTagItemViewModel(tag, false));

         ApplyFilter();
         UpdateSelectedHashTags();
      }

      /// <summary>
      /// Checks the items that correspond to the given comma-separated string.
      /// Items that do not exist in the list are not added.
      /// </summary>
      public void SelectHashTags(string hashTagList)
      {
         // An empty or blank list clears every check. Each cleared item updates the selection
         // through its callback.
         if (string.IsNullOrWhiteSpace(hashTagList))
         {
            foreach (var item in _all)
               item.IsChecked = false;
            return;
         }

         foreach (var tag in HashTagHelper.Parse(hashTagList))
         {
            var existing = _all.FirstOrDefault(
               i => string.Equals(i.HashTag, tag, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
               existing.IsChecked = true;
         }
      }

      /// <summary>
      /// Same as <see cref="SelectHashTags(string)"/> but accepts multiple strings — 
      /// useful when restoring a saved set of checked tags from several tracks.
      /// </summary>
      public void SelectHashTagsOf(IEnumerable<string> hashTagLists)
      {
         // Blank entries are skipped here, so they cannot clear checks already set by earlier
         // strings. Each call only adds checks.
         foreach (var list in hashTagLists)
            if (!string.IsNullOrWhiteSpace(list))
               SelectHashTags(list);
      }

      // ── commands ─────────────────────────────────────────────────────────

      [RelayCommand]
      private void SelectAll()
      {
         foreach (var item in _all) item.IsChecked = true;
      }

      [RelayCommand]
      private void UnselectAll()
      {
         foreach (var item in _all) item.IsChecked = false;
      }

      [RelayCommand]
      private void AddHashTag()
      {
         AddHashTags(NewHashTags);
      }

      public void AddHashTags(string text)
      {
         var tags = HashTagHelper.Parse(text);

         // Empty input returns early, so the typed text and the filter stay as they were.
         if (tags.Count == 0)
            return;

         foreach (var tag in tags)
         {
            var existing = _all.FirstOrDefault(
               i => string.Equals(i.HashTag, tag, StringComparison.OrdinalIgnoreCase));

            // An existing tag is checked instead of added again, so re-entering a tag in another
            // case selects it and keeps one entry.
            if (existing != null)
               existing.IsChecked = true;
            else
               AddSorted(new HashTagItemViewModel(tag, true));
         }

         // Clearing the text also resets the filter through OnNewHashTagsChanged, so the full list
         // shows again.
         NewHashTags = string.Empty;
         ApplyFilter();
         UpdateSelectedHashTags();
      }

      [RelayCommand]
      private void ClearFilter()
      {
         NewHashTags = string.Empty;
         HashTagFilter = string.Empty;
      }

      // ── private helpers ───────────────────────────────────────────────────

      private void AddSorted(HashTagItemViewModel item)
      {
         // Each added item reports its own check changes, so ticking a box refreshes
         // SelectedHashTags and raises SelectionChanged without any command.
         item.CheckedChanged = _ => UpdateSelectedHashTags();

         // Linear scan keeps the master list ordered by the items' own comparison. The new item
         // goes after any equal items, so insertion is stable.
         int insertAt = 0;
         while (insertAt < _all.Count && _all[insertAt].CompareTo(item) < 0)
            insertAt++;
         _all.Insert(insertAt, item);
      }

      private void ApplyFilter()
      {
         FilteredHashTagItems.Clear();
         // The filter is trimmed, and an empty filter shows every item.
         string filter = HashTagFilter?.Trim() ?? string.Empty;

         foreach (var item in _all)
            if (filter.Length == 0 || item.HashTag.Contains(filter, StringComparison.OrdinalIgnoreCase))
               FilteredHashTagItems.Add(item);
      }

      /// <summary>
      /// Builds the storage string from checked items in list order, so it follows the sorted order
      /// of the master list. SelectedCount is raised by hand because it is computed on demand and
      /// has no backing field of its own.
      /// </summary>
      private void UpdateSelectedHashTags()
      {
         string value = HashTagHelper.ToStorageString(_all.Where(i => i.IsChecked).Select(i => i.HashTag));
         SelectedHashTags = value;
         OnPropertyChanged(nameof(SelectedCount));
         SelectionChanged?.Invoke();
      }
   }
}
