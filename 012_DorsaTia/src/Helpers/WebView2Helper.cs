/*
 * Shares one WebView2 environment, built over the app's user data folder, among all callers. The
 * creation task is stored on first access, so later callers await that same task instead of
 * starting another.
 */
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;

namespace DorsaTia.Helpers
{
    public static class WebView2Helper
    { 
        private static Task<CoreWebView2Environment> environment;

        public static Task<CoreWebView2Environment> Environment
        {
            get
            {
                if (environment == null)
                {
                    environment = CreateEnvironment();
                }
                return environment;
            }
        }

        private static Task<CoreWebView2Environment> CreateEnvironment()
        {
            return CoreWebView2Environment.CreateAsync(null, PathHelper.GetWebView2UserDataFolder(), Options);
        }

        /// <summary>
        /// Only the single sign-on flag is given, as false; the null arguments keep the WebView2
        /// defaults.
        /// </summary>
        public static CoreWebView2EnvironmentOptions Options { get; } = new CoreWebView2EnvironmentOptions(null, null, null, false, null);
    }
}
