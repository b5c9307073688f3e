/*
 * Wraps one cloud map style entry for a list row and fetches its day and night preview bitmaps on
 * demand. The caller builds it from the style info and then awaits LoadPreviewsAsync with a
 * client. Each image that arrives raises a change notification for itself and for its matching
 * HasNo flag, so a placeholder can show until then.
 */
namespace DorsaTia.App.ViewModels;

using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.Core.Cloud;

public partial class OfflineStyleCloudItem : ObservableObject
{
    public OfflineStyleCloudItem(CloudMapStyleInfo info)
    {
        this.Info = info;
    }

    public CloudMapStyleInfo Info { get; }

    public string Name => Info.Name;

    public string InfoText => OfflineStyleEditorViewModel.CloudInfoText(Info);

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNoDayImage))]
    private Bitmap? dayImage;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNoNightImage))]
    private Bitmap? nightImage;

    public bool HasNoDayImage => this.DayImage == null;

    public bool HasNoNightImage => this.NightImage == null;

    /// <summary>
    ///     Holt die Vorschaubilder vom Cloud-Service (Hell-/Dunkelansicht).
    /// </summary>
    public async Task LoadPreviewsAsync(MapStyleCloudClient? client)
    {
        if (client == null)
        {
            return;
        }

        if (this.Info.HasDayPreview)
        {
            // Resuming on the captured context means the image setters run on the context that
            // started the await. A failed fetch leaves the image null, so its HasNo flag stays
            // true.
            var day = await client.GetPreviewAsync(this.Info.Id, false).ConfigureAwait(true);
            if (day.Success)
            {
                this.DayImage = OfflineStyleEditorViewModel.ToImage(day.Value);
            }
        }

        if (this.Info.HasNightPreview)
        {
            var night = await client.GetPreviewAsync(this.Info.Id, true).ConfigureAwait(true);
            if (night.Success)
            {
                this.NightImage = OfflineStyleEditorViewModel.ToImage(night.Value);
            }
        }
    }
}
