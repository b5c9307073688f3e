/*
 * Keeps a list of itinerary items and turns it into text, JSON or a Base64 string and back. The
 * collection is created on first access, and its handler raises changes for Items and
 * FormattedText on every add, remove or clear. GetBase64 and FromBase64 form a round trip: an
 * empty list encodes to null, and null or empty input restores an empty list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using DorsaTia.Extensions;
using Newtonsoft.Json;

namespace DorsaTia.ViewModels
{
    public class ItineraryItemsViewModel : ViewModelBase
    {
        private ObservableCollection<ItineraryItem> items;
        public ObservableCollection<ItineraryItem> Items
        {
            get
            {
                if (items == null)
                {
                    items = new ObservableCollection<ItineraryItem>();
                    // The handler is attached only here, once, when the collection is created.
                    items.CollectionChanged += Items_CollectionChanged;
                }

                return items;
            }
        }

        /// <summary>
        /// Reads the field rather than Items, so it does not create the collection. No change is
        /// raised for it when items change.
        /// </summary>
        public bool HasItems => !items.IsNullOrEmpty();

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(Items));
            OnPropertyChanged(nameof(FormattedText));
        }

        public string FormattedText
        {
            get
            {
                if (Items.Any())
                {
                    // Each item contributes its ToString text, one item per line.
                    return string.Join(Environment.NewLine, Items);
                }

                return null;
            }
        }

        public string Json
        {
            get
            {
                if (Items.Any())
                {
                    return JsonConvert.SerializeObject(Items);
                }

                return null;
            }
        }

        public string GetBase64()
        {
            if (Items.Any())
            {
                return Json.ToBase64String();
            }

            return null;
        }

        public void FromBase64(string base64)
        {
            // The clear comes first, so if decoding or deserializing throws, the list is left
            // empty. Each Add raises its own collection change.
            Items.Clear();
            if (!String.IsNullOrEmpty(base64))
            {
                List<ItineraryItem> items = JsonConvert.DeserializeObject<List<ItineraryItem>>(base64.FromBase64String());
                if (items != null && items.Any())
                {
                    foreach (ItineraryItem item in items)
                    {
                        Items.Add(item);
                    }
                }
            }
        }
    }
}
