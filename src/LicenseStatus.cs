/*
 * Enumerates license states, numbered implicitly from zero.
 */
namespace MelveVo.Plugin.Misc.PhoneAndManualOrders
{
    public enum LicenseStatus
    {
        Unregistered,
        Registered,
        /// <summary>
        /// Starts at 3, skipping 2, so BadProof becomes 4 and TrialExpired 8.
        /// </summary>
        Expired = 3,
        BadProof,
        BadSerialNumber,
        Development,
        ContactToSupport,
        TrialExpired
    }
}
