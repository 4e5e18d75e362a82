/*
 * Shows an admin warning for the plugin only when the plugin returns a license message, and
 * renders empty content otherwise. The message goes into one SystemWarningModel, and an image tag
 * for the plugin logo goes to the view through ViewData.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Framework.Components;

namespace MelveVo.Plugin.Misc.BrotliCompression.Components.Admin;

[ViewComponent(Name = "BrotliCompressionAdminWarnings")]
public class BrotliCompressionAdminWarningsViewComponent : NopViewComponent
{
    private readonly TestDataPlugin _plugin;

    #region Ctor

    public BrotliCompressionAdminWarningsViewComponent(TestDataPlugin plugin)
    {
        _plugin = plugin;
    }

    #endregion
    
    #region Methods
    
    /// <summary>
    /// Puts url into raw img markup without escaping; the only caller here passes a fixed plugin
    /// content path.
    /// </summary>
    string CurrentLogo(string url)
    {
        return $"<img src=\"{url}\" alt=\"img\">";
    }

    /// <summary>
    /// Invoke view component
    /// </summary>
    /// <param name="widgetZone">Widget zone name</param>
    /// <param name="additionalData">Additional data</param>
    /// <returns>View component result</returns>
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {

        var messageAboutLicense = await _plugin.GetMessageAboutLicenceAsync();
        
        // A null or empty message means no warning, so no view is rendered.
        if (string.IsNullOrEmpty(messageAboutLicense))
            return Content("");
                        
        var model = new List<SystemWarningModel>
        {
            new()
            {
                Level = SystemWarningLevel.CopyrightRemovalKey,
                Text =$"{PluginLog.SystemName}</stron>:<br>{messageAboutLicense}",
                DontEncode =true 
            }
        };

        ViewData["Logo"] = CurrentLogo("Plugins/" + PluginLog.SystemName + "/Content/Logo_BrotliCompression_1.png");
        return View(model);
    }

    #endregion
}
