/*
 * Drives the test host's admin pages over HTTP and checks their HTML and the in-memory settings
 * and locale resources behind them. Each test first installs the plugin through HostFixture. The
 * shared "host" collection runs these tests one at a time together with CompressionTests, since
 * they all change the same host's state.
 */
using MelveVo.Plugin.Misc.BrotliCompression.Logger;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Xunit;

namespace MelveVo.Plugin.Misc.BrotliCompression.Tests;

/// <summary>
/// The plugin list and the configure page, as the admin uses them
/// </summary>
[Collection("host")]
public class AdminPagesTests
{
    /// <summary>
    /// A missing resource reads as its own key, so reading this key back shows whether the resource
    /// exists.
    /// </summary>
    private const string SerialNumberResource = "Admin.MelveVo.Plugin.Misc.BrotliCompression.SerialNumber";
    private readonly HostFixture _host;

    public AdminPagesTests(HostFixture host)
    {
        _host = host;
    }

    [Fact]
    public async Task PluginList_InstallSavesResourcesAndSettings_UninstallRemovesThem()
    {
        var settingService = _host.Services.GetRequiredService<ISettingService>();
        var localizationService = _host.Services.GetRequiredService<ILocalizationService>();

        var list = await _host.PostAsync("Admin/Plugin/Install");
        // Install ends on the plugin list, which shows the Configure link only once the plugin is
        // installed.
        Assert.Contains($"href=\"http://localhost/{HostFixture.ConfigureUrl}\"", list);
        Assert.Equal("Serial number", await localizationService.GetResourceAsync(SerialNumberResource));
        Assert.NotEqual(PluginDefaults.resNoRegistered, await localizationService.GetResourceAsync(PluginDefaults.resNoRegistered));
        // Keys are stored as lower-case "typename.propertyname"; install leaves CompressionMode at
        // "0".
        Assert.Equal("0", (await settingService.GetSettingAsync("brotlicompressionsettings.compressionmode")).Value);

        list = await _host.PostAsync("Admin/Plugin/Uninstall");
        Assert.Contains("action=\"Install\"", list);
        Assert.Equal(SerialNumberResource, await localizationService.GetResourceAsync(SerialNumberResource));
        Assert.Equal(PluginDefaults.resNoRegistered, await localizationService.GetResourceAsync(PluginDefaults.resNoRegistered));
        // Uninstall deletes the plugin's settings as well as its resources.
        Assert.Null(await settingService.GetSettingAsync("brotlicompressionsettings.serialnumber"));
    }

    [Fact]
    public async Task ConfigurePage_ShowsSavedSettingsLicenceStatusStoreUrlAndTrialEnd()
    {
        await _host.InstallAsync("not-this-store");

        var page = await _host.CreateClient().GetStringAsync(HostFixture.ConfigureUrl);

        Assert.Contains("<label for=\"SerialNumber\">Serial number</label>", page);
        // The serial number given to InstallAsync appears in the form's input.
        Assert.Contains("value=\"not-this-store\"", page);
        Assert.Equal("Unregistered", HostFixture.Field(page, "license-status"));
        Assert.Equal("localhost", HostFixture.Field(page, "store-url"));
        Assert.Equal(HostFixture.TrialEndFromToday, HostFixture.Field(page, "trial-period-end"));
    }

    [Fact]
    public async Task ConfigurePage_SaveKeepsValuesAndRechecksLicence()
    {
        await _host.InstallAsync();

        // The licence check rejects this serial number, and the error it reports is listed on the
        // re-rendered page.
        var page = await _host.SaveAsync("S24OR12345EN6789", useResponseCompression: true, compressionMode: 1);
        Assert.Equal("BadSerialNumber", HostFixture.Field(page, "license-status"));
        Assert.Contains("<li>Invalid release date format</li>", page);

        // A fresh GET proves the values were saved, not only echoed back from the post.
        page = await _host.CreateClient().GetStringAsync(HostFixture.ConfigureUrl);
        Assert.Contains("value=\"S24OR12345EN6789\"", page);
        Assert.Contains("<option value=\"1\" selected=\"selected\">", page);
        // The checkbox comes from CommonSettings, which is saved apart from the plugin's settings.
        Assert.Contains("checked=\"checked\" data-val=\"true\" data-val-required=\"The Use response compression", page);

        // Clearing the serial number takes the status back to Unregistered, with the trial end
        // again counted from today.
        page = await _host.SaveAsync("");
        Assert.Equal("Unregistered", HostFixture.Field(page, "license-status"));
        Assert.Equal(HostFixture.TrialEndFromToday, HostFixture.Field(page, "trial-period-end"));
    }

    [Fact]
    public async Task ConfigurePage_RenewTrialShowsTheRefusal()
    {
        await _host.InstallAsync();

        var page = await _host.PostAsync("Admin/BrotliCompression/RenewTrial");

        Assert.Contains("<li>Error: Forbidden: This licence server stand-in refuses every request</li>", page);
        Assert.DoesNotContain("The trial period is renewed", page);
    }

    [Fact]
    public async Task ConfigurePage_DebugLogIsWrittenOnSaveDownloadedAndCleared()
    {
        await _host.InstallAsync();
        var client = _host.CreateClient();
        // Removing the log folder first makes the log hold only what this test writes.
        var logFolder = Path.GetDirectoryName(_host.Services.CreateScope().ServiceProvider.GetRequiredService<ZENDATRALogger>().GetLogFilePath());
        if (Directory.Exists(logFolder))
            Directory.Delete(logFolder, true);

        // With showDebugInfo on, the save writes the plugin's debug text to the log.
        var page = await _host.SaveAsync("not-this-store", showDebugInfo: true);
        Assert.Contains("href=\"/Admin/BrotliCompression/DownloadLog\"", page);
        Assert.Contains("NormalizeUrl:localhost SerialKey:not-this-store", await client.GetStringAsync("Admin/BrotliCompression/DownloadLog"));

        await _host.PostAsync("Admin/BrotliCompression/ClearLog");
        Assert.Empty(await client.GetStringAsync("Admin/BrotliCompression/DownloadLog"));
    }
}
