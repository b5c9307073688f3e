/*
 * Lets the user pick a license or credentials file and turns its text into an ImportedCredentials.
 * JSON content is read property by property, and any other text is treated as a bare license key
 * and checked with LicenseHelper.IsSerialNumberValid. A valid bare key is also stored on the
 * LicenseManager service. Null means nothing usable was obtained: no top level, a cancelled
 * picker, a blank file or unparsable JSON.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using DorsaTia.App.Localization;
using DorsaTia.Core.Licensing;

namespace DorsaTia.App.Views.LicenseUtility;

/// <summary>
/// Handy methods used by both Main and Utility windows
/// </summary>
public static class LicenseUtilityCommon
{
  private static string L(string key)
  {
    return Loc.Instance[key];
  }

  /// <summary>
  /// Import a license file or a credentials file picked by the user
  /// </summary>
  /// <param name="anchor">The visual to get the TopLevel from</param>
  /// <returns>The license key or credentials from the file, or null if cancelled</returns>
  public static async Task<ImportedCredentials?> ImportLicenseOrCredentialsAsync(Visual anchor)
  {
    TopLevel? topLevel = TopLevel.GetTopLevel(anchor);
    if (topLevel is null)
    {
      return null;
    }

    IStorageProvider storage = topLevel.StorageProvider;
    FilePickerOpenOptions picker = new()
    {
      Title = L("Licc_ChooseLicenseFileTitle"),
      AllowMultiple = false,
      FileTypeFilter =
      [
        new FilePickerFileType(L("Licc_LicenseOrCredentialsFileType")) { Patterns = ["*.lic", "*.json"] },
        new FilePickerFileType(L("Licc_LicenseFileType")) { Patterns = ["*.lic"] },
        new FilePickerFileType(L("Licc_CredentialsFileType")) { Patterns = ["*.json"] },
        new FilePickerFileType(L("Licc_AllFilesType")) { Patterns = ["*"] },
      ],
    };

    IStorageFile? file = (await storage.OpenFilePickerAsync(picker)).FirstOrDefault();
    if (file is null)
    {
      return null;
    }

    string fileName = file.Name;
    string text;
    await using (Stream stream = await file.OpenReadAsync())
    using (StreamReader reader = new(stream))
    {
      text = await reader.ReadToEndAsync();
    }

    if (string.IsNullOrWhiteSpace(text))
    {
      return null;
    }

    // Either a .json extension or a leading brace selects the JSON path, so a .lic file that holds
    // an object is parsed as JSON.
    bool looksLikeJson = fileName.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ||
                         text.TrimStart().StartsWith("{", StringComparison.Ordinal);

    if (looksLikeJson)
    {
      // Malformed JSON, or a named property whose value is not a string, makes parsing throw; the
      // catch turns both into null.
      try
      {
        using System.Text.Json.JsonDocument document = System.Text.Json.JsonDocument.Parse(text);
        System.Text.Json.JsonElement root = document.RootElement;
        string? key = GetString(root, "LicenseKey");
        string? user = GetString(root, "UserName")?.Trim();
        string? mail = GetString(root, "Email")?.Trim();
        string? pass = GetString(root, "Password")?.Trim();

        // On this path only TrimLicenseKey is applied to the key; it is not checked with
        // IsSerialNumberValid.
        return new ImportedCredentials(LicenseUtilityRules.TrimLicenseKey(key), user, mail, pass);
      }
      catch
      {
        return null;
      }
    }

    string? license = LicenseUtilityRules.TrimLicenseKey(text);
    if (license is null || !LicenseHelper.IsSerialNumberValid(license))
    {
      // An invalid key gives a record of four nulls rather than null, which callers can tell apart
      // from a cancelled pick.
      return new ImportedCredentials(null, null, null, null);
    }

    // Without App.Services or a registered LicenseManager, the key is still returned but not
    // stored.
    if (App.Services?.GetService(typeof(LicenseManager)) is LicenseManager manager)
    {
      manager.InterimsLicenseKey = license;
    }

    return new ImportedCredentials(license, null, null, null);
  }

  /// <summary>
  /// A missing property yields null, and so does a JSON null value.
  /// </summary>
  private static string? GetString(System.Text.Json.JsonElement root, string propertyName)
  {
    return root.TryGetProperty(propertyName, out System.Text.Json.JsonElement element) ? element.GetString() : null;
  }
}
