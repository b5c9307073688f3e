namespace DorsaTia.Helpers
{
    using Microsoft.Win32;

    /// <summary>
    /// Reads values from the registry.
    /// </summary>
    public class RegistryHelper
    {
        /// <summary>
        /// Try to read the registry string value.
        /// </summary>
        /// <param name="hiveKey">Registry-Schlüssel</param>
        /// <param name="keyName">Name des Schlüssels</param>
        /// <param name="valueName">Name des Werts</param>
        /// <returns>Wert des Schlüssels</returns>
        public static object TryReadValue(RegistryHive hiveKey, string keyName, string valueName)
        {
            if (hiveKey == RegistryHive.LocalMachine)
            {
                // Returns as soon as the key exists; GetValue yields null when the value name is
                // missing.
                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(keyName);
                if (registryKey != null)
                {
                    return registryKey.GetValue(valueName);
                }
            }

            if (hiveKey == RegistryHive.CurrentUser)
            {
                RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(keyName);
                if (registryKey != null)
                {
                    return registryKey.GetValue(valueName);
                }
            }

            return null;
        }
    }
}
