/*
 * Wraps one GPX route as a selectable map overlay with a name, source filename, optional display
 * color and a point list. The constructor copies the route's points and thins them when there are
 * more than MaxRoutingPointNumber, always keeping points whose description is "EOS". GetSegments
 * later splits the list at those markers. Selection changes and both color commands call
 * MainViewModel.Current.RefreshMapElements so the map redraws. Reset stores the current color in
 * ObsoleteColor, and the picker opens with that color when none is set.
 */
using DorsaTia.Core.Gpx;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media;
using DorsaTia.Commands;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public class RoutingOverlayViewModel : ViewModelBase
    {
        /// <summary>
        /// Routes with more points than this are thinned in the constructor.
        /// </summary>
        public const int MaxRoutingPointNumber = 30000;
        private bool isSelected;
        private string name;
        private string filename;
        private System.Nullable<Color> color;
        /// <summary>
        /// Keeps the color cleared by the reset command, so the color picker can open with it.
        /// </summary>
        private Color? obsoleteColor;
        private List<GpxPoint> points;
        private ICommand resetColorCommand;
        private ICommand showColorPickerCommand;

        public bool IsSelected
        {
            get { return isSelected; }
            set { SetProperty(ref isSelected, value); }
        }

        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        public string Filename
        {
            get { return filename; }
            set { SetProperty(ref filename, value); }
        }

        public Color? Color
        {
            get { return color; }
            set { SetProperty(ref color, value); }
        }

        public Color? ObsoleteColor
        {
            get { return obsoleteColor; }
            set { SetProperty(ref obsoleteColor, value); }
        }

        public List<GpxPoint> Points
        {
            get
            {
                // Created on first read, so callers never see null.
                if (points == null)
                {
                    points = new List<GpxPoint>();
                }
                return points;
            }
        }

        /// <summary>
        /// Each "EOS" point closes the current segment and is not included in it. Points after the
        /// last marker are not returned, so a list with no marker gives an empty result.
        /// </summary>
        public List<List<GpxPoint>> GetSegments()
        {
            List<List<GpxPoint>> segments = new List<List<GpxPoint>>();
            List<GpxPoint> trkpts = new List<GpxPoint>();
            foreach (GpxPoint trkpt in Points)
            {
                if (trkpt.Description == "EOS")
                {
                    segments.Add(trkpts);
                    trkpts = new List<GpxPoint>();
                    continue;
                }

                trkpts.Add(trkpt);
            }
            return segments;
        }

        public RoutingOverlayViewModel(GpxRoute route, string filename, bool isSelected = true)
        {
            this.Name = route.Name;
            IsSelected = isSelected;
            this.Filename = filename;
            if (!string.IsNullOrEmpty(route.DisplayColorHex))
            {
                // Only a non-empty hex string sets a color; otherwise Color stays null and the
                // picker command is enabled.
                this.Color = Helpers.ColorHelper.FromHexString(route.DisplayColorHex);
            }
            int numberOfPoints = route.RoutePoints.Count();
            if (numberOfPoints > MaxRoutingPointNumber)
            {
                // For example, 45000 points give ceil(1.5) = 2.
                int intervalCheck = (int)Math.Ceiling((double)numberOfPoints / MaxRoutingPointNumber);
                int currentPoint = 0;
                foreach (GpxRoutePoint rtept in route.RoutePoints)
                {
                    // "EOS" points are kept whatever their position, so segment boundaries survive
                    // thinning.
                    if ((currentPoint == 0) || (rtept.Description == "EOS"))
                    {
                        this.Points.Add(rtept);
                    }
                    // The counter cycles 0..intervalCheck, so one point in intervalCheck + 1 is
                    // kept: with 45000 points and an interval of 2, every third point is kept,
                    // 15000 in all, plus any markers.
                    currentPoint = currentPoint < intervalCheck ? currentPoint + 1 : 0;
                }
            }
            else
            {
                this.Points.AddRange(route.RoutePoints.ToList());
            }
        }

        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Selection changes redraw the map; the null check covers calls made before the main
            // view model exists, including the one from the constructor.
            if (propertyName == nameof(IsSelected) && MainViewModel.Current != null)
            {
                MainViewModel.Current.RefreshMapElements(true);
            }
            base.OnPropertyChanged(propertyName);
        }

        public static void Save(RoutingOverlayViewModel routingOverlay)
        {
            try
            {
                // With no existing file to protect, the overlay is written directly.
                if ((routingOverlay == null) || !System.IO.File.Exists(routingOverlay.filename))
                {
                    GpxHelper.SaveRoutingOverlay(routingOverlay, null);
                    return;
                }

                // The existing file is moved to a unique name before writing, and that copy is
                // deleted only after SaveRoutingOverlay returns. If the write throws, the copy
                // stays under the unique name.
                string uniqueFilename = FileHelper.GetUniqueFilename(routingOverlay.filename);
                System.IO.File.Move(routingOverlay.filename, uniqueFilename);
                System.IO.File.Delete(routingOverlay.filename);
                GpxHelper.SaveRoutingOverlay(routingOverlay, null);
                System.IO.File.Delete(uniqueFilename);
            }
            catch (Exception ex)
            {
                // Failures are only traced and never rethrown, so callers get no signal that
                // saving failed.
                Trace.WriteLine($"RoutingOverlayViewModelSave failed: {ex}", "Error");
            }
        }

        public bool Matches(Object obj)
        {
            if (obj is not RoutingOverlayViewModel s)
            {
                return false;
            }

            // Same name, same point count, and first and last points within 0.0001 of each other
            // by GetDistanceFrom. Two empty overlays with the same name match.
            return (this.Name == s.Name && this.Points.Count == s.Points.Count && (this.Points.Count == 0 || (this.Points.First().GetDistanceFrom(s.Points.First()) < 0.0001 && this.Points.Last().GetDistanceFrom(s.Points.Last()) < 0.0001)));
        }

        public ICommand ResetColorCommand
        {
            get
            {
                if (resetColorCommand == null)
                {
                    // Enabled only while a color is set.
                    resetColorCommand = new CommandHandler(() => this.ExecuteResetColorCommand(), (() => this.Color.HasValue));
                }
                return resetColorCommand;
            }
        }

        private void ExecuteResetColorCommand()
        {
            ObsoleteColor = Color;
            Color = null;
            MainViewModel.Current.RefreshMapElements(true);
        }

        public ICommand ShowColorPickerCommand
        {
            get
            {
                if (showColorPickerCommand == null)
                {
                    // The command parameter is cast to RoutingOverlaysViewModel so the dialog can
                    // be owned by its view. The command is enabled only while no color is set.
                    showColorPickerCommand = new CommandHandler((parent) => this.ExecuteShowColorPickerCommand((RoutingOverlaysViewModel)parent), (() => (!this.Color.HasValue)));
                }
                return showColorPickerCommand;
            }
        }

        private void ExecuteShowColorPickerCommand(RoutingOverlaysViewModel parent)
        {
            ColorPickerDialogView dialog = new ColorPickerDialogView() { Owner = parent.View };
            // Starts the dialog from the current color, or else from the one cleared by reset.
            ColorPickerDialogViewModel model = new ColorPickerDialogViewModel(Color.HasValue ? Color : ObsoleteColor);
            dialog.DataContext = model;
            // A dialog result of false or null leaves the color unchanged.
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                Color = model.Color;
                MainViewModel.Current.RefreshMapElements(true);
            }
        }
    }
}
