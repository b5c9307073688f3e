/*
 * Represents one selectable hash tag with a checked flag, for use in a bound list. When the
 * IsChecked change notification passes through its OnPropertyChanged override, the item broadcasts
 * a HashTagChangedMessage carrying itself on the default messenger. Listeners can then rebuild any
 * selection state from their own items. Other property names go straight to the base class.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Runtime.CompilerServices;
using DorsaTia.Messages;

namespace DorsaTia.ViewModels
{
    public class HashTagItemViewModel : ViewModelBase, IComparable<HashTagItemViewModel>
    {
        #region Private Variables

        private string hashTag;
        private bool isChecked;

        #endregion

        #region Constructors

        public HashTagItemViewModel(string hashTag, bool isChecked = false)
        {
            this.HashTag = hashTag;
            this.IsChecked = isChecked;
        }
        #endregion

        #region Public Properties
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Only IsChecked is broadcast; a HashTag change raises its normal notification but
            // sends no message.
            if (propertyName == nameof(this.IsChecked))
            {
                Messenger.Default.Send(new HashTagChangedMessage(this));
            }

            base.OnPropertyChanged(propertyName);
        }

        public string HashTag
        {
            get
            {
                return this.hashTag;
            }
            set
            {
                this.SetProperty(ref this.hashTag, value, nameof(this.HashTag));
            }
        }

        public bool IsChecked
        {
            get
            {
                return this.isChecked;
            }
            set
            {
                this.SetProperty(ref this.isChecked, value, nameof(this.IsChecked));
            }
        }

        public override string ToString()
        {
            return $"{this.HashTag}-{this.IsChecked}";
        }

        /// <summary>
        /// Ordering ignores case but uses ordinal character codes, so "apple" sorts before "Banana"
        /// because a &lt; b after case folding. A case-sensitive ordinal comparison would put
        /// "Banana" first, because 'B' (66) is below 'a' (97).
        /// </summary>
        public int CompareTo(HashTagItemViewModel other)
        {
            return StringComparer.OrdinalIgnoreCase.Compare(this.HashTag, other.HashTag);
        }
        #endregion
    }
}
