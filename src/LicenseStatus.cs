namespace MelveVo.Plugin.Misc.BrotliCompression
{
    /// <summary>
    /// Result of the licence check; the default value is never Registered
    /// </summary>
    public enum LicenseStatus
    {
        Unregistered,
        Registered,
        Expired,
        TrialExpired,
        BadSerialNumber,
        BadProof,
        Development,
        ContactToSupport
    }
}
