namespace DorsaTia.App.ViewModels;

using CommunityToolkit.Mvvm.ComponentModel;

/// <summary>
///     Auswahl-Option mit festem <see cref="Key" /> und änderbarer Beschriftung.
/// </summary>
public partial class OfflineStylePreviewOption : ObservableObject
{
    /// <summary>
    /// Key stays fixed for selection logic while the label can be retranslated in place.
    /// </summary>
    public OfflineStylePreviewOption(int key, string label)
    {
        this.Key = key;
        this.label = label;
    }

    public int Key { get; }

    [ObservableProperty]
    private string label;

    /// <summary>
    /// Returns the label so controls without a template still show readable text.
    /// </summary>
    public override string ToString()
    {
        return this.Label;
    }
}
