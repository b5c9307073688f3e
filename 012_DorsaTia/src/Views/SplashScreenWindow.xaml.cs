/*
 * A splash window that scales itself to the primary screen on load, shows either a named image or
 * a randomly picked one from the assets folder, and fills in the assembly version. Any failure in
 * that loading path is shown in an error message box instead of propagating. Edition and
 * registration text come from bindable dependency properties and from two read-only properties
 * computed from the license manager and the saved settings.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using DorsaTia.Helpers;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Properties;
using Rect = System.Windows.Rect;
using System;
using DependencyProperty = System.Windows.DependencyProperty;

namespace DorsaTia.Views
{
    public partial class SplashScreenWindow : Window
    {
        /// <summary>
        /// Defaults to null; when set, it is a file name combined with the assets folder, and it
        /// wins over the random choice.
        /// </summary>
        public static readonly DependencyProperty OverrideSplashScreenNameProperty =
            DependencyProperty.Register("OverrideSplashScreenName", typeof(string),
                                        typeof(SplashScreenWindow),
                                        new PropertyMetadata(null));

        public string OverrideSplashScreenName
        {
            get { return (string)this.GetValue(SplashScreenWindow.OverrideSplashScreenNameProperty); }
            set { this.SetValue(SplashScreenWindow.OverrideSplashScreenNameProperty, value); }
        }

        public static readonly DependencyProperty VersionProperty =
            DependencyProperty.Register("Version", typeof(string),
                                        typeof(SplashScreenWindow),
                                        new PropertyMetadata(string.Empty));

        public string Version
        {
            get { return (string)this.GetValue(SplashScreenWindow.VersionProperty); }
            set { this.SetValue(SplashScreenWindow.VersionProperty, value); }
        }

        public static readonly DependencyProperty IsWomoEditionProperty =
            DependencyProperty.Register("IsWomoEdition", typeof(bool),
                                        typeof(SplashScreenWindow),
                                        new PropertyMetadata(false));

        public bool IsWomoEdition
        {
            get { return (bool)this.GetValue(SplashScreenWindow.IsWomoEditionProperty); }
            set { this.SetValue(SplashScreenWindow.IsWomoEditionProperty, value); }
        }

        /// <summary>
        /// Read from the license manager on each get; as a plain property it raises no change
        /// notification.
        /// </summary>
        public bool IsFreeEdition
        {
            get
            {
                return !LicenseManager.Current.IsProEditionByLocalData;
            }
        }

        /// <summary>
        /// Null unless both user name and email are non-empty; otherwise the localized prefix, a
        /// colon, the name, a dash and the email.
        /// </summary>
        public string RegistrationInfo
        {
            get
            {
                if (!String.IsNullOrEmpty(Settings.Default.UserName) &&
                    !String.IsNullOrEmpty(Settings.Default.Email))
                {
                    return Properties.Resources.Text_RegistrationInfo_RegisteredTo + ": " +
                           Settings.Default.UserName + " - " + Settings.Default.Email;
                }
                return null;
            }
        }


        public SplashScreenWindow()
        {
            this.InitializeComponent();

            this.IsWomoEdition = false;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AdjustSizeToScreen();

                var assetsFolder = PathHelper.GetAssetsFolder();
                if (Directory.Exists(assetsFolder))
                {
                    // Lists every file in the assets folder whose name starts with
                    // SplashScreenTD-; when the folder is missing, image selection is skipped
                    // entirely and only the version is set.
                    var splashScreenList = Directory.EnumerateFiles(assetsFolder, "SplashScreenTD-*").ToList();
                    if (!string.IsNullOrEmpty(this.OverrideSplashScreenName))
                    {
                        // new Uri needs an absolute path; a relative one throws
                        // UriFormatException, which the catch below reports.
                        this.splashImage.Source = new BitmapImage(new Uri(Path.Combine(assetsFolder, this.OverrideSplashScreenName)));
                        if (this.splashImage.Source != null && this.splashImage.Source.CanFreeze)
                        {
                            // Freezing makes the bitmap read-only, as WPF requires before a
                            // Freezable can be shared across threads.
                            this.splashImage.Source.Freeze();
                        }
                    }
                    else if (splashScreenList != null && splashScreenList.Count > 0)
                    {
                        var random = new Random();

                        // The upper bound of Next is exclusive, so with three files the index is
                        // 0, 1 or 2.
                        int randomIndex = random.Next(0, splashScreenList.Count);
                        if (randomIndex == splashScreenList.Count) { randomIndex = splashScreenList.Count - 1; }

                        this.splashImage.Source = new BitmapImage(new Uri(splashScreenList[randomIndex]));
                        if (this.splashImage.Source != null && this.splashImage.Source.CanFreeze)
                        {
                            this.splashImage.Source.Freeze();
                        }
                    }
                }

                // Skipped when anything above throws, which leaves Version at its empty default.
                this.Version = AppVersionHelper.GetAssemblyVersion();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void AdjustSizeToScreen()
        {
            var resolution = WindowExtensions.GetPrimaryScreenSize();
            // The factor at which the window's Width equals half the screen width: a 1920-wide
            // screen and a 960-wide window give 1920 / 960 × 0.5 = 1.0, and a 3840-wide screen
            // gives 2.0.
            double factor = (resolution.Width / this.Width) * 0.5f;

            this.SetScaleFactor(this, factor);
        }
    }
}
