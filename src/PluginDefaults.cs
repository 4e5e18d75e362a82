/*
 * Shared constants: the licence server address, the display name, the locale keys of two messages
 * and the plain texts of the licence messages.
 */
namespace MelveVo.Plugin.Misc.BrotliCompression
{
    public static class PluginDefaults
    {
        /// <summary>
        /// Licence server; Validate and RenewTrialPeriod are posted under it
        /// </summary>
        public static string ValidationServer => "http://localhost:5180/licence/";
        public static string FriendlyName => PluginLog.SystemName;
        public static string AdvertiseMessage => "Please buy a licence for ";

        /// <summary>
        /// Both keys lie under the prefix that uninstall deletes.
        /// </summary>
        public static string resNoRegistered => "Admin.MelveVo.Plugin.Misc.BrotliCompression.NoRegistered";
        public static string resNoVersionWithKey => "Admin.MelveVo.Plugin.Misc.BrotliCompression.NoVersionWithKey";

        /// <summary>
        /// These are the texts themselves, not resource keys.
        /// </summary>
        public static string trialnotexists => "The trial period is over: please enter a serial number.";
        public static string badserialnumber => "The serial number is not valid.";
        public static string badresultonvalidation => "The licence server did not confirm the serial number.";
        public static string developstorage => "Development store: the licence is not checked.";
        public static string contactsupport => "Please contact support about your licence.";
    }
}
