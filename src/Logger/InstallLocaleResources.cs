/*
 * Adds the plugin's admin labels and two message texts through the localization service. On
 * uninstall it deletes every resource under the plugin's key prefix. Both methods resolve the
 * service through EngineContext when called.
 */
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.BrotliCompression.Logger
{
    /// <summary>
    /// Adds and deletes the plugin's locale resources
    /// </summary>
    public static class InstallLocaleResources
    {
        /// <summary>
        /// Example: "Brotli Compression" gives "Admin.MelveVo.Plugin.Misc.BrotliCompression.". That
        /// prefix also covers the two PluginDefaults keys, so uninstall removes them too.
        /// </summary>
        private static string ResourcePrefix(string name) => $"Admin.MelveVo.Plugin.Misc.{name.Replace(" ", "")}.";

        public static async Task InstallAsync()
        {
            // AddOrUpdate, so installing again overwrites the texts.
            await EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
            {
                ["Admin.MelveVo.Plugin.Misc.BrotliCompression.UseResponseCompression"] = "Use response compression",
                ["Admin.MelveVo.Plugin.Misc.BrotliCompression.SerialNumber"] = "Serial number",
                ["Admin.MelveVo.Plugin.Misc.BrotliCompression.showDebugInfo"] = "Show debug info",
                ["Admin.MelveVo.Plugin.Misc.BrotliCompression.CompressionMode"] = "Compression mode",
                ["Admin.MelveVo.Plugin.Misc.BrotliCompression.StoreUrl"] = "Store URL",
                [PluginDefaults.resNoRegistered] = "The plugin is not registered: it runs on a 30-day trial.",
                [PluginDefaults.resNoVersionWithKey] = "The serial number is not valid for this version of the plugin."
            });
        }

        public static async Task UnInstallAsync(string name)
        {
            await EngineContext.Current.Resolve<ILocalizationService>().DeleteLocaleResourcesAsync(ResourcePrefix(name));
        }
    }
}
