/*
 * Serves the plugin's admin configure page. The GET action builds a ConfigureModel from
 * BrotliCompressionSettings through the AutoMapper mapper, adds the common response compression
 * flag and the licence details from TestDataPlugin, and renders the view. The POST actions save
 * settings, renew the trial or clear the log, copy the plugin's errors into ModelState, and then
 * call the GET action. The page therefore always shows freshly loaded values together with those
 * errors. DownloadLog returns the ZENDATRALogger file.
 */
using MelveVo.Plugin.Misc.BrotliCompression.Logger;
using MelveVo.Plugin.Misc.BrotliCompression.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Common;
using Nop.Core.Infrastructure.Mapper;
using Nop.Services.Configuration;
using Nop.Web.Framework.Controllers;

namespace MelveVo.Plugin.Misc.BrotliCompression.Controllers;

[Area("Admin")]
public class BrotliCompressionController : BasePluginController
{
    private readonly ISettingService _settingService;
    private readonly TestDataPlugin _plugin;
    private readonly ZENDATRALogger _logger;

    #region Ctor

    public BrotliCompressionController(ISettingService settingService, TestDataPlugin plugin, ZENDATRALogger logger)
    {
        _settingService = settingService;
        _plugin = plugin;
        _logger = logger;
    }

    #endregion

    #region Methods

    public async Task<IActionResult> Configure()
    {
        var settings = await _settingService.LoadSettingAsync<BrotliCompressionSettings>();
        var model = AutoMapperConfiguration.Mapper.Map<ConfigureModel>(settings);
        // UseResponseCompression lives in CommonSettings, not in the plugin's settings, so it is
        // set after the mapping.
        model.UseResponseCompression = (await _settingService.LoadSettingAsync<CommonSettings>()).UseResponseCompression;
        model.StoreUrl = await _plugin.GetStoreUrlAsync();
        model.LicenseStatus = await _plugin.GetLicenseStatusAsync();
        model.TrialPeriodEnd = _plugin.GetTrialPeriodEnd();

        return View("~/Views/Configure.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Configure(ConfigureModel model)
    {
        var settings = AutoMapperConfiguration.Mapper.Map<BrotliCompressionSettings>(model);
        await _settingService.SaveSettingAsync(settings);

        // Loading before saving keeps the other CommonSettings values, so only this flag changes.
        var commonSettings = await _settingService.LoadSettingAsync<CommonSettings>();
        commonSettings.UseResponseCompression = model.UseResponseCompression;
        await _settingService.SaveSettingAsync(commonSettings);

        //the admin's licence check
        await _plugin.RefreshRegisterAsync();
        // Runs after the licence check, so ModelState gets the errors that GetErrors returns by
        // then.
        AddErrors();
        if (settings.showDebugInfo)
            await _logger.LogMessageAsync(_plugin.GetDebug());

        return await Configure();
    }

    [HttpPost]
    public async Task<IActionResult> RenewTrial()
    {
        ViewBag.TrialRenewed = await _plugin.RenewTrialPeriodAsync();
        AddErrors();

        return await Configure();
    }

    public async Task<IActionResult> DownloadLog()
    {
        // A null from ReadAllBytesAsync gives an empty file instead of a failure.
        return File(await _logger.ReadAllBytesAsync() ?? Array.Empty<byte>(), "text/plain", Path.GetFileName(_logger.GetLogFilePath()));
    }

    [HttpPost]
    public async Task<IActionResult> ClearLog()
    {
        _logger.ClearLogFile();

        return await Configure();
    }

    private void AddErrors()
    {
        // An empty key makes these model-level errors rather than errors against a field.
        foreach (var error in _plugin.GetErrors())
            ModelState.AddModelError(string.Empty, error);
    }

    #endregion
}
