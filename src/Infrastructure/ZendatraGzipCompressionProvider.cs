using System.IO.Compression;
using MelveVo.Plugin.Misc.BrotliCompression;
using Microsoft.AspNetCore.ResponseCompression;
using Nop.Core;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.BrotliCompression.Infrastructure;

/// <summary>
/// Represents the gzip compression provider
/// </summary>
public class ZendatraGzipCompressionProvider : ICompressionProvider
{
    /// <summary>
    /// Gets the algorithm name
    /// </summary>
    public string EncodingName => "gzip";

    /// <summary>
    /// Gets a value indicating whether supports flush
    /// </summary>
    public bool SupportsFlush => true;

    /// <summary>
    /// Creates a stream
    /// </summary>
    /// <param name="inputStream">The original stream</param>
    /// <returns>The compressed stream</returns>
    public Stream CreateStream(Stream inputStream)
    {
        var bcSettings = EngineContext.Current.Resolve<BrotliCompressionSettings>();
        var level = bcSettings.CompressionMode switch
        {
            1 => CompressionLevel.Optimal,
            _ => CompressionLevel.Fastest
        };

        return new GZipStream(inputStream, level, true);

    }
}
