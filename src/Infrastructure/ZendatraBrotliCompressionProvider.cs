using Microsoft.AspNetCore.ResponseCompression;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.BrotliCompression.Infrastructure;

/// <summary>
/// Represents the Brotli compression provider
/// </summary>
public class ZendatraBrotliCompressionProvider : ICompressionProvider
{
    /// <summary>
    /// Gets the algorithm name
    /// </summary>
    public string EncodingName => "br";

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
        var quality = bcSettings.CompressionMode switch
        {
            1 => 4,
            _ => 1
        };

        return new BrotliEncoderStream(inputStream, quality);
    }
}
