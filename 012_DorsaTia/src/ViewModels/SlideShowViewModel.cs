/*
 * Builds a list of image slides spread evenly along a route and picks the slide that matches the
 * distance travelled so far. ReadSlides creates one Slide per existing file, giving it a
 * zero-based index and a distance equal to that index times the total distance divided by the
 * number of names. Start shows the first slide, and NextSlide then moves to the last slide passed.
 * The preview and remove commands find a slide by its bare file name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// One image on the route: its list position, the distance in kilometres at which it appears,
    /// its path and its loaded bitmap.
    /// </summary>
    public class Slide : ViewModelBase
    {
        private int index;
        private double distance;
        private string filename;
        private string pathname;
        private BitmapImage bitmapImage;

        public int Index
        {
            get => index;
            set => SetProperty<int>(ref index, value, nameof(Index));
        }

        /// <summary>
        /// Index is zero-based, so the first slide shows as 1:.
        /// </summary>
        public string IndexDisplayText => $"{Index + 1}:";

        public double Distance
        {
            get => distance;
            set
            {
                SetProperty<double>(ref distance, value, nameof(Distance));
                OnPropertyChanged(nameof(DistanceDisplayText));
            }
        }

        /// <summary>
        /// Distance is held in kilometres and is multiplied by the miles factor for any RoutingUnit
        /// other than Kilometres. It is then rounded to two decimals, so 3.14159 shows as 3.14
        /// followed by the RoutingUnit value as text.
        /// </summary>
        public string DistanceDisplayText
        {
            get
            {
                if (Settings.Default.RoutingUnit == Models.DistanceUnits.Kilometres)
                {
                    return $"{Math.Round(Distance, 2)} {Settings.Default.RoutingUnit}";
                }
                else
                {
                    return $"{Math.Round(Distance * DorsaTia.Models.DistanceUnits.KilometresToMiles, 2)} {Settings.Default.RoutingUnit}";
                }
            }
        }

        public string Filename
        {
            get => filename;
            set => SetProperty<string>(ref filename, value, nameof(Filename));
        }

        public string Pathname
        {
            get => pathname;
            set => SetProperty<string>(ref pathname, value, nameof(Pathname));
        }

        public BitmapImage BitmapImage
        {
            get => bitmapImage;
            set => SetProperty<BitmapImage>(ref bitmapImage, value, nameof(BitmapImage));
        }

        /// <summary>
        /// Filename is taken from the path, so a path ending in a.jpg gives a.jpg; slides from
        /// different folders with the same name share one key for the commands.
        /// </summary>
        public Slide(string pathname, int index, double distance, BitmapImage bitmapImage)
        {
            Pathname = pathname;
            Filename = Path.GetFileName(pathname);
            Index = index;
            Distance = distance;
            BitmapImage = bitmapImage;
        }
    }

    public class SlideShowViewModel : ViewModelBase
    {
        private ObservableCollection<Slide> slides;

        /// <summary>
        /// Created on first access, so callers never see null.
        /// </summary>
        public ObservableCollection<Slide> Slides
        {
            get
            {
                if (slides == null)
                {
                    slides = new ObservableCollection<Slide>();
                }
                return slides;
            }
        }

        /// <summary>
        /// Leaves CurrentSlide null when no slides were read.
        /// </summary>
        public void Start()
        {
            CurrentSlide = Slides.FirstOrDefault();
        }

        private Slide currentSlide;
        public Slide CurrentSlide
        {
            get => currentSlide;
            set => SetProperty<Slide>(ref currentSlide, value, nameof(CurrentSlide));
        }

        private bool isSlidePreviewVisible;
        public bool IsSlidePreviewVisible
        {
            get => isSlidePreviewVisible;
            set => SetProperty<bool>(ref isSlidePreviewVisible, value, nameof(IsSlidePreviewVisible));
        }
        /// <summary>
        /// A null or empty array adds nothing. The interval divides by all names, including files
        /// that do not exist. Both index and distance come from the current Slides.Count: with 100
        /// and four names the slides land at 0, 25, 50 and 75, but if the second file is missing
        /// the others land at 0, 25 and 50. Slides left from an earlier call push these values
        /// further along. An image that fails to load still yields a slide with a null bitmap,
        /// because ReadBitmapImage handles its own errors.
        /// </summary>
        public void ReadSlides(string[] filenames, double totalDistance)
        {
            try
            {
                if ((filenames != null) && filenames.Any())
                {
                    Path.GetDirectoryName(filenames[0]);
                    var distanceInterval = totalDistance / filenames.Count();
                    foreach (var filename in filenames)
                    {
                        if (File.Exists(filename))
                        {
                            Slides.Add(new Slide(filename, Slides.Count, distanceInterval * Slides.Count, ReadBitmapImage(filename)));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Slides added before a failure stay in the list.
                Trace.WriteLine($"SlideShow.ReadSlides failed: {ex}", "Error");
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Names are joined to baseDirectory, and a rooted name replaces it under Path.Combine. An
        /// empty array makes the interval a double division by zero, which does not throw, and then
        /// adds no slides; a null array throws inside the try and reaches the message box.
        /// </summary>
        public void ReadSlides(string baseDirectory, string[] filenames, double totalDistance)
        {
            try
            {
                var distanceInterval = totalDistance / filenames.Count();
                foreach (var filename in filenames)
                {
                    var fullFilename = Path.Combine(baseDirectory, filename);
                    if (File.Exists(fullFilename))
                    {
                        Slides.Add(new Slide(fullFilename, Slides.Count, distanceInterval * Slides.Count, ReadBitmapImage(fullFilename)));
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"SlideShow.ReadSlides failed: {ex}", "Error");
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Picks the slide with the greatest distance strictly below currentDistance: with slides
        /// at 0, 25, 50 and 75, a distance of 30 selects the one at 25. At exactly 0 no slide
        /// qualifies, so the first in the list is chosen. Values that IsValid rejects leave the
        /// current slide unchanged.
        /// </summary>
        public void NextSlide(double currentDistance)
        {
            if (!currentDistance.IsValid())
            {
                return;
            }
            if (Slides.Any())
            {
                var slide = Slides.OrderByDescending(s => s.Distance).FirstOrDefault(s => s.Distance < currentDistance);
                if ((slide != null) && (slide != CurrentSlide))
                {
                    CurrentSlide = slide;
                }
                else if (slide == null)
                {
                    CurrentSlide = Slides.First();
                }
            }
        }

        /// <summary>
        /// CacheOption OnLoad reads the whole file during EndInit so it is not kept open, and
        /// Freeze makes the image read-only and usable from other threads. Returns null for an
        /// empty or missing path, or when loading throws, for example when new Uri rejects a
        /// relative path.
        /// </summary>
        private BitmapImage ReadBitmapImage(string filename)
        {
            try
            {
                if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
                {
                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.UriSource = new Uri(filename);
                    bitmapImage.EndInit();
                    bitmapImage.Freeze();
                    return bitmapImage;
                }
            }
            catch (Exception ex)
            {
                Trace.Write($"SlideShowViewModel.ReadBitmapImage failed: {ex}", "Error");
            }
            return default;
        }

        #region PreviewSlideCommand

        private ICommand previewSlideCommand;
        /// <summary>
        /// Created once on first access and always executable; the command parameter must be a file
        /// name string.
        /// </summary>
        public ICommand PreviewSlideCommand => previewSlideCommand ?? (previewSlideCommand = new CommandHandler(filename => ExecutePreviewSlideCommand((string)filename), () => true));

        void ExecutePreviewSlideCommand(string filename)
        {
            try
            {
                // When no slide has that name, CurrentSlide becomes null and the preview
                // visibility is left as it was.
                CurrentSlide = Slides.FirstOrDefault(s => s.Filename == filename);
                if (CurrentSlide != null)
                {
                    IsSlidePreviewVisible = true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"SlideShow.ExecutePreviewSlideCommand failed: {ex}", "Error");
            }
        }
        #endregion

        #region RemoveSlideCommand

        private ICommand removeSlideCommand;
        public ICommand RemoveSlideCommand => removeSlideCommand ?? (removeSlideCommand = new CommandHandler(filename => ExecuteRemoveSlideCommand((string)filename), () => true));

        /// <summary>
        /// Only the first slide with the name is removed. The remaining slides keep their Index and
        /// Distance, and CurrentSlide is not cleared even if it was the removed slide.
        /// </summary>
        void ExecuteRemoveSlideCommand(string filename)
        {
            try
            {
                var slide = Slides.FirstOrDefault(s => s.Filename == filename);
                if (slide != null)
                {
                    Slides.Remove(slide);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"SlideShow.ExecuteRemoveSlideCommand failed: {ex}", "Error");
            }
        }
        #endregion
    }
}
