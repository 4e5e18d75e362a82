/*
 * Holds the plugin's admin settings form. Each labelled property takes its display text from a
 * locale resource key, and the license fields travel alongside the editable values.
 */
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.BrotliCompression.Models
{
    /// <summary>
    /// Represents a configuration model
    /// </summary>
    public record ConfigureModel : BaseNopModel, ISettingsModel
    {
        #region Properties


        /// <summary>
        /// Store scope currently being edited, supplied for the ISettingsModel contract.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }


        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BrotliCompression.UseResponseCompression")]
        public bool UseResponseCompression { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BrotliCompression.SerialNumber")]
        public string? SerialNumber { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BrotliCompression.showDebugInfo")]
        public bool showDebugInfo { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BrotliCompression.CompressionMode")]
        public int CompressionMode { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BrotliCompression.StoreUrl")]
        public string? StoreUrl { get; set; }
        /// <summary>
        /// LicenseStatus and TrialPeriodEnd have no display-name attribute, and the
        /// settings-to-model map ignores LicenseStatus, so it is set separately.
        /// </summary>
        public LicenseStatus LicenseStatus { get; set; }
        public string TrialPeriodEnd { get; set; }

        #endregion

    }
}
