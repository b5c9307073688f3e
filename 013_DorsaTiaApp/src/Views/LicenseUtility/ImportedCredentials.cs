namespace DorsaTia.App.Views.LicenseUtility;

/// <summary>
/// A license or where present the web credentials imported from a file
/// </summary>
public sealed record ImportedCredentials(string? LicenseKey,
  string? UserName,
  string? Email,
  string? Password);
