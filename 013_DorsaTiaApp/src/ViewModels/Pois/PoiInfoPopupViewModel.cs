using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Microsoft.Extensions.DependencyInjection;

using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Pois;
using DorsaTia.Core.Models;
using DorsaTia.Data;

namespace DorsaTia.App.ViewModels.Pois;

/// <summary>
/// The popup that shows the details of a POI on the map, in a small or a
/// <see cref="IsLarge">large</see> form.
/// </summary>
public partial class PoiInfoPopupViewModel : ViewModelBase
{
    public PoiInfoPopupViewModel(MainWindowViewModel main)
    {
        Main = main;
    }

    public event Action? CloseRequested;

    /// <summary>Raised whenever the popup toggles between its small and large form.</summary>
    public event Action? SizeChanged;

    /// <summary>Raised to hand the POI's location to the street-side viewer.</summary>
    public event Action<GeoLocation>? StreetViewRequested;

    /// <summary>Raised to ask the view for AI infos about the POI's name and address.</summary>
    public event Action<string, string>? AiInfosRequested;

    /// <summary>Confirms an irreversible action. Wired by the view.</summary>
    public Func<string, Task<bool>>? ConfirmAsync { get; set; }

    /// <summary>Picks a replacement image file. Wired by the view.</summary>
    public Func<Task<string?>>? PickImageFileAsync { get; set; }

    public MainWindowViewModel Main { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasItem), nameof(CanDelete), nameof(HasImage),
        nameof(HasStreetSideImage), nameof(IsAiInfosEnabled),
        nameof(ImagePath), nameof(CanAddViaPoint), nameof(IsOpenEnabled), nameof(IsImportEnabled),
        nameof(TypeText), nameof(CategoryText), nameof(LocationDisplayText), nameof(ElevationText),
        nameof(HasElevation), nameof(HasSiblings))]
    public partial PoiItemViewModel? Item { get; set; }

    /// <summary>Whether the popup shows its large detail form.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSmall), nameof(SizeToggleToolTip))]
    public partial bool IsLarge { get; set; }

    /// <summary>
    /// The view listens for SizeChanged, for example to resize the popup; it is raised on every
    /// change of IsLarge.
    /// </summary>
    partial void OnIsLargeChanged(bool value) => SizeChanged?.Invoke();

    public bool IsSmall => !IsLarge;

    /// <summary>Whether a POI is shown.</summary>
    public bool HasItem => Item != null;

    /// <summary>Whether the POI behind the open bubble is a persisted record that could be removed.</summary>
    public bool CanDelete => Item?.IsInDatabase == true;

    /// <summary>Whether the POI carries a picture whose file exists.</summary>
    public bool HasImage => Item?.HasImage == true && File.Exists(Item.ImagePath);

    /// <summary>
    /// Whether the POI carries a <b>street-side</b> picture that <c>◄</c>/<c>►</c> can pan.
    /// </summary>
    public bool HasStreetSideImage => Item != null && StreetViewStandbild.IstStreetViewBild(Item.Poi);

    /// <summary>
    /// The picture of the POI, or <c>null</c> when there is no picture to show.
    /// </summary>
    public string? ImagePath => HasImage ? Item!.ImagePath : null;

    /// <summary>Whether the open bubble's POI can become the start or a via point of the current route.</summary>
    public bool CanAddViaPoint => Main.RoutesList.SelectedItem?.SourceRoute is not null;

    /// <summary>Whether the POI is not yet shown on the map.</summary>
    public bool IsOpenEnabled => Item is not null && Main.FindPoiOnMap(Item.Poi) is null;

    /// <summary>Whether the POI is not yet stored in the database.</summary>
    public bool IsImportEnabled => Item is not null && !Item.IsInDatabase;

    public string TypeText => Item?.TypeName ?? string.Empty;

    public string CategoryText => Item?.CategoryName ?? string.Empty;

    public string LocationDisplayText =>
        Item is null ? string.Empty : string.Format(CultureInfo.InvariantCulture, "{0:F5}, {1:F5}", Item.Latitude, Item.Longitude);

    /// <summary>Whether the POI carries a non-zero elevation reading.</summary>
    public bool HasElevation => Item?.Poi.Elevation is > 0;

    /// <summary>The elevation in whole metres, e.g. <c>449</c>.</summary>
    public string ElevationText => Item?.Poi.Elevation is > 0 and var elevation
        ? $"{elevation:N0}"
        : string.Empty;

    /// <summary>Whether there is another POI on the map to step to.</summary>
    public bool HasSiblings => Main.PoisOnMap.Count > 1;

    /// <summary>The tooltip of the size button, naming what a click does.</summary>
    public string SizeToggleToolTip => Loc.Instance[IsLarge ? "Poi_Tooltip_DeactivatesTheFullscreenMode" : "Poi_Tooltip_ActivatesTheFullscreenMode"];

    public void Show(PoiItemViewModel item)
    {
        // Setting Item notifies every property that depends on it; the calls below cover the
        // properties and commands that also depend on the main view model's state, such as the
        // selected route, the POIs on the map and the AI gate.
        Item = item;
        Main.SelectPoiOnMap(item);
        OnPropertyChanged(nameof(CanAddViaPoint));
        OnPropertyChanged(nameof(HasSiblings));
        OnPropertyChanged(nameof(IsImportEnabled));
        // Commands with a CanExecute are notified on their own, because property change
        // notifications do not refresh them.
        FindStreetViewImageCommand.NotifyCanExecuteChanged();
        GetAiInfosCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(IsAiInfosEnabled));
    }

    /// <summary>
    /// Re-reads the POI's entity and notifies the properties that show its picture, names,
    /// location and elevation.
    /// </summary>
    public void Refresh()
    {
        // The entity is re-read first, so the notified properties show its fresh values.
        Item?.RefreshFromEntity();
        OnPropertyChanged(nameof(HasImage));
        OnPropertyChanged(nameof(HasStreetSideImage));
        OnPropertyChanged(nameof(ImagePath));
        OnPropertyChanged(nameof(TypeText));
        OnPropertyChanged(nameof(CategoryText));
        OnPropertyChanged(nameof(LocationDisplayText));
        OnPropertyChanged(nameof(HasElevation));
        OnPropertyChanged(nameof(ElevationText));
        // IsOpenEnabled is notified here because editing or importing can change whether the POI
        // is found on the map.
        OnPropertyChanged(nameof(IsOpenEnabled));
    }

    [RelayCommand]
    private void Close() => CloseRequested?.Invoke();

    [RelayCommand]
    private void Enlarge() => IsLarge = true;

    [RelayCommand]
    private void Shrink() => IsLarge = false;

    [RelayCommand]
    private void ToggleSize() => IsLarge = !IsLarge;

    [RelayCommand]
    private void ShowPreviousPoi() => Step(-1);

    [RelayCommand]
    private void ShowNextPoi() => Step(1);

    /// <summary>
    /// Shows the neighbouring POI on the map, wrapping around at either end, and centres
    /// the map on it.
    /// </summary>
    private void Step(int delta)
    {
        if (Item is null || Main.PoisOnMap.Count < 2)
        {
            return;
        }

        var current = Main.PoisOnMap.IndexOf(Item);
        // The shown POI may no longer be among the POIs on the map, for example after it was
        // removed; stepping then does nothing.
        if (current < 0)
        {
            return;
        }

        var count = Main.PoisOnMap.Count;
        // Wraps in both directions: with 5 POIs, index 0 and delta -1 gives ((0 - 1) % 5 + 5) % 5
        // = 4, and index 4 and delta 1 gives 0. The extra + count keeps C#'s negative remainder
        // from producing a negative index.
        var next  = Main.PoisOnMap[((current + delta) % count + count) % count];
        Show(next);
        Main.CenterMapAt(next.Latitude, next.Longitude);
    }

    [RelayCommand]
    private void StartRouteHere()
    {
        if (Item is null)
        {
            return;
        }

        Main.StartNewRouteAt(Item.Location, Item.Name, Item.Poi.GUID);
        CloseRequested?.Invoke();
    }

    [RelayCommand]
    private async Task AddViaPointAsync()
    {
        if (Item is null)
        {
            return;
        }

        // Item is captured before closing, so the insert still has the POI if a CloseRequested
        // handler clears or changes Item.
        var poi = Item;
        CloseRequested?.Invoke();
        await Main.InsertViaPointAtNearestSegmentAsync(poi.Location, poi.Name, poi.Poi.GUID, alsShapingPunkt: false);
    }

    [RelayCommand]
    private async Task CreateRouteToHereAsync()
    {
        if (Item is null)
        {
            return;
        }

        // Captured before closing for the same reason as in AddViaPointAsync: the append must not
        // depend on Item surviving the close.
        var poi = Item;
        CloseRequested?.Invoke();
        await Main.AppendPointToCurrentRouteAsync(poi.Location, poi.Name, poi.Poi.GUID);
    }

    [RelayCommand]
    private async Task EditAsync()
    {
        if (Item is null)
        {
            return;
        }

        var poi = Item;
        await Main.RequestEditPoiAsync(poi.Poi);
        Refresh();
    }

    [RelayCommand]
    private void AddToMap()
    {
        if (Item is null)
        {
            return;
        }

        // POI visibility is switched on first so that the added POI is actually shown.
        Main.ArePoisVisibleOnMap = true;
        Main.AddPoisToMap(new[] { Item.Poi }, isPreview: false);
        // Adding the POI to the map turns the open button off, so its state is notified here.
        OnPropertyChanged(nameof(IsOpenEnabled));
    }

    [RelayCommand]
    private void RemoveFromMap()
    {
        if (Item is null)
        {
            return;
        }

        Main.RemovePoisFromMap(new[] { Item });
        CloseRequested?.Invoke();
    }

    [RelayCommand]
    private async Task DeletePermanentlyAsync()
    {
        if (Item is null || Main.Database is null)
        {
            return;
        }

        var poi = Item;
        // Without a wired confirmation the delete goes ahead unasked; a declined confirmation
        // leaves the POI untouched and the popup open.
        if (ConfirmAsync is not null && !await ConfirmAsync(string.Format(Loc.Instance["Poi_ConfirmDeletePoi"], 1)))
        {
            return;
        }

        try
        {
            // A POI that was never stored is only taken off the map; the database delete runs only
            // for a persisted record.
            if (poi.IsInDatabase)
            {
                Main.Database.Pois.Delete(poi.Poi.Id, true);
            }

            Main.RemovePoisFromMap(new[] { poi });
        }
        catch (Exception ex)
        {
            DebugLog.Write($"PoiInfoPopupViewModel.Delete failed: {ex}");
            Main.StatusText = string.Format(Loc.Instance["Poi_DeleteFailed"], ex.Message);
        }

        // Runs after both success and failure, so the popup always closes once the delete was
        // confirmed.
        CloseRequested?.Invoke();
    }

    [RelayCommand]
    private void OpenLocation()
    {
        if (Item is null)
        {
            return;
        }

        // The location is taken before closing so the browser request still gets it after a
        // handler has reset the popup.
        var location = Item.Location;
        CloseRequested?.Invoke();
        LocationBrowserRequested?.Invoke(location);
    }

    public event Action<GeoLocation>? LocationBrowserRequested;

    [RelayCommand]
    private void OpenWebSite()
    {
        if (Item is null || !Item.HasWebSite)
        {
            return;
        }

        OpenUrl(NormalizeUrl(Item.WebSite));
    }

    /// <summary>Opens a Wikipedia search for the POI's name in the UI language.</summary>
    [RelayCommand]
    private void GetWikipediaInfos()
    {
        if (Item is null)
        {
            return;
        }

        OpenUrl(BuildWikipediaUrl(Item.Name, Loc.Instance.Culture.TwoLetterISOLanguageName));
    }

    /// <summary>
    /// Hands the POI's name and address to an AI infos query; the view owns the
    /// confirmation and the answer.
    /// </summary>
    [RelayCommand(CanExecute = nameof(KannKiFragen))]
    private void GetAiInfos()
    {
        if (Item is null)
        {
            return;
        }

        AiInfosRequested?.Invoke(Item.Name ?? string.Empty, Item.Address ?? string.Empty);
    }

    /// <summary>Whether the AI infos command can run.</summary>
    public bool IsAiInfosEnabled => KannKiFragen();

    /// <summary>
    /// Never in the free edition, nor while quick routing or the map's offline mode is active.
    /// </summary>
    private bool KannKiFragen() =>
        Item is not null
        && !DorsaTia.Core.Licensing.LicenseGate.IsFreeEdition
        && Main?.QuickRouting.IsActive != true
        && Main?.Map.IsOfflineModeActive != true;

    /// <summary>The Wikipedia search URL for a POI name, in the caller's culture.</summary>
    internal static string BuildWikipediaUrl(string? name, string language) =>
        DorsaTia.Core.Helpers.ReiseInfoLinks.Wikipedia(name, language);

    /// <summary>
    /// A POI's website as a launchable URL: an address without a scheme gets <c>https://</c>.
    /// </summary>
    internal static string NormalizeUrl(string url)
    {
        var trimmed = (url ?? string.Empty).Trim();
        return trimmed.StartsWith("http", StringComparison.OrdinalIgnoreCase)
            ? trimmed
            : "https://" + trimmed;
    }

    /// <summary>Centers the map on the POI.</summary>
    [RelayCommand]
    private void CenterMap()
    {
        if (Item is null)
        {
            return;
        }

        Main.CenterMapAt(Item.Latitude, Item.Longitude);
    }

    /// <summary>Opens the configured street-side view at the POI's position.</summary>
    [RelayCommand]
    private void OpenStreetView()
    {
        if (Item is null)
        {
            return;
        }

        StreetViewRequested?.Invoke(Item.Location);
    }

    /// <summary>Asks the view to take a street-side snapshot for the POI.</summary>
    [RelayCommand]
    private void TakeStreetViewSnapshot()
    {
        if (Item is null)
        {
            return;
        }

        SnapshotRequested?.Invoke(Item);
    }

    public event Action<PoiItemViewModel>? SnapshotRequested;

    /// <summary>
    /// Fetches a north-facing street-side image for the POI; a failure is reported in the
    /// status line.
    /// </summary>
    [RelayCommand(CanExecute = nameof(KannStandbildHolen))]
    private async Task FindStreetViewImageAsync()
    {
        if (Item is null)
        {
            return;
        }

        // Refresh runs only after a successful fetch; a failed fetch leaves the picture as it was
        // and reports in the status line.
        if (await StreetViewStandbild.NachNordenHolenAsync(Item.Poi, Main.Database))
        {
            Refresh();
        }
        else
        {
            Main.StatusText = Loc.Instance["Poi_StreetViewImage_Failed"];
        }
    }

    /// <summary>
    /// Fetching a street-side image is gated both by a shown POI and by
    /// StreetViewStandbild.Erlaubt.
    /// </summary>
    private bool KannStandbildHolen() =>
        Item is not null && StreetViewStandbild.Erlaubt;

    [RelayCommand]
    private void Import()
    {
        var db = Main.Database;
        if (Item is null || db is null || Item.IsInDatabase)
        {
            return;
        }

        var poi   = Item.Poi;
        // An imported POI always gets a GUID, which StartRouteHere and the via-point commands hand
        // on to the route.
        poi.GUID  ??= Guid.NewGuid().ToString();
        // A type or category known only by name, as on a POI that is not yet stored, is resolved
        // to a stored id first; an empty name leaves the id unset.
        if (!poi.POITypeId.HasValue && poi.POIType?.Name is { Length: > 0 } typeName)
        {
            poi.POITypeId = db.PoiTypes.GetOrAdd(typeName).Id;
        }

        if (!poi.POICategoryId.HasValue && poi.POICategory?.Name is { Length: > 0 } catName)
        {
            poi.POICategoryId = db.PoiCategories.GetOrAdd(catName).Id;
        }

        // Insert comes after the ids are set, so the stored record already points at its type and
        // category.
        db.Pois.Insert(poi);
        Item.RefreshFromEntity();
        // IsImportEnabled and CanDelete are notified here because Refresh does not notify them,
        // and both depend on IsInDatabase.
        OnPropertyChanged(nameof(IsImportEnabled));
        OnPropertyChanged(nameof(CanDelete));
        Refresh();
    }

    /// <summary>
    /// Replaces the POI's picture with a copy of the file the traveller chose; the original
    /// file keeps its own place.
    /// </summary>
    [RelayCommand]
    private async Task AddPictureFromFileAsync()
    {
        if (Item is null || PickImageFileAsync is null)
        {
            return;
        }

        try
        {
            var file = await PickImageFileAsync();
            if (string.IsNullOrWhiteSpace(file) || !File.Exists(file))
            {
                return;
            }

            SetAttachmentFromFile(file);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"PoiInfoPopupViewModel.AddPictureFromFile failed: {ex}");
            // Picker or copy failures, such as a locked or unreadable file, are shown in the
            // status line and do not close the popup.
            Main.StatusText = ex.Message;
        }
    }

    /// <summary>Copies <paramref name="sourceFile"/> into the attachments and points the POI at the copy.</summary>
    internal void SetAttachmentFromFile(string sourceFile)
    {
        if (Item is null)
        {
            return;
        }

        SetAttachmentFromFile(Item, sourceFile);
    }

    /// <summary>
    /// Copies the file into the attachments folder and points <paramref name="item"/>'s POI at
    /// the copy; a stored POI is updated in the database.
    /// </summary>
    internal void SetAttachmentFromFile(PoiItemViewModel item, string sourceFile)
    {
        var poi = item.Poi;
        // The attachment file name is built from the GUID, so it must exist before the name is
        // made.
        poi.GUID   ??= Guid.NewGuid().ToString();
        var name   = DatabaseFileHelper.NewAttachmentName(poi.GUID, Path.GetExtension(sourceFile));
        var target = Path.Combine(DatabaseFileHelper.GetFolder(DatabaseFileKind.POI), name);
        // Overwrite lets a repeated copy under the same name replace the earlier file instead of
        // throwing.
        File.Copy(sourceFile, target, overwrite: true);
        poi.Attachment = name;
        // Only a POI with a database id is updated; an unstored POI keeps the new attachment name
        // in memory until it is imported.
        if (poi.Id > 0)
        {
            Main.Database?.Pois.Update(poi);
        }
        Refresh();
    }

    /// <summary>
    /// Detaches the POI's picture. The file behind it is left in place.
    /// </summary>
    [RelayCommand]
    private void DeleteImage()
    {
        if (Item is null || !Item.Poi.HasImage)
        {
            return;
        }

        // Only the reference is cleared; the picture file stays in the attachments folder.
        Item.Poi.Attachment = null;
        if (Item.Poi.Id > 0)
        {
            Main.Database?.Pois.Update(Item.Poi);
        }
        Refresh();
    }

    // ---------------------------------------------------------------------------
    // Panning the picture – only ever the street-side image; each press swings it 20°.
    // ---------------------------------------------------------------------------

    [RelayCommand]
    private Task RotateLeftAsync() => SchwenkeAsync(-20);

    [RelayCommand]
    private Task RotateRightAsync() => SchwenkeAsync(20);

    private async Task SchwenkeAsync(int schritt)
    {
        // Panning applies only to a street-side picture; any other picture is ignored.
        if (Item is null || !HasStreetSideImage)
        {
            return;
        }

        if (await StreetViewStandbild.SchwenkenAsync(Item.Poi, Main.Database, schritt))
        {
            Refresh();
        }
        else
        {
            Main.StatusText = Loc.Instance["Poi_StreetViewImage_Failed"];
        }
    }

    /// <summary>
    /// Hands the URL to the platform service, which opens it in the system's browser.
    /// </summary>
    private static void OpenUrl(string url)
    {
        try
        {
            // If there is no service provider or no platform service is registered, the call is
            // skipped without a message; an exception from the service is only logged.
            App.Services?.GetService<DorsaTia.Core.Services.IPlatformService>()?.OpenUrl(url);
        }
        catch (Exception ex)
        {
            DebugLog.Write("PoiInfoPopupViewModel.OpenUrl failed: " + ex.Message);
        }
    }
}
