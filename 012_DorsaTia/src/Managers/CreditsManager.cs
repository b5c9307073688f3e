/*
 * Tracks a count of usage credits in memory and writes the reduced count to the current user's
 * registry when credits are spent. The single instance comes from Current. Open resets the count
 * to zero, GetCredits and HasCredits read it, and Burn decrements it and persists the result.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using DorsaTia.Extensions;

namespace DorsaTia.Managers
{
    public class CreditsManager
    {
        public enum CreditType { Login = 1 }

        private static CreditsManager current;
        /// <summary>
        /// Credit count; GetCredits treats values outside 1 to 100 as zero.
        /// </summary>
        private int CBDRate { get; set; }
        public static CreditsManager Current
        {
            get
            {
                if (current == null)
                {
                    current = new CreditsManager();
                }

                return current;
            }
        }

        private string SubKey = @"Software\LorriVia\UserSettings";

        private CreditsManager()
        {            
        }

        public void Open()
        {
            this.CBDRate = 0;
        }

        internal int GetCredits()
        {
            if (this.CBDRate <= 0 || this.CBDRate > 100)
            {
                return 0;
            }
            else
            {
                return this.CBDRate;
            }            
        }

        /// <summary>
        /// Not the same as GetCredits() &gt; 0: a count of 150 makes GetCredits return 0 but
        /// HasCredits true, because the first test already passes.
        /// </summary>
        internal bool HasCredits
        {
            get
            {
                return (this.CBDRate > 0 || GetCredits() > 0);
            }
        }

        /// <summary>
        /// Burn Credits - returns true if it was possible (the credit number was successfully decreased in registry) otherwise it returns false
        /// </summary>
        internal bool Burn(int number=1)
        {
            try
            {
                if (this.CBDRate <= 0)
                {
                    return false;
                }

                if (number == 0)
                {
                    number = 1;
                }

                // Example: with 5 credits, Burn(2) stores 3 and returns true. Burn(6) would give
                // -1, so it returns false and leaves the count unchanged.
                int newNumber = this.CBDRate - number;

                if (newNumber < 0)
                {
                    return false;
                }

                this.CBDRate -= number;

                var rk = Registry.CurrentUser.OpenSubKey(SubKey, true);
                // Stored as the decimal string passed through the ToBase64String extension, under
                // the value name CBDRate. Any exception, such as from a missing key, makes Burn
                // return false.
                rk.SetValue("CBDRate", this.CBDRate.ToString().ToBase64String());

                return true;
            }
            catch (Exception )
            {
                return false;               
            }            
        }

        /// <summary>
        /// Creates each missing level of path under HKEY_CURRENT_USER in turn. For example, 'A\B\C'
        /// checks 'A', then 'A\B', then 'A\B\C'. It then writes the value only if no value of that
        /// name exists, so an existing value is never overwritten.
        /// </summary>
        private void EnsureValueExists(string path, string name, string value)
        {          
            string[] pathDirectories = path.Split(new char[] { '\\' },
                            StringSplitOptions.RemoveEmptyEntries);

            string currentPath = string.Empty;
            foreach (string d in pathDirectories)
            {
                currentPath += d;

                if (Registry.CurrentUser.OpenSubKey(currentPath, false) == null)
                {
                    Registry.CurrentUser.CreateSubKey(currentPath);
                }

                currentPath += @"\";
            }

            var key = Registry.CurrentUser.OpenSubKey(path, true);

            if (!key.GetValueNames().Contains(name))
            {
                key.SetValue(name, value);
            }
        }
    }
}
