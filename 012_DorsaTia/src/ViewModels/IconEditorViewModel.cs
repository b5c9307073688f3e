using System;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Media.Imaging;
using DorsaTia.Controls.Messages;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// View model implementing the user interface for selecting (and creation) of an icon
    /// </summary>
    public class IconEditorViewModel : ViewModelBase
    {
        /// <summary>
        /// Gets or sets the callback for confirmation of selection
        /// </summary>
        public Action ConfirmAction { get; set; }


        /// <summary>
        /// Gets or sets the user selected icon
        /// </summary>
        private BitmapImage selectedIcon;
        public BitmapImage SelectedIcon
        {
            get { return this.selectedIcon; }
            set { this.SetProperty(ref this.selectedIcon, value, "SelectedIcon"); }
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        public IconEditorViewModel()
        {
            // The registration is kept until the view closes; a confirmation received while open
            // selects the icon and closes through ConfirmAction.
            Messenger.Default.Register<IconConfirmedMessage>(this, OnIconConfirmed);
        }

        /// <summary>
        /// Callback on new icon was added and confirmed
        /// </summary>
        /// <param name="message">Message object</param>
        private void OnIconConfirmed(IconConfirmedMessage message)
        {
            SelectedIcon = message.Icon;
            // ConfirmAction must be set before a message arrives, otherwise this throws.
            ConfirmAction();
        }

        /// <summary>
        /// Callback on view closed
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event argument</param>
        protected override void OnViewClosed(object sender, EventArgs e)
        {
            Messenger.Default.Unregister<IconConfirmedMessage>(this);
            base.OnViewClosed(sender, e);
        }
    }
}
