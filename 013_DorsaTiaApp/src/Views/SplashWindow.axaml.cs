using System;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using DorsaTia.Core.Licensing;

namespace DorsaTia.App.Views;

public partial class SplashWindow : Window
{
    // List of all splash image filenames.
    private static readonly string[] SplashImages = Enumerable.Range(1, 27)
        .Select(i => $"SplashScreenTD-{i:D2}.jpg")
        .ToArray();

    public SplashWindow()
    {
        // InitializeComponent must run first, since the named controls used below are only bound
        // by it.
        InitializeComponent();

        LoadRandomImage();

        // Version label — dynamic, not hard-coded
        var version = typeof(SplashWindow).Assembly.GetName().Version;
        VersionText.Text = version is not null
            ? $"{version.Major}.{version.Minor}.{version.Build}"
            : "1.0.0";

        // Edition badge — green for Pro, red for Free
        bool isPro = LicenseGate.IsProEdition;
        EditionText.Text = isPro ? "Pro Edition" : "Free Edition";
        // The red value matches the XAML default, so the Free look holds even before this runs.
        EditionBadge.Background = new SolidColorBrush(
            Color.Parse(isPro ? "#FF1B9E40" : "#FFE53935"));
    }

    private void LoadRandomImage()
    {
        try
        {
            // Search Assets/Splash/ below the application base directory first.
            var assetsDir = Path.Combine(AppContext.BaseDirectory, "Assets", "Splash");

            // Fallback: Assets/Splash/ below the app domain's base directory.
            var rootDir = AppDomain.CurrentDomain.BaseDirectory;

            // Random.Shared.Next excludes the upper bound, so index falls in 0..26 for the 27
            // names; adding files on disk needs the Range count raised too.
            int index = Random.Shared.Next(0, SplashImages.Length);
            string file = SplashImages[index];

            foreach (var candidate in new[] {
                Path.Combine(assetsDir, file),
                Path.Combine(rootDir,   "Assets", "Splash", file),
            })
            {
                // The first existing path wins; if neither exists the image stays empty and the
                // dark window background shows.
                if (File.Exists(candidate))
                {
                    SplashImage.Source = new Bitmap(candidate);
                    return;
                }
            }
        }
        catch
        {
            // Silently fail — splash will show without image
        }
    }
}
