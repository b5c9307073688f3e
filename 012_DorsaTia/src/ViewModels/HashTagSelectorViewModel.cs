/*
 * Maintains the hash tags a user can tick, a filtered view over them and a derived string of the
 * ticked tags. ReadHashTags refills the items from HashTagCacheManager, the SelectHashTags
 * overloads tick tags found in existing data, and AddHashTag inserts new tags already ticked. Each
 * tick change travels as a HashTagChangedMessage on the default messenger into OnHashTagChanged,
 * which, like the CollectionChanged handler, rebuilds SelectedHashTags from the checked items.
 * Text typed into NewHashTags is copied into HashTagFilter, which refreshes the view;
 * UnRegisterEvents ends the messenger subscription.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
    public class HashTagSelectorViewModel : ViewModelBase
    {
        #region Private Variables

        /// <summary>
        /// The HashTagItems getter obtains this default view; it stays null until that getter has
        /// run, and OnPropertyChanged refreshes it whenever HashTagFilter changes.
        /// </summary>
        private ICollectionView hashTagsCollectionView;
        private ObservableCollection<HashTagItemViewModel> hashTagItems;
        private string selectedHashTags;
        private string newHashTags;
        private string hashTagFilter;
        private ICommand selectAllCommand;
        private ICommand unSelectAllCommand;
        private ICommand dddHashTagCommand;

        #endregion

        #region Public Properties

        private MainViewModel MainViewModel { get; }

        #endregion

        #region Constructors

        public HashTagSelectorViewModel(MainViewModel mainViewModel)
        {
            this.MainViewModel = mainViewModel;

            this.RegisterEvents();
        }

        private void RegisterEvents()
        {
            // The registration is on the application-wide default messenger, so a
            // HashTagChangedMessage from any item instance arrives here. The handler ignores the
            // message content and recomputes from this instance's own items.
            Messenger.Default.Register<HashTagChangedMessage>(this, this.OnHashTagChanged);
        }

        public void UnRegisterEvents()
        {
            // Removes this instance's HashTagChangedMessage subscription so OnHashTagChanged is no
            // longer called for such messages.
            Messenger.Default.Unregister<HashTagChangedMessage>(this);
        }

        private void OnHashTagChanged(HashTagChangedMessage message)
        {
            // Rebuilds the whole string on each single tick change, so ticking n items one by one
            // recomputes it n times. Tags appear in the collection's order because Where keeps the
            // source order.
            this.SelectedHashTags = this.HashTagItems.Where(i => i.IsChecked).Select(i => i.HashTag).ToList().GetHashTagsString();
        }

        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Mirroring NewHashTags into HashTagFilter narrows the list to entries containing the
            // typed text. For example, typing "alp" shows "Alps" and "alpine" before any tag is
            // added.
            if (propertyName == nameof(this.NewHashTags))
            {
                this.HashTagFilter = this.NewHashTags;
            }

            // Refresh reruns the filter predicate over the items. hashTagsCollectionView is only
            // assigned inside the HashTagItems getter, so HashTagItems must be read before
            // NewHashTags or HashTagFilter is set.
            if (propertyName == nameof(this.HashTagFilter))
            {
                this.hashTagsCollectionView.Refresh();
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Selects existing HashTags of all TrpItems
        /// </summary>
        /// <param name="infoProviderItems"></param>
        public void SelectHashTags(IEnumerable<IInfoProvider> infoProviderItems)
        {
  
            // Providers with null or empty HashTags are skipped before parsing. Tags match items
            // by case-sensitive equality, and tags with no matching item are ignored. Ticked items
            // are never unticked, so ticks accumulate across all providers.
            foreach (IInfoProvider infoProviderItem in infoProviderItems.Where(t => !String.IsNullOrEmpty(t.HashTags)))
            {
                foreach (string hashTag in infoProviderItem.HashTags.ParseHashTags())
                {
                    HashTagItemViewModel hashTagItem = this.HashTagItems.FirstOrDefault(i => i.HashTag == hashTag);
                    if (hashTagItem != null)
                    {
                        hashTagItem.IsChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Selects existing HashTags of all TrpItems
        /// </summary>
        /// <param name="smartFolderItem"></param>
        public void SelectHashTags(SmartFolderItemViewModel smartFolderItem)
        {
            // The null-conditional chain makes a null folder item or a null Item do nothing,
            // exactly as an empty tag string does.
            if (!String.IsNullOrEmpty(smartFolderItem?.Item?.HashTags))
            {
                foreach (string hashTag in smartFolderItem.Item.HashTags.ParseHashTags())
                {
                    HashTagItemViewModel hashTagItem = this.HashTagItems.FirstOrDefault(i => i.HashTag == hashTag);
                    if (hashTagItem != null)
                    {
                        hashTagItem.IsChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Selects existing HashTags of all TrpItems
        /// </summary>
        /// <param name="infoProvider"></param>
        public void SelectHashTags(IInfoProvider infoProvider)
        {
            // Ticks the item of each parsed tag that has an exact-case match; items of tags not in
            // the list keep their current state.
            List<string> hashTags = infoProvider.HashTags.ParseHashTags();
            if (hashTags != null && hashTags.Any())
            {
                foreach (string hashTag in hashTags)
                {
                    HashTagItemViewModel hashTagItem = this.HashTagItems.FirstOrDefault(i => i.HashTag == hashTag);
                    if (hashTagItem != null)
                    {
                        hashTagItem.IsChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Selects existing HashTags of all TrpItems
        /// </summary>
        /// <param name="hashTagList"></param>
        public void SelectHashTags(string hashTagList)
        {
            // A null or empty list is the only case among the four overloads that unticks
            // anything, and it clears every tick. A non-empty list only adds ticks, so tags absent
            // from it stay ticked if they already were.
            if (String.IsNullOrEmpty(hashTagList))
            {
                // ToList snapshots the items before ForEach. Each item whose IsChecked changes
                // notifies through its override, which rebuilds SelectedHashTags via the
                // messenger.
                this.HashTagItems.ToList().ForEach(i => i.IsChecked = false);
            }
            else
            {
                List<string> hashTags = hashTagList.ParseHashTags();
                if (hashTags != null && hashTags.Any())
                {
                    foreach (string hashTag in hashTags)
                    {
                        HashTagItemViewModel hashTagItem = this.HashTagItems.FirstOrDefault(i => i.HashTag == hashTag);
                        if (hashTagItem != null)
                        {
                            hashTagItem.IsChecked = true;
                        }
                    }
                }
            }
        }

        public void ReadHashTags()
        {
            // Clearing raises a Reset CollectionChanged, which rebuilds SelectedHashTags from no
            // items. All previous ticks are discarded, so they must be reapplied with a
            // SelectHashTags overload after a reload.
            this.HashTagItems.Clear();

            // The cache is refreshed before it is enumerated, so the list is built from its
            // refreshed contents.
            HashTagCacheManager.Current.Refresh();

            foreach (string hashTag in HashTagCacheManager.Current.HashTags)
            {
                // Every reloaded tag starts unticked and is inserted through AddSorted.
                this.HashTagItems.AddSorted(new HashTagItemViewModel(hashTag, false));
            }
        }
        #endregion

        #region Public Properties

        public ObservableCollection<HashTagItemViewModel> HashTagItems
        {
            get
            {
                // Lazy creation attaches the CollectionChanged handler and builds the filtered
                // default view once, on first access.
                if (this.hashTagItems == null)
                {
                    this.hashTagItems = new ObservableCollection<HashTagItemViewModel>();

                    this.hashTagItems.CollectionChanged += HashTagItems_CollectionChanged;

                    this.hashTagsCollectionView = CollectionViewSource.GetDefaultView(this.hashTagItems);
                    // With HashTagFilter "TOUR", the item "Alpentour" passes because both sides
                    // are lower-cased before the substring test. With a null or empty filter every
                    // item passes.
                    this.hashTagsCollectionView.Filter = (i) =>
                    {
                        HashTagItemViewModel hashTagItem = i as HashTagItemViewModel;
                        if (String.IsNullOrEmpty(this.HashTagFilter))
                        {
                            return true;
                            
                        }

                        if (hashTagItem.HashTag.ToLowerInvariant().Contains(this.HashTagFilter.ToLowerInvariant()))
                        {
                            return true;
                        }

                        return false;
                    };
                }

                return this.hashTagItems;
            }
        }

        private void HashTagItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Catches additions and removals, which send no HashTagChangedMessage. An item that
            // AddHashTag creates already ticked enters SelectedHashTags here, once it is in the
            // collection.
            this.SelectedHashTags = this.HashTagItems.Where(i => i.IsChecked).Select(i => i.HashTag).ToList().GetHashTagsString();
        }

        public string SelectedHashTags
        {
            get
            {
                return this.selectedHashTags;
            }
            set
            {
                this.SetProperty(ref this.selectedHashTags, value, nameof(this.SelectedHashTags));
            }
        }

        public string NewHashTags
        {
            get
            {
                return this.newHashTags;
            }
            set
            {
                this.SetProperty(ref this.newHashTags, value, nameof(this.NewHashTags));
            }
        }

        public string HashTagFilter
        {
            get
            {
                return this.hashTagFilter;
            }
            set
            {
                this.SetProperty(ref this.hashTagFilter, value, nameof(this.HashTagFilter));
            }
        }
        #endregion

        #region Commands

        public ICommand SelectAllCommand
        {
            get
            {
                if (this.selectAllCommand == null)
                {
                    // Created on first access; its can-execute check always returns true, so the
                    // command is enabled even when the list is empty.
                    this.selectAllCommand = new CommandHandler(() => this.ExecuteSelectAllCommand(), () => { return true; });
                }

                return this.selectAllCommand;
            }
        }

        private void ExecuteSelectAllCommand()
        {
            try
            {
                // The getter creates HashTagItems, so it is never null, and the Any check only
                // skips empty lists. Items hidden by the current filter are ticked too, because
                // the filter acts on the view and not on the collection.
                if (this.HashTagItems != null && this.HashTagItems.Any())
                {
                    this.HashTagItems.ToList().ForEach(i => i.IsChecked = true);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        public ICommand UnSelectAllCommand
        {
            get
            {
                if (this.unSelectAllCommand == null)
                {
                    this.unSelectAllCommand = new CommandHandler(() => this.ExecuteUnSelectAllCommand(), () => { return true; });
                }

                return this.unSelectAllCommand;
            }
        }

        private void ExecuteUnSelectAllCommand()
        {
            try
            {
                // As with select all, items hidden by the filter are also unticked. Any exception
                // is shown in an error message box instead of propagating.
                if (this.HashTagItems != null && this.HashTagItems.Any())
                {
                    this.HashTagItems.ToList().ForEach(i => i.IsChecked = false);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        public ICommand AddHashTagCommand
        {
            get
            {
                if (this.dddHashTagCommand == null)
                {
                    this.dddHashTagCommand = new CommandHandler(() => this.ExecuteAddHashTagCommand(), () => { return true; });
                }

                return this.dddHashTagCommand;
            }
        }

        /// <summary>
        /// Takes its input from NewHashTags; the text is not cleared afterwards, so it also stays
        /// in HashTagFilter.
        /// </summary>
        internal void ExecuteAddHashTagCommand()
        {
            this.AddHashTag(this.NewHashTags);
        }

        internal void AddHashTag(string hashTagsToAdd)
        {
            try
            {
                // Duplicates are detected by case-sensitive equality, so "Alps" is added even when
                // "alps" exists. Each new item is created ticked and inserted through AddSorted.
                List<string> hashTags = hashTagsToAdd.ParseHashTags();
                if (hashTags != null && hashTags.Any())
                {
                    foreach (string hashTag in hashTags)
                    {
                        if (!this.HashTagItems.Any(i => i.HashTag == hashTag))
                        {
                            this.HashTagItems.AddSorted(new HashTagItemViewModel(hashTag, true));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Parsing or insertion errors reach the user as an error message box rather than
                // being thrown to the caller.
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        #endregion
    }
}
