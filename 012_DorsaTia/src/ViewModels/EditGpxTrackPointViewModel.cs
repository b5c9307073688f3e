/*
 * Wraps one GPX track point for editing and keeps a map pushpin in step with it. The Latitude,
 * Longitude, Elevation and Time setters write straight into the wrapped GpxTrackPoint and then
 * raise a notification. The OnPropertyChanged override turns those notifications into pushpin
 * location updates and messenger broadcasts for other view models. A selection change and
 * TrackPointChangedCommand both broadcast a SelectedTrackPointChangedMessage that carries this
 * instance.
 */
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Messages;

namespace DorsaTia.ViewModels
{
    public class EditGpxTrackPointViewModel : ViewModelBase
    {

        #region fields

        private bool isSelected;
        private ICommand trackPointChangedCommand;

        #endregion

        #region public properties

        public GpxTrackPoint TrackPoint { get; }

        public Pushpin Pushpin { get; }

        public string GUID { get; }

        public int Number { get; }

        public string Name { get; }

        public Color Color { get; }

        #endregion

        #region constructor

        public EditGpxTrackPointViewModel(GpxTrackPoint trackpoint)
        {
            // Each instance gets a fresh identifier that is not taken from the track point, so two
            // view models over the same point have different values.
            GUID = Guid.NewGuid().ToString();

            TrackPoint = trackpoint;

            this.IsSelected = false;

            this.Pushpin = new Pushpin();
            // Bindings inside the pushpin resolve against this view model, so its templates can
            // bind to the properties declared here.
            this.Pushpin.DataContext = this;

            this.Pushpin.Location = trackpoint.GetLocation();
            // The tooltip is copied once here and is not updated later if the point's name
            // changes.
            this.Pushpin.ToolTip = TrackPoint.Name;
        }

        #endregion

        #region public methods

        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The base notification goes out first, so bound views already hold the new value when
            // the messages below are sent.
            base.OnPropertyChanged(propertyName);

            if (propertyName.Equals(nameof(IsSelected)))
            {
                Messenger.Default.Send<SelectedTrackPointChangedMessage>(new SelectedTrackPointChangedMessage(this));
            }
            // The pin is moved only if it exists and already has a location. It receives the
            // rounded getter value rather than the raw input: a setter value of 47.123456789 moves
            // the pin to 47.1234568.
            if(propertyName.Equals(nameof(Latitude))
                && Pushpin != null && Pushpin.HasLocation())
            {
                Pushpin.Location.Latitude = Latitude;
            }
            if (propertyName.Equals(nameof(Longitude))
                && Pushpin != null && Pushpin.HasLocation())
            {
                Pushpin.Location.Longitude = Longitude;
            }
            // Any edit of these four values tells listeners that the selected point's data
            // changed, including Elevation and Time, which do not move the pin.
            if (propertyName.Equals(nameof(Latitude))
                || propertyName.Equals(nameof(Longitude))
                || propertyName.Equals(nameof(Elevation))
                || propertyName.Equals(nameof(Time)))
            {
                Messenger.Default.Send<SelectedTrackPointValueChangedMessage>(new SelectedTrackPointValueChangedMessage(this));
            }
        }

        /// <summary>
        /// Delegates to the wrapped point, so the distance uses the stored coordinates rather than
        /// the rounded Latitude and Longitude.
        /// </summary>
        public double GetDistanceFrom(GpxPoint point)
        {
            return TrackPoint.GetDistanceFrom(point);
        }

        #endregion

        #region public properties

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                this.SetProperty(ref isSelected, value);
            }
        }

        public Microsoft.Maps.MapControl.WPF.Location Location
        {
            get 
            { 
                // Read from the track point on each get, not from the pushpin's location.
                if(this.TrackPoint != null)
                {
                        return TrackPoint.GetLocation();
                }
                return null;
            }
        }

        public double Latitude
        {
            get 
            {
                // Rounded to 7 decimal places on read while the setter stores the full value, so
                // 8.123456789 written here reads back as 8.1234568.
                return Math.Round(TrackPoint.Latitude, 7); 
            }
            set
            {
                TrackPoint.Latitude = value;
                OnPropertyChanged(nameof(Latitude));
            }
        }

        public double Longitude
        {
            get
            {
                return Math.Round(TrackPoint.Longitude, 7);
            }
            set
            {
                TrackPoint.Longitude = value;
                OnPropertyChanged(nameof(Longitude));
            }
        }

        public double? Elevation
        {
            get 
            { 
                return TrackPoint.Elevation; 
            }
            set
            {
                TrackPoint.Elevation = value;
                OnPropertyChanged(nameof(Elevation));
            }
        }

        public DateTime? Time
        {
            get
            { 
                return TrackPoint.Time;
            }
            set
            {
                TrackPoint.Time = value;
                OnPropertyChanged(nameof(Time));
            }
        }

        #endregion

        #region commands

        public ICommand TrackPointChangedCommand
        {
            get
            {
                // Created on first use and then cached. It can always execute and only
                // rebroadcasts the selection message, leaving IsSelected unchanged.
                return trackPointChangedCommand ?? (this.trackPointChangedCommand = new CommandHandler(() =>
                {
                    this.ExecuteTrackPointChangedCommand();
                }, () => { return true; }));
            }
        }

        private void ExecuteTrackPointChangedCommand()
        {
            Messenger.Default.Send<SelectedTrackPointChangedMessage>(new SelectedTrackPointChangedMessage(this));
        }

        #endregion
    }
}
