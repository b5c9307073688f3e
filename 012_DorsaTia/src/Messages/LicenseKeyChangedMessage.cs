/*
 * Carries a single flag, set at construction, telling whether the free edition applies.
 */
namespace DorsaTia.Messages
{
    public class LicenseKeyChangedMessage
    {
        public bool IsFreeEdition { get; set; }
        public LicenseKeyChangedMessage(bool isFreeEdition) 
        {
            IsFreeEdition = isFreeEdition;
        }
    }
}
