/*
 * Streams video from an IP camera over RTSP and, while no camera connection exists, loops a
 * fallback set of JPEG frames, raising every frame through FrameReceived. StartStream launches a
 * background loop that repeatedly runs one RTSP session, starts a JPEG fallback task when that
 * session ends and none is running, then waits a reconnect delay and tries again. The JPEG task
 * stops on its own once the RTSP session marks the device connected. StartStream and StopStream
 * share the cancellation source and loop task under one lock, and Dispose simply stops the stream.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using RalroTia.Logging;
using RalroTia.Models;
using RalroTia.Utils;
using RtspClientSharp.RawFrames;
using RtspClientSharp.RawFrames.Video;
using System.Net;
using RtspClientSharp;
using Obrotec.Logging;
using AppConfig = RalroTia.Config;

namespace RalroTia.VideoStreaming
{
    public sealed class IpCameraVideoStreamer : IVideoStreamer, IDisposable
    {
        private const int JpegStreamFps = 30;
        /// <summary>
        /// Interval between fallback frames in ticks: 10,000,000 / 30 = 333,333 ticks, about 33.3
        /// ms.
        /// </summary>
        private const long JPEG_TICK_DELAY = TimeSpan.TicksPerSecond / JpegStreamFps;

        private readonly ILogger<IpCameraVideoStreamer> _logger;
        private readonly IRtspClientFactory _rtspClientFactory;
        private readonly IJpegVideoFrameLoader _jpegFrameLoader;
        private readonly string _inputDeviceId;
        private readonly CancellationToken _ownerCt;

        /// <summary>
        /// Reset by ReplaceInputDevice, so InputDeviceAge measures time since the current address
        /// was set and decides which JPEG set the fallback plays.
        /// </summary>
        private DateTime _inputDeviceAdded;

        private CancellationTokenSource _streamCts;
        private Task _streamTask;
        private Task _jpegStreamTask;
        /// <summary>
        /// Guards _streamCts and _streamTask; _jpegStreamTask is assigned from the streaming loop
        /// outside this lock.
        /// </summary>
        private readonly Lock _streamStateLock = new();

        public IpCameraVideoStreamer(IRtspClientFactory rtspClientFactory,
                                     IJpegVideoFrameLoader jpegFrameLoader,
                                     string inputDeviceId,
                                     IPAddress inputIpAddress,
                                     CancellationToken ownerCt)
        {
            _logger = LogFactory.CreateLogger<IpCameraVideoStreamer>();
            _rtspClientFactory = rtspClientFactory;
            _jpegFrameLoader = jpegFrameLoader;
            _inputDeviceId = !string.IsNullOrEmpty(inputDeviceId)
                ? inputDeviceId
                : throw new ArgumentException("Argument cannot be null or empty.", nameof(inputDeviceId));
            _ownerCt = ownerCt;
            _inputDeviceAdded = DateTime.UtcNow;

            InputIpAddress = inputIpAddress
                ?? throw new ArgumentNullException(nameof(inputIpAddress));
        }

        public IPAddress InputIpAddress { get; private set; }

        public TimeSpan InputDeviceAge => DateTime.UtcNow.Subtract(_inputDeviceAdded);

        /// <summary>
        /// False before the first start and once the loop task has ended, including by cancellation
        /// or fault.
        /// </summary>
        public bool IsStreaming => _streamTask is not null && !_streamTask.IsCompleted;
        public bool IsConnectedToInputDevice { get; private set; }

        private bool IsJpegStreaming => _jpegStreamTask is not null && !_jpegStreamTask.IsCompleted;

        public event EventHandler<VideoFrame> FrameReceived;

        public void ReplaceInputDevice(string inputDeviceId, IPAddress inputIpAddress)
        {
            // Only the address and its age change; a running RTSP session keeps its client, and
            // the next reconnect in the loop reads the new InputIpAddress.
            if (inputDeviceId != _inputDeviceId)
                throw new ArgumentException("Must equal current input device id.", nameof(inputDeviceId));
            if (inputIpAddress.Equals(IPAddress.None))
                throw new ArgumentException("Must not be IPAddress.None.", nameof(inputIpAddress));

            _logger.LogDebug("Changing {DeviceId} input IP from {FromIpAddress} to {ToIpAddress}.", _inputDeviceId, InputIpAddress, inputIpAddress);
            _inputDeviceAdded = DateTime.UtcNow;
            InputIpAddress = inputIpAddress;
        }

        public void StartStream(uint width, uint height)
        {
            lock (_streamStateLock)
            {
                _logger.LogDebug("{DeviceId} stream start requested.", _inputDeviceId);
                if (IsStreaming)
                {
                    _logger.LogWarning("{DeviceId} stream already started.", _inputDeviceId);
                    return;
                }

                // A loop that ended on its own leaves its source behind; cancelling it also stops
                // any JPEG task still using that token before a new source replaces it.
                _streamCts?.Cancel();
                _streamCts?.Dispose();

                // Linked to the owner's token, so cancelling the owner also ends the loop.
                _streamCts = CancellationTokenSource.CreateLinkedTokenSource(_ownerCt);
                // If the token is already cancelled, Task.Run never starts the delegate and the
                // task completes as cancelled.
                _streamTask = Task.Run(
                    () => Stream(width, height, _streamCts.Token),
                    _streamCts.Token
                );
            }
        }

        public void StopStream()
        {
            lock (_streamStateLock)
            {
                if (_streamCts is null) return;
                _logger.LogDebug("{DeviceId} stream stop requested.", _inputDeviceId);
                try
                {
                    if (!_streamCts.IsCancellationRequested) _streamCts.Cancel();
                    // Blocks while holding the lock until the loop exits; the cancelled Task.Delay
                    // surfaces here as an exception, which is caught and logged below.
                    _streamTask?.Wait();
                }
                catch (Exception e)
                {
                    ErrorHandler.LogException(_logger, e, $"{_inputDeviceId} stream");
                }

                _logger.LogInformation("{DeviceId} stream stopped (IP={IdAddress}).", _inputDeviceId, InputIpAddress);
                _streamCts.Dispose();
                _streamCts = null;
            }
        }

        private async Task Stream(uint width, uint height, CancellationToken ct)
        {
            AsyncId.Set($"{_inputDeviceId}_VideoStream");

            while (!ct.IsCancellationRequested)
            {
                // StreamRtsp catches its own errors, so this returns after a failed connect, an
                // ended stream or a missing address.
                await StreamRtsp(width, height, ct);

                // Checking IsJpegStreaming keeps at most one fallback task running from this loop
                // across reconnect attempts.
                if (!ct.IsCancellationRequested && !IsJpegStreaming)
                {
                    var jpegType = GetJpegSourceType(InputDeviceAge);
                    _jpegStreamTask = Task.Run(() => StreamJpeg(jpegType, width, height, ct), ct);
                }

                // On cancellation the delay throws, which ends the loop through the exception
                // rather than the while condition.
                await Task.Delay(AppConfig.StreamReconnectDelay, ct);
            }
        }

        private async Task StreamRtsp(uint width, uint height, CancellationToken ct)
        {
            AsyncId.Set($"{_inputDeviceId}_RtspStream");

            // IPAddress.None means no address is known; returning at once sends the loop straight
            // to the JPEG fallback and the reconnect delay.
            if (_rtspClientFactory is null || InputIpAddress.Equals(IPAddress.None))
            {
                _logger.LogDebug("{DeviceId} RTSP not connected: IP address not provided.", _inputDeviceId);
                return;
            }

            try
            {
                using var client = _rtspClientFactory.CreateRtspClient(InputIpAddress, width, height);
                await client.ConnectAsync(ct);

                var connectionUri = client.ConnectionParameters?.ConnectionUri;

                _logger.LogInformation("{DeviceId} RTSP connected: {RtspUri}", _inputDeviceId, connectionUri);
                // The JPEG loop polls this flag each frame and exits once it is true.
                IsConnectedToInputDevice = true;

                // Forwards each RTSP frame wrapped with the requested size; the handler lives only
                // as long as this client.
                client.FrameReceived += (sender, frame)
                    => FrameReceived?.Invoke(sender, new VideoFrame(frame, width, height));

                await client.ReceiveAsync(ct);
                _logger.LogDebug("{DeviceId} RTSP stream stopped.", _inputDeviceId);
            }
            catch (Exception e)
            {
                ErrorHandler.LogException(_logger, e, $"{_inputDeviceId} RTSP stream");
            }
            finally
            {
                // Cleared on every exit path so the next fallback task does not stop immediately.
                IsConnectedToInputDevice = false;
            }
        }

        private void StreamJpeg(JpegFileSourceType jpegType, uint width, uint height, CancellationToken ct)
        {
            AsyncId.Set($"{_inputDeviceId}_JpegStream");

            try
            {
                var videoFrames = _jpegFrameLoader.GetFrames(jpegType, width, height);
                uint jpegFrameCounter = 0;
                long jpegFrameSendTicks = DateTime.UtcNow.Ticks;
                _logger.LogInformation(
                    "{DeviceId} JPEG stream started: Type={JpegType}, Width={Width}, Height={Height}, Frames={FramesCount}.",
                    _inputDeviceId, jpegType, width, height, videoFrames.Length);

                // Exits on an empty frame set, on cancellation during the wait, or once RTSP
                // connects. The wait is the time left until the next send: 20 ms ahead waits 20
                // ms, and a passed deadline gives a negative value clamped to 0.
                while (videoFrames.Length != 0
                       && !ct.WaitHandle.WaitOne(Math.Max(0, (int)((jpegFrameSendTicks - DateTime.UtcNow.Ticks) / (double)TimeSpan.TicksPerMillisecond)))
                       && !IsConnectedToInputDevice)
                {
                    // The next deadline is set before the frame is raised, so handler time counts
                    // toward the 33 ms interval instead of adding to it.
                    jpegFrameSendTicks = DateTime.UtcNow.Ticks + JPEG_TICK_DELAY;
                    // The counter modulo the array length cycles the frames; with 3 frames the
                    // order is 0, 1, 2, 0, 1, and so on.
                    var jpegFrame = new RawJpegFrame(DateTime.UtcNow, videoFrames[jpegFrameCounter++ % videoFrames.LongLength]);
                    FrameReceived?.Invoke(this, new VideoFrame(jpegFrame, width, height));
                }

                _logger.LogDebug("{DeviceId} JPEG stream stopped.", _inputDeviceId);
            }
            catch (ObjectDisposedException exc)
            {
                // Reading the token's wait handle after its source is disposed throws this, so it
                // is logged only at trace level.
                _logger.LogTrace(exc, "Error handling JPEG stream");
            }
            catch (Exception e)
            {
                ErrorHandler.LogException(_logger, e, $"{_inputDeviceId} JPEG stream");
            }
        }

        /// <summary>
        /// Picks BaseConnecting while the device age in milliseconds is below the configured
        /// threshold, otherwise Disconnected; with a 60000 threshold, an age of 30 s gives
        /// BaseConnecting and 90 s gives Disconnected.
        /// </summary>
        private static JpegFileSourceType GetJpegSourceType(TimeSpan inputDeviceAge)
        {
            // units are in milliseconds
            if (inputDeviceAge.TotalMilliseconds < AppConfig.RemoveSoftDeviceOnCamUnavailable)
                return JpegFileSourceType.BaseConnecting;
            return JpegFileSourceType.Disconnected;
        }

        public void Dispose()
        {
            _logger.LogDebug("{DeviceId} IpCameraVideoStreamer dispose requested.", _inputDeviceId);
            // Disposing only stops the stream; StopStream returns at once if no stream was ever
            // started.
            StopStream();
        }
    }
}
