/*
 * Empties a writable MemoryStream by truncating its length to zero and leaves read-only streams
 * unchanged.
 */
using System.IO;

namespace MelveVo.Plugin.Misc.BrotliCompression.Extensions
{
    public static class MemoryStreamExtensions
    {
        public static void Clear(this MemoryStream source)
        {
            if (source.CanWrite)
            {
                source.SetLength(0);
            }
        }
    }
}
