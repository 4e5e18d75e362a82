namespace MelveVo
{
    /// <summary>
    /// Name parts shared by the plugins
    /// </summary>
    public static class Common
    {
        public static string Dash => "-";
        public static string SystemName2S => "brotli";
        public static string SystemName2P => "compression";
    }
}
