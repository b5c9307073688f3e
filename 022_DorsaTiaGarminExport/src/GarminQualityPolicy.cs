namespace DorsaTia.GarminExport
{
    /// <summary>
    /// Decides which map quality an entitlement may build. Without Pro only
    /// the compact quality is built.
    /// </summary>
    public static class GarminQualityPolicy
    {
        /// <summary>The only quality a free (non-Pro) entitlement may build.</summary>
        public const GarminMapQuality FreeQuality = GarminMapQuality.Compact;

        /// <summary>
        /// True when a user with <paramref name="isPro"/> entitlement may build
        /// <paramref name="quality"/>. Pro unlocks every level;
        /// without Pro only the free level is permitted.
        /// </summary>
        public static bool IsAllowed(GarminMapQuality quality, bool isPro)
        {
            // The free level stays allowed with or without Pro.
            return isPro || quality == FreeQuality;
        }

        /// <summary>
        /// Collapses a stored quality to what an entitlement may actually build:
        /// without Pro a stored higher one reverts to the free level.
        /// The stored Pro quality otherwise stands.
        /// </summary>
        public static GarminMapQuality Effective(GarminMapQuality stored, bool isPro)
        {
            // Without Pro the stored value is ignored and the free level is returned, even when
            // the stored value is already the free level.
            return isPro ? stored : FreeQuality;
        }
    }
}
