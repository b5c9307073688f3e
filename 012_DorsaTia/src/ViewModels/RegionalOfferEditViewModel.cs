using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Maps.MapControl.WPF;

using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Models;

namespace DorsaTia.ViewModels
{
	/// <summary>
	/// Represents the EditViewModel for RegionalOffer
	/// </summary>
	public class RegionalOfferEditViewModel : ViewModelBase
	{
        /// <summary>
        /// Initializes a new instance of the RegionalOfferEditViewModel class.
        /// </summary>
        /// <param name="mainViewModel">The main view model.</param>
        /// <param name="mapControl">The section map control.</param>
        /// <param name="offer">The RegionalOffer instance.</param>
        public RegionalOfferEditViewModel(MainViewModel mainViewModel, CustomMap mapControl, RegionalOffer offer)
        {
            // The dialog edits a clone; the original offer is only overwritten when the dialog is
            // confirmed, so cancelling leaves it untouched.
            MainViewModel = mainViewModel;
            MapControl = mapControl;
            OriginalOffer = offer;
            ModifiedOffer = offer.Clone();
            // Culture is null when the offer's ISO code matches no supported culture.
            Culture = UiCulture.SupportedCultures.FirstOrDefault(c => c.ISOCode == ModifiedOffer.ISOCode);

            try
            {
                // The view is fitted to the offer's corners only once the map has loaded, because
                // SetView before loading has no effect to rely on; the larger top margin keeps the
                // pins clear of the upper edge.
                MapControl.Loaded += (s, e) =>
                {
                    if (ModifiedOffer != null)
                    {
                        var mapLocations = new List<Location>();
                        mapLocations.Add(ModifiedOffer.NorthWest);
                        mapLocations.Add(ModifiedOffer.SouthEast);
                        MapControl.SetView(mapLocations, new Thickness(10, 50, 10, 10));
                    }
                };

                // Make sure our marker is added to the target map control 
                if (!MapControl.Children.Contains(RegionMarker))
                {
                    // The polygon is added before the pins so the pins are drawn above it and stay
                    // clickable. RegionMarker is null when the offer has no diameter and is then skipped.
                    if (RegionMarker != null)
                        MapControl.Children.Add(RegionMarker);
                    MapControl.Children.Add(NorthWestPushpin);
                    MapControl.Children.Add(SouthEastPushpin);
                }

            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("Construction of RegionalOfferEditViewModel failed: {0}", ex), "Error");
            }
        }

		/// <summary>
        /// The action to close the dialog
        /// </summary>
		public Action CloseAction { get; set; }

		/// <summary>
		/// The event handler for closing the dialog.
		/// </summary>
		public event EventHandler OnRequestClose;

		/// <summary>
		/// The event handler for canceling the dialog.
		/// </summary>
		public event EventHandler OnRequestCancel;

		/// <summary>
		/// The section map control.
		/// </summary>
		CustomMap MapControl { get; }

		/// <summary>
		/// The main view model.
		/// </summary>
		MainViewModel MainViewModel { get; }

        /// <summary>
        /// Gets the original offer.
        /// </summary>
        /// <value>The original offer.</value>
        public RegionalOffer OriginalOffer { get; }

        /// <summary>
        /// Gets the modified offer.
        /// </summary>
        /// <value>The modified offer.</value>
         public RegionalOffer ModifiedOffer { get; }

		/// <summary>
		/// UI culture list in alphabetic order.
		/// </summary>
		public List<UiCulture> Cultures
		{
			get
			{
				return UiCulture.SupportedCultures.OrderBy(c => c.DisplayName).ToList();
			}
		}

        UiCulture culture;

        /// <summary>
        /// Gets or sets the ui culture.
        /// </summary>
        /// <value>The ui culture.</value>
		public UiCulture Culture
		{
			get => culture;
			set => SetProperty(ref culture, value);
		}

        /// <summary>
        /// Gets or sets the point at which the cursor is attached to the associated waypoint.
        /// </summary>
        /// <value>The mouse to marker.</value>
		public Vector MouseToMarker { get; set; }

        /// <summary>
        /// The north west pushpin drag flag.
        /// </summary>
		public bool DragNorthWestPushpin { get; set; }

        Pushpin northWestPushpin = null;

        /// <summary>
        /// The north west pushpin.
        /// </summary>
        Pushpin NorthWestPushpin
        {
            get
            {
                // Create a new pushpin for the map.
                if (northWestPushpin == null)
                {
                    northWestPushpin = new Pushpin();
                    northWestPushpin.Content = "NW";
                    northWestPushpin.Location = ModifiedOffer.NorthWest;

                    northWestPushpin.MouseDown += (sender, e) =>
                    {
                        try
                        {
                            // Handling the event stops the map from starting its own pan, so the
                            // drag moves the pin instead of the map.
                            e.Handled = true;
                            DragNorthWestPushpin = true;                            
                            if (northWestPushpin != null && northWestPushpin.Location != null)
                            {
                                // The offset between the pin's screen point and the cursor is kept
                                // so the pin does not jump to the cursor while dragging; it is
                                // added back on every move.
                                MouseToMarker = Point.Subtract(MapControl.LocationToViewportPoint(northWestPushpin.Location), e.GetPosition(MapControl));
                            }
                        }
                        catch(Exception ex)
                        {
                            Trace.WriteLine(string.Format("NorthWestPushpin.Pushpin_MouseDown failed: {0}", ex), "Error");
                        }
                    };

                    northWestPushpin.MouseUp += (sender, e) =>
                    {
                        e.Handled = true;
                        DragNorthWestPushpin = false;
                        // The bounds are updated again on release so the final pin position is
                        // applied even if the last move event was skipped.
                        UpdateRegionMarker(northWestPushpin.Location, SouthEastPushpin.Location);
                    };

                    northWestPushpin.MouseMove += (sender, args) =>
                    {
                        // Moves are ignored unless a drag was started on this pin and the left
                        // button is still held; releasing outside the pin leaves the flag set
                        // until the next MouseUp.
                        if (args.LeftButton == MouseButtonState.Pressed && DragNorthWestPushpin)
                        {                            
                            // Cursor position plus the stored offset gives the pin's new screen
                            // point, which is converted back to a map location.
                            northWestPushpin.Location = MapControl.ViewportPointToLocation(Point.Add(args.GetPosition(MapControl), MouseToMarker));                            
                            args.Handled = true;
                            UpdateRegionMarker(northWestPushpin.Location, SouthEastPushpin.Location);
                        }
                    };
                }

                return northWestPushpin;
            }
        }

        /// <summary>
        /// The south east pushpin drag flag.
        /// </summary>
        public bool DragSouthEastPushpin { get; set; }

        Pushpin southEastPushpin = null;

        /// <summary>
        /// The south east pushpin.
        /// </summary>
        Pushpin SouthEastPushpin
        {
            get
            {
                // Create a new pushpin for the map.
                if (southEastPushpin == null)
                {
                    southEastPushpin = new Pushpin();
                    southEastPushpin.Content = "SE";
                    southEastPushpin.Location = ModifiedOffer.SouthEast;

                    southEastPushpin.MouseDown += (sender, e) =>
                    {
                        try
                        {
                            // Same drag handling as the north west pin, with the offset taken from
                            // this pin.
                            e.Handled = true;
                            DragSouthEastPushpin = true;
                            if (southEastPushpin != null && southEastPushpin.Location != null)
                            {
                                MouseToMarker = Point.Subtract(MapControl.LocationToViewportPoint(southEastPushpin.Location), e.GetPosition(MapControl));
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(string.Format("SouthEastPushpin.Pushpin_MouseDown failed: {0}", ex), "Error");
                        }
                    };

                    southEastPushpin.MouseUp += (sender, e) =>
                    {
                        e.Handled = true;
                        DragSouthEastPushpin = false;
                        UpdateRegionMarker(NorthWestPushpin.Location, southEastPushpin.Location);
                    };

                    southEastPushpin.MouseMove += (sender, args) =>
                    {
                        if (args.LeftButton == MouseButtonState.Pressed && DragSouthEastPushpin)
                        {
                            southEastPushpin.Location = MapControl.ViewportPointToLocation(Point.Add(args.GetPosition(MapControl), MouseToMarker));                            
                            args.Handled = true;
                            // The offer's bounds are updated first, and the polygon is then
                            // rebuilt from the normalised bounds instead of the raw pin locations.
                            UpdateRegionMarker(northWestPushpin.Location, SouthEastPushpin.Location);
                        }
                    };
                }

                return southEastPushpin;
            }
        }

        /// <param name="northWest">North west location</param>
        /// <param name="southEast">South east location</param>
        void UpdateRegionMarker(Location northWest, Location southEast)
        {
            ModifiedOffer.UpdateBounds(northWest, southEast);
            if (regionMarker == null)
                return;
            
            // The corners are added in ring order NW, NE, SE, SW so the polygon does not cross
            // itself.
            RegionMarker.Locations.Clear();
            RegionMarker.Locations.Add(ModifiedOffer.Bounds.Northwest);
            RegionMarker.Locations.Add(ModifiedOffer.Bounds.Northeast);
            RegionMarker.Locations.Add(ModifiedOffer.Bounds.Southeast);
            RegionMarker.Locations.Add(ModifiedOffer.Bounds.Southwest);
        }

        MapPolygon regionMarker;

        /// <summary>
        /// The region overlay on map.
        /// </summary>
        public MapPolygon RegionMarker
        {
            get
            {
                if (regionMarker == null)
                {
                    // The polygon is only created when the offer has a diameter; otherwise this
                    // stays null and is retried on the next access.
                    if (ModifiedOffer?.Diameter != null)
                    {
                        regionMarker = new MapPolygon();
                        regionMarker.Fill = new SolidColorBrush(Colors.LightSalmon);
                        regionMarker.StrokeThickness = 2.0;
                        regionMarker.Stroke = new SolidColorBrush(Colors.Red);
                        regionMarker.Opacity = 0.3;
                        regionMarker.Locations = new LocationCollection() { ModifiedOffer.Bounds.Northwest, ModifiedOffer.Bounds.Northeast, ModifiedOffer.Bounds.Southeast, ModifiedOffer.Bounds.Southwest };
                    }
                }

                return regionMarker;
            }
        }

        /// <summary>
        /// The map mode enum.
        /// </summary>
        MapModeEnum MapMode { get; set; } = MapModeEnum.AzureRoad;

		/// <summary>
		/// Raises the property changed notification and applies a changed culture to the modified offer.
		/// </summary>
		public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			switch (propertyName)
			{
				case "Culture":

					if (ModifiedOffer != null)
					{
						// A newly selected culture is written into the clone at once, so it is
						// kept when the dialog is confirmed.
						ModifiedOffer.ISOCode = Culture.ISOCode;
					}

					break;
			}

			base.OnPropertyChanged(propertyName);
		}

		ICommand closeDialogCommand;

		/// <summary>
		/// Returns the command used to execute CloseDialogCommand.
		/// </summary>
		public ICommand CloseDialogCommand
		{
			// Confirming is only allowed while the clone's diameter is below 1414; when the
			// diameter is null the comparison is false and the command stays disabled.
			get => closeDialogCommand ?? (closeDialogCommand = new CommandHandler(() => ExecuteCloseDialogCommand(), () => ModifiedOffer?.Diameter < 1414));
		}

		/// <summary>
		/// Method to invoke when the CloseDialogCommand command is executed.
		/// </summary>
		void ExecuteCloseDialogCommand()
		{
			try
			{
                // Normalize the locations
                ModifiedOffer.NorthWest.SetPrecision(6);
                // Coordinates are rounded to six decimals before being copied, so they are stored
                // normalised.
                ModifiedOffer.SouthEast.SetPrecision(6);

                // The dialog was confirmed.
                OriginalOffer.ISOCode = ModifiedOffer.ISOCode;
				OriginalOffer.Name = ModifiedOffer.Name;
				OriginalOffer.Description = ModifiedOffer.Description;
				OriginalOffer.Url = ModifiedOffer.Url;
				// The location objects are shared with the clone rather than copied.
				OriginalOffer.NorthWest = ModifiedOffer.NorthWest;
				OriginalOffer.SouthEast = ModifiedOffer.SouthEast;

				// Throws when no handler is attached; the catch below only logs it, and the dialog
				// then stays open.
				OnRequestClose(this, new EventArgs());
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("RegionalOfferEditViewModel.ExecuteCloseDialogCommand failed: {0}", ex), "Error");
			}
		}

		ICommand cancelDialogCommand;

		/// <summary>
		/// Returns the command used to execute CancelDialogCommand.
		/// </summary>
		public ICommand CancelDialogCommand
		{
			get => cancelDialogCommand ?? (cancelDialogCommand = new CommandHandler(() => ExecuteCancelDialogCommand(), () => true));
		}

		/// <summary>
		/// Method to invoke when the CancelDialogCommand command is executed.
		/// </summary>
		void ExecuteCancelDialogCommand()
		{
			try
			{
				OnRequestCancel(this, new EventArgs());
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("RegionalOfferEditViewModel.ExecuteCancelDialogCommand failed: {0}", ex), "Error");
			}
		}

		ICommand previewUrlCommand;

		/// <summary>
		/// Returns the command used to preview the url for the offer
		/// </summary>
		public ICommand PreviewUrlCommand
		{
			get => previewUrlCommand ?? (previewUrlCommand = new CommandHandler(() => ExecutePreviewUrlCommand(), () => true));
		}

		/// <summary>
		/// Method to preview the URL
		/// </summary>
		public void ExecutePreviewUrlCommand()
		{
            if (ModifiedOffer?.Url != null)
			{
				Process.Start(ModifiedOffer.Url);
			}
		}
	}
}
