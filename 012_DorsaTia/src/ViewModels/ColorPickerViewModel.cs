/*
 * Backs a color-picker popup that recolors one target: a list of tracks, a single track, or a
 * route. Assigning a non-empty track list, or a non-null track or route, clears the other two in
 * OnPropertyChanged. Picking a color writes it to the target, sends a RedrawTrackOfRouteMessage
 * and closes the popup. The palette is one static collection shared by every instance, rebuilt
 * from ColorHelper at construction and replaced when a ColorPaletteChangedMessage arrives.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using DorsaTia.Messages;
using System.Linq;
using DorsaTia.Helpers;
using DorsaTia.Models;
using DorsaTia.Contracts;
using DorsaTia.Commands;
using DorsaTia.Views;
using DorsaTia.Services;
using System.Windows.Media;
using System.Runtime.CompilerServices;

namespace DorsaTia.ViewModels
{
    public class ColorPickerViewModel : ViewModelBase, IPopupCommandProvider
    {
        /// <summary>
        /// Static, so every picker binds to the same palette, and a reload triggered by any
        /// instance changes it for all of them.
        /// </summary>
        private static ObservableCollection<ColorItemViewModel> colors;

        private TrackViewModel track;
        private List<TrackViewModel> tracks;
        private RouteViewModel route;
        private bool isOpen;
        private ColorItemViewModel selectedColor;
        #region Properties

        public TrackViewModel Track
        {
            get => this.track;
            set => this.SetProperty(ref this.track, value);
        }

        public static ObservableCollection<ColorItemViewModel> Colors
        {
            get
            {
                // Created on first access, so Colors never returns null.
                if (colors == null)
                {
                      colors = new ObservableCollection<ColorItemViewModel>();
                }
                return colors;
            }
        }

        public List<TrackViewModel> Tracks
        {
            get => this.tracks;
            set => this.SetProperty(ref this.tracks, value);
        }

        public RouteViewModel Route
        {
            get => this.route;
            set => this.SetProperty(ref this.route, value);
        }
             
        public bool IsOpen
        {
            get => this.isOpen;
            set => this.SetProperty(ref this.isOpen, value);
        }

        public MainViewModel MainViewModel { get; }

        public ColorItemViewModel SelectedColor
        {
            get => this.selectedColor;
            set => this.SetProperty(ref this.selectedColor, value);
        }
        #endregion
        /// <summary>
        /// Each new picker rebuilds the shared palette from ColorHelper.ColorPalette before
        /// subscribing, so later palette changes arrive through OnColorPaletteChanged.
        /// </summary>
        public ColorPickerViewModel( MainViewModel mainViewModel)
        {
            this.MainViewModel = mainViewModel;
            ReadColorPalette();
            Messenger.Default.Register<ColorPaletteChangedMessage>(this, OnColorPaletteChanged);          
        }

        private void OnColorPaletteChanged(ColorPaletteChangedMessage message)
        {
            try
            {
                // remove the old color palette and add the new one
                if (message.ColorPalette != null && message.ColorPalette.Any())
                {
                    Colors.Clear();
                    foreach (ColorItemViewModel color in message.ColorPalette)
                    {
                        // New items are built from each incoming color rather than reused, and
                        // Colors.Count() before each Add numbers them by position; for a palette
                        // of three colors the indices come out 0, 1, 2.
                        Colors.Add(new ColorItemViewModel(Colors.Count(), color.Color));
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure partway through the loop leaves the palette partly filled; the error
                // is only traced.
                Trace.WriteLine($"ColorItemViewModel.OnColorPaletteChanged failed: {ex}", "Error");
            }
        }

        public static void ReadColorPalette()
        {
            try
            { 
                Colors.Clear();
                foreach (Color color in ColorHelper.ColorPalette)
                {
                    // Same numbering as in OnColorPaletteChanged: each color's index is the
                    // palette size just before it is added.
                    Colors.Add(new ColorItemViewModel(Colors.Count(), color));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ColorItemViewModel.ReadColorPalette failed: {ex}", "Error");
            }
        }

        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Assigning an empty list does not clear Track or Route, so an empty Tracks leaves an
            // earlier single target in effect.
            if (propertyName == "Tracks" && this.Tracks != null && this.Tracks.Count > 0)
            {
                this.Track = null;
                this.Route = null;
            }
            if (propertyName == "Track" && this.Track != null)
            {
                this.Tracks = null;
                this.Route = null;
            }
            if (propertyName == "Route" && this.Route != null)
            {
                this.Tracks = null;
                this.Track = null;
            }
            if (propertyName == "IsOpen" && this.IsOpen)
            {
                // Each opening of the popup starts with no color selected.
                this.SelectedColor = null;
            }
            // Only one target is recolored, checked in the order Tracks, Track, Route. If none is
            // set, the popup still closes without changing any color.
            if (propertyName == "SelectedColor" && this.SelectedColor != null)
            {
                // set the color of the tracks in the list
                if (this.Tracks != null && this.Tracks.Count > 0)
                {
                    foreach ( TrackViewModel track in this.Tracks)
                    {
                        track.Color = this.SelectedColor.Color;
                    }
                    // The whole list goes out in a single redraw message, after every track's
                    // color is set.
                    Messenger.Default.Send(new RedrawTrackOfRouteMessage(this.Tracks));
                }
                else if (this.Track != null)
                {                    
                    this.Track.Color = this.SelectedColor.Color;
                    Messenger.Default.Send(new RedrawTrackOfRouteMessage(this.Track));
                }
                else if (this.Route != null)
                {
                    this.Route.Color = this.SelectedColor.Color;
                    Messenger.Default.Send(new RedrawTrackOfRouteMessage(this.Route));
                }
                this.IsOpen = false;
            } 
            // The base notification runs after the side effects above, so listeners see this
            // property's change once the other targets are already cleared or recolored.
            base.OnPropertyChanged(propertyName);
        }

        #region EditColorsCommand

        ICommand editColorsCommand;
        /// <summary>
        /// Built once on first access and cached; it can always execute.
        /// </summary>
        public ICommand EditColorsCommand => editColorsCommand ?? (editColorsCommand = new CommandHandler(() => ExecuteEditColorsCommand(), () => true));

        private void ExecuteEditColorsCommand()
        {
            try
            {
                // Closes the popup before the modal editor opens, so it is not left showing behind
                // the dialog.
                this.IsOpen = false;

                // invoke the ColorEditorView Dialog
                ColorEditorView colorEditor = new ColorEditorView() { Owner = MainViewModel.GetMainWindow() };
                ColorEditorViewModel colorEditorVM = new ColorEditorViewModel(MainViewModel.Current);
                colorEditor.DataContext = colorEditorVM;
                // ShowDialog blocks until the editor window closes; errors from building or
                // showing it are traced, not rethrown.
                colorEditor.ShowDialog();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ColorPickerViewModel.ExecuteEditColorsCommand failed: {ex}", "Error");
            }
        }
        #endregion


        #region ClosePopupCommand
        ICommand closePopupCommand;
        /// <summary>
        /// Lazily created and cached like EditColorsCommand; always executable.
        /// </summary>
        public ICommand ClosePopupCommand => closePopupCommand ?? (closePopupCommand = new CommandHandler(() => ExecuteClosePopupCommand(), () => true ));

        private void ExecuteClosePopupCommand()
        {
            this.IsOpen = false;
        }
        #endregion
    }
}
