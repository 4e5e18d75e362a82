/*
 * Tests the plugin's licence check against the in-memory host. Each test either installs the
 * plugin through the admin pages or saves a serial number straight into settings, then builds a
 * fresh plugin from a new scope. It compares that plugin's status, trial end, errors and messages
 * with what the pages and the store log show. All tests share one host and its state through the
 * "host" collection.
 */
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Xunit;

namespace MelveVo.Plugin.Misc.BrotliCompression.Tests;

/// <summary>
/// The licence check and its warnings to the admin
/// </summary>
[Collection("host")]
public class LicenceTests
{
    private readonly HostFixture _host;

    public LicenceTests(HostFixture host)
    {
        _host = host;
    }

    /// <summary>
    /// A new scope per call gives each plugin its own scoped services, so a second plugin in the
    /// same test starts apart from the first
    /// </summary>
    private TestDataPlugin CreatePlugin() => _host.Services.CreateScope().ServiceProvider.GetRequiredService<TestDataPlugin>();

    /// <summary>
    /// Saves the serial number through the setting service instead of the configure page; the tests
    /// then call RefreshRegisterAsync to make the plugin check it
    /// </summary>
    private async Task SaveSerialNumberAsync(string serialNumber) =>
        await _host.Services.GetRequiredService<ISettingService>().SaveSettingAsync(new BrotliCompressionSettings { SerialNumber = serialNumber });

    [Fact]
    public async Task AfterInstall_WarningsAndConfigurePageShowNotRegistered()
    {
        await _host.InstallAsync();
        var client = _host.CreateClient();
        var notRegistered = await _host.Services.GetRequiredService<ILocalizationService>().GetResourceAsync(PluginDefaults.resNoRegistered);

        Assert.Contains($"Brotli Compression - {notRegistered}", await client.GetStringAsync("Admin/Common/Warnings"));
        var page = await client.GetStringAsync(HostFixture.ConfigureUrl);
        Assert.Contains($"<br>{notRegistered}</p>", page);
        // The trial ends 30 days after today in UTC, formatted yyyy-MM-dd
        Assert.Equal(HostFixture.TrialEndFromToday, HostFixture.Field(page, "trial-period-end"));
    }

    [Fact]
    public async Task LicenceCalls_GiveTheSameAnswerAsThePages()
    {
        // The release-date part of this serial number is in a format the plugin rejects, so the
        // licence ends as a bad serial number
        var page = await _host.InstallAsync("S24OR12345EN6789");
        var plugin = CreatePlugin();

        // Field reads the text inside the element with id license-status, which must match the
        // enum value's name
        Assert.Equal(HostFixture.Field(page, "license-status"), (await plugin.GetLicenseStatusAsync()).ToString());
        var message = await plugin.GetMessageAboutLicenceAsync();
        Assert.Equal(PluginDefaults.badserialnumber, message);
        Assert.Contains($"Brotli Compression - {message}", await _host.CreateClient().GetStringAsync("Admin/Common/Warnings"));
        await plugin.WriteToLogAsync();
        // WriteToLogAsync reaches the StoreLog registered as the store logger, so its newest
        // warning is the same message
        Assert.Equal(message, _host.StoreLog.Warnings.Last());
    }

    [Fact]
    public async Task MalformedDatedSerialNumber_IsBad()
    {
        await SaveSerialNumberAsync("S24OR12345EN6789");
        var plugin = CreatePlugin();

        await plugin.RefreshRegisterAsync();

        Assert.Equal(LicenseStatus.BadSerialNumber, await plugin.GetLicenseStatusAsync());
        Assert.Contains("Invalid release date format", plugin.GetErrors());
    }

    [Fact]
    public async Task SerialNumberOfAnotherStore_StaysUnregisteredOnTheTrial()
    {
        await SaveSerialNumberAsync("not-this-store");
        var plugin = CreatePlugin();

        await plugin.RefreshRegisterAsync();

        Assert.Equal(LicenseStatus.Unregistered, await plugin.GetLicenseStatusAsync());
        // A serial number the server does not accept leaves the plugin unregistered, with the
        // trial counted from today
        Assert.Equal(HostFixture.TrialEndFromToday, plugin.GetTrialPeriodEnd());
    }

    [Fact]
    public async Task TrialEnd_IsSetAtTheFirstCheckAndKeptAtTheNext()
    {
        await SaveSerialNumberAsync("");
        var first = CreatePlugin();
        await first.RefreshRegisterAsync();
        var next = CreatePlugin();
        await next.RefreshRegisterAsync();

        Assert.Equal(HostFixture.TrialEndFromToday, first.GetTrialPeriodEnd());
        // The second check keeps the trial end set by the first instead of starting a new 30-day
        // period
        Assert.Equal(first.GetTrialPeriodEnd(), next.GetTrialPeriodEnd());
    }

    [Fact]
    public async Task RenewTrial_RefusedByTheServer_ReturnsFalseWithItsError()
    {
        // The renewal call reaches the host's licence server, which refuses it, and that reply is
        // kept as the only error
        var plugin = CreatePlugin();

        Assert.False(await plugin.RenewTrialPeriodAsync());
        Assert.Equal(new[] { "Error: Forbidden: This licence server stand-in refuses every request" }, plugin.GetErrors());
    }
}
