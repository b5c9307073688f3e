/*
 * Shows license and user detail text in a panel, with a placeholder when both are blank and two
 * status bars coloured green or red by validity. Update looks up its named controls on every call,
 * Clear reuses Update, and the two text properties read back what Update last wrote.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace DorsaTia.App.Views.LicenseUtility;

public partial class LicenseUtilityDetailsView : UserControl
{
    public LicenseUtilityDetailsView()
    {
        InitializeComponent();
    }

    public void Update(string licenseDetails, string userDetails, bool licenseValid, bool userValid)
    {
        var licenseDetailsText = this.FindControl<TextBlock>("LicenseDetailsText")!;
        var userDetailsText = this.FindControl<TextBlock>("UserDetailsText")!;
        var emptyText = this.FindControl<TextBlock>("EmptyText")!;
        var licenseStatusBar = this.FindControl<Border>("LicenseStatusBar")!;
        var userStatusBar = this.FindControl<Border>("UserStatusBar")!;

        // Null becomes an empty string and whitespace-only input trims to empty, so both count as
        // blank for the placeholder check.
        var title = licenseDetails?.Trim() ?? "";
        var desc = userDetails?.Trim() ?? "";

        licenseDetailsText.Text = title;
        userDetailsText.Text = desc;

        emptyText.IsVisible = string.IsNullOrEmpty(title) && string.IsNullOrEmpty(desc);

        licenseStatusBar.Background = new SolidColorBrush(Color.Parse(licenseValid ? "#00D000" : "#D00000"));
        userStatusBar.Background = new SolidColorBrush(Color.Parse(userValid ? "#00D000" : "#D00000"));
    }

    public void Clear()
    {
        // Nulls pass the trim guard, so both texts go blank, the placeholder appears and both bars
        // turn red.
        Update(null, null, false, false);
    }

    public string LicenseText => this.FindControl<TextBlock>("LicenseDetailsText")?.Text ?? "";
    public string UserText => this.FindControl<TextBlock>("UserDetailsText")?.Text ?? "";
}
