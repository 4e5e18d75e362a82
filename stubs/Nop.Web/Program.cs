// Stand-in for the nopCommerce host program (served by no registry). It does the host's part for
// the plugin and no more: registers the stand-in services, loads the plugin's startup, settings,
// event consumers and mapper profiles, compresses responses when CommonSettings say so, and serves
// a store page, the admin's plugin list and system warnings pages, and a licence server that
// always refuses.
using System.Net;
using AutoMapper;
using MelveVo.Plugin.Misc.BrotliCompression;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Common;
using Nop.Core.Http;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.Mapper;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Models.Common;

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;
var pluginAssembly = typeof(BrotliCompressionPlugin).Assembly;
var pluginTypes = pluginAssembly.GetTypes().Where(type => type.IsClass && !type.IsAbstract).ToList();
List<T> CreateInstances<T>() => pluginTypes.Where(typeof(T).IsAssignableFrom).Select(type => (T)Activator.CreateInstance(type)).ToList();

services.AddHttpContextAccessor();
services.AddHttpClient(NopHttpDefaults.DefaultHttpClient);
services.AddSingleton<INopFileProvider, NopFileProvider>();
services.AddSingleton<ISettingService, SettingService>();
services.AddSingleton<ILocalizationService, LocalizationService>();
services.AddSingleton<IStoreService, StoreService>();
services.AddSingleton<Nop.Services.Logging.ILogger, Nop.Services.Logging.DefaultLogger>();
services.AddScoped<IWebHelper, WebHelper>();
services.AddResponseCompression();
services.AddControllersWithViews().AddApplicationPart(pluginAssembly);

var startups = CreateInstances<INopStartup>().OrderBy(startup => startup.Order).ToList();
foreach (var startup in startups)
    startup.ConfigureServices(services, builder.Configuration);

foreach (var type in pluginTypes.Append(typeof(CommonSettings)).Where(typeof(ISettings).IsAssignableFrom))
    services.AddScoped(type, provider => provider.GetRequiredService<ISettingService>().LoadSettingAsync(type).GetAwaiter().GetResult());

foreach (var type in pluginTypes)
    foreach (var consumer in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
        services.AddScoped(consumer, type);

AutoMapperConfiguration.Init(new MapperConfiguration(config =>
{
    foreach (var profile in CreateInstances<IOrderedMapperProfile>().OrderBy(profile => profile.Order))
        config.AddProfile((Profile)profile);
}));

var app = builder.Build();
EngineContext.Current.ServiceProvider = app.Services;

app.UseWhen(context => context.RequestServices.GetRequiredService<CommonSettings>().UseResponseCompression,
    branch => branch.UseResponseCompression());
foreach (var startup in startups)
    startup.Configure(app);

app.MapControllerRoute("areaRoute", "{area:exists}/{controller}/{action=Index}/{id?}");

static IResult Page(string title, string body) =>
    Results.Content($"<!DOCTYPE html><html><head><title>{title}</title></head><body><h1>{title}</h1>{body}</body></html>", "text/html");

var storePage = string.Concat(Enumerable.Range(1, 300).Select(i =>
    $"<div class=\"product-item\"><h2><a href=\"/product-{i}\">Product {i}</a></h2><p class=\"price\">{i * 7 % 100}.99</p><button>Add to cart</button></div>"));
app.MapGet("/", () => Page("Your store name", storePage));

var pluginType = pluginTypes.Single(typeof(IPlugin).IsAssignableFrom);
IPlugin Plugin(HttpContext context) => (IPlugin)ActivatorUtilities.CreateInstance(context.RequestServices, pluginType);
// The installed state lives only in this process's memory and takes effect at once. nopCommerce
// keeps installed plugins in a file and applies an install or uninstall after an application
// restart.
var installed = false;

app.MapGet("Admin/Plugin/List", (HttpContext context) => Page("Plugins", $"<p>{pluginAssembly.GetName().Name}</p>" + (installed
    ? $"<a href=\"{WebUtility.HtmlEncode(Plugin(context).GetConfigurationPageUrl())}\">Configure</a><form method=\"post\" action=\"Uninstall\"><button>Uninstall</button></form>"
    : "<form method=\"post\" action=\"Install\"><button>Install</button></form>")));
app.MapPost("Admin/Plugin/Install", async (HttpContext context) =>
{
    await Plugin(context).InstallAsync();
    installed = true;
    return Results.Redirect("List");
});
app.MapPost("Admin/Plugin/Uninstall", async (HttpContext context) =>
{
    await Plugin(context).UninstallAsync();
    installed = false;
    return Results.Redirect("List");
});

app.MapGet("Admin/Common/Warnings", async (HttpContext context) =>
{
    var warningEvent = new SystemWarningCreatedEvent();
    foreach (var consumer in context.RequestServices.GetServices<IConsumer<SystemWarningCreatedEvent>>())
        await consumer.HandleEventAsync(warningEvent);

    return Page("System warnings", string.Concat(warningEvent.SystemWarnings.Select(warning =>
        $"<p class=\"{warning.Level}\">{(warning.DontEncode ? warning.Text : WebUtility.HtmlEncode(warning.Text))}</p>")));
});

var licenceServer = new Uri(PluginDefaults.ValidationServer).AbsolutePath;
foreach (var call in new[] { "Validate", "RenewTrialPeriod" })
    app.MapPost(licenceServer + call, () => Results.Json(new { Success = false, Error = "This licence server stand-in refuses every request" }, statusCode: 403));

app.Run();
