/*
 * Holds one bindable start-page choice: its display text, the StartPageActionEnum value it
 * represents, and whether it acts as a cancel or default choice. Every setter goes through
 * SetProperty, so bound views are notified.
 */
namespace DorsaTia.ViewModels
{
    public class StartPageActionViewModel : ViewModelBase
    {
        private string displayName;
        private StartPageActionEnum action;
        /// <summary>
        /// Nothing here keeps IsCancel and IsDefault exclusive, so one instance can have both set.
        /// </summary>
        private bool isCancel;
        private bool isDefault;

        public string DisplayName
        {
            get
            {
                return displayName;
            }
            set
            {
                SetProperty(ref displayName, value);
            }
        }

        public StartPageActionEnum Action
        {
            get
            {
                return action;
            }
            set
            {
                SetProperty(ref action, value);
            }
        }

        public bool IsCancel
        {
            get
            {
                return isCancel;
            }
            set
            {
                SetProperty(ref isCancel, value);
            }
        }

        public bool IsDefault
        {
            get
            {
                return isDefault;
            }
            set
            {
                SetProperty(ref isDefault, value);
            }
        }
    }
}
