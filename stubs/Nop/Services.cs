// Stand-in for nopCommerce's Nop.Services (the host is served by no registry): only the types and
// members that the plugin calls. Settings and locale resources live in memory, stores come from
// the host's configuration, and the log is the host's log.
using System.Collections.Concurrent;
using System.ComponentModel;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Nop.Core.Configuration;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Stores;

namespace Nop.Services.Plugins
{
    public interface IPlugin
    {
        string GetConfigurationPageUrl();
        Task InstallAsync();
        Task UninstallAsync();
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual string GetConfigurationPageUrl() => null;

        public virtual Task InstallAsync() => Task.CompletedTask;

        public virtual Task UninstallAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Common
{
    public interface IMiscPlugin : Nop.Services.Plugins.IPlugin
    {
    }
}

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        Task HandleEventAsync(T eventMessage);
    }
}

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default);
        Task<Setting> GetSettingAsync(string key);
        Task InsertSettingAsync(Setting setting, bool clearCache = true);
        Task UpdateSettingAsync(Setting setting, bool clearCache = true);
        Task<ISettings> LoadSettingAsync(Type type);
        Task<T> LoadSettingAsync<T>() where T : ISettings, new();
        Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings;
        Task DeleteSettingAsync<T>() where T : ISettings, new();
    }

    /// <summary>
    /// Settings in memory, keyed case-insensitively; a settings class's properties are kept
    /// under "typename.propertyname" in lower case
    /// </summary>
    public class SettingService : ISettingService
    {
        private readonly ConcurrentDictionary<string, Setting> _settings = new(StringComparer.OrdinalIgnoreCase);

        private static string GetKey(Type type, string propertyName) => $"{type.Name}.{propertyName}".ToLowerInvariant();

        private static IEnumerable<System.Reflection.PropertyInfo> GetProperties(Type type) =>
            type.GetProperties().Where(p => p.CanRead && p.CanWrite);

        public Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default)
        {
            if (!_settings.TryGetValue(key.Trim(), out var setting))
                return Task.FromResult(defaultValue);

            return Task.FromResult((T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(setting.Value));
        }

        public Task<Setting> GetSettingAsync(string key) => Task.FromResult(_settings.GetValueOrDefault(key.Trim()));

        public Task InsertSettingAsync(Setting setting, bool clearCache = true)
        {
            // The setting is stored by name alone, so a save for one store replaces the value for
            // every other store, though StoreId is kept on the object; nopCommerce keeps one value
            // per name and store.
            _settings[setting.Name.Trim()] = setting;
            return Task.CompletedTask;
        }

        public Task UpdateSettingAsync(Setting setting, bool clearCache = true) => InsertSettingAsync(setting, clearCache);

        /// <summary>
        /// Takes no store id, whereas nopCommerce's LoadSettingAsync also accepts one and falls
        /// back from the store's value to the shared one.
        /// </summary>
        public Task<ISettings> LoadSettingAsync(Type type)
        {
            var settings = (ISettings)Activator.CreateInstance(type);
            foreach (var property in GetProperties(type))
            {
                if (_settings.TryGetValue(GetKey(type, property.Name), out var setting))
                    property.SetValue(settings, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(setting.Value));
            }

            return Task.FromResult(settings);
        }

        public async Task<T> LoadSettingAsync<T>() where T : ISettings, new() => (T)await LoadSettingAsync(typeof(T));

        public async Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings
        {
            foreach (var property in GetProperties(typeof(T)))
            {
                var key = GetKey(typeof(T), property.Name);
                var value = TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(property.GetValue(settings)) ?? string.Empty;
                await InsertSettingAsync(new Setting { Name = key, Value = value, StoreId = storeId });
            }
        }

        public Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            foreach (var property in GetProperties(typeof(T)))
                _settings.TryRemove(GetKey(typeof(T), property.Name), out _);

            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources);
        Task DeleteLocaleResourcesAsync(string resourceNamePrefix);
    }

    /// <summary>
    /// Locale resources of the one language, in memory; a missing resource reads as its key
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        private readonly ConcurrentDictionary<string, string> _resources = new(StringComparer.OrdinalIgnoreCase);

        public Task<string> GetResourceAsync(string resourceKey) =>
            Task.FromResult(_resources.TryGetValue(resourceKey.Trim(), out var value) ? value : resourceKey);

        public Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources)
        {
            foreach (var resource in resources)
                _resources[resource.Key] = resource.Value;

            return Task.CompletedTask;
        }

        public Task DeleteLocaleResourcesAsync(string resourceNamePrefix)
        {
            foreach (var key in _resources.Keys.Where(key => key.StartsWith(resourceNamePrefix, StringComparison.OrdinalIgnoreCase)))
                _resources.TryRemove(key, out _);

            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        Task<IList<Store>> GetAllStoresAsync();
    }

    /// <summary>
    /// The stores listed under "Stores" in the host's configuration
    /// </summary>
    public class StoreService : IStoreService
    {
        private readonly IList<Store> _stores;

        public StoreService(IConfiguration configuration)
        {
            _stores = configuration.GetSection("Stores").Get<List<Store>>() ?? new List<Store>();
        }

        public Task<IList<Store>> GetAllStoresAsync() => Task.FromResult(_stores);
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        Task WarningAsync(string message);
    }

    /// <summary>
    /// The store log, written to the host's log
    /// </summary>
    public class DefaultLogger : ILogger
    {
        private readonly ILogger<DefaultLogger> _logger;

        public DefaultLogger(ILogger<DefaultLogger> logger)
        {
            _logger = logger;
        }

        public Task WarningAsync(string message)
        {
            _logger.LogWarning("{Message}", message);
            return Task.CompletedTask;
        }
    }
}
