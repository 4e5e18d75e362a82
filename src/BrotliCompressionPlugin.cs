/*
 * Registers a misc plugin for the nopCommerce platform. Install runs the locale-resource
 * installer, saves default settings and then runs the base install. Uninstall passes the plugin's
 * friendly name to the imported UnInstallAsync, deletes the settings and then runs the base
 * uninstall. The configuration page URL is built from the store location and a route constant.
 */
using System.Threading.Tasks;
using Nop.Core;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Plugins;

using static MelveVo.Plugin.Misc.BrotliCompression.Logger.InstallLocaleResources;

namespace MelveVo.Plugin.Misc.BrotliCompression
{
    /// <summary>
    /// Represents the Custom misc plugin for Brotli Compression config.
    /// </summary>
    public class BrotliCompressionPlugin : BasePlugin, IMiscPlugin
    {
        private readonly ISettingService _settingService;
        private readonly IWebHelper _webHelper;

        /// <summary>
        /// Brotli Compression Plugin
        /// </summary>
        public BrotliCompressionPlugin(ISettingService settingService,
            IWebHelper webHelper)
        {
            _settingService = settingService;
            _webHelper = webHelper;
        }

        public override string GetConfigurationPageUrl()
        {
            // Joins the two values with no separator, so any slash between them has to come from
            // the store location.
            return $"{_webHelper.GetStoreLocation()}{BrotliCompressionDefaults.ConfigurationRouteName}";
        }

        /// <summary>
        /// SAVE DEFAULT VALUES TO SETTINGS INSTALL
        /// </summary>
        public override async Task InstallAsync()
        {
            await Logger.InstallLocaleResources.InstallAsync();

            // Store id 0 saves these defaults as the value shared by all stores.
            await _settingService.SaveSettingAsync(new BrotliCompressionSettings()
            {
                SerialNumber = "",
                showDebugInfo = false,
                CompressionMode = 0
            }, 0);

            await base.InstallAsync();
        }

        /// <summary>
        /// DELETE SETTINGS ON UNINSTALL
        /// </summary>
        public override async Task UninstallAsync()
        {
            await UnInstallAsync(PluginDefaults.FriendlyName);

            // Removes the stored properties of this settings class, so a later reinstall starts
            // again from the defaults above.
            await _settingService.DeleteSettingAsync<BrotliCompressionSettings>();

            await base.UninstallAsync();
        }
    }
}
