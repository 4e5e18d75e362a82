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
        private readonly TestDataPlugin _Bps;

        public SystemWarningCreatedEventConsumer(TestDataPlugin Bps)
        {
            this._Bps = Bps;
        }

        /// <summary>
        /// Handle system warning created event
        /// </summary>
        /// <param name="eventMessage">Event</param>
        public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
        {
            var message = await _Bps.GetMessageAboutLicenceAsync();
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
