/*
 * Reports whether WMI lists at least one AntivirusProduct in this machine's SecurityCenter
 * namespace; any exception is traced as an error and the answer becomes false.
 */
using System;
using System.Diagnostics;
using DorsaTia.Models;

namespace DorsaTia.Helpers
{
    class AntiVirusHelper
    {
        public static bool IsMicrosoftSecurityCenterInstalled()
        {
            // For a machine named PC1 this gives \\PC1\root\SecurityCenter.
            string wmiQuery = string.Format("\\\\{0}\\root\\SecurityCenter", System.Environment.MachineName);
            try
            {
                var searcher = new System.Management.ManagementObjectSearcher(wmiQuery, "SELECT * FROM AntivirusProduct");
                return searcher.Get().Count > 0;
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(string.Format("AntiVirusHelper.IsAntivirusInstalled failed: {0}", ex), "Error");
            }
            return false;
        }
    }
}
