/*
 * Drives the control for one EditGpxRoutePointViewModel that shows and cycles that point's routing
 * profile. The profile list is the shared one from the main view model's routing options. The
 * shown icon is either the profile's own icon or a fixed no-profile asset, loaded once and cached
 * until the route point's profile changes. The owner pairs RegisterEvents with UnregisterEvents.
 * While registered, the instance follows the route point's PropertyChanged, the global UI zoom and
 * reset-all requests, and a reset-all request clears the profile of every registered selector.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Messages;

namespace DorsaTia.ViewModels
{
    public class RoutingProfileSelectorViewModel : ViewModelBase
    {
        private double uiZoomFactor;

        public double UIZoomFactor
        {
            get => this.uiZoomFactor;
            set => this.SetProperty(ref this.uiZoomFactor, value);
        }

        public EditGpxRoutePointViewModel RoutePoint { get; }

        public RoutingProfileSelectorViewModel(EditGpxRoutePointViewModel routePoint)
        {
            // Takes the current zoom once; later zoom changes arrive only after RegisterEvents,
            // which the constructor does not call.
            this.UIZoomFactor = MainViewModel.Current.UIZoomFactor;
            this.RoutePoint = routePoint;
            this.OnPropertyChanged("SelectedProfile");
            this.OnPropertyChanged("IconPath");
        }

        internal void RegisterEvents()
        {
            // Removing the handler before adding it keeps repeated registration from attaching it
            // twice.
            this.RoutePoint.PropertyChanged -= RoutePoint_PropertyChanged;
            this.RoutePoint.PropertyChanged += RoutePoint_PropertyChanged;
            Messenger.Default.Register<ChangeRoutingProfileRequestMessage>(this, OnChangeRoutingProfileRequest);
            Messenger.Default.Register<UIZoomFactorChangedMessage>(this, this.OnUIZoomFactorChanged);
        }

        internal void UnregisterEvents()
        {
            this.RoutePoint.PropertyChanged -= RoutePoint_PropertyChanged;
            Messenger.Default.Unregister<ChangeRoutingProfileRequestMessage>(this);
            Messenger.Default.Unregister<UIZoomFactorChangedMessage>(this);
        }

        private void RoutePoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a RoutingProfile change matters here; dropping the cached bitmap makes
            // IconSource reload from the new IconPath.
            if (e.PropertyName == "RoutingProfile")
            {
                this.OnPropertyChanged("RoutePoint");
                this.OnPropertyChanged("SelectedProfile");
                this.OnPropertyChanged("IconPath");
                this.ResetIconSource();
            }
        }

        private void OnChangeRoutingProfileRequest(ChangeRoutingProfileRequestMessage message)
        {
            // Acts only on ResetAll. Because the message is broadcast, every registered selector
            // clears its own route point. Other actions, such as ResetCurrent, are ignored here.
            if (message.Action == ChangeRoutingProfileRequestMessage.ActionEnum.ResetAll)
            {
                this.RoutePoint.RoutingProfile = null;
                this.OnPropertyChanged("IconPath");
                this.ResetIconSource();
            }
        }

        internal void ResetIconSource()
        {
            // Clearing the cache before raising makes bound controls re-read IconSource and load
            // the image again.
            this.iconSource = null;
            this.OnPropertyChanged("IconSource");
        }

        private void OnUIZoomFactorChanged(UIZoomFactorChangedMessage message)
        {
            this.UIZoomFactor = message.UIZoomFactor;
        }

        public ObservableCollection<RoutingProfileViewModel> RoutingProfiles
        {
            get
            {
                // Read on each access, so this is the same collection that RoutingOptionsViewModel
                // edits.
                return MainViewModel.Current.RoutingOptionsViewModel.RoutingProfilesViewModel.RoutingProfiles;
            }
        }

        public RoutingProfileViewModel SelectedProfile
        {
            get
            {
                if (this.RoutePoint == null)
                {
                    return null;
                }

                return RoutePoint.RoutingProfile;
            }
        }

        public string IconPath
        {
            get
            {
                if (SelectedProfile == null)
                {
                    // With no profile, the icon is a fixed image in the assets folder.
                    return Path.Combine(PathHelper.GetAssetsFolder(), "No-Routing-Profile.png");
                }
                else
                {
                    return SelectedProfile.IconPath;
                }
            }
        }

        private BitmapSource iconSource;
        public BitmapSource IconSource
        {
            get
            {
                if (this.iconSource == null)
                {
                    // Loaded lazily from IconPath and kept until ResetIconSource clears it.
                    this.iconSource = IconHelper.GetIconSource(this.IconPath);
                }
                return this.iconSource;
            }
        }

        private ICommand resetAllRoutingProfilesCommand;
        public ICommand ResetAllRoutingProfilesCommand { get => resetAllRoutingProfilesCommand ?? (resetAllRoutingProfilesCommand = new CommandHandler(() => ExecuteResetAllRoutingProfilesCommand(), () => { return true; })); }

        private void ExecuteResetAllRoutingProfilesCommand()
        {
            // Sent to all registered selectors, including this one.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new ChangeRoutingProfileRequestMessage(ChangeRoutingProfileRequestMessage.ActionEnum.ResetAll));
        }

        private ICommand resetCurrentRoutingProfileCommand;
        /// <summary>
        /// The parameter must be an EditGpxRoutePointViewModel, which travels inside the
        /// ResetCurrent message.
        /// </summary>
        public ICommand ResetCurrentRoutingProfileCommand { get => resetCurrentRoutingProfileCommand ?? (resetCurrentRoutingProfileCommand = new CommandHandler((routePoint) => ExecuteResetCurrentRoutingProfileCommand((EditGpxRoutePointViewModel)routePoint), () => { return true; })); }

        private void ExecuteResetCurrentRoutingProfileCommand(EditGpxRoutePointViewModel routePoint)
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new ChangeRoutingProfileRequestMessage(routePoint, ChangeRoutingProfileRequestMessage.ActionEnum.ResetCurrent));
        }

        private ICommand changeRoutingProfile;
        /// <summary>
        /// Can run only while the shared profile list has entries.
        /// </summary>
        public ICommand ChangeRoutingProfile { get => changeRoutingProfile ?? (changeRoutingProfile = new CommandHandler(() => ExecuteChangeRoutingProfile(), () => { return this.RoutingProfiles != null && this.RoutingProfiles.Any(); })); }

        private void ExecuteChangeRoutingProfile()
        {
            try
            {
                // Repeats the CanExecute test and also covers a missing route point.
                if (RoutePoint == null || RoutingProfiles == null || !RoutingProfiles.Any())
                {
                    return;
                }

                // Cycles from none to first, through to last, then back to none. With profiles A
                // and B, clicks go from none to A, then to B, then back to none when GetNext
                // yields null after the last.
                if (this.SelectedProfile == null)
                {
                    RoutePoint.RoutingProfile = RoutingProfiles.First();
                }
                else
                {
                    RoutingProfileViewModel next = RoutingProfiles.GetNext(RoutePoint.RoutingProfile);
                    if (next != null)
                    {
                        RoutePoint.RoutingProfile = next;
                    }
                    else
                    {
                        RoutePoint.RoutingProfile = null;
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Failed to select routing profile: {0}", ex), "Error");
                MessageBoxEx.Show("Failed to select routing profile: " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Raised after success, early return or failure alike, so the shown path follows
                // the route point's current profile.
                this.OnPropertyChanged("IconPath");
            }
        }
    }
}
