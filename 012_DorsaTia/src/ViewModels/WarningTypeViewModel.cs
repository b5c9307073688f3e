/*
 * Pairs one GPX warning type with a checked flag as a selectable entry; the constructor sets both
 * through their property setters.
 */
using DorsaTia.Core.Gpx;

namespace DorsaTia.ViewModels
{
    public class WarningTypeViewModel : ViewModelBase
    {
        private GpxWarningType warningType;
        private bool isChecked;

        public WarningTypeViewModel(GpxWarningType warningType, bool isChecked)
        {
            WarningType = warningType;
            IsChecked = isChecked;
        }

        public GpxWarningType WarningType
        {
            get { return warningType; }
            set { SetProperty(ref warningType, value); }
        }

        public bool IsChecked
        {
            get { return isChecked; }
            set { SetProperty(ref isChecked, value); }
        }

        public override string ToString()
        {
            // Joins the type's text and the flag with " - ", ending in True or False.
            return $"{WarningType} - {IsChecked}";
        }
    }
}
