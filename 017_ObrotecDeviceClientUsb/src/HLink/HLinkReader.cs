/*
 * Reads bytes from a USB reader and splits them into a salute handshake followed by framed
 * messages, each a 16-byte header then a body, raising an event as each piece completes. ReadLoop
 * runs a state machine over a growing MemoryStream: each read is appended at the end, then an
 * inner loop parses as much as it can and breaks out when it needs more data. After the salute or
 * a message is consumed, the stream is cut down to its unread bytes and parsing resumes at the
 * header state. A stopwatch restarted at each header lets callers see how long since a message
 * last began.
 */
using System.Diagnostics;
using System.Text;
using Obrotec.Logging;
using Obrotec.Device.Client.Usb.Exceptions;
using Microsoft.Extensions.Logging;
namespace Obrotec.Device.Client.Usb.HLink;

internal sealed class HLinkReader : IHLinkReader, IDisposable
{
    private enum HLinkReadState
    {
        WaitingForSalute = 0,
        WaitingForHeader = 1,
        WaitingForBody = 2,
        TrimStream = 3,
    }
    private readonly IHLinkConfig _config;
    private readonly ILogger<HLinkReader> _logger;
    private readonly string _deviceId;
    private readonly IUsbReader _reader;
    /// <summary>
    /// Started at construction, then restarted when ReadLoop begins and at every parsed header.
    /// </summary>
    private readonly Stopwatch _lastHeaderWatch;

    public event EventHandler<EventArgs> SaluteReceived;
    public event EventHandler<DataReceivedEventArgs> MessageReceived;

    public HLinkReader(IHLinkConfig config, string deviceId, IUsbReader reader)
    {
        _config = config;
        _logger = LogFactory.CreateLogger<HLinkReader>();
        _deviceId = deviceId;
        _reader = reader;
        _lastHeaderWatch = Stopwatch.StartNew();
    }

    public long GetTimeSinceLastHeader()
    {
        return _lastHeaderWatch.ElapsedMilliseconds;
    }

    public void Flush(CancellationToken ct)
    {
        // Bytes read here are discarded; the loop stops on a failed read, a zero-byte read or
        // cancellation.
        byte[] readBuffer = new byte[_config.UsbReadChunkSize];
        int totalBytesFlushed = 0;
        UsbIOResult lastRead;
        do
        {
            lastRead = _reader.Read(readBuffer);
            totalBytesFlushed += lastRead.BytesTransferred;
        } while (lastRead.Success && lastRead.BytesTransferred > 0 && !ct.IsCancellationRequested);

        // Logs at Debug only when something was actually discarded.
        _logger.Log(totalBytesFlushed > 0 ? LogLevel.Debug : LogLevel.Trace,
            "{DeviceId}: read buffer flush completed. {BytesFlushed} bytes flushed.",
            _deviceId, totalBytesFlushed);
    }

    public void ReadLoop(CancellationToken ct)
    {
        _logger.LogDebug("{DeviceId}: read loop started. IsCancellationRequested={IsCancellationRequested}.",
            _deviceId, ct.IsCancellationRequested);
        byte[] readBuffer = new byte[_config.UsbReadChunkSize];
        // Starting in WaitingForSalute means the first bytes of every loop run must be the salute.
        HLinkReadState state = HLinkReadState.WaitingForSalute;
        MemoryStream stream = new MemoryStream();
        int saluteResponseAttemptCount = 0;
        HLinkHeader header = null;
        _lastHeaderWatch.Restart();
        while (!ct.IsCancellationRequested)
        {
            UsbIOResult lastRead = _reader.Read(readBuffer);

            _logger.LogTrace("{DeviceId}: read error {ReadError} after {ReadLength} bytes.",
                _deviceId, lastRead.Error, lastRead.BytesTransferred);

            // Parsing leaves the position mid-stream, so it must move to the end first or new
            // bytes would overwrite unparsed ones.
            stream.Seek(0, SeekOrigin.End);
            stream.Write(readBuffer, 0, lastRead.BytesTransferred);

            // The error is checked after appending, so the exception's byte count includes this
            // read's partial data.
            if (lastRead.Error != UsbErrorCode.None)
            {
                // A Timeout with an empty stream just means no data arrived in this window; not an error.
                if (lastRead.Error != UsbErrorCode.Timeout || stream.Length > 0)
                {
                    throw new UsbReadException($"'{_deviceId}' read error. {lastRead}. {stream.Length} bytes read.",
                        lastRead.Error);
                }
            }
            // Each pass either consumes data and changes state or breaks to fetch another chunk.
            while (true)
            {
                if (state == HLinkReadState.WaitingForSalute)
                {
                    // Counts passes through this state, one per read while the salute is
                    // incomplete; with SaluteAttempts of 3, the fourth short read throws.
                    saluteResponseAttemptCount++;
                    if (stream.Length < _config.SaluteResponse.Length)
                    {
                        if (saluteResponseAttemptCount > _config.SaluteAttempts)
                        {
                            throw new UsbHandshakeException($"HLink device '{_deviceId}' salute receive failed " +
                                $"after {saluteResponseAttemptCount} attempts. {stream.Length} bytes received.");
                        }
                        break;
                    }
                    stream.Seek(0, SeekOrigin.Begin);
                    byte[] saluteBytes = new byte[_config.SaluteResponse.Length];
                    stream.Read(saluteBytes);
                    string receivedSalute = Encoding.UTF8.GetString(saluteBytes);
                    if (receivedSalute != _config.SaluteResponse)
                    {
                        throw new UsbReadException($"HLink device '{_deviceId}' salute receive failed. Unexpected response: '{receivedSalute}'.");
                    }
                    _logger.LogDebug("{DeviceId}: salute received on attempt {SaluteAttempts}.",
                        _deviceId, saluteResponseAttemptCount);
                    SaluteReceived?.Invoke(this, EventArgs.Empty);
                    // The position now sits just past the salute, so trimming keeps whatever
                    // followed it.
                    state = HLinkReadState.TrimStream;
                }
                else if (state == HLinkReadState.WaitingForHeader)
                {
                    // 16 is the fixed header size; the body is later read from offset 16.
                    if (stream.Length < 16)
                    {
                        // Not enough data to read a header.
                        break;
                    }
                    stream.Seek(0, SeekOrigin.Begin);
                    header = HLinkHeader.FromStream(stream);
                    _lastHeaderWatch.Restart();
                    _logger.LogTrace("{DeviceId}: got hlink header.", _deviceId);
                    state = HLinkReadState.WaitingForBody;
                }
                else if (state == HLinkReadState.WaitingForBody)
                {
                    // PacketSize is compared with the whole buffer and later used as the next
                    // message's offset, so it covers header plus body; with PacketSize 100 the
                    // body is bytes 16 to 99 and the next header starts at 100.
                    if (stream.Length < header.PacketSize)
                    {
                        // Not enough data to read a body.
                        break;
                    }
                    else
                    {
                        stream.Seek(16, SeekOrigin.Begin);
                        HLinkBuffer hBuffer = new HLinkBuffer(header, stream);
                        int listenerCount = MessageReceived?.GetInvocationList()?.Length ?? 0;
                        _logger.LogTrace("{DeviceId}: message '{MessageName}' received, size={MessageSize}. {ListenerCount} event listeners in total, for all topics.",
                                _deviceId, hBuffer.MessageName, header.PacketSize, listenerCount);
                        MessageReceived?.Invoke(this, new DataReceivedEventArgs(hBuffer));
                        // Sets the position explicitly, whatever HLinkBuffer or the handlers left
                        // it at, so trimming starts exactly after this message.
                        stream.Seek(header.PacketSize, SeekOrigin.Begin);
                        state = HLinkReadState.TrimStream;
                    }
                }
                else if (state == HLinkReadState.TrimStream)
                {
                    // CopyTo copies from the current position to the end, so only unconsumed bytes
                    // move to the new stream.
                    MemoryStream trimmedStream = new MemoryStream();
                    stream.CopyTo(trimmedStream);
                    stream.Dispose();
                    stream = trimmedStream;
                    // There may be more than one message in the stream, so the buffered bytes are
                    // parsed before more data is read.
                    state = HLinkReadState.WaitingForHeader;
                }
            }
        }
        // Reached only through cancellation; read, salute and handshake failures leave by
        // exception instead.
        _logger.LogDebug("{DeviceId}: read loop stopped.", _deviceId);
    }

    public void Dispose()
    {
        // Only the wrapped reader is released; the parsing stream belongs to ReadLoop.
        _reader.Dispose();
    }
}
