namespace MelveVo.Plugin.Misc.BrotliCompression
{
    public static class BrotliCompressionDefaults
    {
        /// <summary>
        /// Path of the configure page, relative to the store location
        /// </summary>
        public static string ConfigurationRouteName => "Admin/BrotliCompression/Configure";
    }
}
