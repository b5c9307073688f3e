/*
 * Exposes license state, with async validation and activation of a key string.
 */
namespace CalleLin.Core.Services;

public interface ILicenseService
{
    bool IsLicensed { get; }
    string? LicenseKey { get; }
    Task<bool> ValidateLicenseAsync(string key);
    Task<bool> ActivateLicenseAsync(string key);
}
