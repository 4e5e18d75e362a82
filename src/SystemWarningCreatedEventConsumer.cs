using System.Threading.Tasks;
using Nop.Services.Events;
using Nop.Web.Areas.Admin.Models.Common;

namespace MelveVo.Plugin.Misc.BrotliCompression
{
       /// <summary>
    /// Represents a process event consumer for the system warning notifications
    /// </summary>
    public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
    {
        private readonly TestDataPlugin _plugin;

        public SystemWarningCreatedEventConsumer(TestDataPlugin plugin)
        {
            _plugin = plugin;
        }

        /// <summary>
        /// Handle system warning created event
        /// </summary>
        /// <param name="eventMessage">Event</param>
        public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
        {
            var message = await _plugin.GetMessageAboutLicenceAsync();
            if (string.IsNullOrEmpty(message))
                return;

            //add system protection warnings
            eventMessage.SystemWarnings.Add(new SystemWarningModel
            {
                Level = SystemWarningLevel.CopyrightRemovalKey,
                Text = $"{PluginLog.SystemName} - {message}",
                DontEncode = true
            });
        }
    }
}
