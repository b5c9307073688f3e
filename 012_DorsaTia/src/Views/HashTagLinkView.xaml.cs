/*
 * Turns one hashtag string into a list of hashtag items and broadcasts a message when one of them
 * is clicked. Setting HashTags runs OnHashTagsPropertyChanged, which parses the text with
 * StringExtensions.ParseHashTags and fills HashTagItems through AddSorted. Clicks go through
 * HashTagClickedCommand, which sends a HashTagClickedMessage carrying the tag and the current
 * ActionType, so receivers can tell which kind of filter was asked for. The brush, flow-direction
 * and centering properties only hold values; no code here reacts to them.
 */
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Messages;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for HashTagLinkView.xaml
    /// </summary>
    public partial class HashTagLinkView : UserControl
    {
        /// <summary>
        /// Default FilterTracksAndRoutes; the value travels with every click message, so the same
        /// control can drive a different filter depending on where it is placed.
        /// </summary>
        public static readonly DependencyProperty ActionTypeProperty =
            DependencyProperty.Register(nameof(ActionType), typeof(ActionTypeEnum), typeof(HashTagLinkView), new PropertyMetadata(ActionTypeEnum.FilterTracksAndRoutes));

        /// <summary>
        /// The default brush is fully transparent (alpha 0), and this one instance is shared by
        /// every HashTagLinkView that does not set its own.
        /// </summary>
        public static readonly DependencyProperty BackgroundColorProperty =
            DependencyProperty.Register(nameof(BackgroundColor), typeof(System.Windows.Media.SolidColorBrush), typeof(HashTagLinkView),
                new PropertyMetadata(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0))));

        public static readonly DependencyProperty CustomFlowDirectionProperty =
            DependencyProperty.Register(nameof(CustomFlowDirection), typeof(System.Windows.FlowDirection), typeof(HashTagLinkView), new PropertyMetadata(System.Windows.FlowDirection.LeftToRight));

        public static readonly DependencyProperty IsCenteredProperty =
            DependencyProperty.Register(nameof(IsCentered), typeof(bool), typeof(HashTagLinkView), new PropertyMetadata(false));

        public static readonly DependencyProperty HashTagsProperty =
            DependencyProperty.Register(nameof(HashTags), typeof(string), typeof(HashTagLinkView), new PropertyMetadata(null, OnHashTagsPropertyChanged));

        public static readonly DependencyProperty HashTagItemsProperty =
            DependencyProperty.Register(nameof(HashTagItems), typeof(ObservableCollection<string>), typeof(HashTagLinkView), new PropertyMetadata(null, null));

        public ActionTypeEnum ActionType
        {
            get { return (ActionTypeEnum)GetValue(ActionTypeProperty); }
            set { SetValue(ActionTypeProperty, value); }
        }

        public System.Windows.Media.SolidColorBrush BackgroundColor
        {
            get { return (System.Windows.Media.SolidColorBrush)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        public System.Windows.FlowDirection CustomFlowDirection
        {
            get { return (System.Windows.FlowDirection)GetValue(CustomFlowDirectionProperty); }
            set { SetValue(CustomFlowDirectionProperty, value); }
        }

        public bool IsCentered
        {
            get { return (bool)GetValue(IsCenteredProperty); }
            set { SetValue(IsCenteredProperty, value); }
        }

        public string HashTags
        {
            get { return (string)GetValue(HashTagsProperty); }
            set { SetValue(HashTagsProperty, value); }
        }

        /// <summary>
        /// A non-empty new value replaces HashTagItems with a fresh collection before filling it,
        /// so tags from the previous value never linger and bindings move to the new instance.
        /// Example: changing from "#a" to "#c" yields a new collection holding whatever
        /// ParseHashTags returns for "#c". A null or empty value only does work when the old value
        /// was non-empty; going from null to empty changes nothing.
        /// </summary>
        private static void OnHashTagsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HashTagLinkView hashTagsLinkView = (HashTagLinkView)d;
            if (hashTagsLinkView != null && !string.IsNullOrEmpty((string)e.NewValue))
            {
                hashTagsLinkView.HashTagItems = new ObservableCollection<string>();
                List<string> newHashtags = StringExtensions.ParseHashTags((string)e.NewValue);
                if (newHashtags != null && newHashtags.Any())
                {
                    foreach (string hashtag in newHashtags)
                    {
                        hashTagsLinkView.HashTagItems.AddSorted(hashtag);
                    }
                }
            }
            else if (hashTagsLinkView != null && string.IsNullOrEmpty((string)e.NewValue) && !string.IsNullOrEmpty((string)e.OldValue))
            {
                // Reached only when the new value is null or empty and the old one was not; here
                // the existing collection is reused, not replaced.
                List<string> newHashtags = StringExtensions.ParseHashTags((string)e.NewValue);
                List<string> oldHashtags = StringExtensions.ParseHashTags((string)e.OldValue);

                if (newHashtags == null || !newHashtags.Any())
                {
                    // Clearing keeps the same collection instance, so bound views stay attached
                    // and just see it emptied.
                    hashTagsLinkView.HashTagItems.Clear();
                }
                else if (newHashtags != null && newHashtags.Any() && oldHashtags != null && oldHashtags.Any())
                {
                    // Only tags found in both parses are re-added, into the existing collection
                    // without clearing it first.
                    IEnumerable<string> commonHashtags = newHashtags.Intersect(oldHashtags);
                    if (commonHashtags == null || !commonHashtags.Any())
                    {
                        hashTagsLinkView.HashTagItems.Clear();
                    }
                    else
                    {
                        foreach (string hashtag in commonHashtags)
                        {
                            hashTagsLinkView.HashTagItems.AddSorted(hashtag);
                        }
                    }
                }
            }
        }

        public ObservableCollection<string> HashTagItems
        {
            get { return (ObservableCollection<string>)GetValue(HashTagItemsProperty); }
            set { SetValue(HashTagItemsProperty, value); }
        }

        public HashTagLinkView()
        {
            InitializeComponent();
        }

        public enum ActionTypeEnum
        {
            FilterTracksAndRoutes,
            FilterDatabase,
            FilterSmartFolders
        }

        private ICommand hashTagClickedCommand = null;
        public ICommand HashTagClickedCommand
        {
            get
            {
                // Created once on first read and then cached; it can always execute, and its
                // parameter must be a string or null because of the cast.
                return hashTagClickedCommand ?? (hashTagClickedCommand = new CommandHandler((hashtag) => ExecuteHashTagClickedCommand((string)hashtag), () => true));
            }
        }

        private void ExecuteHashTagClickedCommand(string hashTag)
        {
            // Messenger.Default is process-wide, so every registered recipient of
            // HashTagClickedMessage receives this tag together with this control's ActionType.
            Messenger.Default.Send<HashTagClickedMessage>(new HashTagClickedMessage(hashTag, ActionType));
        }
    }
}
