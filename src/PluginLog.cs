/*
 * Exposes fixed names, a folder name, a salt string and a platform date as static read-only
 * properties. SystemName2 and SystemName2All are rebuilt on each read from Dash and two parts
 * imported from the static Common class.
 */
using System;
using static MelveVo.Common;

namespace MelveVo.Plugin.Misc.BrotliCompression
{
    public static class PluginLog
    {
        public static string SystemName => "Brotli Compression";
        public static string SystemName2 => $@"fox{Dash}{SystemName2All}";
        public static string SystemName2All => $@"{SystemName2S}{Dash}{SystemName2P}";
        public static string SystemName3 => "MelveVo Brotli Compression";
        public static string Folder => "MelveVo.Plugin.Misc.BrotliCompression";
        public static string Salt => "MelveVo";
        public static DateTime NopCommerceReleaseDate => new DateTime(2022, 12, 20);
    }
}
