/*
 * Sends a seekable stream to an IUsbWriter as a series of chunks and adds up the bytes each write
 * result reports, stopping on failure, on cancellation or when everything is sent. With
 * useIqHcpWriteFix set it uses 1024-byte chunks and pauses about a millisecond after each one. A
 * short total at the end raises UsbWriteException.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Obrotec.Device.Client.Usb.Exceptions;
using Microsoft.Extensions.Logging;

namespace Obrotec.Device.Client.Usb.Extensions;

public static class UsbWriterExtension
{
    public static void Write(this IUsbWriter writer, Stream stream, bool useIqHcpWriteFix = false, ILogger logger = null, CancellationToken ct = default)
    {
        var writeBufferSize = useIqHcpWriteFix ? 1024 : writer.DefaultChunkSize;
        // Sized to the smaller of the stream length and the chunk size; an empty stream gives a
        // zero-length buffer, and the loop still runs once, sending one empty write.
        var buffer = new byte[Math.Min(stream.Length, writeBufferSize)];
        long bytesWritten = 0;
        var loopCount = 0;
        var sleepWatch = new Stopwatch();
        do
        {
            var bytesRemaining = stream.Length - bytesWritten;
            // For a 2500-byte stream with useIqHcpWriteFix, the chunks are 1024, 1024 and 452
            // bytes.
            var bufferSize = (int)Math.Min(bytesRemaining, writeBufferSize);
            if (stream.Read(buffer, 0, bufferSize) != bufferSize)
                throw new IOException("USB write failed: Error reading from input stream.");
            
            // trace level logging of every 100 iteration
            if (loopCount % 100 == 0 && logger != null)
                logger.LogTrace(
                    "Writing chunk with size {ChunkSize} at pos {Position}. {Remaining} bytes ({Percent}%) remaining.",
                    bufferSize, bytesWritten, bytesRemaining,
                    (bytesRemaining * 100f / stream.Length).ToString("0.00", CultureInfo.InvariantCulture));
            
            var writeResult = writer.Write(buffer, bufferSize, writer.DefaultChunkWriteTimeout);
            bytesWritten += writeResult.BytesTransferred;
            if (!writeResult.Success)
                throw new UsbWriteException($"USB write failed. {writeResult}. {bytesWritten} of {stream.Length} bytes sent.", writeResult.Error);

            // Spins on the stopwatch rather than sleeping, holding the thread for roughly one
            // millisecond before the next chunk.
            if (useIqHcpWriteFix)
            {
                sleepWatch.Reset();
                sleepWatch.Start();
                #pragma warning disable CS0642
                while (sleepWatch.ElapsedMilliseconds < 1);
                #pragma warning restore CS0642
                sleepWatch.Stop();
            }
            
            loopCount++;
        } while (bytesWritten < stream.Length && !ct.IsCancellationRequested);

        // Cancellation ends the loop early, so it surfaces here as a UsbWriteException rather than
        // an OperationCanceledException.
        if (bytesWritten != stream.Length)
            throw new UsbWriteException("USB write failed. Invalid number of bytes written: " +
                                        $"expected {stream.Length}, actual {bytesWritten}.");

        logger?.LogTrace("Write complete, {BytesWritten} of {BytesTotal} written.",
            bytesWritten, stream.Length);
    }
}
