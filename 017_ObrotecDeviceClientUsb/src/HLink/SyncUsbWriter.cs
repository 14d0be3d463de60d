/*
 * Writes data to a USB endpoint synchronously, either as one buffer in a single transfer or as a
 * stream split into chunks. Both paths go through WriteChunk, which refuses a disposed writer and
 * packs the transfer status, libusb error and byte count into a UsbWriteResult. With the IqHcp fix
 * on, stream writes use 1024-byte chunks and a short busy-wait after each chunk; otherwise they
 * use the configured chunk size. Stream writes throw on a short read, a failed transfer or an
 * incomplete total.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Obrotec.Device.Client.Usb.Exceptions;
using Obrotec.Logging;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using Microsoft.Extensions.Logging;
using MonoLibUsb;

namespace Obrotec.Device.Client.Usb.HLink;

internal class SyncUsbWriter
{
    private const int IqHcpWriteFixChunkSize = 1024;
    private const int IqHcpWriteFixDelay = 1;

    private readonly ILogger<SyncUsbWriter> _logger;
    private readonly string _deviceId;
    private readonly UsbEndpointWriter _writer;
    private readonly bool _useIqHcpWriteFix;
    private readonly int _usbWriteChunkSize;
    private readonly int _usbChunkWriteTimeout;

    public SyncUsbWriter(string deviceId, UsbEndpointWriter writer, bool useIqHcpWriteFix, int usbWriteChunkSize, int usbChunkWriteTimeout)
    {
        _logger = LogFactory.CreateLogger<SyncUsbWriter>();
        _deviceId = deviceId;
        _writer = writer;
        _useIqHcpWriteFix = useIqHcpWriteFix;
        _usbWriteChunkSize = usbWriteChunkSize;
        _usbChunkWriteTimeout = usbChunkWriteTimeout;
    }

    /// <summary>
    /// Sends the whole buffer in one transfer and returns the result, without throwing on failure.
    /// </summary>
    public UsbWriteResult Write(byte[] buffer, int timeout) => WriteChunk(buffer, buffer.Length, timeout);

    public void Write(Stream stream, CancellationToken ct)
    {
        var chunkSize = _useIqHcpWriteFix ? IqHcpWriteFixChunkSize : _usbWriteChunkSize;
        // The buffer takes the smaller of stream length and chunk size, so an empty stream gets a
        // zero-length buffer, sends one empty chunk and leaves the loop after one pass.
        var buffer = new byte[Math.Min(stream.Length, chunkSize)];
        long bytesSent = 0;
        var numOfChunksSent = 0;
        var stopwatch = new Stopwatch();
        do
        {
            var remainingBytes = stream.Length - bytesSent;
            // For example, 2500 bytes with the fix on are sent as chunks of 1024, 1024 and 452.
            var bytesToSend = (int)Math.Min(remainingBytes, chunkSize);
            if (stream.Read(buffer, 0, bytesToSend) != bytesToSend)
            {
                throw new IOException(
                    $"Device '{_deviceId}' write failed: Error reading from input stream.");
            }

            // Logs progress only on chunks 0, 100, 200 and so on, which keeps trace output small.
            if (numOfChunksSent % 100 == 0)
            {
                _logger.LogTrace(
                    "Writing chunk with size {ChunkSize} at pos {Position}. {Remaining} bytes ({Percent}%) remaining.",
                    bytesToSend, bytesSent, remainingBytes, (remainingBytes * 100f / stream.Length).ToString("0.00"));
            }
            
            var writeResult = WriteChunk(buffer, bytesToSend, _usbChunkWriteTimeout);

            bytesSent += writeResult.BytesWritten;

            if (!writeResult.IsSuccess)
            {
                throw new UsbWriteException(
                    $"Device '{_deviceId}' write failed: {writeResult}. {bytesSent} of {stream.Length} bytes sent.",
                    writeResult.Error);
            }
            
            // The IqHcp firmware does not keep up with the USB write, so pause briefly after each chunk.
            if (_useIqHcpWriteFix) 
            {
                stopwatch.Reset();
                // Spins rather than sleeps until at least IqHcpWriteFixDelay milliseconds pass.
                // Start on a running stopwatch has no effect, so only the first call starts
                // timing.
                do
                {
                    stopwatch.Start();
                } while (stopwatch.ElapsedMilliseconds < IqHcpWriteFixDelay);

                stopwatch.Stop();
            }
            numOfChunksSent++;
        } while (bytesSent < stream.Length && !ct.IsCancellationRequested);

        // Cancellation ends the loop early and lands here, so it surfaces as UsbWriteException
        // rather than OperationCanceledException.
        if (bytesSent != stream.Length)
        {
            throw new UsbWriteException(
                $"Device '{_deviceId}' write failed. Invalid number of " +
                $"bytes written: expected {stream.Length}, actual {bytesSent}.");
        }

        _logger.LogTrace("Write complete, {BytesWritten} of {BytesTotal} written.", bytesSent, stream.Length);
    }

    private UsbWriteResult WriteChunk(byte[] buffer, int length, int timeout)
    {
        if (_writer.IsDisposed) throw new ObjectDisposedException(nameof(UsbEndpointWriter));

        var success = _writer.Transfer(buffer, 0, length, timeout, out var bytesWritten);

        return new UsbWriteResult(
            success,
            (MonoUsbError)_writer.LastUsbResult,
            bytesWritten);
    }
}
