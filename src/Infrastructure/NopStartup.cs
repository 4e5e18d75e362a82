using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using MelveVo.Plugin.Misc.BrotliCompression;
using MelveVo.Plugin.Misc.BrotliCompression.Logger;

namespace MelveVo.Plugin.Misc.BrotliCompression.Infrastructure;
public class NopStartup : INopStartup
{
    /// <summary>
    /// Add and configure any of the middleware
    /// </summary>
    /// <param name="services">Collection of service descriptors</param>
    /// <param name="configuration">Configuration of the application</param>
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        //register custom services
        services.AddScoped<TestDataPlugin>();
        services.AddScoped<ZENDATRALogger>((_) => new ZENDATRALogger(true));
        services.AddResponseCompression(options =>
        {
            options.Providers.Add<ZendatraBrotliCompressionProvider>();
            options.Providers.Add<ZendatraGzipCompressionProvider>();
        });
    }

    /// <summary>
    /// Configure the using of added middleware
    /// </summary>
    /// <param name="application">Builder for configuring an application's request pipeline</param>
    public void Configure(IApplicationBuilder application)
    {
    }

    /// <summary>
    /// Gets order of this startup configuration implementation
    /// </summary>
    public int Order => 1;
}
