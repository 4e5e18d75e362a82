/*
 * Checks the store page's encoding through the test host. Each test fetches an uncompressed
 * reference with "identity" and changes the settings through the configure page. It then fetches
 * again with a given Accept-Encoding, decompresses the raw bytes itself and compares them with the
 * reference. The theory checks BrotliEncoderStream on its own, without the host.
 */
using System.IO.Compression;
using MelveVo.Plugin.Misc.BrotliCompression.Infrastructure;
using Xunit;

namespace MelveVo.Plugin.Misc.BrotliCompression.Tests;

/// <summary>
/// The store page's compression, set on the configure page
/// </summary>
[Collection("host")]
public class CompressionTests
{
    private readonly HostFixture _host;

    public CompressionTests(HostFixture host)
    {
        _host = host;
    }

    /// <summary>
    /// Returns the Content-Encoding values joined by commas, empty when the body is sent as is,
    /// together with the body's bytes.
    /// </summary>
    private async Task<(string Encoding, byte[] Body)> GetStorePageAsync(string acceptEncoding)
    {
        var client = _host.CreateClient();
        client.DefaultRequestHeaders.Add("Accept-Encoding", acceptEncoding);
        var response = await client.GetAsync("/");

        return (string.Join(",", response.Content.Headers.ContentEncoding), await response.Content.ReadAsByteArrayAsync());
    }

    private static byte[] Decompress(Stream decoder)
    {
        using var decoded = new MemoryStream();
        decoder.CopyTo(decoded);
        return decoded.ToArray();
    }

    [Fact]
    public async Task StorePage_IsBrotliCompressed_SmallerWhenOptimal()
    {
        await _host.InstallAsync();
        var (_, page) = await GetStorePageAsync("identity");

        // In ZendatraBrotliCompressionProvider, mode 0 gives Brotli quality 1 and mode 1 gives
        // quality 4, so the second fetch of the same 300 product items should be smaller.
        await _host.SaveAsync("", useResponseCompression: true, compressionMode: 0);
        var (encoding, fastest) = await GetStorePageAsync("br");
        await _host.SaveAsync("", useResponseCompression: true, compressionMode: 1);
        var (_, optimal) = await GetStorePageAsync("br");

        Assert.Equal("br", encoding);
        Assert.Equal(page, Decompress(new BrotliStream(new MemoryStream(fastest), CompressionMode.Decompress)));
        Assert.Equal(page, Decompress(new BrotliStream(new MemoryStream(optimal), CompressionMode.Decompress)));
        Assert.True(optimal.Length < fastest.Length, $"optimal {optimal.Length} bytes, fastest {fastest.Length} bytes");
    }

    [Fact]
    public async Task StorePage_IsGzipCompressed()
    {
        await _host.InstallAsync();
        var (_, page) = await GetStorePageAsync("identity");

        await _host.SaveAsync("", useResponseCompression: true);
        var (encoding, body) = await GetStorePageAsync("gzip");

        Assert.Equal("gzip", encoding);
        Assert.Equal(page, Decompress(new GZipStream(new MemoryStream(body), CompressionMode.Decompress)));
    }

    [Fact]
    public async Task StorePage_IsNotCompressedWhenResponseCompressionIsOff()
    {
        await _host.InstallAsync();

        // A fresh install leaves UseResponseCompression off, so the host skips compression
        // whatever the client accepts.
        var (encoding, body) = await GetStorePageAsync("br, gzip");

        Assert.Equal("", encoding);
        Assert.Contains("Add to cart", System.Text.Encoding.UTF8.GetString(body));
    }

    [Theory]
    [InlineData(1000, false)]
    [InlineData(1000, true)]
    [InlineData(200_000, false)]
    [InlineData(200_000, true)]
    public async Task BrotliEncoderStream_RoundTrips(int size, bool async)
    {
        // The values i*i % 251 repeat enough to compress without forming one run; for example, i =
        // 16 gives 256 % 251 = 5.
        var data = Enumerable.Range(0, size).Select(i => (byte)(i * i % 251)).ToArray();
        var target = new MemoryStream();

        var encoder = new BrotliEncoderStream(target, 4);
        if (async)
        {
            await encoder.WriteAsync(data);
            await encoder.DisposeAsync();
        }
        else
        {
            encoder.Write(data, 0, data.Length);
            encoder.Dispose();
        }

        Assert.Equal(data, Decompress(new BrotliStream(new MemoryStream(target.ToArray()), CompressionMode.Decompress)));
    }
}
