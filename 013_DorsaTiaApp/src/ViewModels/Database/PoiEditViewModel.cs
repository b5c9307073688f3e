using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Pois;
using DorsaTia.App.ViewModels.HashTags;
using DorsaTia.Core.Services;
using DorsaTia.Data;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.ViewModels.Database;

/// <summary>Create / edit form for one POI — name, description, type, category, location and photo attachment.</summary>
public partial class PoiEditViewModel : ViewModelBase
{
    private readonly ISettingsService? _settings;

    public PoiEditViewModel(TdDatabase db, POI poi, ISettingsService? settings = null)
    {
        Db = db;
        Original = poi;
        _settings = settings;

        Name = poi.Name ?? string.Empty;
        Phone = poi.Phone ?? string.Empty;
        Address = poi.Address ?? string.Empty;
        Description = poi.Description ?? string.Empty;
        Comment = poi.Comment ?? string.Empty;
        WebSite = poi.WebSite ?? string.Empty;
        HashTags = poi.HashTags ?? string.Empty;
        HashTagSelector = new HashTagSelectorViewModel(db);
        HashTagSelector.ReadHashTags(null);
        HashTagSelector.SelectHashTags(HashTags);
        // Keeps HashTags in step with the selector; the handler is registered after
        // SelectHashTags, so the initial selection does not write back into HashTags.
        HashTagSelector.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(HashTagSelectorViewModel.SelectedHashTags))
                HashTags = HashTagSelector.SelectedHashTags;
        };
        Attachment = poi.Attachment;
        // Coordinates are shown with 6 invariant decimals, so they parse back through
        // TryParseDouble in any UI culture.
        LatitudeText = poi.Latitude.HasValue ? poi.Latitude.Value.ToString("0.000000", CultureInfo.InvariantCulture) : string.Empty;
        LongitudeText = poi.Longitude.HasValue ? poi.Longitude.Value.ToString("0.000000", CultureInfo.InvariantCulture) : string.Empty;
        // "0.#" keeps at most one decimal, e.g. 524.26 shows as "524.3".
        ElevationText = poi.Elevation.HasValue ? poi.Elevation.Value.ToString("0.#", CultureInfo.InvariantCulture) : string.Empty;
        // The stored rating is clamped to 0–5; a null rating becomes 0.
        Rating = Math.Clamp(poi.Rating ?? 0, 0, 5);

        RefreshLookups(poi.POITypeId, poi.POICategoryId);
    }

    public const string LastPoiTypeSetting = "LastPOIType";
    public const string LastPoiCategorySetting = "LastPOICategory";

    public TdDatabase Db { get; }
    public POI Original { get; }
    public HashTagSelectorViewModel HashTagSelector { get; }

    // Editable fields

    [ObservableProperty] private string _name = string.Empty;
    [ObservableProperty] private string _hashTags = string.Empty;
    [ObservableProperty] private string _phone = string.Empty;
    [ObservableProperty] private string _address = string.Empty;
    [ObservableProperty] private string _description = string.Empty;
    [ObservableProperty] private string _comment = string.Empty;
    [ObservableProperty] private string _webSite = string.Empty;
    [ObservableProperty] private string _latitudeText = string.Empty;
    [ObservableProperty] private string _longitudeText = string.Empty;
    [ObservableProperty] private string _elevationText = string.Empty;
    [ObservableProperty] private int _rating;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasAttachment), nameof(AttachmentPath))]
    private string? _attachment;
    [ObservableProperty] private PoiLookupOption? _selectedType;
    [ObservableProperty] private PoiLookupOption? _selectedCategory;

    partial void OnLatitudeTextChanged(string value) => OnPropertyChanged(nameof(LocationDisplayText));

    partial void OnLongitudeTextChanged(string value) => OnPropertyChanged(nameof(LocationDisplayText));

    partial void OnElevationTextChanged(string value) => OnPropertyChanged(nameof(ElevationDisplayText));

    /// <summary>Remember the picked type (by name) as the default for the next new POI.</summary>
    partial void OnSelectedTypeChanged(PoiLookupOption? value)
    {
        // Options without an Id are not remembered, so choosing an empty entry never overwrites
        // the stored default.
        if (value is not null && value.Id.HasValue)
            _settings?.Set<string>(LastPoiTypeSetting, value.Name);
    }

    /// <summary>Remember the picked category (by name) as the default for the next new POI.</summary>
    partial void OnSelectedCategoryChanged(PoiLookupOption? value)
    {
        if (value is not null && value.Id.HasValue)
            _settings?.Set<string>(LastPoiCategorySetting, value.Name);
    }

    public ObservableCollection<PoiLookupOption> Types { get; } = new();
    public ObservableCollection<PoiLookupOption> Categories { get; } = new();

    public bool HasAttachment => !string.IsNullOrWhiteSpace(Attachment);

    /// <summary>Absolute path of the resolved attachment file, or null when none / missing.</summary>
    public string? AttachmentPath
    {
        get
        {
            if (!HasAttachment) return null;
            return DatabaseFileHelper.Resolve(DatabaseFileKind.POI, Attachment);
        }
    }

    /// <summary>Reload the Types/Categories lists (e.g. after the nested wizard edited them). Pass the POI's stored ids.</summary>
    public void RefreshLookups(int? typeId, int? categoryId)
    {
        Types.Clear();
        foreach (var t in Db.PoiTypes.GetAll())
            Types.Add(new PoiLookupOption(t.Id, t.Name ?? string.Empty, t.ThumbnailName));

        Categories.Clear();
        foreach (var c in Db.PoiCategories.GetAll())
            Categories.Add(new PoiLookupOption(c.Id, c.Name ?? string.Empty, c.ThumbnailName));

        // Default to the stored ids (edit case), otherwise the last-used type / category (create case).
        SelectedType = typeId.HasValue ? Types.FirstOrDefault(t => t.Id == typeId) : LastSelected(Types, LastPoiTypeSetting);
        SelectedCategory = categoryId.HasValue ? Categories.FirstOrDefault(c => c.Id == categoryId) : LastSelected(Categories, LastPoiCategorySetting);
    }

    /// <summary>The item the user picked last for a POI type / category (matched by name), falling back to the first item.</summary>
    private PoiLookupOption? LastSelected(ObservableCollection<PoiLookupOption> items, string settingName)
    {
        var last = _settings?.Get<string?>(settingName, null);
        if (!string.IsNullOrEmpty(last))
        {
            // Matched by name, ignoring case, rather than by id, so the default still applies when
            // a type is recreated with a new id.
            var match = items.FirstOrDefault(i => string.Equals(i.Name, last, StringComparison.CurrentCultureIgnoreCase));
            if (match is not null)
                return match;
        }
        // Falls back to the first item, or null when the list is empty.
        return items.FirstOrDefault();
    }

    /// <summary>"lat, lon" text (thousands separator only, 5 decimals), or empty when the inputs are not valid.</summary>
    public string LocationDisplayText
    {
        get
        {
            if (!TryParseLocation(out var lat, out var lon))
                return string.Empty;
            // The "0,0.00000" format groups thousands with commas and keeps 5 decimals, e.g.
            // 47.123456 gives "47.12346" and -122.4 gives "-122.40000".
            return lat.ToString("0,0.00000", CultureInfo.InvariantCulture) + ", " + lon.ToString("0,0.00000", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Elevation display in the user culture (e.g. "524 м" ru / "524 m" en — no decimal digits), or empty when not a valid number.</summary>
    public string ElevationDisplayText
        => TryParseDouble(ElevationText, out var e) ? e.ToString("N0", CultureInfo.CurrentCulture) : string.Empty;

    /// <summary>Parse the location text boxes as doubles. True only when both are present, valid and within range.</summary>
    public bool TryParseLocation(out double lat, out double lon)
    {
        lat = lon = 0;
        // Both values must parse and lie within ±90 and ±180; if only one is valid the location
        // counts as absent and Save stores null for both.
        return TryParseDouble(LatitudeText, out lat) && TryParseDouble(LongitudeText, out lon)
            && Math.Abs(lat) <= 90 && Math.Abs(lon) <= 180;
    }

    /// <summary>Parse a double, tolerating both '.' and ',' as decimal separator.</summary>
    internal static bool TryParseDouble(string? text, out double value)
    {
        value = 0;
        if (string.IsNullOrWhiteSpace(text))
            return false;
        // Commas become dots before parsing with the invariant culture, so "47,5" and "47.5" both
        // give 47.5; this also means a thousands separator such as "1,234.5" turns into "1.234.5"
        // and fails.
        return double.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>Opens the POI type wizard prefilled with the given id; resolves to (saved, id to prefill next time or null).</summary>
    public Func<int?, Task<(bool saved, int? newId)>>? EditTypesAsync { get; set; }

    /// <summary>Opens the POI category wizard prefilled with the given id; resolves to (saved, id to prefill next time or null).</summary>
    public Func<int?, Task<(bool saved, int? newId)>>? EditCategoriesAsync { get; set; }

    /// <summary>Opens the image-file picker; resolves to the chosen file path or null.</summary>
    public Func<Task<string?>>? PickPictureAsync { get; set; }

    /// <summary>Shows an image in a popup.</summary>
    public Action<string>? ViewPicture { get; set; }

    /// <summary>Shows a message dialog (title, text) — used to report attachment-import failures.</summary>
    public Func<string, string, Task>? ShowMessageAsync { get; set; }

    /// <summary>Opens the coordinates dialog prefilled with the given location (null = none yet); resolves to (saved, lat, lon).</summary>
    public Func<double?, double?, Task<(bool saved, double lat, double lon)>>? EditLocationAsync { get; set; }

    [RelayCommand]
    private async Task EditType()
    {
        if (EditTypesAsync is null) return;
        var (saved, newId) = await EditTypesAsync(SelectedType?.Id);
        // After the wizard the lists are rebuilt, and the current category id is passed through so
        // it survives the refresh; a type id from the wizard wins only when it saved and returned
        // one, otherwise the previous selection is kept.
        RefreshLookups(saved && newId.HasValue ? newId : SelectedType?.Id, SelectedCategory?.Id);
        // Reads SelectedType after RefreshLookups, so the id written is the one actually found in
        // the reloaded list (null if it was deleted).
        if (saved) WriteToDatabaseNow(p => p.POITypeId = SelectedType?.Id);
    }

    [RelayCommand]
    private async Task EditCategory()
    {
        if (EditCategoriesAsync is null) return;
        var (saved, newId) = await EditCategoriesAsync(SelectedCategory?.Id);
        // Same order as EditType: refresh first, keeping the type, then persist the category that
        // survived the refresh.
        RefreshLookups(SelectedType?.Id, saved && newId.HasValue ? newId : SelectedCategory?.Id);
        if (saved) WriteToDatabaseNow(p => p.POICategoryId = SelectedCategory?.Id);
    }

    [RelayCommand]
    private async Task EditLocation()
    {
        if (EditLocationAsync is null) return;
        try
        {
            double? lat = TryParseDouble(LatitudeText, out var latVal) ? latVal : null;
            double? lon = TryParseDouble(LongitudeText, out var lonVal) ? lonVal : null;
            var (saved, newLat, newLon) = await EditLocationAsync(lat, lon);
            if (!saved) return;
            LatitudeText = newLat.ToString("0.000000", CultureInfo.InvariantCulture);
            LongitudeText = newLon.ToString("0.000000", CultureInfo.InvariantCulture);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"PoiEditViewModel.EditLocation failed: {ex}");
            if (ShowMessageAsync is not null) await ShowMessageAsync(ex.Message, Loc.Instance["Db_Text_Error"]);
        }
    }

    [RelayCommand]
    private async Task SelectPicture()
    {
        if (PickPictureAsync is null) return;
        var file = await PickPictureAsync();
        if (string.IsNullOrEmpty(file) || !File.Exists(file)) return;

        try
        {
            var oldFile = Attachment;
            Attachment = AttachPicture(file);

            // The POI just got a new attachment — the old one is no longer referenced by anything.
            if (!string.Equals(oldFile, Attachment, StringComparison.OrdinalIgnoreCase))
                DatabaseFileHelper.TryDeleteFile(DatabaseFileKind.POI, oldFile);

            // Keeps the existing EXIF text when the new photo yields none, so a picture without
            // metadata does not wipe earlier info.
            Original.ExifInfo = PhotoPoiImporter.TryGetFormattedExifInfo(file) ?? Original.ExifInfo;

            // Only the attachment field is written now; the rest of the form is written by Save,
            // and for a POI not yet inserted (Id 0) nothing reaches the database.
            WriteToDatabaseNow(p => p.Attachment = Attachment);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"PoiEditViewModel.SelectPicture failed: {ex}");
            if (ShowMessageAsync is not null)
                await ShowMessageAsync(ex.Message, Loc.Instance["Db_Text_Error"]);
        }
    }

    /// <summary>Copy the picked file into the Pictures folder under a fresh unique name — the original file is never moved or renamed.</summary>
    public string AttachPicture(string sourceFile)
    {
        // Attachment names are derived from the POI's GUID, so a POI without one gets a GUID here;
        // it is stored on the entity and reaches the database at the next update or insert.
        if (string.IsNullOrWhiteSpace(Original.GUID))
            Original.GUID = Guid.NewGuid().ToString();

        var fileName = DatabaseFileHelper.NewAttachmentName(Original.GUID!, Path.GetExtension(sourceFile).ToLowerInvariant());
        var destination = Path.Combine(DatabaseFileHelper.GetFolder(DatabaseFileKind.POI), fileName);
        // The name from NewAttachmentName is expected to be fresh, so overwrite only matters if it
        // collides; the source file is copied, never moved, so the user's original stays where it
        // was.
        File.Copy(sourceFile, destination, overwrite: true);
        return fileName;
    }

    [RelayCommand]
    private void ViewAttachment()
    {
        var path = AttachmentPath;
        if (path is not null && File.Exists(path))
            ViewPicture?.Invoke(path);
    }

    [RelayCommand]
    private void RemovePicture()
    {
        try
        {
            var path = AttachmentPath;
            if (path is not null && File.Exists(path))
                File.Delete(path);
        }
        catch (Exception ex)
        {
            DebugLog.Write("PoiEditViewModel.RemovePicture failed: " + ex.Message);
        }
        // The attachment is cleared and persisted even if deleting the file failed; the failure is
        // only logged.
        Attachment = null;
        WriteToDatabaseNow(p => p.Attachment = null);
    }

    [RelayCommand]
    private void OpenLocation()
    {
        if (!TryParseLocation(out var lat, out var lon))
            return;

        OpenInBrowser($"https://maps.google.com/?cbll={lat.ToString("0.000000", CultureInfo.InvariantCulture)},{lon.ToString("0.000000", CultureInfo.InvariantCulture)}&cbp=11,0,0,0,0&layer=c");
    }

    [RelayCommand]
    private void OpenWebSite()
    {
        var url = WebSite?.Trim();
        if (string.IsNullOrEmpty(url))
            return;
        // Text without a scheme gets https, so "example.org" opens as a web page and is not
        // treated as a local path.
        if (!url.Contains("://", StringComparison.Ordinal))
            url = "https://" + url;
        OpenInBrowser(url);
    }

    [RelayCommand]
    private void ClearWebSite()
    {
        WebSite = string.Empty;
    }

    private static void OpenInBrowser(string url)
    {
        try
        {
            // UseShellExecute is needed on .NET for a URL to open in the default browser; failures
            // are only logged.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            DebugLog.Write("PoiEditViewModel.OpenInBrowser failed: " + ex.Message);
        }
    }

    // ------------------------------------------------------------------ Save

    /// <summary>Write the single changed field straight to the DB (when the POI already exists) so the parent grid stays in sync.</summary>
    private void WriteToDatabaseNow(Action<POI> anwenden)
    {
        try
        {
            anwenden(Original);
            // Changes are applied to the entity every time but written only for rows that already
            // exist; new POIs get them through Save's insert.
            if (Original.Id > 0)
                Db.Pois.Update(Original);
        }
        catch (Exception ex)
        {
            DebugLog.Write("PoiEditViewModel.WriteToDatabaseNow failed: " + ex.Message);
        }
    }

    /// <summary>Push values into the entity and upsert. Returns null on success.</summary>
    public string? Save()
    {
        var hasLocation = TryParseLocation(out var lat, out var lon);

        var p = Original;
        p.Name = Name.Trim();
        p.Phone = NullIfEmpty(Phone);
        p.Address = NullIfEmpty(Address);
        p.Description = NullIfEmpty(Description);
        p.Comment = NullIfEmpty(Comment);
        p.WebSite = NullIfEmpty(WebSite);

        // Hashtags are normalized before storing, and an empty result is stored as null.
        p.HashTags = NullIfEmpty(HashTagHelper.Normalize(HashTags));

        p.Latitude = hasLocation ? lat : null;
        p.Longitude = hasLocation ? lon : null;
        p.Elevation = TryParseDouble(ElevationText, out var elevation) ? elevation : null;
        p.Rating = Rating;
        p.Attachment = Attachment;
        p.POITypeId = SelectedType?.Id;
        p.POICategoryId = SelectedCategory?.Id;
        // The navigation objects are reloaded from the ids so the entity's POIType and POICategory
        // match the ids just set.
        p.POIType = p.POITypeId.HasValue ? Db.PoiTypes.Get(p.POITypeId.Value) : null;
        p.POICategory = p.POICategoryId.HasValue ? Db.PoiCategories.Get(p.POICategoryId.Value) : null;

        if (p.Id > 0)
            Db.Pois.Update(p);
        else
            Db.Pois.Insert(p);

        // A failure while saving settings is logged and does not change the result; the POI has
        // already been written.
        try { _settings?.Save(); }
        catch (Exception ex) { DebugLog.Write("PoiEditViewModel.Save settings: " + ex.Message); }

        // Always returns null, meaning success; errors from the database calls above propagate as
        // exceptions.
        return null;
    }

    private static string? NullIfEmpty(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
