/*
 * Holds the values of the plugin's settings form: store scope, compression toggle, serial number,
 * debug flag, registration flag and store URL, with most labels looked up from locale resource
 * keys.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.BrotliCompression.Models
{
    public class BrotliCompressionSettingsModel : BaseNopModel, ISettingsModel
    {
        public int ActiveStoreScopeConfiguration { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BrotliCompression.UseResponseCompression")]
        public bool UseResponseCompression { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BrotliCompression.SerialNumber")]
        public string SerialNumber { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BrotliCompression.showDebugInfo")]
        public bool showDebugInfo { get; set; }

        /// <summary>
        /// Like ActiveStoreScopeConfiguration, this has no display label attribute, so no resource
        /// key supplies its label.
        /// </summary>
        public bool IsRegisted { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BrotliCompression.StoreUrl")]
        public string StoreUrl { get; set; }

    }
}
