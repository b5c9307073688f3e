/*
 * Wraps one track, route or POI shown inside a smart folder, exposing type flags, a one-line
 * summary and a command that opens the item. Item and ItemType are set separately. The
 * OnPropertyChanged override cascades notifications so that IsTrack, IsRoute and IsPOI update when
 * either one changes. Opening looks the item up again in MainViewModel.DB by GUID and sends the
 * matching open message. For tracks and routes it also sets MainViewModel.HashTagFilter to the
 * parent folder's Name.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Messages;

namespace DorsaTia.ViewModels
{
    public class SmartFolderItemViewModel : ViewModelBase
    {
        private int id;
        private IInfoProvider item;
        private GpxItemType itemType;
        private ICommand openItemCommand;

        public SmartFolderItemViewModel(MainViewModel mainViewModel, SmartFolderViewModel parent)
        {
            this.MainViewModel = mainViewModel;
            this.Parent = parent;
        }

        /// <summary>
        /// Raising ItemType from the Item case re-enters this method, so on an Item change the
        /// three flags are raised twice before the base event for Item fires.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            switch (propertyName)
            {
                case nameof(this.Item):
                    this.OnPropertyChanged(nameof(this.ItemType));
                    this.OnPropertyChanged(nameof(this.IsTrack));
                    this.OnPropertyChanged(nameof(this.IsRoute));
                    this.OnPropertyChanged(nameof(this.IsPOI));
                    break;

                case nameof(this.ItemType):
                    this.OnPropertyChanged(nameof(this.IsTrack));
                    this.OnPropertyChanged(nameof(this.IsRoute));
                    this.OnPropertyChanged(nameof(this.IsPOI));
                    break;

                default:
                    break;
            }

            base.OnPropertyChanged(propertyName);
        }

        public int ID
        {
            get { return this.id; }
            set
            {
                this.SetProperty(ref this.id, value, nameof(this.ID));
            }
        }

        public IInfoProvider Item
        {
            get { return this.item; }
            set
            {
                this.SetProperty(ref this.item, value, nameof(this.Item));
            }
        }

        /// <summary>
        /// The Is flags derive from this value, not from the runtime type of Item, so whoever sets
        /// the two must keep them consistent.
        /// </summary>
        public GpxItemType ItemType
        {
            get { return this.itemType; }
            set
            {
                this.SetProperty(ref this.itemType, value, nameof(this.ItemType));
            }
        }

        /// <summary>
        /// The text is chosen by Item's runtime type. A duration segment appears only when
        /// DurationHours has a value, rounded to two decimals, so 1.23456 shows as 1.23. The result
        /// is null when Item is null or of any other type.
        /// </summary>
        public string ItemInfo
        {
            get
            {
                if (this.Item is Track track)
                {
                    if (track.DurationHours == null)
                    {
                        return string.Format("Points: {0}  -  Distance: {1} km  -  Difficulty: {2}", track.PointCount, track.Distance, track.DifficultyDisplayText);
                    }
                    else
                    {
                        return string.Format("Points: {0}  -  Distance: {1} km  -  Duration: {2} h  -  Difficulty: {3}", track.PointCount, track.Distance, Math.Round(track.DurationHours.Value, 2), track.DifficultyDisplayText);
                    }
                }
                else if (this.Item is Route route)
                {
                    if (route.DurationHours == null)
                    {
                        return string.Format("Points: {0}  -  Distance: {1} km  -  Difficulty: {2}", route.PointCount, route.Distance, route.DifficultyDisplayText);
                    }
                    else
                    {
                        return string.Format("Points: {0}  -  Distance: {1} km  -  Duration: {2} h  -  Difficulty: {3}", route.PointCount, route.Distance, Math.Round(route.DurationHours.Value, 2), route.DifficultyDisplayText);
                    }
                }
                else if (this.Item is POI poi)
                {
                    return string.Format("Address: {0}  -  Elevation: {1}m", poi.Address, poi.Elevation);
                }
                else
                {
                    return null;
                }
            }
        }

        public bool IsTrack
        {
            get { return this.ItemType == GpxItemType.Track; }
        }

        public bool IsRoute
        {
            get { return this.ItemType == GpxItemType.Route; }
        }

        public bool IsPOI
        {
            get { return this.ItemType == GpxItemType.POI; }
        }

        private MainViewModel MainViewModel { get; }

        private SmartFolderViewModel Parent { get; }

        public ICommand OpenItemCommand
        {
            get
            {
                return this.openItemCommand ?? (this.openItemCommand = new CommandHandler(() => this.ExecuteOpenItemCommand(), () =>
                {
                    return true;
                }));
            }
        }

        /// <summary>
        /// Dispatches on ItemType and fetches the DB entity by the item's GUID, so Item must be
        /// non-null whenever a type flag is true. For tracks and routes, HashTagFilter is set even
        /// when the lookup finds nothing. A POI is opened and the map centred on it only when
        /// found.
        /// </summary>
        private void ExecuteOpenItemCommand()
        {
            if (this.IsTrack)
            {
                Track track = this.MainViewModel.DB.Tracks.FirstOrDefault(t => t.GUID == this.item.GUID);
                if (track != null)
                {
                    Messenger.Default.Send(new OpenTrackFromDatabaseMessage(track));
                }
                this.MainViewModel.HashTagFilter = this.Parent.Name;
            }
            else if (this.IsRoute)
            {
                Route route = this.MainViewModel.DB.Routes.FirstOrDefault(r => r.GUID == this.item.GUID);
                if (route != null)
                {
                    Messenger.Default.Send(new OpenRouteFromDatabaseMessage(route));
                }
                this.MainViewModel.HashTagFilter = this.Parent.Name;
            }
            else if (this.IsPOI)
            {
                POI poi = this.MainViewModel.DB.POIs.FirstOrDefault(p => p.GUID == this.item.GUID);
                if (poi != null)
                {
                    // Preview pushpins are cleared first so the opened POI does not appear
                    // alongside leftover previews.
                    this.CleanupPreviewItems();
                    Messenger.Default.Send(new OpenPOIFromDatabaseMessage(poi, false));
                    this.MainViewModel.Map.Center = poi.GetLocation();
                }
            }
        }

        /// <summary>
        /// Collects the map pushpins whose DataContext is a PoiViewModel marked as a preview item,
        /// then removes each one by GUID. ToList takes a snapshot first, because the removals
        /// change Map.Children while it is being iterated.
        /// </summary>
        private void CleanupPreviewItems()
        {
            var pushpins = this.MainViewModel.Map.Children.OfType<Pushpin>().Where(p => p.DataContext is PoiViewModel vm && vm.IsPreviewItem).ToList();
            if (pushpins != null && pushpins.Any())
            {
                var previewPOIsGUID = pushpins.Select(p => (p.DataContext as PoiViewModel).GUID);

                foreach (var guid in previewPOIsGUID)
                {
                    this.MainViewModel.Map.TryRemovePOIByGUID(guid);
                }
            }
        }
    }
}
