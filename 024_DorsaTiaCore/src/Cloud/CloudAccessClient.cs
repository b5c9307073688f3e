/*
 * Holds the scheme name that MapStyleCloudClient puts in its Authorization header.
 */
namespace DorsaTia.Core.Cloud
{
    internal static class CloudAccessClient
    {
        public const string AccountAuthScheme = "TdLic";
    }
}
