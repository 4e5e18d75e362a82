// Stand-in for nopCommerce's Nop.Core (the host is served by no registry): only the types and
// members that the plugin calls, each doing its work in the plainest form.
using System.Text;
using AutoMapper;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Nop.Core
{
    public interface IWebHelper
    {
        string GetStoreHost(bool useSsl);
        string GetStoreLocation(bool? useSsl = null);
    }

    /// <summary>
    /// Store addresses taken from the current request; empty when there is none
    /// </summary>
    public class WebHelper : IWebHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public WebHelper(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public string GetStoreHost(bool useSsl)
        {
            var request = _httpContextAccessor.HttpContext?.Request;
            if (request == null)
                return string.Empty;

            return $"{(useSsl ? "https" : "http")}://{request.Host}/";
        }

        public string GetStoreLocation(bool? useSsl = null)
        {
            var request = _httpContextAccessor.HttpContext?.Request;
            if (request == null)
                return string.Empty;

            return $"{GetStoreHost(useSsl ?? request.IsHttps).TrimEnd('/')}{request.PathBase}/";
        }
    }
}

namespace Nop.Core.Configuration
{
    /// <summary>
    /// A settings class, kept by the setting service under "typename.propertyname"
    /// </summary>
    public interface ISettings
    {
    }
}

namespace Nop.Core.Domain.Common
{
    public class CommonSettings : Nop.Core.Configuration.ISettings
    {
        public bool UseResponseCompression { get; set; }
    }
}

namespace Nop.Core.Domain.Configuration
{
    public class Setting
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
    }
}

namespace Nop.Core.Http
{
    public static class NopHttpDefaults
    {
        /// <summary>
        /// Name of the HttpClient that the host registers for plugins
        /// </summary>
        public const string DefaultHttpClient = "default";
    }
}

namespace Nop.Core.Infrastructure
{
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
        int Order { get; }
    }

    public static class EngineContext
    {
        public static NopEngine Current { get; } = new();
    }

    /// <summary>
    /// Resolves services from the current request's scope, else from the host's root provider
    /// </summary>
    public class NopEngine
    {
        public IServiceProvider ServiceProvider { get; set; }

        public T Resolve<T>() where T : class
        {
            var provider = ServiceProvider.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices ?? ServiceProvider;
            return provider.GetRequiredService<T>();
        }
    }

    public interface INopFileProvider
    {
        string MapPath(string path);
        bool FileExists(string filePath);
        void DeleteFile(string filePath);
        Task<string> ReadAllTextAsync(string path, Encoding encoding);
        Task WriteAllTextAsync(string path, string contents, Encoding encoding);
    }

    /// <summary>
    /// Files under the host's content root: "~/..." and plain relative paths map there
    /// </summary>
    public class NopFileProvider : INopFileProvider
    {
        private readonly string _root;

        public NopFileProvider(IHostEnvironment environment)
        {
            _root = environment.ContentRootPath;
        }

        public string MapPath(string path) => Path.Combine(_root, path.TrimStart('~', '/').Replace('/', Path.DirectorySeparatorChar));

        public bool FileExists(string filePath) => File.Exists(filePath);

        public void DeleteFile(string filePath) => File.Delete(filePath);

        public Task<string> ReadAllTextAsync(string path, Encoding encoding) => File.ReadAllTextAsync(path, encoding);

        public Task WriteAllTextAsync(string path, string contents, Encoding encoding) => File.WriteAllTextAsync(path, contents, encoding);
    }
}

namespace Nop.Core.Infrastructure.Mapper
{
    public interface IOrderedMapperProfile
    {
        int Order { get; }
    }

    /// <summary>
    /// The mapper that the host builds from the plugins' profiles
    /// </summary>
    public static class AutoMapperConfiguration
    {
        public static IMapper Mapper { get; private set; }

        public static void Init(MapperConfiguration config)
        {
            Mapper = config.CreateMapper();
        }
    }
}
