/*
 * Compresses everything written to it with Brotli and passes the encoded bytes on to a target
 * stream, acting as a write-only, non-seekable stream. Incoming bytes collect in a pooled 64 KiB
 * write buffer. When that buffer is empty, they instead go straight to the encoder in whole 64 KiB
 * chunks. WriteCore and WriteCoreAsync feed bytes to the encoder and copy each piece of output
 * through a second pooled buffer to the target. Flush empties the write buffer and then drains the
 * encoder's pending output. Disposal writes the final block and returns both buffers to the pool,
 * leaving _encodedBuffer null.
 */
using System.Buffers;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace MelveVo.Plugin.Misc.BrotliCompression.Infrastructure
{
    public sealed class BrotliEncoderStream : Stream
    {
        /// <summary>
        /// Receives the compressed output; this class flushes it but does not dispose it.
        /// </summary>
        private readonly Stream _targetStream;
        /// <summary>
        /// Holds the compression state across all writes and flushes; ReleaseBuffers disposes it.
        /// </summary>
        private BrotliEncoder _encoder;
        /// <summary>
        /// Destination for each encoder call before the bytes are copied to the target; Dispose and
        /// DisposeAsync use null here to mean the stream is already finished.
        /// </summary>
        private byte[] _encodedBuffer;
        private byte[] _writeBuffer;
        /// <summary>
        /// Number of bytes held in _writeBuffer, from 0 up to BufferSize; reaching BufferSize
        /// triggers a flush through the encoder.
        /// </summary>
        private int _writeOffset;
        /// <summary>
        /// Size of both pooled buffers and of each direct-write chunk; Rent may return a larger
        /// array, but only this many bytes of _writeBuffer are filled.
        /// </summary>
        private const int BufferSize = 65536;

        /// <summary>
        /// quality and window go straight to BrotliEncoder, which throws
        /// ArgumentOutOfRangeException for values outside its supported ranges.
        /// </summary>
        public BrotliEncoderStream(Stream innerStream, int quality, int window = 22)
        {
            _targetStream = innerStream;
            _encoder = new BrotliEncoder(quality, window);
            _encodedBuffer = ArrayPool<byte>.Shared.Rent(BufferSize);
            _writeBuffer = ArrayPool<byte>.Shared.Rent(BufferSize);
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override void Write(byte[] buffer, int offset, int count) => Write(buffer.AsSpan(offset, count));

        /// <summary>
        /// Example with an empty buffer: writing 150000 bytes sends two 65536-byte chunks directly
        /// and buffers the remaining 18928. A following 50000-byte write then copies 46608 bytes,
        /// flushes the full buffer and buffers the last 3392.
        /// </summary>
        public override void Write(ReadOnlySpan<byte> source)
        {
            while (!source.IsEmpty)
            {
                // The _writeOffset == 0 condition keeps output in write order, because direct
                // chunks may only pass when no earlier bytes are still waiting in the buffer.
                if (_writeOffset == 0 && source.Length >= BufferSize)
                {
                    WriteCore(source.Slice(0, BufferSize));
                    source = source.Slice(BufferSize);
                    continue;
                }

                // Write at most BufferSize bytes to _writeBuffer
                int remainingBytesToWrite = Math.Min(BufferSize - _writeOffset, source.Length);
                ReadOnlySpan<byte> remainingSourceToWrite = source.Slice(0, remainingBytesToWrite);
                remainingSourceToWrite.CopyTo(_writeBuffer.AsSpan(_writeOffset));
                _writeOffset += remainingBytesToWrite;
                source = source.Slice(remainingBytesToWrite);

                // Flush the buffer when it is full.
                if (_writeOffset == BufferSize)
                {
                    FlushWriteBuffer();
                }
            }
        }

        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            => WriteAsync(new ReadOnlyMemory<byte>(buffer, offset, count), cancellationToken).AsTask();

        /// <summary>
        /// Follows the same path as the synchronous Write, but awaits the encoder feed and the
        /// target writes and passes the token to them.
        /// </summary>
        public override async ValueTask WriteAsync(ReadOnlyMemory<byte> source, CancellationToken cancellationToken = default)
        {
            while (!source.IsEmpty)
            {
                if (_writeOffset == 0 && source.Length >= BufferSize)
                {
                    await WriteCoreAsync(source.Slice(0, BufferSize), cancellationToken);
                    source = source.Slice(BufferSize);
                    continue;
                }

                // Write at most BufferSize bytes to _writeBuffer
                int remainingBytesToWrite = Math.Min(BufferSize - _writeOffset, source.Length);
                ReadOnlyMemory<byte> remainingSourceToWrite = source.Slice(0, remainingBytesToWrite);
                remainingSourceToWrite.Span.CopyTo(_writeBuffer.AsSpan(_writeOffset));
                _writeOffset += remainingBytesToWrite;
                source = source.Slice(remainingBytesToWrite);

                // Flush the buffer when it is full.
                if (_writeOffset == BufferSize)
                {
                    await FlushWriteBufferAsync(cancellationToken);
                }
            }
        }

        /// <summary>
        /// Pushes buffered input into the encoder first, so the encoder flush covers every byte
        /// written so far.
        /// </summary>
        public override void Flush()
        {
            FlushWriteBuffer();

            OperationStatus status;
            do
            {
                // The encoder reports DestinationTooSmall while more pending output remains than
                // _encodedBuffer can take, so the loop repeats until it returns another status.
                status = _encoder.Flush(_encodedBuffer, out int bytesWritten);
                if (bytesWritten > 0)
                {
                    _targetStream.Write(_encodedBuffer, 0, bytesWritten);
                }
            } while (status == OperationStatus.DestinationTooSmall);
            // Also flushes the target, so the compressed bytes move beyond this stream as well.
            _targetStream.Flush();
        }

        public override async Task FlushAsync(CancellationToken cancellationToken)
        {
            await FlushWriteBufferAsync(cancellationToken);

            OperationStatus status;
            do
            {
                status = _encoder.Flush(_encodedBuffer, out int bytesWritten);
                if (bytesWritten > 0)
                {
                    await _targetStream.WriteAsync(_encodedBuffer.AsMemory(0, bytesWritten), cancellationToken);
                }
            } while (status == OperationStatus.DestinationTooSmall);

            await _targetStream.FlushAsync(cancellationToken);
        }


        protected override void Dispose(bool disposing)
        {
            try
            {
                // If _encodedBuffer is already null, a repeated Dispose skips straight to the base
                // call; when disposing is false, nothing is written and no buffer is returned.
                if (disposing && _encodedBuffer != null)
                {
                    FlushWriteBuffer();
                    OperationStatus status;
                    do
                    {
                        // Compressing an empty input with isFinalBlock true writes the end of the
                        // Brotli stream; like Flush, this repeats while the destination is too
                        // small.
                        status = _encoder.Compress(ReadOnlySpan<byte>.Empty, _encodedBuffer, out _, out int bytesWritten, isFinalBlock: true);
                        if (bytesWritten > 0)
                        {
                            _targetStream.Write(_encodedBuffer, 0, bytesWritten);
                        }
                    } while (status == OperationStatus.DestinationTooSmall);
                    ReleaseBuffers();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Repeats the final-block sequence of Dispose; the final writes to the target pass no
        /// cancellation token.
        /// </summary>
        public override async ValueTask DisposeAsync()
        {
            if (_encodedBuffer != null)
            {
                await FlushWriteBufferAsync(CancellationToken.None);

                OperationStatus status;
                do
                {
                    status = _encoder.Compress(ReadOnlySpan<byte>.Empty, _encodedBuffer, out _, out int bytesWritten, isFinalBlock: true);
                    if (bytesWritten > 0)
                    {
                        await _targetStream.WriteAsync(_encodedBuffer.AsMemory(0, bytesWritten));
                    }
                } while (status == OperationStatus.DestinationTooSmall);
                ReleaseBuffers();
            }

            // Stream.DisposeAsync calls Dispose, which finds _encodedBuffer null and runs only the
            // base cleanup, so the final block is written once.
            await base.DisposeAsync();
        }

        /// <summary>
        /// Repeats until the encoder has consumed all of source, writing out whatever each call
        /// produced; progress is measured by bytesConsumed, not by the returned status.
        /// </summary>
        private void WriteCore(ReadOnlySpan<byte> source)
        {
            while (!source.IsEmpty)
            {
                _encoder.Compress(source, _encodedBuffer, out int bytesConsumed, out int bytesWritten, isFinalBlock: false);

                if (bytesWritten > 0)
                {
                    _targetStream.Write(_encodedBuffer, 0, bytesWritten);
                }

                source = source.Slice(bytesConsumed);
            }
        }

        private async ValueTask WriteCoreAsync(ReadOnlyMemory<byte> chunk, CancellationToken cancellationToken)
        {
            while (!chunk.IsEmpty)
            {
                _encoder.Compress(chunk.Span, _encodedBuffer, out int bytesConsumed, out int bytesWritten, isFinalBlock: false);

                if (bytesWritten > 0)
                {
                    await _targetStream.WriteAsync(_encodedBuffer.AsMemory(0, bytesWritten), cancellationToken);
                }
                chunk = chunk.Slice(bytesConsumed);
            }
        }

        /// <summary>
        /// Only the first _writeOffset bytes are valid; resetting the offset to zero lets later
        /// writes reuse the buffer from its start.
        /// </summary>
        private void FlushWriteBuffer()
        {
            if (_writeOffset > 0)
            {
                WriteCore(_writeBuffer.AsSpan(0, _writeOffset));
                _writeOffset = 0;
            }
        }

        private async ValueTask FlushWriteBufferAsync(CancellationToken cancellationToken)
        {
            if (_writeOffset > 0)
            {
                await WriteCoreAsync(new ReadOnlyMemory<byte>(_writeBuffer, 0, _writeOffset), cancellationToken);
                _writeOffset = 0;
            }
        }

        /// <summary>
        /// Nulls both arrays after returning them, which keeps them from being returned to the pool
        /// twice and marks the stream as finished for the disposal checks.
        /// </summary>
        private void ReleaseBuffers()
        {
            _encoder.Dispose();
            ArrayPool<byte>.Shared.Return(_encodedBuffer);
            ArrayPool<byte>.Shared.Return(_writeBuffer);
            _encodedBuffer = null;
            _writeBuffer = null;
        }

        /// <summary>
        /// Read, Seek and SetLength all throw NotSupportedException, in line with CanRead and
        /// CanSeek returning false.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count) =>
            throw new NotSupportedException();

        public override long Seek(long offset, SeekOrigin origin) =>
            throw new NotSupportedException();

        public override void SetLength(long value) =>
            throw new NotSupportedException();
    }
}
