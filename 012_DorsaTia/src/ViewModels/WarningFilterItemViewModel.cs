/*
 * Represents one warning type in a filter list, with a checked state that is loaded from
 * WarningFilterManager and written back to it. A change of IsChecked first updates the manager and
 * then broadcasts a WarningFilterChangedMessage with the type and its new state. Other property
 * changes only raise the base notification.
 */
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using System.Runtime.CompilerServices;
using DorsaTia.Messages;
using DorsaTia.Managers;

namespace DorsaTia.ViewModels
{
    public class WarningFilterItemViewModel : ViewModelBase
    {
        #region Private Variables

        private GpxWarningType warningType;
        private bool isChecked;

        #endregion

        #region Constructors

        public WarningFilterItemViewModel(GpxWarningType warningType)
        {
            this.WarningType = warningType;

            // Assigning the field rather than the property restores the stored state without
            // raising IsChecked. As a result, construction neither writes back to the manager nor
            // sends a message.
            this.isChecked = WarningFilterManager.Current.GetIsChecked(this.WarningType);
        }
        #endregion

        #region Public Properties
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(this.IsChecked))
            {
                // The manager is updated before the message goes out, so receivers that query it
                // already see the new value.
                WarningFilterManager.Current.SetIsChecked(this.WarningType, this.IsChecked);

                Messenger.Default.Send(new WarningFilterChangedMessage(this.WarningType, this.IsChecked));
            }

            base.OnPropertyChanged(propertyName);
        }

        public GpxWarningType WarningType
        {
            get
            {
                return this.warningType;
            }
            set
            {
                this.SetProperty(ref this.warningType, value, nameof(this.WarningType));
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

        public string DisplayText
        {
            get
            {
                return this.WarningType.ToString();
            }
        }

        public override string ToString()
        {
            // Produces the type name followed by "-True" or "-False".
            return $"{this.WarningType}-{this.IsChecked}";
        }
        #endregion
    }
}
