using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;

namespace DorsaTia.App.Views;

/// <summary>
/// Status bar at the bottom of the main window – language (with the active
/// language flag), video tutorials, help and feedback.
/// </summary>
public partial class StatusBarView : UserControl
{
    public StatusBarView()
    {
        // The flag is set once here and again on every localization property change, whichever
        // property it is.
        InitializeComponent();
        UpdateFlag();
        Loc.Instance.PropertyChanged += (_, _) => UpdateFlag();
    }

    /// <summary>Shows the flag of the current UI language on the language button.</summary>
    private void UpdateFlag()
    {
        // Any result other than a Bitmap becomes null, which leaves the button without an image.
        FlagImage.Source = CultureFlagConverter.Instance.Convert(
            Loc.Instance.Culture.Name, typeof(Bitmap), null,
            System.Globalization.CultureInfo.InvariantCulture) as Bitmap;
    }

    /// <summary>
    /// The shell handlers do nothing when the control has no shell owner.
    /// </summary>
    private void OnLanguageClick(object? sender, RoutedEventArgs e) => MainWindow.ShellOwner(this)?.ShellChangeLanguageAsync();

    private void OnVideosClick(object? sender, RoutedEventArgs e) => MainWindow.ShellOwner(this)?.ShellJumpStart();

    private void OnHelpClick(object? sender, RoutedEventArgs e) => MainWindow.ShellOwner(this)?.ShellHelp();

    private void OnFeedbackClick(object? sender, RoutedEventArgs e) => MainWindow.ShellOwner(this)?.ShellFeedback();
}
