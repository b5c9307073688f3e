/*
 * Represents one selectable routing avoid option, with checked and enabled flags, the value it
 * stands for, its display text and a thumbnail. Whenever a change notification for IsChecked is
 * raised, it first calls the owning RoutingAvoidsViewModel's Validate with itself and only then
 * notifies listeners. This lets the parent react to each toggle, for example by adjusting other
 * options.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DorsaTia.Models;

namespace DorsaTia.ViewModels
{
    public class RoutingAvoidViewModel : ViewModelBase
    {
        private RoutingAvoidsViewModel Parent { get; }

        private bool isChecked;
        private bool isEnabled;
        private RoutingTypeEnum routingType;
        private string _value;
        private string displayText;
        private string thumbnail;

        /// <summary>
        /// Set only by the second constructor. When the first constructor is used, it stays null.
        /// </summary>
        public List<TravelModeEnum> SupportedTravelModes { get; }

        public RoutingAvoidViewModel(RoutingAvoidsViewModel parent, RoutingTypeEnum routingType, string value, string displayText, string thumbnail)
        {
            Parent = parent;
            // These assignments go through the property setters, so they can raise change
            // notifications during construction. None of them is IsChecked, so Validate is not
            // called from here.
            RoutingType = routingType;
            Value = value;
            DisplayText = displayText;
            Thumbnail = thumbnail;
        }

        public RoutingAvoidViewModel(RoutingAvoidsViewModel parent, RoutingTypeEnum routingType, List<TravelModeEnum> supportedTravelModes, string value, string displayText, string thumbnail)
        {
            Parent = parent;
            RoutingType = routingType;
            SupportedTravelModes = supportedTravelModes;
            Value = value;
            DisplayText = displayText;
            Thumbnail = thumbnail;
        }
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Validate runs before base.OnPropertyChanged, so the parent sees the new IsChecked
            // value before any bound view is notified.
            if (propertyName == "IsChecked")
            {
                Parent.Validate(this);
            }
            base.OnPropertyChanged(propertyName);
        }
        public bool IsChecked
        {
            get => isChecked;
            set => SetProperty(ref isChecked, value);
        }
        public bool IsEnabled
        {
            get => isEnabled;
            set => SetProperty(ref isEnabled, value);
        }

        public RoutingTypeEnum RoutingType
        {
            get => routingType;
            set => SetProperty(ref routingType, value);
        }

        public string Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        public string DisplayText
        {
            get => displayText;
            set => SetProperty(ref displayText, value);
        }

        public string Thumbnail
        {
            get => thumbnail;
            set => SetProperty(ref thumbnail, value);
        }
    }
}
