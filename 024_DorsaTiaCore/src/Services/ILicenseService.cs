/*
 * Exposes license state plus separate asynchronous validate and activate calls, each taking a key
 * string.
 */
using System.Threading.Tasks;

namespace DorsaTia.Core.Services
{
    public interface ILicenseService
    {
        bool IsLicensed { get; }
        string LicenseKey { get; }
        Task<bool> ValidateLicenseAsync(string key);
        Task<bool> ActivateLicenseAsync(string key);
    }
}
