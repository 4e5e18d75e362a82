/*
 * Holds the plugin's stored settings: a serial number string, a debug-info flag and an integer
 * compression mode.
 */
using Nop.Core.Configuration;

namespace MelveVo.Plugin.Misc.BrotliCompression
{
    public class BrotliCompressionSettings : ISettings
    {
        public string SerialNumber { get; set; }
        public bool showDebugInfo { get; set; }
        public int CompressionMode { get; set; }
    }
}
