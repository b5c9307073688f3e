using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

using GalaSoft.MvvmLight;

namespace LineChartControl.ViewModels
{
    /// <summary>
    /// A collection that suppresses change notifications for performance with large numbers of items
    /// </summary>
    public class AdvancedObservableCollection<T> : ObservableCollection<T>
    {
        private bool _suppressNotifications = false;
        private bool _hasChanges = false;

        /// <summary>
        /// Begins suppressing notifications when items are added/removed/modified
        /// </summary>
        public void SuspendNotifications()
        {
            _suppressNotifications = true;
        }

        /// <summary>
        /// Resumes notifications and fires a collection changed event if any changes were made
        /// </summary>
        public void ResumeNotifications()
        {
            _suppressNotifications = false;
            if (_hasChanges)
            {
                // The flag is cleared before raising the event, so a handler that changes the
                // collection again is tracked as a new pending change.
                _hasChanges = false;
                // Single notification after bulk changes
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Raises the CollectionChanged event unless suppression is enabled
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // While suppressed, every change only marks the collection dirty. Listeners see
            // nothing until ResumeNotifications runs.
            if (_suppressNotifications)
            {
                _hasChanges = true;
                return;
            }

            base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Adds multiple items at once with a single notification
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            // Suspend and resume are not nested or counted, and no try/finally is used. If
            // enumerating the items throws, suppression stays on.
            SuspendNotifications();
            foreach (var item in items)
                this.Add(item);
            ResumeNotifications();
        }

        /// <summary>
        /// Removes multiple items at once with a single notification
        /// </summary>
        public void RemoveRange(IEnumerable<T> items)
        {
            SuspendNotifications();
            foreach (var item in items)
                this.Remove(item);
            ResumeNotifications();
        }
    }
}
