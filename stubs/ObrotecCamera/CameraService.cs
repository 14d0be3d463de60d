// Stand-in camera: the camera gRPC API (the generated ObrotecService), answered from CameraState. The same instance
// serves gRPC over IP (Kestrel) and the calls tunnelled through HLink (grpc/normal_rpc, grpc/stream_unary, grpc/unary_stream).
// Only the rpcs the project's clients call are overridden; the others answer Unimplemented like the generated base.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Obrotec.CameraProto;
using Obrotec.Device.Model;
using StatusCode = Obrotec.CameraProto.StatusCode;
using Range = Obrotec.CameraProto.Range;

namespace ObrotecCamera;

/// <summary>
/// Answers each overridden camera rpc from the shared CameraState, mostly under its Sync lock, so a
/// value set through one transport is what a later get reads through either. Bad input comes back
/// as a DeviceStatus (or command response) with code Failed and a message, not as a gRPC error;
/// only GetLogFiles throws an RpcException itself. Firmware goes VerifyIntegrity (keeps the
/// announced MD5), then UpgradeImage or UpgradeDevice (checks the MD5 and keeps the image and its
/// cpio version as pending), then UpgradeVerify, which commits only while CameraState holds an
/// unverified image MD5 equal to the upload's.
/// </summary>
public sealed class CameraService(CameraState state, Action reboot, string? optionCaPath = null) : ObrotecService.ObrotecServiceBase
{
    private static Task<DeviceStatus> Ok() => Task.FromResult(new DeviceStatus { Code = StatusCode.Ok, Message = "" });
    private static Task<DeviceStatus> Failed(string message) => Task.FromResult(new DeviceStatus { Code = StatusCode.Failed, Message = message });

    private static Range PanRange => new() { Min = CameraState.PanMin, Max = CameraState.PanMax };
    private static Range TiltRange => new() { Min = CameraState.TiltMin, Max = CameraState.TiltMax };
    private static Range ZoomRange => new() { Min = CameraState.ZoomMin, Max = CameraState.ZoomMax };
    private static Range BrightnessRange => new() { Min = CameraState.BrightnessMin, Max = CameraState.BrightnessMax };
    private static Range SaturationRange => new() { Min = CameraState.SaturationMin, Max = CameraState.SaturationMax };

    // Device

    public override Task<DeviceVersion> GetDeviceVersion(Empty request, ServerCallContext context)
    {
        lock (state.Sync)
            return Task.FromResult(new DeviceVersion { Version = state.FirmwareVersion, VersionState = state.VersionState });
    }

    public override Task<DeviceStatus> Reset(Empty request, ServerCallContext context)
    {
        reboot();
        return Ok();
    }

    public override Task<Timestamp> GetTime(Empty request, ServerCallContext context) =>
        Task.FromResult(Timestamp.FromDateTime(state.Now));

    public override Task<DeviceStatus> SetTime(Timestamp request, ServerCallContext context)
    {
        lock (state.Sync) state.ClockOffset = request.ToDateTime() - DateTime.UtcNow;
        return Ok();
    }

    public override Task<Uptime> GetUptime(Empty request, ServerCallContext context)
    {
        lock (state.Sync)
            return Task.FromResult(new Uptime { Uptime_ = (float)(DateTime.UtcNow - state.BootedAt).TotalSeconds });
    }

    /// <summary>The App file is the error log, a line a chunk; the camera keeps no other log file.</summary>
    public override async Task GetLogFiles(LogFile request, IServerStreamWriter<Chunk> responseStream, ServerCallContext context)
    {
        if (request.File != LogFiles.App)
            throw new RpcException(new Status(Grpc.Core.StatusCode.NotFound, $"No {request.File} log on this camera."));
        List<string> lines;
        lock (state.Sync) lines = [.. state.ErrorLog];
        foreach (var line in lines)
            await responseStream.WriteAsync(new Chunk { Content = ByteString.CopyFromUtf8(line + "\n") });
    }

    public override Task<GetFeatures> GetDeviceFeatures(Empty request, ServerCallContext context)
    {
        var reply = new GetFeatures();
        foreach (var feature in System.Enum.GetValues<Feature>().Distinct())
            reply.GetFeatures_.Add(new GetFeatures.Types.getFeature { Feature = feature, Supported = true, Enabled = state.IsFeatureEnabled((int)feature) });
        return Task.FromResult(reply);
    }

    public override Task<ConnectedCameraStatusList> GetConnectedCamerasStatus(Empty request, ServerCallContext context)
    {
        var reply = new ConnectedCameraStatusList();
        var now = (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
        lock (state.Sync)
        {
            for (var i = 0; i <= state.SecondaryCameras; i++)
            {
                reply.Cameras.Add(new ConnectedCameraStatus
                {
                    Serial = i == 0 ? state.Serial : $"{state.Serial}-{i + 1}",
                    LastSeenTimestamp = now,
                    DirectorStatus = i == 0 ? DirectorStatus.Primary : DirectorStatus.Secondary,
                    Availability = Availability.Operational,
                    ProductName = (state.Model == DeviceModel.Crew ? DeviceModel.L1 : state.Model).GetDeviceName(),
                    SwVersion = state.FirmwareVersion,
                });
            }
        }
        return Task.FromResult(reply);
    }

    public override Task<DeviceStatus> FarEndSpeakerStatus(SpeakerStatus request, ServerCallContext context)
    {
        if (request.SampleRate <= 0) return Failed($"Invalid sample rate {request.SampleRate}.");
        lock (state.Sync) state.FarEndSpeaker = (request.SampleRate, request.PeakLevel.ToByteArray());
        return Ok();
    }

    // PTZ

    public override Task<PTZ> GetPTZ(Empty request, ServerCallContext context)
    {
        lock (state.Sync)
        {
            return Task.FromResult(new PTZ
            {
                Pan = state.Pan, Tilt = state.Tilt, Zoom = state.Zoom,
                RangePan = PanRange, RangeTilt = TiltRange, RangeZoom = ZoomRange, RangeDzoom = ZoomRange,
                DefaultPan = 0, DefaultTilt = 0, DefaultZoom = CameraState.ZoomMin,
            });
        }
    }

    public override Task<DeviceStatus> SetPTZ(PTZ request, ServerCallContext context)
    {
        if (!CameraState.InPtzRange(request.Pan, request.Tilt, request.Zoom))
            return Failed($"PTZ ({request.Pan}, {request.Tilt}, {request.Zoom}) out of range.");
        lock (state.Sync) (state.Pan, state.Tilt, state.Zoom) = (request.Pan, request.Tilt, request.Zoom);
        return Ok();
    }

    public override Task<SingleNormalizedPTZEntry> GetPan(Empty request, ServerCallContext context)
    {
        lock (state.Sync) return Normalized((double)state.Pan / CameraState.PanMax);
    }

    public override Task<SingleNormalizedPTZEntry> GetTilt(Empty request, ServerCallContext context)
    {
        lock (state.Sync) return Normalized((double)state.Tilt / CameraState.TiltMax);
    }

    public override Task<SingleNormalizedPTZEntry> GetZoom(Empty request, ServerCallContext context)
    {
        lock (state.Sync) return Normalized((double)(state.Zoom - CameraState.ZoomMin) / (CameraState.ZoomMax - CameraState.ZoomMin));
    }

    private Task<SingleNormalizedPTZEntry> Normalized(double value) =>
        Task.FromResult(new SingleNormalizedPTZEntry { Value = value, ZoomFactor = state.Zoom / 100.0 });

    public override Task<DeviceStatus> SetPan(SingleNormalizedPTZEntry request, ServerCallContext context)
    {
        if (request.Value is < -1 or > 1) return Failed($"Pan {request.Value} out of range [-1, 1].");
        lock (state.Sync) state.Pan = (int)Math.Round(request.Value * CameraState.PanMax);
        return Ok();
    }

    public override Task<DeviceStatus> SetTilt(SingleNormalizedPTZEntry request, ServerCallContext context)
    {
        if (request.Value is < -1 or > 1) return Failed($"Tilt {request.Value} out of range [-1, 1].");
        lock (state.Sync) state.Tilt = (int)Math.Round(request.Value * CameraState.TiltMax);
        return Ok();
    }

    public override Task<DeviceStatus> SetZoom(SingleNormalizedPTZEntry request, ServerCallContext context)
    {
        if (request.Value is < 0 or > 1) return Failed($"Zoom {request.Value} out of range [0, 1].");
        lock (state.Sync) state.Zoom = CameraState.ZoomMin + (int)Math.Round(request.Value * (CameraState.ZoomMax - CameraState.ZoomMin));
        return Ok();
    }

    /// <summary>Set stores the current value for the next boot, Clear forgets it, Restore goes back to it.</summary>
    public override Task<DeviceStatus> ControlSetting(Setting request, ServerCallContext context)
    {
        lock (state.Sync)
        {
            switch (request.SettingType, request.SettingCtrl)
            {
                case (SettingType.PersistentPtz, SettingCtrl.Set): state.PersistedPtz = (state.Pan, state.Tilt, state.Zoom); break;
                case (SettingType.PersistentPtz, SettingCtrl.Clear): state.PersistedPtz = null; break;
                case (SettingType.PersistentPtz, SettingCtrl.Restore): (state.Pan, state.Tilt, state.Zoom) = state.PersistedPtz ?? (0, 0, CameraState.ZoomMin); break;
                case (SettingType.ImageAdjustments, SettingCtrl.Set): state.PersistedImage = (state.Brightness, state.Saturation); break;
                case (SettingType.ImageAdjustments, SettingCtrl.Clear): state.PersistedImage = null; break;
                case (SettingType.ImageAdjustments, SettingCtrl.Restore): (state.Brightness, state.Saturation) = state.PersistedImage ?? (CameraState.BrightnessDefault, CameraState.SaturationDefault); break;
                default: return Failed($"Setting {request.SettingType}/{request.SettingCtrl} not supported.");
            }
        }
        return Ok();
    }

    // Image settings

    public override Task<Brightness> GetBrightness(Empty request, ServerCallContext context)
    {
        lock (state.Sync)
            return Task.FromResult(new Brightness { Brightness_ = state.Brightness, Range = BrightnessRange, DefaultBrightness = CameraState.BrightnessDefault });
    }

    public override Task<DeviceStatus> SetBrightness(Brightness request, ServerCallContext context)
    {
        if (!CameraState.InBrightnessRange(request.Brightness_)) return Failed($"Brightness {request.Brightness_} out of range.");
        lock (state.Sync) state.Brightness = request.Brightness_;
        return Ok();
    }

    public override Task<Saturation> GetSaturation(Empty request, ServerCallContext context)
    {
        lock (state.Sync)
            return Task.FromResult(new Saturation { Saturation_ = state.Saturation, Range = SaturationRange, DefaultSaturation = CameraState.SaturationDefault });
    }

    public override Task<DeviceStatus> SetSaturation(Saturation request, ServerCallContext context)
    {
        if (!CameraState.InSaturationRange(request.Saturation_)) return Failed($"Saturation {request.Saturation_} out of range.");
        lock (state.Sync) state.Saturation = request.Saturation_;
        return Ok();
    }

    // Framing and other CNN features

    public override Task<CNNStatus> GetCnnFeatureStatus(CnnFeature request, ServerCallContext context)
    {
        var enabled = state.IsFeatureEnabled((int)request.Feature);
        return Task.FromResult(new CNNStatus
        {
            Code = StatusCode.Ok,
            Enabled = enabled,
            FbeStatus = new FBEStatus { FbeEnabled = enabled },
            AzStatus = new AZStatus { AzEnabled = enabled, NetworkConfigured = true },
        });
    }

    /// <summary>Start turns a feature on, Stop turns it off.</summary>
    public override Task<DeviceStatus> SetCnnFeature(CnnFeature request, ServerCallContext context)
    {
        if (!System.Enum.IsDefined(request.Feature)) return Failed($"Feature {(int)request.Feature} not supported.");
        state.SetFeature((int)request.Feature, (int)request.Mode == (int)Mode.Start);
        return Ok();
    }

    public override Task<DirectorMode> GetDirectorMode(Empty request, ServerCallContext context)
    {
        lock (state.Sync) return Task.FromResult(new DirectorMode { Mode = state.DirectorMode });
    }

    public override Task<DeviceStatus> SetDirectorMode(DirectorMode request, ServerCallContext context)
    {
        if (!CameraState.DirectorModes.Contains(request.Mode)) return Failed($"Director mode '{request.Mode}' not supported.");
        lock (state.Sync) state.DirectorMode = request.Mode;
        return Ok();
    }

    public override Task<DirectorModes> GetSupportedDirectorModes(Empty request, ServerCallContext context)
    {
        var reply = new DirectorModes();
        reply.Modes.AddRange(CameraState.DirectorModes.Select(m => new DirectorMode { Mode = m }));
        return Task.FromResult(reply);
    }

    public override Task<FocusArea> GetFocusArea(Empty request, ServerCallContext context)
    {
        lock (state.Sync) return Task.FromResult(new FocusArea { Left = state.FocusLeft, Right = state.FocusRight, Depth = state.FocusDepth });
    }

    public override Task<DeviceStatus> SetFocusArea(FocusArea request, ServerCallContext context)
    {
        if (request.Left is < 0 or > 100 || request.Right is < 0 or > 100 || request.Depth is < 0 or > 100 || request.Left > request.Right)
            return Failed($"Focus area (left {request.Left}, right {request.Right}, depth {request.Depth}) out of range.");
        lock (state.Sync) (state.FocusLeft, state.FocusRight, state.FocusDepth) = (request.Left, request.Right, request.Depth);
        return Ok();
    }

    public override Task<FocusAreaPersonListReply> GetFocusAreaPersonList(Empty request, ServerCallContext context) =>
        Task.FromResult(PersonList());

    /// <summary>The people in view, once a second until the caller ends the stream.</summary>
    public override async Task GetFocusAreaPersonStream(Empty request, IServerStreamWriter<FocusAreaPersonListReply> responseStream, ServerCallContext context)
    {
        try
        {
            while (!context.CancellationToken.IsCancellationRequested)
            {
                await responseStream.WriteAsync(PersonList());
                await Task.Delay(1000, context.CancellationToken);
            }
        }
        catch (OperationCanceledException) { }
    }

    private FocusAreaPersonListReply PersonList()
    {
        var reply = new FocusAreaPersonListReply();
        reply.PersonCoords.AddRange(state.PeopleInZone().Select(p => new PersonCoords { Id = p.Id, X = p.X, Y = p.Y, IsInside = p.Inside }));
        return reply;
    }

    // XU pass-through

    public override Task<GetCommandResponse> GetCommand(GetCommandRequest request, ServerCallContext context)
    {
        lock (state.Sync)
        {
            if (request.Function == GetCommandRequest.Types.GetFunction.Cur
                && state.XuControls.TryGetValue((new Guid(request.Guid.Span), request.Control), out var payload))
                return Task.FromResult(new GetCommandResponse { StatusCode = StatusCode.Ok, Payload = ByteString.CopyFrom(payload) });
        }
        return Task.FromResult(new GetCommandResponse { StatusCode = StatusCode.Failed });
    }

    public override Task<SetCommandResponse> SetCommand(SetCommandRequest request, ServerCallContext context)
    {
        if (request.Guid.Length != 16) return Task.FromResult(new SetCommandResponse { StatusCode = StatusCode.Failed });
        lock (state.Sync) state.XuControls[(new Guid(request.Guid.Span), request.Control)] = request.Payload.ToByteArray();
        return Task.FromResult(new SetCommandResponse { StatusCode = StatusCode.Ok });
    }

    // Feature options (option certificates): accepted by the rule agreed with stubs/UpdateServer (OptionCertificateRule)

    public override async Task<DeviceStatus> AddOptionCertificate(IAsyncStreamReader<Chunk> requestStream, ServerCallContext context)
    {
        var data = await ReadAll(requestStream, context);
        string name;
        try
        {
            var text = Encoding.UTF8.GetString(data);
            using var certificate = text.Contains("-----BEGIN CERTIFICATE-----")
                ? X509Certificate2.CreateFromPem(text)
                : X509CertificateLoader.LoadCertificate(data);
            if (OptionCertificateRule.Refusal(certificate, state.Serial, optionCaPath) is { } refusal)
            {
                state.Log($"option certificate refused: {refusal}");
                return new DeviceStatus { Code = StatusCode.Failed, Message = refusal };
            }
            name = certificate.GetNameInfo(X509NameType.SimpleName, forIssuer: false);
        }
        catch (CryptographicException ex)
        {
            return new DeviceStatus { Code = StatusCode.Failed, Message = $"Invalid option certificate: {ex.Message}" };
        }
        lock (state.Sync)
        {
            state.OptionCertificates.RemoveAll(c => c.Name == name);
            state.OptionCertificates.Add((name, data));
        }
        return new DeviceStatus { Code = StatusCode.Ok, Message = "" };
    }

    public override Task<OptionCertificates> GetOptionCertificates(Empty request, ServerCallContext context)
    {
        var reply = new OptionCertificates();
        lock (state.Sync)
            reply.Certificates.AddRange(state.OptionCertificates.Select(c =>
                new OptionCertificates.Types.OptionCertificate { Name = c.Name, Certificate = ByteString.CopyFrom(c.Certificate) }));
        return Task.FromResult(reply);
    }

    // Firmware upgrade over IP (the order of 016 IpUpgrader): VerifyIntegrity announces the MD5 of the image,
    // UpgradeImage uploads it (a cpio archive whose version entry names the new version), Reset boots it unverified,
    // UpgradeVerify uploads the same image again to commit it.

    public override Task<DeviceStatus> VerifyIntegrity(VerificationRequest request, ServerCallContext context)
    {
        if (request.Format != VerificationFormat.Md5Sum) return Failed($"Verification format {request.Format} not supported.");
        if (request.Data.Length != 16) return Failed("An MD5 checksum has 16 bytes.");
        lock (state.Sync)
        {
            if (state.UploadedImage != null && !MD5.HashData(state.UploadedImage).SequenceEqual(request.Data.ToByteArray()))
                return Failed("Firmware image checksum mismatch.");
            state.ExpectedImageMd5 = request.Data.ToByteArray();
        }
        return Ok();
    }

    public override Task<DeviceStatus> UpgradeImage(IAsyncStreamReader<Chunk> requestStream, ServerCallContext context) =>
        ReceiveImage(requestStream, context);

    public override Task<DeviceStatus> UpgradeDevice(IAsyncStreamReader<Chunk> requestStream, ServerCallContext context) =>
        ReceiveImage(requestStream, context);

    private async Task<DeviceStatus> ReceiveImage(IAsyncStreamReader<Chunk> requestStream, ServerCallContext context)
    {
        var image = await ReadAll(requestStream, context);
        var version = FirmwareImages.CpioVersion(image);
        lock (state.Sync)
        {
            if (state.ExpectedImageMd5 != null && !MD5.HashData(image).SequenceEqual(state.ExpectedImageMd5))
                return new DeviceStatus { Code = StatusCode.Failed, Message = "Firmware image checksum mismatch." };
            if (version == null)
                return new DeviceStatus { Code = StatusCode.Failed, Message = "Invalid firmware image: no version entry." };
            state.UploadedImage = image;
            state.PendingFirmwareVersion = version;
        }
        state.Log($"upgrade image {version} accepted, runs after reboot");
        return new DeviceStatus { Code = StatusCode.Ok, Message = "" };
    }

    public override async Task<DeviceStatus> UpgradeVerify(IAsyncStreamReader<Chunk> requestStream, ServerCallContext context)
    {
        var image = await ReadAll(requestStream, context);
        lock (state.Sync)
        {
            if (state.UnverifiedImageMd5 == null)
                return new DeviceStatus { Code = StatusCode.Failed, Message = "No unverified firmware to commit." };
            if (!MD5.HashData(image).SequenceEqual(state.UnverifiedImageMd5))
                return new DeviceStatus { Code = StatusCode.Failed, Message = "Image differs from the running firmware." };
            state.CommitFirmware();
        }
        return new DeviceStatus { Code = StatusCode.Ok, Message = "" };
    }

    private static async Task<byte[]> ReadAll(IAsyncStreamReader<Chunk> requestStream, ServerCallContext context)
    {
        using var data = new MemoryStream();
        while (await requestStream.MoveNext(context.CancellationToken))
            requestStream.Current.Content.WriteTo(data);
        return data.ToArray();
    }
}
