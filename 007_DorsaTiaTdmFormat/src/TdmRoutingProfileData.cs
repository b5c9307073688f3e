namespace DorsaTia.TdmFormat
{
    /// <summary>
    /// A route's own profile settings - how the app calculates the route (m-app-config). This is the
    /// default and root of the inheritance: it is the only level an app sets routing for, and the
    /// origin for the app's other config systems.
    /// </summary>
    public class TdmRoutingProfileData
    {
        /// <summary>
        /// Every field is free text, and none of them is checked against a vocabulary here.
        /// </summary>
        public string Name { get; set; }

        /// <summary>The provider that calculates the route.</summary>
        public string Provider { get; set; }

        public string TravelMode { get; set; }

        public string Optimization { get; set; }

        public string Preference { get; set; }

        public string Avoids { get; set; }

        /// <summary>True where the profile carries nothing - no <RouteDefaults> was read.</summary>
        public bool IsEmpty
        {
            get
            {
                // The profile counts as empty only when all six text fields are null or empty.
                return string.IsNullOrEmpty(Name)
                    && string.IsNullOrEmpty(Provider)
                    && string.IsNullOrEmpty(TravelMode)
                    && string.IsNullOrEmpty(Optimization)
                    && string.IsNullOrEmpty(Preference)
                    && string.IsNullOrEmpty(Avoids);
            }
        }
    }
}
