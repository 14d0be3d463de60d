using System.Collections.Immutable;
using System.Globalization;
using Obrotec.Device.Client.Usb.Models;
using MessagePack;

namespace Obrotec.Device.Client.Usb;

/// <summary>
/// Represents a H-Link command or query.
/// </summary>
public class HLinkMessage
{
    #region Predefined commands

    /// <summary>
    /// Commands carry no response type, so their ReplyName is always empty and no reply is matched
    /// for them.
    /// </summary>
    public static readonly HLinkMessage AutozoomStartSnooping = Command("autozoom/start-snooping", null);
    public static readonly HLinkMessage AutozoomStopSnooping = Command("autozoom/stop-snooping", null);
    public static readonly HLinkMessage CamctrlReboot = Command("camctrl/reboot", null);
    public static readonly HLinkMessage ColorPresetRestore = Command("color_preset/restore", typeof(SetColorPreset));
    public static readonly HLinkMessage ColorPresetSet = Command("color_preset/set", typeof(SetColorPreset));
    /// <summary>
    /// A raw int request is written as the 4 bytes from BitConverter, in the host's byte order, not
    /// as MessagePack.
    /// </summary>
    public static readonly HLinkMessage ColorSetSaturation = Command("color/set_saturation", typeof(int), true);
    /// <summary>
    /// A raw bool request is a single byte from BitConverter.
    /// </summary>
    public static readonly HLinkMessage ExposureSetAuto = Command("exposure/set_auto", typeof(bool), true);
    public static readonly HLinkMessage ExposureSetBrightness = Command("exposure/set_brightness", typeof(int), true);
    public static readonly HLinkMessage FaceBasedExposureDisable = Command("face-based-exposure/disable", null);
    public static readonly HLinkMessage FaceBasedExposureEnable = Command("face-based-exposure/enable", null);
    public static readonly HLinkMessage PeopleCountStart = Command("people_count/start", null);
    public static readonly HLinkMessage PeopleCountStop = Command("people_count/stop", null);
    public static readonly HLinkMessage PresetRestore = Command("preset/restore", typeof(SetPreset));
    public static readonly HLinkMessage PresetSet = Command("preset/set", typeof(SetPreset));
    public static readonly HLinkMessage ProdinfoSetMsgpack = Command("prodinfo/set_msgpack", typeof(CameraModeInfoWrite));

    #endregion

    #region Predefined queries

    public static readonly HLinkMessage AutozoomDisable = Query("autozoom/disable", null, typeof(AutozoomResponse));
    public static readonly HLinkMessage AutozoomEnable = Query("autozoom/enable", null, typeof(AutozoomResponse));
    public static readonly HLinkMessage AutozoomSetMode = Query("autozoom/set-mode", typeof(AutozoomRequest), typeof(AutozoomResponse));
    public static readonly HLinkMessage AutozoomStatus = Query("autozoom/status", null, typeof(AutozoomResponse));
    public static readonly HLinkMessage CamctrlQueryStreamStatus = Query("camctrl/query_stream_status", null, typeof(List<StreamStatus>));
    public static readonly HLinkMessage CamctrlGetTime = Query("camctrl/get_time", null, typeof(GetTimeResponse));
    public static readonly HLinkMessage CamctrlSetTime = Query("camctrl/set_time", typeof(SetTimeRequest), typeof(SetTimeResponse));
    /// <summary>
    /// The reply is read as the first 8 bytes of the buffer via BitConverter, not as MessagePack.
    /// </summary>
    public static readonly HLinkMessage CamctrlUptime = Query("camctrl/uptime", null, typeof(double), responseIsRaw: true);
    public static readonly HLinkMessage ColorGetSaturation = Query("color/get_saturation", null, typeof(int));
    /// <summary>
    /// This query uses an explicit reply name instead of the default "&lt;name&gt;_reply" form.
    /// </summary>
    public static readonly HLinkMessage ErrorLoggerErase = Query("error_logger/erase", replyName: "error_logger/erase_done", null, typeof(int));
    public static readonly HLinkMessage ErrorLoggerReadSimple = Query("error_logger/read_simple", null, typeof(GetLogResponse));
    public static readonly HLinkMessage ExposureGetBrightness = Query("exposure/get_brightness", null, typeof(int));
    public static readonly HLinkMessage FaceBasedExposureStatus = Query("face-based-exposure/status", null, typeof(FaceBasedExposureStatus));
    public static readonly HLinkMessage GrpcNormalRpc = Query("grpc/normal_rpc", typeof(TunneledGrpcRequest), typeof(TunneledGrpcResponse));
    public static readonly HLinkMessage GrpcStreamUnary = Query("grpc/stream_unary", typeof(TunneledGrpcRequest), typeof(TunneledGrpcResponse));
    public static readonly HLinkMessage GrpcUnaryStream = Query("grpc/unary_stream", typeof(TunneledGrpcRequest), typeof(TunneledGrpcResponse));
    public static readonly HLinkMessage HcpWrite = Query("hcp/write", typeof(HcpWriteRequest), typeof(HcpWriteResponse));
    public static readonly HLinkMessage HpkRun = Query("hpk/run", typeof(HpkRunRequest), typeof(RunHpkResponse));
    public static readonly HLinkMessage ProdinfoGetMsgpack = Query("prodinfo/get_msgpack", null, typeof(ProductInfo));
    public static readonly HLinkMessage PtzCommandsGet = Query("ptz-commands/get", null, typeof(Ptz));
    public static readonly HLinkMessage PtzCommandsSet = Query("ptz-commands/set", typeof(Ptz), typeof(SetPtzResponse));
    public static readonly HLinkMessage PtzCommandsGetMax = Query("ptz-commands/get_max", null, typeof(Ptz));
    public static readonly HLinkMessage PtzCommandsGetMin = Query("ptz-commands/get_min", null, typeof(Ptz));

    #endregion

    #region Predefined subscriptions

    public static readonly HLinkMessage AutozoomFraming = Subscribe("autozoom/framing", typeof(Framing));
    public static readonly HLinkMessage AutozoomPlazaFraming = Subscribe("autozoom/plaza/framing", typeof(GalleryViewFramings));
    public static readonly HLinkMessage AutozoomTransformedPredictions = Subscribe("autozoom/transformed-predictions", typeof(PredictionsContainer));
    public static readonly HLinkMessage CamctrlStreamStatus = Subscribe("camctrl/stream_status", typeof(List<StreamStatus>));
    public static readonly HLinkMessage UpgraderStatus = Subscribe("upgrader/status", typeof(UpgradeStatus));

    #endregion

    /// <summary>
    /// Static fields initialize in textual order, so this set must stay below every message field
    /// or it would hold nulls. A message missing from this set is not reachable by name. The class
    /// does not override equality, so the set compares by reference.
    /// </summary>
    public static readonly ImmutableHashSet<HLinkMessage> AllMessages = new HashSet<HLinkMessage>()
    {
        AutozoomStartSnooping,
        AutozoomStopSnooping,
        CamctrlReboot,
        ColorPresetRestore,
        ColorPresetSet,
        ColorSetSaturation,
        ExposureSetAuto,
        ExposureSetBrightness,
        FaceBasedExposureDisable,
        FaceBasedExposureEnable,
        PeopleCountStart,
        PeopleCountStop,
        PresetRestore,
        PresetSet,
        ProdinfoSetMsgpack,
        AutozoomDisable,
        AutozoomEnable,
        AutozoomSetMode,
        AutozoomStatus,
        CamctrlQueryStreamStatus,
        CamctrlGetTime,
        CamctrlSetTime,
        CamctrlUptime,
        ColorGetSaturation,
        ErrorLoggerErase,
        ErrorLoggerReadSimple,
        ExposureGetBrightness,
        FaceBasedExposureStatus,
        GrpcNormalRpc,
        GrpcStreamUnary,
        GrpcUnaryStream,
        HcpWrite,
        HpkRun,
        ProdinfoGetMsgpack,
        PtzCommandsGet,
        PtzCommandsSet,
        PtzCommandsGetMax,
        PtzCommandsGetMin,
        AutozoomFraming,
        AutozoomPlazaFraming,
        AutozoomTransformedPredictions,
        CamctrlStreamStatus,
        UpgraderStatus
    }.ToImmutableHashSet();

    /// <summary>
    /// Built from AllMessages, so it must stay below it. ToImmutableDictionary throws on duplicate
    /// keys, so two messages with the same Name would fail type initialization.
    /// </summary>
    private static readonly ImmutableDictionary<string, HLinkMessage> MessagesByName =
        AllMessages.ToImmutableDictionary(m => m.Name, m => m);

    /// <summary>
    /// Create a H-Link command.
    /// </summary>
    /// <param name="name">The name of the command.</param>
    /// <param name="request">The type of the request.</param>
    /// <param name="requestIsRaw">If true the request is raw data i.e. not serialized.</param>
    /// <returns>A <see cref="HLinkMessage"/>.</returns>
    internal static HLinkMessage Command(string name, Type? request, bool requestIsRaw = false)
    {
        // The empty reply name is never exposed, because ReplyName returns "" whenever Response is
        // null.
        return new HLinkMessage(HLinkMessageType.Command, name, replyName: "", request, response: null, requestIsRaw, responseIsRaw: false);
    }

    /// <summary>
    /// Create a H-Link query.
    /// </summary>
    /// <param name="name">The name of the query.</param>
    /// <param name="request">The type of the request. Null of no request is needed.</param>
    /// <param name="response">The type of the response.</param>
    /// <param name="requestIsRaw">If true the request is raw data i.e. not serialized.</param>
    /// <param name="responseIsRaw">If true the response is raw data i.e. not serialized. With the caveat that the data is NOT Message Pack.</param>
    /// <returns></returns>
    internal static HLinkMessage Query(string name, Type? request, Type response, bool requestIsRaw = false, bool responseIsRaw = false)
    {
        // Default reply name, e.g. "camctrl/get_time" gives "camctrl/get_time_reply".
        return Query(name, replyName: $"{name}_reply", request, response, requestIsRaw, responseIsRaw);
    }

    /// <summary>
    /// Create a H-Link query.
    /// </summary>
    /// <param name="name">The name of the query.</param>
    /// <param name="replyName">The name of the reply.</param>
    /// <param name="request">The type of the request. Null of no request is needed.</param>
    /// <param name="response">The type of the response.</param>
    /// <param name="requestIsRaw">If true the request is raw data i.e. not serialized.</param>
    /// <param name="responseIsRaw">If true the response is raw data i.e. not serialized. With the caveat that the data is NOT Message Pack.</param>
    /// <returns></returns>
    internal static HLinkMessage Query(string name, string replyName, Type? request, Type response, bool requestIsRaw = false, bool responseIsRaw = false)
    {
        return new HLinkMessage(HLinkMessageType.Query, name, replyName, request, response, requestIsRaw, responseIsRaw);
    }

    /// <summary>
    /// Create a H-Link subscription.
    /// </summary>
    /// <param name="name">The name of the subscription.</param>
    /// <param name="response">The type of the response.</param>
    /// <returns>A <see cref="HLinkMessage"/>.</returns>
    internal static HLinkMessage Subscribe(string name, Type response)
    {
        // Subscriptions never send a request, so Request is always null and SerializeRequest
        // always throws for them.
        return new HLinkMessage(HLinkMessageType.Subscribe, name, replyName: name + "_reply", request: null, response, requestIsRaw: false, responseIsRaw: false);
    }

    /// <summary>
    /// Indicates whether this is a command or query.
    /// </summary>
    public HLinkMessageType MessageType { init => _messageType = value; }

    /// <summary>
    /// The name of the message.
    /// </summary>
    public string Name { get; init; }

    /// <summary>
    /// Empty when there is no response type, whatever reply name was stored.
    /// </summary>
    public string ReplyName => Response is null ? "" : _replyName;

    /// <summary>
    /// The type of the request.
    /// </summary>
    public Type? Request { get; init; }

    /// <summary>
    /// The type of the response.
    /// </summary>
    public Type? Response { get; init; }

    /// <summary>
    /// Is the request data raw i.e. is it not serialized?
    /// </summary>
    public bool RequestIsRaw { get; init; }

    /// <summary>
    /// Is the response data raw i.e. is it not serialized?
    /// </summary>
    public bool ResponseIsRaw { get; init; }

    private readonly string _replyName;

    private readonly HLinkMessageType _messageType;

    /// <summary>
    /// The constructor is private, so every instance comes from Command, Query or Subscribe.
    /// </summary>
    private HLinkMessage(HLinkMessageType messageType, string name, string replyName, Type? request, Type? response, bool requestIsRaw, bool responseIsRaw)
    {
        this.MessageType = messageType;
        this.Name = name;
        this._replyName = replyName;
        this.Request = request;
        this.Response = response;
        this.RequestIsRaw = requestIsRaw;
        this.ResponseIsRaw = responseIsRaw;
    }

    /// <summary>
    /// Serialize a value using the request <see cref="Type"/>.
    /// </summary>
    /// <param name="value">The value to serialize.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <typeparam name="T">Type of value.</typeparam>
    /// <returns>A byte array.</returns>
    public byte[] SerializeRequest<T>(T value, CancellationToken ct = default)
    {
        // The type must match exactly: a derived type or a nullable variant is rejected. When
        // Request is null this always throws, because typeof(T) is never null.
        if (Request != typeof(T))
        {
            throw new InvalidOperationException($"Request type mismatch for '{Name}'. Expected '{Request}', was '{typeof(T)}'.");
        }
        if (RequestIsRaw)
        {
            // In raw mode a null value yields an empty array.
            return SerializeRaw(Request, value);
        }
        // Serializes with the runtime Request type rather than T. The check above makes the two
        // identical.
        return MessagePackSerializer.Serialize(Request, value, cancellationToken: ct);
    }

    /// <summary>
    /// Deserialize data to a value using <see cref="Response"/> type.
    /// </summary>
    /// <param name="buffer">The buffer to deserialize.</param>
    /// <param name="ct">Cancelation token.</param>
    /// <typeparam name="T">The desired return type.</typeparam>
    /// <returns>The deserialized value.</returns>
    public T DeserializeResponse<T>(ReadOnlyMemory<byte> buffer, CancellationToken ct = default)
    {
        // The type must match exactly. When Response is null, as for commands, this always throws.
        if (Response != typeof(T))
        {
            throw new InvalidOperationException($"Response type mismatch for '{Name}'. Expected '{Response}', was '{typeof(T)}'.");
        }
        // Raw responses are plain BitConverter bytes, not MessagePack.
        if (ResponseIsRaw)
        {
            return DeserializeRaw<T>(buffer);
        }
        return MessagePackSerializer.Deserialize<T>(buffer, cancellationToken: ct);
    }

    public override string ToString()
    {
        return Name;
    }

    /// <summary>
    /// Only fixed-size primitives are supported: bool is 1 byte, int and uint 4, long, ulong and
    /// double 8. Any other type throws, even when the value is set.
    /// </summary>
    private static byte[] SerializeRaw(Type type, object? value)
    {
        if (value is null)
        {
            return Array.Empty<byte>();
        }
        else if (type == typeof(bool))
        {
            return BitConverter.GetBytes((bool)value);
        }
        else if (type == typeof(int))
        {
            return BitConverter.GetBytes((int)value);
        }
        else if (type == typeof(uint))
        {
            return BitConverter.GetBytes((uint)value);
        }
        else if (type == typeof(long))
        {
            return BitConverter.GetBytes((long)value);
        }
        else if (type == typeof(ulong))
        {
            return BitConverter.GetBytes((ulong)value);
        }
        else if (type == typeof(double))
        {
            return BitConverter.GetBytes((double)value);
        }
        else
        {
            throw new InvalidOperationException($"Serialization of raw {type} not supported.");
        }
    }

    /// <summary>
    /// BitConverter reads only the leading bytes it needs. A buffer shorter than the type's size
    /// throws, and extra bytes are ignored.
    /// </summary>
    private static object DeserializeRaw(Type type, ReadOnlyMemory<byte> buffer)
    {
        if (type == typeof(bool))
        {
            return BitConverter.ToBoolean(buffer.Span);
        }
        else if (type == typeof(int))
        {
            return BitConverter.ToInt32(buffer.Span);
        }
        else if (type == typeof(uint))
        {
            return BitConverter.ToUInt32(buffer.Span);
        }
        else if (type == typeof(long))
        {
            return BitConverter.ToInt64(buffer.Span);
        }
        else if (type == typeof(ulong))
        {
            return BitConverter.ToUInt64(buffer.Span);
        }
        else if (type == typeof(double))
        {
            return BitConverter.ToDouble(buffer.Span);
        }
        else
        {
            throw new InvalidOperationException($"Deserialization of raw {type} not supported.");
        }
    }

    private static T DeserializeRaw<T>(ReadOnlyMemory<byte> buffer)
    {
        try
        {
            // The boxed value already has type T, so ChangeType only unboxes it. It is still
            // routed through ChangeType so the cast to T compiles.
            return (T)Convert.ChangeType(DeserializeRaw(typeof(T), buffer), typeof(T), CultureInfo.InvariantCulture);
        }
        catch (InvalidCastException)
        {
            // Rethrown with the target type named; the original exception is not attached.
            throw new InvalidCastException($"Cannot cast deserialized object to type {typeof(T)}.");
        }
    }
}
