/*
 * Holds one named API key with its owning application, optional creation and expiry dates, and an
 * enabled flag.
 */
using System;

namespace DorsaTia.Managers
{
    public class ApiKey
    {
        public string Name { get; set; }
        public string ApplicationName { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string Key { get; set; }
        public bool Enabled { get; set; }
    }
}
