namespace DorsaTia.Helpers
{
    /// <summary>
    /// Reads and extends the authorized applications of the Windows firewall through its COM
    /// manager (HNetCfg.FwMgr). Where the manager is missing the firewall counts as not installed.
    /// </summary>
    public class WindowsFirewallHelper
    {
        private static WindowsFirewallHelper instance;
        private readonly dynamic firewallManager;

        public static WindowsFirewallHelper Instance
        {
            // Created on first use. The COM manager is looked up once and kept for the life of the
            // process.
            get { return instance ?? (instance = new WindowsFirewallHelper()); }
        }

        private WindowsFirewallHelper()
        {
            // Passing false makes the lookup return null instead of throwing when the ProgID is
            // unregistered. Any platform other than Windows counts as having no firewall.
            Type managerType = OperatingSystem.IsWindows() ? Type.GetTypeFromProgID("HNetCfg.FwMgr", false) : null;
            if (managerType != null)
            {
                firewallManager = Activator.CreateInstance(managerType);
            }
        }

        public bool IsFirewallInstalled
        {
            get { return firewallManager != null; }
        }

        public bool IsFirewallEnabled
        {
            // The short-circuit keeps the dynamic call away from a null manager.
            get { return IsFirewallInstalled && (bool)firewallManager.LocalPolicy.CurrentProfile.FirewallEnabled; }
        }

        public bool HasAuthorization(string applicationFullPath)
        {
            if (!IsFirewallInstalled)
            {
                return false;
            }
            foreach (dynamic application in firewallManager.LocalPolicy.CurrentProfile.AuthorizedApplications)
            {
                // Paths are compared case-insensitively, as Windows paths are.
                if (string.Equals((string)application.ProcessImageFileName, applicationFullPath, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public void GrantAuthorization(string applicationFullPath, string appName)
        {
            // An already listed path is left as it is, so repeated calls add no duplicate entries.
            if (!IsFirewallInstalled || HasAuthorization(applicationFullPath))
            {
                return;
            }
            Type applicationType = Type.GetTypeFromProgID("HNetCfg.FwAuthorizedApplication", false);
            if (applicationType == null)
            {
                return;
            }
            dynamic application = Activator.CreateInstance(applicationType);
            application.Name = appName;
            application.ProcessImageFileName = applicationFullPath;
            application.Enabled = true;
            // Only the current profile is extended.
            firewallManager.LocalPolicy.CurrentProfile.AuthorizedApplications.Add(application);
        }
    }
}
