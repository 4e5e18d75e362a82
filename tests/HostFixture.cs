using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Http;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelveVo.Plugin.Misc.BrotliCompression.Tests;

/// <summary>
/// The stand-in host, run in memory; one for all tests, since the plugin keeps its licence state in static fields
/// </summary>
[CollectionDefinition("host")]
public class HostFixture : WebApplicationFactory<Program>, ICollectionFixture<HostFixture>
{
    public const string ConfigureUrl = "Admin/BrotliCompression/Configure";

    public StoreLog StoreLog { get; } = new();

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.ConfigureTestServices(services =>
        {
            //the plugin's licence calls reach the host's licence server in memory
            services.AddHttpClient(NopHttpDefaults.DefaultHttpClient).ConfigurePrimaryHttpMessageHandler(() => Server.CreateHandler());
            services.AddSingleton<Nop.Services.Logging.ILogger>(StoreLog);
        });
    }

    public async Task<string> PostAsync(string url, params (string Key, string Value)[] form)
    {
        var response = await CreateClient().PostAsync(url, new FormUrlEncodedContent(form.Select(field => KeyValuePair.Create(field.Key, field.Value))));
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// Saves the configure page's form, as the admin does
    /// </summary>
    public Task<string> SaveAsync(string serialNumber, bool useResponseCompression = false, int compressionMode = 0, bool showDebugInfo = false) =>
        PostAsync(ConfigureUrl, ("SerialNumber", serialNumber), ("UseResponseCompression", useResponseCompression.ToString()),
            ("CompressionMode", compressionMode.ToString()), ("showDebugInfo", showDebugInfo.ToString()));

    /// <summary>
    /// Installs the plugin from the plugin list and saves the given serial number on its configure page
    /// </summary>
    public async Task<string> InstallAsync(string serialNumber = "")
    {
        await PostAsync("Admin/Plugin/Install");
        return await SaveAsync(serialNumber);
    }

    public static string Field(string html, string id) => Regex.Match(html, $"id=\"{id}\">([^<]*)<").Groups[1].Value;

    public static string TrialEndFromToday => DateTime.UtcNow.AddDays(30).ToString("yyyy-MM-dd");
}

/// <summary>
/// The store log, kept for the tests to read
/// </summary>
public class StoreLog : Nop.Services.Logging.ILogger
{
    public List<string> Warnings { get; } = new();

    public Task WarningAsync(string message)
    {
        Warnings.Add(message);
        return Task.CompletedTask;
    }
}
