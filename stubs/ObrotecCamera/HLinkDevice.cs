// Stand-in camera: the USB side, an HLink device behind one vendor-specific interface (bulk IN and OUT) on the
// stand-in USB bus. It speaks what 017's HLink client sends (../shared/gaps/devices.md section 5):
//  - two zero-length writes reset the link; a single 0x00 byte is the salute, answered with "HLink v0";
//  - frames: 16-byte little-endian header (u32 req_id, u32 res_id, u16 flags, u16 name length, u32 payload length),
//    the UTF-8 name, the payload; writes arrive in chunks, so frames are reassembled;
//  - hlink-mb-subscribe / -unsubscribe carry a topic; the device publishes a frame named after a topic (a query's
//    "<name>_reply", or a topic such as upgrader/status) only while it is subscribed;
//  - bodies are MessagePack (017's models), except the raw int32/bool/double ones HLinkMessage marks as raw.
using System.Buffers.Binary;
using System.Text;
using MessagePack;
using Obrotec.Device.Model;
using Obrotec.Device.Client.Usb;
using Obrotec.Device.Client.Usb.Models;
using UsbDotNet;
using UsbDotNet.Bus;

namespace ObrotecCamera;

public sealed class HLinkDevice : IUsbDeviceFunction
{
    public const byte InterfaceNumber = 0;
    private static readonly byte[] SaluteReply = Encoding.ASCII.GetBytes("HLink v0");

    private readonly CameraState _state;
    private readonly GrpcTunnel _tunnel;
    private readonly Action _reboot;
    private readonly MemoryStream _input = new();
    private readonly HashSet<string> _subscribed = new();
    private IUsbDevicePort? _port;

    /// <summary>
    /// MessagePack builds each model's formatter on first use, which can take longer than the host's shortest reply
    /// timeouts (250 ms); a camera answers at once, so the formatters are built before the device plugs in.
    /// </summary>
    private static readonly Lazy<bool> FormattersBuilt = new(() =>
    {
        foreach (var type in HLinkMessage.AllMessages.SelectMany(m => new[] { m.Request, m.Response }).OfType<Type>().Distinct())
        {
            if (type.IsPrimitive) continue;
            var value = Activator.CreateInstance(type);
            MessagePackSerializer.Deserialize(type, MessagePackSerializer.Serialize(type, value));
        }
        return true;
    });

    public HLinkDevice(CameraState state, GrpcTunnel tunnel, Action reboot)
    {
        _ = FormattersBuilt.Value;
        _state = state;
        _tunnel = tunnel;
        _reboot = reboot;
    }

    public static UsbDeviceSpec Spec(CameraState state)
    {
        var (vid, pid) = state.Model.GetVidPid();
        return new UsbDeviceSpec(vid, pid, state.Serial,
            [new UsbInterfaceSpec(InterfaceNumber, UsbClass.VendorSpecific, 0, 0)], BcdUsb: 0x0320);
    }

    public void OnBulkOut(IUsbDevicePort port, byte interfaceNumber, byte[] data)
    {
        _port = port;
        if (data.Length == 0)
        {
            _input.SetLength(0);
            return;
        }
        if (_input.Length == 0 && data.Length == 1 && data[0] == 0)
        {
            port.BulkIn(InterfaceNumber, SaluteReply);
            return;
        }
        _input.Write(data);
        while (_input.Length >= 16)
        {
            var buffer = _input.GetBuffer();
            int nameLength = BinaryPrimitives.ReadUInt16LittleEndian(buffer.AsSpan(10));
            var payloadLength = (int)BinaryPrimitives.ReadUInt32LittleEndian(buffer.AsSpan(12));
            var frameLength = 16 + nameLength + payloadLength;
            // A large frame (a firmware package) comes in many chunks: wait for all of it before copying anything.
            if (_input.Length < frameLength) break;
            var name = Encoding.UTF8.GetString(buffer, 16, nameLength);
            var payload = buffer.AsSpan(16 + nameLength, payloadLength).ToArray();
            var rest = buffer.AsSpan(frameLength, (int)_input.Length - frameLength).ToArray();
            _input.SetLength(0);
            _input.Write(rest);
            Handle(name, payload);
        }
    }

    /// <summary>Sends a frame on a topic, if the host subscribed to it.</summary>
    public void Publish(string topic, byte[] payload)
    {
        lock (_subscribed)
            if (!_subscribed.Contains(topic)) return;
        var name = Encoding.UTF8.GetBytes(topic);
        var frame = new byte[16 + name.Length + payload.Length];
        BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(10), (ushort)name.Length);
        BinaryPrimitives.WriteUInt32LittleEndian(frame.AsSpan(12), (uint)payload.Length);
        name.CopyTo(frame, 16);
        payload.CopyTo(frame, 16 + name.Length);
        _port?.BulkIn(InterfaceNumber, frame);
    }

    private void Reply(HLinkMessage query, object? body) =>
        Publish(query.ReplyName, MessagePackSerializer.Serialize(query.Response!, body));

    private static T Read<T>(byte[] payload) => MessagePackSerializer.Deserialize<T>(payload);

    private void Handle(string name, byte[] payload)
    {
        var s = _state;
        switch (name)
        {
            case "hlink-mb-subscribe":
                lock (_subscribed) _subscribed.Add(Encoding.UTF8.GetString(payload));
                return;
            case "hlink-mb-unsubscribe":
                lock (_subscribed) _subscribed.Remove(Encoding.UTF8.GetString(payload));
                return;
        }

        var message = HLinkMessage.AllMessages.FirstOrDefault(m => m.Name == name);
        if (message == null)
        {
            s.Log($"unknown HLink message '{name}' ignored");
            return;
        }

        // Camera gRPC API through HLink (the service takes the state lock itself)
        if (name is "grpc/normal_rpc" or "grpc/stream_unary" or "grpc/unary_stream")
        {
            var call = Read<TunneledGrpcRequest>(payload);
            var (response, code, error) = _tunnel.Invoke(call.RpcMethodName, call.Payload ?? [], name, CancellationToken.None)
                .GetAwaiter().GetResult();
            Reply(message, new TunneledGrpcResponse { Payload = response, StatusCode = code, StatusErrorMessage = error });
            return;
        }

        lock (s.Sync)
        {
            switch (name)
            {
                // Device
                case "prodinfo/get_msgpack":
                    Reply(message, new ProductInfo
                    {
                        AppVersion = s.FirmwareVersion,
                        AutozoomEnabled = s.IsFeatureEnabled((int)Obrotec.CameraProto.Feature.Autozoom),
                        AutozoomMode = s.AutozoomMode,
                        FaceBasedExposureEnabled = s.IsFeatureEnabled((int)Obrotec.CameraProto.Feature.FaceBasedExposure),
                        Serial = s.Serial,
                        PtzPresets = new PtzPresets { P0 = PresetPtz(0) },
                        ColorPresets = new ColorPresets { Cp0 = PresetColor(0) },
                        CameraMode = s.CameraMode,
                        CameraModeFactory = "normal",
                        State = s.VersionState.ToString().ToLowerInvariant(),
                    });
                    break;
                case "prodinfo/set_msgpack":
                    s.CameraMode = Read<CameraModeInfoWrite>(payload).CameraMode;
                    break;
                case "camctrl/reboot":
                    _reboot();
                    break;
                case "camctrl/uptime":
                    Publish(message.ReplyName, BitConverter.GetBytes((DateTime.UtcNow - s.BootedAt).TotalSeconds));
                    break;
                case "camctrl/get_time":
                    Reply(message, new GetTimeResponse { Error = null, Time = s.Now });
                    break;
                case "camctrl/set_time":
                    s.ClockOffset = Read<SetTimeRequest>(payload).Time.ToUniversalTime() - DateTime.UtcNow;
                    Reply(message, new SetTimeResponse { Error = null, Success = "ok" });
                    break;
                case "camctrl/query_stream_status":
                    Reply(message, StreamStatus());
                    break;

                // PTZ and presets
                case "ptz-commands/get":
                    Reply(message, new Ptz { Pan = s.Pan, Tilt = s.Tilt, Zoom = s.Zoom });
                    break;
                case "ptz-commands/get_min":
                    Reply(message, new Ptz { Pan = CameraState.PanMin, Tilt = CameraState.TiltMin, Zoom = CameraState.ZoomMin });
                    break;
                case "ptz-commands/get_max":
                    Reply(message, new Ptz { Pan = CameraState.PanMax, Tilt = CameraState.TiltMax, Zoom = CameraState.ZoomMax });
                    break;
                case "ptz-commands/set":
                    var ptz = Read<Ptz?>(payload);
                    if (ptz == null || !CameraState.InPtzRange(ptz.Pan, ptz.Tilt, ptz.Zoom))
                    {
                        Reply(message, new SetPtzResponse { Errors = 1, Message = ptz == null ? "no ptz given" : $"ptz ({ptz.Pan}, {ptz.Tilt}, {ptz.Zoom}) out of range" });
                        break;
                    }
                    (s.Pan, s.Tilt, s.Zoom) = (ptz.Pan, ptz.Tilt, ptz.Zoom);
                    Reply(message, new SetPtzResponse { Errors = 0, Message = "ok" });
                    break;
                case "preset/set":
                    s.PtzPresets[Read<SetPreset>(payload).Preset] = (s.Pan, s.Tilt, s.Zoom);
                    break;
                case "preset/restore":
                    if (s.PtzPresets.TryGetValue(Read<SetPreset>(payload).Preset, out var preset)) (s.Pan, s.Tilt, s.Zoom) = preset;
                    break;

                // Image settings
                case "exposure/get_brightness":
                    Reply(message, s.Brightness);
                    break;
                case "exposure/set_brightness":
                    var brightness = BitConverter.ToInt32(payload);
                    if (CameraState.InBrightnessRange(brightness)) s.Brightness = brightness;
                    break;
                case "color/get_saturation":
                    Reply(message, s.Saturation);
                    break;
                case "color/set_saturation":
                    var saturation = BitConverter.ToInt32(payload);
                    if (CameraState.InSaturationRange(saturation)) s.Saturation = saturation;
                    break;
                // exposure/set_auto is accepted and dropped in this stub. It changes no state and
                // no setting, while a real camera switches its exposure control.
                case "exposure/set_auto":
                    break;
                case "color_preset/set":
                    s.ColorPresets[Read<SetColorPreset>(payload).ColorPreset] = (s.Brightness, s.Saturation);
                    break;
                case "color_preset/restore":
                    if (s.ColorPresets.TryGetValue(Read<SetColorPreset>(payload).ColorPreset, out var color)) (s.Brightness, s.Saturation) = color;
                    break;
                case "face-based-exposure/enable":
                case "face-based-exposure/disable":
                    s.SetFeature((int)Obrotec.CameraProto.Feature.FaceBasedExposure, name.EndsWith("enable", StringComparison.Ordinal));
                    break;
                case "face-based-exposure/status":
                    Reply(message, new FaceBasedExposureStatus
                    {
                        Timestamp = (ulong)(DateTime.UtcNow - s.BootedAt).TotalMilliseconds,
                        FbeEnabled = s.IsFeatureEnabled((int)Obrotec.CameraProto.Feature.FaceBasedExposure),
                    });
                    break;

                // Framing (autozoom)
                case "autozoom/enable":
                case "autozoom/disable":
                    s.SetFeature((int)Obrotec.CameraProto.Feature.Autozoom, name == "autozoom/enable");
                    Reply(message, Autozoom());
                    break;
                case "autozoom/set-mode":
                    s.AutozoomMode = Read<AutozoomRequest>(payload).Mode.ToString();
                    Reply(message, Autozoom());
                    break;
                case "autozoom/status":
                    Reply(message, Autozoom());
                    break;
                // Snooping and people counting only add a log line in this stub. Nothing is
                // started or stopped, while a real camera runs or halts the analysis these
                // messages name.
                case "autozoom/start-snooping":
                case "autozoom/stop-snooping":
                case "people_count/start":
                case "people_count/stop":
                    s.Log($"{name}");
                    break;

                // Log
                case "error_logger/read_simple":
                    Reply(message, new GetLogResponse { Error = 0, Log = Encoding.UTF8.GetBytes(string.Join("\n", s.ErrorLog)), StatusString = "ok" });
                    break;
                case "error_logger/erase":
                    s.ErrorLog.Clear();
                    Reply(message, 0);
                    break;

                // Firmware upgrade: hcp/write stores the package, hpk/run checks it and runs the upgrade, reported on
                // upgrader/status (see RunUpgrade).
                case "hcp/write":
                    var file = Read<HcpWriteRequest>(payload);
                    s.HcpFiles[file.Name] = file.FileData ?? [];
                    Reply(message, new HcpWriteResponse { Status = 0, StatusString = "ok" });
                    break;
                case "hpk/run":
                    var run = Read<HpkRunRequest>(payload);
                    var version = s.HcpFiles.TryGetValue(run.Filename, out var hpk) ? FirmwareImages.HpkAppVersion(hpk) : null;
                    if (version == null)
                    {
                        s.Log($"hpk/run '{run.Filename}' refused");
                        Reply(message, new RunHpkResponse { Error = 1, Result = hpk == null ? $"no file '{run.Filename}'" : "not an hpk package" });
                        break;
                    }
                    Reply(message, new RunHpkResponse { Error = 0, Result = "ok" });
                    _ = Task.Run(() => RunUpgrade(version, hpk!));
                    break;

                default:
                    s.Log($"HLink message '{name}' not handled");
                    break;
            }
        }
    }

    private Ptz PresetPtz(int index) =>
        _state.PtzPresets.TryGetValue(index, out var p) ? new Ptz { Pan = p.Pan, Tilt = p.Tilt, Zoom = p.Zoom } : new Ptz { Zoom = CameraState.ZoomMin };

    private ColorPreset PresetColor(int index) =>
        _state.ColorPresets.TryGetValue(index, out var c)
            ? new ColorPreset { Brightness = c.Brightness, Saturation = c.Saturation }
            : new ColorPreset { Brightness = CameraState.BrightnessDefault, Saturation = CameraState.SaturationDefault };

    private AutozoomResponse Autozoom() => new()
    {
        AutozoomActive = _state.IsFeatureEnabled((int)Obrotec.CameraProto.Feature.Autozoom),
        AutozoomMode = _state.AutozoomMode,
    };

    private List<StreamStatus> StreamStatus()
    {
        lock (_state.Sync)
            return [new StreamStatus { StreamName = "main", Active = _state.StreamActive, ResX = _state.StreamWidth, ResY = _state.StreamHeight }];
    }

    /// <summary>Publishes the stream status on camctrl/stream_status (after the video stream starts or stops).</summary>
    public void StreamStatusChanged() => Publish(HLinkMessage.CamctrlStreamStatus.Name, MessagePackSerializer.Serialize(StreamStatus()));

    /// <summary>
    /// A package of another version is flashed and needs a reboot ("done" with reboot set; it then runs unverified);
    /// the package of the version running unverified commits it ("done" without reboot).
    /// </summary>
    private async Task RunUpgrade(string version, byte[] package)
    {
        bool commit;
        lock (_state.Sync)
            commit = _state.FirmwareVersion == version && _state.VersionState == Obrotec.CameraProto.VersionState.Unverified;
        // The host opens its status stream once hpk/run has answered; give it the moment a flash takes.
        const int points = 4;
        // In this stub no firmware is written. Progress is four fixed points sent 200 ms apart. A
        // flashed package is only kept in memory as UploadedImage and PendingFirmwareVersion,
        // while a real camera writes the package to its flash.
        for (var i = 1; i <= points; i++)
        {
            await Task.Delay(200).ConfigureAwait(false);
            PublishStatus(new UpgradeStatus { Operation = commit ? "commit" : "flash", Offset = i, TotalPoints = points, ElapsedPoints = i });
        }
        if (commit)
        {
            _state.CommitFirmware();
        }
        else
        {
            lock (_state.Sync)
            {
                _state.UploadedImage = package;
                _state.PendingFirmwareVersion = version;
            }
            _state.Log($"firmware package {version} flashed, runs after reboot");
        }
        PublishStatus(new UpgradeStatus { Operation = "done", TotalPoints = points, ElapsedPoints = points, RebootNeeded = !commit });
    }

    private void PublishStatus(UpgradeStatus status) =>
        Publish(HLinkMessage.UpgraderStatus.Name, MessagePackSerializer.Serialize(status));
}
