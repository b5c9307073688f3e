/*
 * Represents one selectable export target in a device list: a checked state, the provider type it
 * stands for, and the text and description shown for it, each assigned through SetProperty.
 */
using DorsaTia.Models;

namespace DorsaTia.ViewModels
{
    public class DeviceSelectorItemViewModel : ViewModelBase
    {
        private bool isChecked;
        public bool IsChecked
        {
            get { return isChecked; }
            set { SetProperty(ref isChecked, value); }
        }

        private ExportRouteProviderTypeEnum providerType;
        public ExportRouteProviderTypeEnum ProviderType
        {
            get { return providerType; }
            set { SetProperty(ref providerType, value); }
        }

        private string displayText;
        /// <summary>
        /// Anzeigename auf der UI
        /// </summary>
        public string DisplayText
        {
            get { return displayText; }
            set { SetProperty(ref displayText, value); }
        }

        private string description;
        /// <summary>
        /// Beschreibung des Eintrags
        /// </summary>
        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value); }
        }

        public DeviceSelectorItemViewModel(bool isChecked, ExportRouteProviderTypeEnum providerType, string displayText, string description)
        {
            // Assigns through the properties rather than the fields, so SetProperty runs for each
            // initial value.
            IsChecked = isChecked;
            ProviderType = providerType;
            DisplayText = displayText;
            Description = description;
        }

        public override string ToString()
        {
            // For example, text "Device", checked and description "Desc" gives "Device - True -
            // (Desc)".
            return $"{DisplayText} - {IsChecked} - ({Description})";
        }
    }
}
