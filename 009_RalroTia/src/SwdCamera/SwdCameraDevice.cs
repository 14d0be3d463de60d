/*
 * Wraps one native IP-driver camera handle as a virtual camera device. Open marks the device
 * initialized, starts a background loop that waits for driver events, then sends the cached
 * auto-zoom, pan, tilt and zoom to the driver. The loop decodes each event from an unmanaged
 * buffer, updates the cached values and raises the matching .NET events; when it ends it raises
 * Removing and marks the device stopped. The setters and PushFrame send values and frames to the
 * handle under a shared reader-writer lock, and they log driver failures instead of rethrowing
 * them. Dispose releases the handle, cancels the loop and frees the frame buffer.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RalroTia.Exceptions;
using RalroTia.Logging;
using RalroTia.SwdCamera.Models;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;
using static RalroTia.SwdCamera.SwdCameraDriver;

namespace RalroTia.SwdCamera;

/// <summary>Represents open IP camera device driver.</summary>
public sealed class SwdCameraDevice : ISwdCameraDevice
{
    /// <summary>
    /// Regular/slim implementation to support reader-writer locks from multiple threads.
    /// </summary>
    private readonly ReaderWriterLockSlim _handleLock = new();

    /// <summary>
    /// Device path.
    /// </summary>
    public string Path { get; private set; }

    /// <summary>
    /// Instance logger for calls made outside the loop body; the event loop creates its own
    /// "EventLoop" logger.
    /// </summary>
    private readonly ILogger _logger = LogFactory.CreateLogger<SwdCameraDevice>();
    /// <summary>
    /// Cancelled by Dispose. The loop checks it after each iteration, and Task.Run also gets it, so
    /// a loop that has not started yet never runs.
    /// </summary>
    private readonly CancellationTokenSource _eventLoopCts = new();

    private volatile bool _initialized = false;
    /// <summary>
    /// Set by the event loop once it exits. After that, ShouldAbort makes every driver call return
    /// quietly, without the warning that the not-initialized case logs.
    /// </summary>
    private volatile bool _stopped = false;
    /// <summary>
    /// An int rather than a bool, so that Dispose can flip it atomically with Interlocked.Exchange;
    /// nonzero means disposed.
    /// </summary>
    private volatile int _disposed;

    private readonly NativeDeviceHandleData _camDev;
    /// <summary>
    /// Incremented before each frame is pushed, so the first frame after Open or after a stream
    /// state change carries sequence 1.
    /// </summary>
    private uint _frameSequence;
    private int _bufferSize;
    /// <summary>
    /// Unmanaged frame buffer, reused across pushes and grown only when a larger frame arrives;
    /// _bufferSize holds its allocated length.
    /// </summary>
    private nint _cachedBuffer;
    /// <summary>
    /// Serializes PushFrame calls that share _cachedBuffer, and keeps Dispose from freeing that
    /// buffer while a frame is being written into it.
    /// </summary>
    private readonly object _bufferLock = new();

    /// <summary>Whether driver is open and is ready to use.</summary>
    public bool IsOpen => _initialized;


    /// <summary>Triggered when virtual device is being removed.</summary>
    public event EventHandler? Removing;

    /// <summary>Triggered when IP driver device requires camera streaming update.</summary>
    public event EventHandler<StreamInfo>? StreamStateChanged;

    /// <summary>Triggered when IP driver camera requires camera auto-zoom state update.</summary>
    public event EventHandler<bool>? AutoZoomChanged;

    /// <summary>Triggered when IP driver camera requires camera pan value update.</summary>
    public event EventHandler<SwdPan>? PanChanged;

    /// <summary>Triggered when IP driver requires camera tilt value update.</summary>
    public event EventHandler<SwdTilt>? TiltChanged;

    /// <summary>Triggered when IP driver requires camera zoom value update.</summary>
    public event EventHandler<SwdZoom>? ZoomChanged;

    /// <summary>Triggered when device receives software-defined command for PTZ, Streaming or USE/API.</summary>
    public event EventHandler<DriverXu>? XuReceive;

    /// <summary>
    /// Cached copies of the last values sent to or reported by the driver. Event handlers compare
    /// against them to suppress duplicate notifications, and SetState pushes them when the device
    /// opens.
    /// </summary>
    private string _currentName;
    private bool _autoZoom;
    private SwdPan _pan;
    private SwdTilt _tilt;
    private SwdZoom _zoom;

    /// <summary>Creates IP camera device wrapper.</summary>
    /// <param name="camDev">IP driver handle.</param>
    /// <param name="path">Camera device path.</param>
    /// <param name="name">Initial camera name, before rename.</param>
    /// <param name="autoZoom">Intial value of auto-zoom, before changes.</param>
    /// <param name="pan">Initial value of pan, before changes.</param>
    /// <param name="tilt">Initial value of tilt, before changes.</param>
    /// <param name="zoom">Initial value of zoom, before changes.</param>
    internal SwdCameraDevice(NativeDeviceHandleData camDev, string path, string name, bool autoZoom, SwdPan pan,
        SwdTilt tilt, SwdZoom zoom)
    {
        // The constructor only stores values and makes no driver call; the cached PTZ state
        // reaches the driver when Open calls SetState.
        _camDev = camDev;
        Path = path;
        _currentName = name;
        _autoZoom = autoZoom;
        _pan = pan;
        _tilt = tilt;
        _zoom = zoom;
    }

    private void CheckDisposed()
    {
        // Reads the flag without a lock, so a Dispose running at the same moment can still slip
        // past this check; PushFrame therefore checks again under _bufferLock.
        if (_disposed != 0)
        {
            throw new ObjectDisposedException($"'{Path}' already disposed.");
        }
    }

    /// <summary>Opens IP driver device.</summary>
    public void Open()
    {
        CheckDisposed();

        // The write lock waits out any reader, so the initialized flag and buffer bookkeeping are
        // reset while no driver call is in progress.
        _handleLock.EnterWriteLock();

        // Internal state
        try
        {
            // A second Open on an already open device throws instead of starting a second event
            // loop.
            if (_initialized)
            {
                throw new InvalidOperationException("'{DevicePath}' already open or disposed.");
            }

            _frameSequence = 0;
            _bufferSize = 0;
            _cachedBuffer = IntPtr.Zero;

            _initialized = true;
        }
        finally
        {
            _handleLock.ExitWriteLock();
        }

        // StartEventLoop is async void. It returns to Open as soon as it reaches its await,
        // leaving the loop running on a pool thread while SetState continues here.
        StartEventLoop();

        SetState();
    }

    private async void StartEventLoop()
    {
        // The driver writes each event into this buffer. It is freed only after the loop task
        // finishes, or after the task throws or is cancelled.
        var ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(1068);

        try
        {
            var ct = _eventLoopCts.Token;

            var eventLoopTask = Task.Run(
                () =>
                    {
                        // Tags this thread's log context with an id derived from the handle's hash
                        // code, so entries from the loop can be told apart per device.
                        AsyncId.Set($"Swd_{_camDev?.GetHashCode()}_EventLoop");

                        var logger = LogFactory.CreateLogger("EventLoop");
                        logger.LogDebug("'{DevicePath}' EventLoop started.", Path);

                        var status = DriverStatus.Error;

                        do
                        {
                            // The read lock is taken for one wait at a time. This lets the setters
                            // run alongside the loop, while Dispose's write lock waits for the
                            // current wait to return.
                            _handleLock.EnterReadLock();

                            try
                            {
                                if (ShouldAbort("WaitForEvent"))
                                {
                                    logger.LogInformation("'{DevicePath}' EventLoop aborted.", Path);
                                    return;
                                }

                                // A Timeout status simply repeats the loop. Any status other than
                                // Success or Timeout ends the loop after this iteration, because
                                // of the while condition.
                                status = _camDev!.WaitForEvent(ptr);

                                if (status == DriverStatus.Success)
                                {
                                    // Only the event header is read first, to learn the event
                                    // type. HandleDriverEvent then re-reads the whole buffer as
                                    // that type's struct.
                                    var ipDrvEvent = System.Runtime.InteropServices.Marshal.PtrToStructure<IpDrvEvent>(ptr);
                                    // Event handlers and subscribers of the public events run on
                                    // this loop thread, while the read lock is held.
                                    HandleDriverEvent(ipDrvEvent.Type, ptr);
                                }
                                else if (status != DriverStatus.Timeout)
                                {
                                    logger.LogDebug("'{DevicePath}' IPDRV_WaitForEvent returned: {DriverStatus}.", Path, status);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception, including NotImplementedException for an unknown
                                // event type, ends the loop with status Error.
                                status = DriverStatus.Error;
                                logger.LogError(
                                    ex,
                                    "'{DevicePath}' IPDRV_WaitForEvent failed. {ErrorType}: {ErrorMessage}",
                                    Path,
                                    ex.GetType().Name,
                                    ex.Message);

                                break;
                            }
                            finally
                            {
                                _handleLock.ExitReadLock();
                            }
                        }
                        while ((status == DriverStatus.Success || status == DriverStatus.Timeout) && !ct.IsCancellationRequested);

                        logger.LogDebug("'{DevicePath}' removing...", Path);

                        // Raised exactly once per loop run, after the loop exits for any reason:
                        // cancellation, a non-Success or non-Timeout status, or an exception.
                        Removing?.Invoke(this, EventArgs.Empty);

                        _stopped = true;
                        // Success, Timeout and Aborted count as a normal stop and are logged as
                        // Information. Any other final status is logged as Error.
                        _logger.Log(
                            status == DriverStatus.Success || status == DriverStatus.Timeout || status == DriverStatus.Aborted ? LogLevel.Information : LogLevel.Error,
                            "'{DevicePath}' EventLoop stopped. Status: {DriverStatus}.",
                            Path,
                            status);
                    }, ct);

            _logger.LogDebug("'{DevicePath}' EventLoop started.", Path);
            // Awaiting the task lets the catch below log a TaskCanceledException, which occurs
            // when Dispose cancels the token before the task starts. It also ensures the event
            // buffer is not freed while the loop still uses it.
            await eventLoopTask;
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "'{DevicePath}' StartEventLoop() failed. {ErrorType}: {ErrorMessage}",
                Path,
                ex.GetType().Name,
                ex.Message);
        }
        finally
        {
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
        }
    }

    private void HandleDriverEvent(IpDrvEventType eventType, nint ptr)
    {
        // Each case reinterprets the same unmanaged buffer as the struct that matches the event
        // type.
        switch (eventType)
        {
            case IpDrvEventType.StateChange:
                HandleStateChangeEvent(System.Runtime.InteropServices.Marshal.PtrToStructure<IpDrvStateEvent>(ptr));
                break;

            case IpDrvEventType.Pan:
                HandlePanEvent(System.Runtime.InteropServices.Marshal.PtrToStructure<IpDrvPanEvent>(ptr));
                break;

            case IpDrvEventType.Tilt:
                HandleTiltEvent(System.Runtime.InteropServices.Marshal.PtrToStructure<IpDrvTiltEvent>(ptr));
                break;

            case IpDrvEventType.Zoom:
                HandleZoomEvent(System.Runtime.InteropServices.Marshal.PtrToStructure<IpDrvZoomEvent>(ptr));
                break;

            case IpDrvEventType.PowerFrequency:
                HandlePowerFrequencyEvent(System.Runtime.InteropServices.Marshal.PtrToStructure<IpDrvFreqEvent>(ptr));
                break;

            case IpDrvEventType.XU:
                HandleXuEvent(System.Runtime.InteropServices.Marshal.PtrToStructure<IpDrvXuEvent>(ptr));
                break;

            case IpDrvEventType.Msg:
                HandleMessageEvent(System.Runtime.InteropServices.Marshal.PtrToStructure<IpDrvMsgEvent>(ptr));
                break;

            default:
                throw new NotImplementedException($"'{Path}' returned unexpected event: {eventType}.");
        }
    }

    private void HandleStateChangeEvent(IpDrvStateEvent stateEvent)
    {
        // A new stream state restarts frame numbering, so the next PushFrame sends sequence 1.
        _frameSequence = 0;
        var streamState = new StreamInfo(stateEvent.State, stateEvent.Width, stateEvent.Height);
        _logger.LogDebug("'{DevicePath}' StateChange event: {StreamState}.", Path, streamState);
        StreamStateChanged?.Invoke(this, streamState);
    }

    private void HandlePanEvent(IpDrvPanEvent panEvent)
    {
        _logger.LogTrace("'{DevicePath}' Pan event: {PanValue}.", Path, panEvent.Pan);

        // A repeated value raises no event. For example, two Pan events that both report 10 raise
        // PanChanged only once.
        if (_pan.Value != panEvent.Pan)
        {
            _pan = new SwdPan(panEvent.Pan);
            PanChanged?.Invoke(this, _pan);
        }
    }

    private void HandleTiltEvent(IpDrvTiltEvent tiltEvent)
    {
        _logger.LogTrace("'{DevicePath}' Tilt event: {TiltValue}.", Path, tiltEvent.Tilt);

        if (_tilt.Value != tiltEvent.Tilt)
        {
            _tilt = new SwdTilt(tiltEvent.Tilt);
            TiltChanged?.Invoke(this, _tilt);
        }
    }

    private void HandleZoomEvent(IpDrvZoomEvent zoomEvent)
    {
        // The driver reports auto-zoom as an integer; any nonzero value counts as enabled.
        var autoZoom = zoomEvent.AutoZoom != 0;
        _logger.LogTrace("'{DevicePath}' Zoom event: AZ={AutoZoomEnabled}, Zoom={ZoomValue}.", Path, autoZoom, zoomEvent.Zoom);

        // Auto-zoom and zoom are compared separately. One event may therefore raise
        // AutoZoomChanged, ZoomChanged, both or neither.
        if (_autoZoom != autoZoom)
        {
            _autoZoom = autoZoom;
            AutoZoomChanged?.Invoke(this, _autoZoom);
        }

        if (_zoom.Value != zoomEvent.Zoom)
        {
            _zoom = new SwdZoom(zoomEvent.Zoom);
            ZoomChanged?.Invoke(this, _zoom);
        }
    }

    private void HandlePowerFrequencyEvent(IpDrvFreqEvent freqEvent)
    {
        _logger.LogDebug("'{DevicePath}' PowerFrequency event: {Frequency}.", Path, freqEvent.Frequency);
    }

    private void HandleXuEvent(IpDrvXuEvent xuEvent)
    {
        // Only Set operations carry payload bytes; every other operation is reported with an empty
        // data array.
        byte[] dataSpan = xuEvent.Operation == XuOperation.Set
            ? xuEvent.XuBuffer
            : [];

        // The payload is cut to the shorter of the reported length and the struct's array. For
        // example, Len 4 with a 60-byte array yields 4 bytes, and Len 100 yields all 60.
        var copyCount = Math.Min(dataSpan.Length, (int)xuEvent.Len);
        var driverXu = new DriverXu(xuEvent.XuGuid, xuEvent.Property, xuEvent.Operation, xuEvent.XuId, dataSpan[..copyCount]);

        _logger.LogDebug("'{DevicePath}' XU event: {XuData}.", Path, driverXu);

        XuReceive?.Invoke(this, driverXu);
    }

    private void HandleMessageEvent(IpDrvMsgEvent msgEvent)
    {
        _logger.LogDebug("'{DevicePath}' Msg event: {Message}.", Path, msgEvent.Message);
    }

    private void SetState()
    {
        _handleLock.EnterReadLock();
        try
        {
            // Sends all four cached values in one call. Open uses it to apply the values given to
            // the constructor or changed since then.
            _camDev.SetState(new IpDrvCameraState
            {
                AutoZoom = _autoZoom,
                Pan = _pan.Value,
                Tilt = _tilt.Value,
                Zoom = _zoom.Value
            });
            _logger.LogDebug("'{DevicePath}' SetState successful: AZ={AutoZoomEnabled}, Pan={PanValue}, Tilt={TiltValue}, Zoom={ZoomValue}.", Path, _autoZoom, _pan, _tilt, _zoom);
        }
        finally
        {
            _handleLock.ExitReadLock();
        }
    }

    /// <summary>Renames virtual device.</summary>
    /// <param name="name">New name for virtual camera device.</param>
    public void Rename(string name)
    {
        CheckDisposed();

        // The sanitized result is capped at 64 by the call. If it is empty or whitespace, the
        // fixed default name is used instead.
        name = SanitizeString(name, 64);

        if (string.IsNullOrWhiteSpace(name))
        {
            name = "Obrotec IP Camera";
        }

        // Rename is the only setter that takes the write lock, so it excludes the event loop and
        // the other setters while the name changes.
        _handleLock.EnterWriteLock();

        try
        {
            if (ShouldAbort("SetDeviceName"))
            {
                return;
            }

            // Renaming to the current name makes no driver call.
            if (_currentName != name)
            {
                _currentName = name;
                _camDev.SetDeviceName(name);
                _logger.LogDebug("'{DevicePath}' successfully renamed to: {DeviceName}", Path, name);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(
                "'{DevicePath}' SetDeviceName failed. {ErrorType}: {ErrorMessage}",
                Path,
                ex.GetType().Name,
                ex.Message);
        }
        finally
        {
            _handleLock.ExitWriteLock();
        }
    }

    /// <summary>Sets virtual camera device auto-zoom state.</summary>
    /// <param name="autoZoom">Desired auto-zoom state for virtual camera.</param>
    public void SetAutoZoom(bool autoZoom)
    {
        CheckDisposed();

        _handleLock.EnterReadLock();

        try
        {
            if (ShouldAbort("SetAutoZoom"))
            {
                return;
            }

            // The zoom property carries both the auto-zoom flag and the zoom level, so the current
            // zoom is sent along with the new flag.
            var ipDrvProperty = new IpDrvProperty
            {
                Type = IpDrvPropertyType.ZoomCfg,
                Zoom = _zoom.Value,
                AutoZoom = autoZoom ? 1U : 0U
            };

            // If SetProperty throws, the catch logs the failure and the cached flag keeps its old
            // value.
            _camDev.SetProperty(ipDrvProperty);

            if (_autoZoom != autoZoom)
            {
                _autoZoom = autoZoom;
                _logger.LogDebug("'{DevicePath}' SetProperty successful: AZ={AutoZoomEnabled}.", Path, autoZoom);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(
                "'{DevicePath}' SetProperty failed: AZ={AutoZoomEnabled}, Zoom={ZoomValue}. {ErrorType}: {ErrorMessage}",
                Path,
                autoZoom,
                _zoom,
                ex.GetType().Name,
                ex.Message);
        }
        finally
        {
            _handleLock.ExitReadLock();
        }
    }

    /// <summary>Sets virtual camera device pan.</summary>
    /// <param name="pan">Desired pan rotation for virtual camera.</param>
    public void SetPan(SwdPan pan)
    {
        CheckDisposed();

        _handleLock.EnterReadLock();

        try
        {
            if (ShouldAbort("SetPan"))
            {
                return;
            }

            var ipDrvProperty = new IpDrvProperty
            {
                Type = IpDrvPropertyType.PanCfg,
                Pan = pan.Value,
            };

            _camDev.SetProperty(ipDrvProperty);
            // The cache is updated only after the driver call returns without throwing, so a
            // failed call leaves _pan unchanged. SetTilt and SetZoom follow the same order.
            _pan = pan;
        }
        catch (Exception ex)
        {
            _logger.LogError(
                "'{DevicePath}' SetProperty failed: AZ={AutoZoomEnabled}, Pan={PanValue}. {ErrorType}: {ErrorMessage}",
                Path,
                _autoZoom,
                pan,
                ex.GetType().Name,
                ex.Message);
        }
        finally
        {
            _handleLock.ExitReadLock();
        }
    }

    /// <summary>Sets virtual camera device tilt.</summary>
    /// <param name="tilt">Desired tilt rotation for virtual camera.</param>
    public void SetTilt(SwdTilt tilt)
    {
        CheckDisposed();

        _handleLock.EnterReadLock();

        try
        {
            if (ShouldAbort("SetTilt"))
            {
                return;
            }

            var ipDrvProperty = new IpDrvProperty
            {
                Type = IpDrvPropertyType.TiltCfg,
                Tilt = tilt.Value,
            };

            _camDev.SetProperty(ipDrvProperty);
            _tilt = tilt;
        }
        catch (Exception ex)
        {
            _logger.LogError(
                "'{DevicePath}' SetProperty failed: AZ={AutoZoomEnabled}, Tilt={TiltValue}. {ErrorType}: {ErrorMessage}",
                Path,
                _autoZoom,
                tilt,
                ex.GetType().Name,
                ex.Message);
        }
        finally
        {
            _handleLock.ExitReadLock();
        }
    }

    /// <summary>Sets virtual camera device zoom.</summary>
    /// <param name="zoom">Desired zoom fraction for virtual camera.</param>
    public void SetZoom(SwdZoom zoom)
    {
        CheckDisposed();

        _handleLock.EnterReadLock();

        try
        {
            if (ShouldAbort("SetZoom"))
            {
                return;
            }

            // The current auto-zoom flag is sent with the new zoom, because both travel in the
            // same ZoomCfg property.
            var ipDrvProperty = new IpDrvProperty
            {
                Type = IpDrvPropertyType.ZoomCfg,
                Zoom = zoom.Value,
                AutoZoom = _autoZoom ? 1U : 0U
            };

            _camDev.SetProperty(ipDrvProperty);
            _zoom = zoom;
        }
        catch (Exception ex)
        {
            _logger.LogError(
                "'{DevicePath}' SetProperty failed: AZ={AutoZoomEnabled}, Zoom={ZoomValue}. {ErrorType}: {ErrorMessage}",
                Path,
                _autoZoom,
                zoom,
                ex.GetType().Name,
                ex.Message);
        }
        finally
        {
            _handleLock.ExitReadLock();
        }
    }

    /// <summary>Sends software-defined reply. Relates to <see cref="XuReceive" />.</summary>
    /// <param name="reply">Software-defined command to apply.</param>
    public void SendXuReply(XuReply reply)
    {
        CheckDisposed();

        _handleLock.EnterReadLock();

        try
        {
            if (ShouldAbort("SendXuReply"))
            {
                return;
            }

            // The reply is converted to its native struct, then handed to the driver. Errors from
            // either step are logged below rather than rethrown.
            _camDev.SendXuReply(IpDrvXuReply.From(reply));
            _logger.LogDebug("'{DevicePath}' Send XU successfull: {XuReply}.", Path, reply);
        }
        catch (Exception ex)
        {
            _logger.LogError(
                "'{DevicePath}' Send XU failed: {XuReply}. {ErrorType}: {ErrorMessage}",
                Path,
                reply,
                ex.GetType().Name,
                ex.Message);
        }
        finally
        {
            _handleLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Returns true when a driver call should be skipped: silently after the event loop has
    /// stopped, or with a warning before Open or when no handle exists.
    /// </summary>
    private bool ShouldAbort(string eventName)
    {
        if (_stopped)
        {
            return true;
        }

        if (!_initialized || _camDev == null)
        {
            _logger.LogWarning("'{DevicePath}' {EventName} aborted. CamDev not initialized or closed.", Path, eventName);
            return true;
        }

        return false;
    }

    /// <summary>Pushes next camera frame to the IP driver.</summary>
    /// <param name="buffer">Frame image data.</param>
    /// <param name="width">Image width.</param>
    /// <param name="height">Image height.</param>
    /// <exception cref="SoftCameraException">Failure to push frame to the IP driver.</exception>
    public void PushFrame(byte[] buffer, uint width, uint height)
    {
        CheckDisposed();

        try
        {
            // Incremented outside _bufferLock, so a failed or aborted push still consumes a
            // sequence number.
            _frameSequence++;

            lock (_bufferLock)
            {
                // Dispose sets _disposed before it takes _bufferLock, so this check prevents
                // writing into a buffer that Dispose has freed or is about to free.
                if (_disposed != 0)
                {
                    return;
                }

                PushFrameInternal(buffer, _frameSequence, width, height);
            }
        }
        catch (Exception ex)
        {
            // Failures, including the SoftCameraException thrown by PushFrameInternal, are logged
            // as warnings and never reach the caller.
            _logger.LogWarning(
                "'{DevicePath}' PushFrame failed: S={FrameSequence}, W={Width}, H={Height}, BS={BufferSize}. {ErrorType}: {ErrorMessage}",
                Path,
                _frameSequence,
                width,
                height,
                buffer.Length,
                ex.GetType().Name,
                ex.Message);
        }
    }

    private unsafe void PushFrameInternal(byte[] buffer, uint frameSequence, uint width, uint height)
    {
        // The native frame is one contiguous block: an IpDrvFrame header followed directly by the
        // image bytes. For example, a 1000-byte image with a header of h bytes needs h + 1000
        // bytes.
        var headerSize = sizeof(IpDrvFrame);
        var bufferSize = headerSize + buffer.Length;

        var ptr = GetBuffer(bufferSize);

        var header = (IpDrvFrame*)ptr;
        header->Sequence = frameSequence;
        header->Width = width;
        header->Height = height;
        header->Size = (uint)buffer.Length;

        // The frame is copied before the lock is taken, so the copy does not hold the read lock;
        // the cached buffer is guarded by _bufferLock, which PushFrame holds.
        System.Runtime.InteropServices.Marshal.Copy(buffer, 0, ptr + headerSize, buffer.Length);

        // The status is captured inside the lock and checked after the lock is released, so
        // logging or throwing never holds the read lock.
        DriverStatus status;

        _handleLock.EnterReadLock();

        try
        {
            if (ShouldAbort("PushFrame"))
            {
                return;
            }

            status = _camDev.PushFrame(ptr);
        }
        finally
        {
            _handleLock.ExitReadLock();
        }

        // An invalid-parameter status only drops this frame and is logged at Debug level; the next
        // frame is still attempted.
        if (status == DriverStatus.InvalidParameter)
        {
            _logger.LogDebug("'{DevicePath}' PushFrame parameter incorrect: S={FrameSequence}, W={Width}, H={Height}, BS={BufferSize}.", Path, frameSequence, width, height, buffer.Length);
            return;
        }

        // Aborted is treated like Success. Any other status throws, carrying the last P/Invoke
        // error code.
        if (status != DriverStatus.Success && status != DriverStatus.Aborted)
        {
            throw new SoftCameraException("IPDRV_PushFrame failed.", status, System.Runtime.InteropServices.Marshal.GetLastPInvokeError());
        }
    }

    private nint GetBuffer(int size)
    {
        // The buffer only grows. A smaller frame reuses the existing allocation, so its size never
        // shrinks between pushes.
        if (size > _bufferSize)
        {
            // Frees the old allocation before replacing it, so growing the buffer does not leave
            // the previous block allocated.
            FreeBuffer();

            // Alignment of at least 64KB to minimize paging issues.
            var alignedSize = (size + 0x10000) & ~0xFFFF;

            // The expression rounds up past size to a multiple of 0x10000. For example, 100
            // becomes 65536, 65535 becomes 65536, and 65536 becomes 131072.
            _cachedBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(alignedSize);
            _bufferSize = alignedSize;
        }

        return _cachedBuffer;
    }

    private void FreeBuffer()
    {
        // Checks _bufferSize rather than the pointer. Setting the size to 0 is what marks the
        // block as released, so a second call frees nothing.
        if (_bufferSize > 0)
        {
            System.Runtime.InteropServices.Marshal.FreeHGlobal(_cachedBuffer);
            _bufferSize = 0;
        }
    }

    /// <summary>Disposes IP driver device.</summary>
    public void Dispose()
    {
        // Only the first call continues; any later or concurrent call returns at once.
        if (Interlocked.Exchange(ref _disposed, 1) == 1)
        {
            return;
        }

        // The handle is disposed under the read lock, so this can overlap with a setter or a loop
        // iteration that holds the lock at the same time.
        _handleLock.EnterReadLock();

        try
        {
            _camDev.Dispose();
            _logger.LogDebug("'{DevicePath}' device handle disposed.", Path);
        }
        finally
        {
            _handleLock.ExitReadLock();
        }

        // Cancelling after the handle is disposed means the loop stops at its next check of the
        // token, or sooner if the driver returns a status that ends the loop.
        _eventLoopCts.Cancel();

        // Takes _bufferLock before the write lock, the same order PushFrame uses when it takes
        // _bufferLock and then the read lock. The write lock also waits for every current reader
        // to leave before the buffer is freed.
        lock (_bufferLock)
        {
            _handleLock.EnterWriteLock();

            try
            {
                FreeBuffer();
            }
            finally
            {
                _handleLock.ExitWriteLock();
            }
        }


        // These are disposed last, after every step above that needed the token source or the
        // lock.
        _eventLoopCts.Dispose();
        _handleLock.Dispose();

        _logger.LogDebug("'{DevicePath}' disposed.", Path);
    }
}
