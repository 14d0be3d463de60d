/*
 * Serves a hardware plugin protocol over a named pipe. Start wires connect, disconnect and query
 * callbacks into the pipe server, and each query's UTF-8 request is split into a method name
 * followed by positional string parameters. A per-client dictionary holds a null placeholder after
 * connect, a ClientContext once Initialize succeeds, and no entry after disconnect, so a client
 * has to connect and then initialize before most methods are dispatched. MapMethodAndInvoke sends
 * each name to one of the injected API objects along with the stored context, and QueryHandler
 * turns any exception into a JSON GenericResponse carrying a ReturnCode. Initialize builds the
 * context from manifest data when that data yields device models, and otherwise from a
 * comma-separated product list parameter.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using Obrotec.Device.Model;
using Obrotec.Evritra.Tsms.HwPluginServer.Api;
using Obrotec.NamedPipeServer;
using Obrotec.Sdk;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Status;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Power;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Accessories;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Control;
using Obrotec.Evritra.Tsms.HwPluginServer.Exceptions;
using Microsoft.Extensions.Logging;
using Obrotec.Evritra.Tsms.HwPluginServer.Manifest;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Events;
using Obrotec.Evritra.Tsms.HwPluginServer.Extensions;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Error;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Reset;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk;

namespace Obrotec.Evritra.Tsms.HwPluginServer;

/// <summary>
/// Implementation of the Obrotec Tsms Hardware Plugin Server (v1) interface.
/// </summary>
public sealed class TsmsHwPluginServerV1 : ITsmsHwPluginServerV1
{
    private readonly ILogger<TsmsHwPluginServerV1> _logger;
    private readonly IPipeServerV1 _pipeServer;
    private readonly IControlApi _controlApi;
    private readonly IAccessoriesApi _accessoriesApi;
    private readonly IPowerApi _powerApi;
    private readonly IStatusApi _statusApi;
    private readonly IFunctionsApi _functionsApi;
    private readonly IEventsApi _eventsApi;
    private readonly IErrorApi _errorApi;
    private readonly IResetApi _resetApi;
    private readonly IMetadataApi _metadataApi;
    private readonly IBulkApi _bulkApi;
    /// <summary>
    /// Keyed by pipe client ID. A key whose value is null means the client is connected but not yet
    /// initialized; a missing key means the client never connected or has already disconnected.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, ClientContext> _clientContext = [];

    /// <summary>
    /// Default constructor
    /// </summary>
    /// <param name="loggerFactory">Logger factory</param>
    /// <param name="pipeServer">Pipe server</param>
    public TsmsHwPluginServerV1(
        ILoggerFactory loggerFactory,
        IPipeServerV1 pipeServer,
        ISdk sdk)
        : this(loggerFactory?.CreateLogger<TsmsHwPluginServerV1>(),
               pipeServer,
               new ControlApi(loggerFactory?.CreateLogger<ControlApi>()),
               new AccessoriesApi(loggerFactory?.CreateLogger<AccessoriesApi>(), sdk),
               new PowerApi(loggerFactory?.CreateLogger<PowerApi>(), sdk),
               new StatusApi(loggerFactory?.CreateLogger<StatusApi>(), sdk),
               new FunctionsApi(loggerFactory?.CreateLogger<FunctionsApi>(), sdk),
               new EventsApi(loggerFactory?.CreateLogger<EventsApi>(), sdk),
               new ErrorApi(loggerFactory?.CreateLogger<ErrorApi>()),
               new ResetApi(loggerFactory?.CreateLogger<ResetApi>(), sdk),
               new MetadataApi(loggerFactory?.CreateLogger<MetadataApi>(), sdk),
               new BulkApi(loggerFactory?.CreateLogger<BulkApi>(), sdk))
    { }

    /// <summary>
    /// Constructor for dependency injection.
    /// </summary>
    /// <param name="controlApi">Control API instance</param>
    /// <param name="powerApi">Power API instance</param>
    /// <param name="statusApi">Status API instance</param>
    /// <param name="pipeServer">Pipe server</param>
    /// <param name="logger">Logger</param>
    internal TsmsHwPluginServerV1(
        ILogger<TsmsHwPluginServerV1> logger,
        IPipeServerV1 pipeServer,
        IControlApi controlApi,
        IAccessoriesApi accessoriesApi,
        IPowerApi powerApi,
        IStatusApi statusApi,
        IFunctionsApi functionsApi,
        IEventsApi eventsApi,
        IErrorApi errorApi,
        IResetApi resetApi,
        IMetadataApi metadataApi,
        IBulkApi bulkApi)
    {
        // A null logger is accepted, because every log call in this class goes through the
        // null-conditional operator.
        _logger = logger;
        _pipeServer = pipeServer;
        _controlApi = controlApi;
        _accessoriesApi = accessoriesApi;
        _powerApi = powerApi;
        _statusApi = statusApi;
        _functionsApi = functionsApi;
        _eventsApi = eventsApi;
        _errorApi = errorApi;
        _resetApi = resetApi;
        _metadataApi = metadataApi;
        _bulkApi = bulkApi;
    }

    /// <summary>
    /// AddOrUpdate stores the given context whether or not the key exists, so the returned value is
    /// the same instance that was passed in. It also adds a client ID that is absent.
    /// </summary>
    internal ClientContext SetContext(ClientContext context)
    {
        return _clientContext.AddOrUpdate(context.ClientId, context, (_, _) =>
        {
            return context;
        });
    }

    /// <inheritdoc/>
    public async Task Start(string pipeName = "ObrotecTsmsHwPlugin_v1", CancellationToken ct = default)
    {
        // The callbacks are assigned before the pipe server starts, so a client that connects
        // immediately is routed to these handlers.
        _pipeServer.OnConnect = ConnectHandler;
        _pipeServer.OnDisconnect = DisconnectHandler;
        _pipeServer.OnQuery = QueryHandler;
        await _pipeServer.Start(pipeName,
                                4,
                                2097152,
                                10000,
                                ct)
                         .ConfigureAwait(false);
    }

    private Task ConnectHandler(Guid clientId, CancellationToken token)
    {
        _logger?.LogInformation("TSMS client connected: {ClientId}.", clientId);
        // TryAdd leaves an existing entry untouched, so a repeated connect event for the same ID
        // keeps any context already stored. The null value marks the client as connected but
        // uninitialized.
        _clientContext.TryAdd(clientId, null);
        return Task.CompletedTask;
    }

    private Task DisconnectHandler(Guid clientId, CancellationToken token)
    {
        // A failed removal means the ID was never added or was already removed. It is only logged,
        // and the disconnect still completes.
        if (!_clientContext.TryRemove(clientId, out _))
        {
            _logger?.LogWarning("HwPlugin DisconnectHandler context remove failed.");
        }
        return Task.CompletedTask;
    }

    private async Task<byte[]> QueryHandler(Guid clientId, byte[] request, CancellationToken ct)
    {
        // The request bytes are split on the value 31. The first piece is the method name, and the
        // rest stay in the enumerator for positional reads by the dispatch code.
        using var parameters = request.SplitFromUTF8(31).GetEnumerator();
        // Starts empty so the catch blocks have a name to log even when the failure happens before
        // the name is read.
        var methodName = "";
        try
        {
            parameters.MoveNext();
            methodName = parameters.Current;
            // Because the await is inside the try, the handlers below catch both exceptions thrown
            // synchronously while MapMethodAndInvoke reads parameters or dispatches, and faults of
            // the returned task.
            return await MapMethodAndInvoke(methodName, clientId, parameters, ct).ConfigureAwait(false);
        }
        catch (ArgumentNotProvidedException ex)
        {
            _logger?.LogError("HwPlugin '{MethodName}' method call failed; argument not provided. {ErrorMessage}", methodName, ex.Message);
            return GenericResponse.FromCode(ReturnCode.BadRequestArgumentNotProvided).ToJsonBytes();
        }
        catch (DeviceNotFoundException ex)
        {
            _logger?.LogInformation("HwPlugin '{MethodName}' method call failed. {ErrorMessage}", methodName, ex.Message);
            return GenericResponse.FromCode(ReturnCode.DeviceNotFound).ToJsonBytes();
        }
        catch (InvalidStateException ex)
        {
            _logger?.LogError("HwPlugin '{MethodName}' method call failed; invalid state. {ErrorMessage}", methodName, ex.Message);
            return GenericResponse.FromCode(ReturnCode.BadRequestInvalidState).ToJsonBytes();
        }
        catch (RpcMethodNotImplementedException)
        {
            _logger?.LogError("HwPlugin '{MethodName}' method not implemented.", methodName);
            return GenericResponse.FromCode(ReturnCode.PipeServerMethodNotImplemented).ToJsonBytes();
        }
        catch (Exception ex)
        {
            // Exceptions without a dedicated catch are mapped to a ReturnCode. The three generic
            // codes are logged as errors together with the exception and its stack trace, while
            // every other code is logged at the level ToLogLevel picks, without the exception
            // object.
            var tsmsReturnCode = ex.ToTsmsReturnCode();
            if (tsmsReturnCode is ReturnCode.GenericError
                or ReturnCode.VendorError
                or ReturnCode.PipeServerInternalError)
            {
                _logger?.LogError(ex, "HwPlugin '{MethodName}' method call failed. {ErrorType}: {ErrorMessage}", methodName, ex.GetType().Name, ex.Message);
            }
            else
            {
                var logLevel = tsmsReturnCode.ToLogLevel();
                _logger?.Log(logLevel, "HwPlugin '{MethodName}' method call failed. {ErrorType}: {ErrorMessage}", methodName, ex.GetType().Name, ex.Message);
            }
            // Failures always answer with a JSON GenericResponse, whereas successful calls return
            // whatever bytes the API method produced.
            return GenericResponse.FromCode(tsmsReturnCode).ToJsonBytes();
        }
    }

    private static string GetNextParam(IEnumerator<string> parameters)
    {
        var value = parameters.TakeOne();
        // A parameter made of a single NUL character is the wire form of null; for example, a
        // PowerOff call whose argument is that character passes null to PowerOff.
        return value == "\0" ? null : value;
    }

    private static bool TryGetNextParam(IEnumerator<string> parameters, out string? value)
    {
        // Unlike GetNextParam, this reports a missing trailing parameter through its return value,
        // which is how Initialize treats the product list as optional.
        if (!parameters.TryTakeOne(out value))
        {
            return false;
        }
        value = value == "\0" ? null : value;
        return true;
    }

    /// Match generic methods against specific handlers.
    /// Any unmatched methods trigger an exception.
    private Task<byte[]> MapMethodAndInvoke(string methodName, Guid clientId, IEnumerator<string> parameters, CancellationToken ct)
    {
        // Only "ObrotecLog" and "Initialize" may run before a context exists; every other method
        // gets BadRequestInvalidState until Initialize stores a context.
        if (!_clientContext.TryGetValue(clientId, out var context))
        {
            // Raised when the ID has no entry at all, for example a query arriving after the
            // disconnect handler removed it. QueryHandler turns it into BadRequestInvalidState.
            throw new InvalidStateException("HwPlugin client not connected.");
        }
        // Because this check runs before the switch, an unknown method name from an uninitialized
        // client yields invalid state rather than not implemented.
        if (context is null && methodName is not ("ObrotecLog" or "Initialize"))
        {
            throw new InvalidStateException("HwPlugin client context not initialized.");
        }

        // Arguments within each arm are evaluated left to right, so each GetNextParam call
        // consumes the next positional parameter. ExecuteFunction, for instance, takes the first
        // three parameters after the name, in order. The switch yields the API call's task, which
        // has only been started.
        var resp = methodName switch
        {
            "ObrotecLog"         => LogRequest(GetNextParam(parameters), GetNextParam(parameters)),
            "Initialize"        => Initialize(clientId, parameters, ct),
            "GetAccessories"    => _accessoriesApi.GetAccessories(context, ct),
            "PowerOn"           => _powerApi.PowerOn(context, GetNextParam(parameters), ct),
            "PowerOff"          => _powerApi.PowerOff(context, GetNextParam(parameters), ct),
            "GetStatus"         => _statusApi.GetStatus(context, GetNextParam(parameters), ct),
            "GetFunctions"      => _functionsApi.GetFunctions(context, GetNextParam(parameters), ct),
            "ExecuteFunction"   => _functionsApi.ExecuteFunction(context, GetNextParam(parameters), GetNextParam(parameters), GetNextParam(parameters), ct),
            "GetEvents"         => _eventsApi.GetEvents(context, GetNextParam(parameters), ct),
            "ListenToEvent"     => _eventsApi.ListenToEvent(context, clientId, GetNextParam(parameters), GetNextParam(parameters), ct),
            "StopListenToEvent" => _eventsApi.StopListenToEvent(context, clientId, GetNextParam(parameters), GetNextParam(parameters), ct),
            "GetError"          => _errorApi.GetError(context, GetNextParam(parameters), ct),
            "Reset"             => _resetApi.Reset(context, GetNextParam(parameters), ct),
            "GetMetadata"       => _metadataApi.GetMetadata(context, GetNextParam(parameters), ct),
            "BulkUpdate"        => _bulkApi.BulkUpdate(context, GetNextParam(parameters), GetNextParam(parameters), GetNextParam(parameters), ct),
            "Finalize"          => _controlApi.Finalize(context, ct),
            _ => throw new RpcMethodNotImplementedException(methodName),
        };

        // A parameter left over after the chosen method took its own is only logged. The call has
        // already been dispatched, and its result is still returned.
        if (parameters.MoveNext())
        {
            _logger?.LogWarning("Orphaned parameter found when calling HwPlugin '{MethodName}' method.", methodName);
        }

        return resp;
    }

    /// <remarks>
    /// When receiving a new initialize, spread caution as per the API:
    /// 
    /// "A well-behaved HW plugin may receive multiple initialize function calls for
    /// a session, e.g. in case of TSMS restart. After an initialize call, a plugin is
    /// considered "initialized" unless a finalize call has not been received. New initialize
    /// call SHOULD overwrite previous state maintained by the plugin."
    /// </remarks>
    private Task<byte[]> Initialize(Guid clientId, IEnumerator<string> parameters, CancellationToken ct)
    {
        // All six positional parameters are read before any check, so none is left over for the
        // orphan warning even when Initialize returns early.
        var pipeServerVersion = GetNextParam(parameters);
        var manifestPath = GetNextParam(parameters);
        var manifestData = GetNextParam(parameters);
        // The comparison ignores case, so "true" and "True" both give true, while a missing or
        // null value gives false.
        var reinitialize = GetNextParam(parameters)?.ToUpperInvariant() == "TRUE";
        var previousClientId = GetNextParam(parameters);
        TryGetNextParam(parameters, out var supportedProductsParam); // List of products devices - optional

        // Only the version is required here. Without it no context is stored, and the client keeps
        // whatever state it already had.
        if (pipeServerVersion is null)
        {
            return Task.FromResult(GenericResponse
                .FromCode(ReturnCode.BadRequestInvalidArgument)
                .ToJsonBytes());
        }

        ClientContext? context;
        // The manifest takes precedence. The product list parameter is consulted only when the
        // manifest yields no device models, and on failure the code returned to the client comes
        // from the product list check.
        if (TryGetSupportedProductsFromManifest(manifestPath, manifestData, out var manifest, out var supportedProducts))
        {
            _logger?.LogDebug("Initialized client context from manifest.");
            context = new ClientContext(clientId, pipeServerVersion, manifest, supportedProducts);
        }
        else if (TryGetSupportedProductsFromParam(supportedProductsParam, out var supportedProductsFromParam, out var returnCode))
        {
            _logger?.LogDebug("Initialized client context from supported products param.");
            context = new ClientContext(clientId, pipeServerVersion, null, supportedProductsFromParam);
        }
        else
        {
            return Task.FromResult(GenericResponse
                .FromCode(returnCode)
                .ToJsonBytes());
        }

        // Reinitialize and previousClientId only affect logging; the stored context is built the
        // same way in every case.
        if (reinitialize)
        {
            _logger?.LogWarning("HwPlugin re-initialized without calling Finalize, previous client ID: '{ClientId}'.", previousClientId);
        }
        else if (!string.IsNullOrEmpty(previousClientId))
        {
            _logger?.LogInformation("HwPlugin re-initialized, previous client ID: '{ClientId}'.", previousClientId);
        }

        // A new Initialize replaces any context stored earlier for this client.
        context = SetContext(context);

        // ControlApi.Initialize receives the context that is already stored, so a failure there
        // does not undo the replacement.
        return _controlApi.Initialize(context, ct);
    }

    private bool TryGetSupportedProductsFromManifest(
        string manifestPath,
        string manifestData,
        [NotNullWhen(true)] out HwPluginManifest? manifest,
        [NotNullWhen(true)] out HashSet<DeviceModel>? supportedProducts)
    {
        manifest = null;
        supportedProducts = null;

        // Empty manifest data is not an error; the caller falls back to the product list
        // parameter.
        if (manifestData is null || string.IsNullOrEmpty(manifestData))
        {
            _logger?.LogInformation("No manifest data provided. Path: '{ManifestPath}'.", manifestPath);
            return false;
        }

        try
        {
            _logger?.LogDebug("Manifest path: '{ManifestPath}'.", manifestPath);

            // Any exception from deserialization or GetDeviceModels is caught below and turned
            // into a false result, so a malformed manifest also leads to the product list
            // fallback.
            manifest = ManifestReader.Deserialize(manifestData, _logger);
            supportedProducts = manifest.GetDeviceModels();

            // A manifest that parses but lists no device models is treated the same as a missing
            // one.
            if (supportedProducts.Count > 0)
            {
                return true;
            }
            _logger?.LogWarning("No supported device models found in manifest. Path: '{ManifestPath}'.", manifestPath);
            return false;
        }
        catch (Exception ex)
        {
            _logger?.LogWarning("Failed to parse manifest data. Path: '{ManifestPath}'. {ErrorType}: {ErrorMessage}", manifestPath, ex.GetType().Name, ex.Message);
            return false;
        }
    }

    private bool TryGetSupportedProductsFromParam(
        string? supportedProductsParam,
        [NotNullWhen(true)] out HashSet<DeviceModel>? supportedProducts,
        out ReturnCode returnCode)
    {
        // A null list, whether the parameter was absent or sent as the NUL marker, is reported as
        // PipeServerProductListNotProvided.
        if (supportedProductsParam is null)
        {
            supportedProducts = null;
            returnCode = ReturnCode.PipeServerProductListNotProvided;
            _logger?.LogError("Initialize failed with error '{ReturnCode}'. {ReturnCodeMessage}",
                returnCode,
                returnCode.GetMessage());
            return false;
        }

        try
        {
            // Each comma-separated entry is parsed into vendor and product IDs and mapped to a
            // DeviceModel. Entries that map to Unknown are dropped, and the set removes
            // duplicates. For example, three entries where two map to the same model and one maps
            // to Unknown give a set of one model and Success. The query is lazy, so parse failures
            // surface inside the foreach below and reach the catch.
            var deviceModels = supportedProductsParam.Split(",")
                                                     .Select(s => s.ParseVidPid())
                                                     .Select(vp => DeviceConstant.GetDeviceModel(vp.VendorId, vp.ProductId))
                                                     .Where(m => m is not DeviceModel.Unknown);
            var deviceModelsSet = new HashSet<DeviceModel>();
            foreach (var model in deviceModels)
            {
                deviceModelsSet.Add(model);
            }
            supportedProducts = deviceModelsSet;

            // If every entry mapped to Unknown, the set is empty and the list counts as not
            // parsable, even though no exception occurred.
            if (supportedProducts.Count > 0)
            {
                returnCode = ReturnCode.Success;
                return true;
            }

            returnCode = ReturnCode.PipeServerProductListNotParsable;
            _logger?.LogError("Initialize failed with error '{ReturnCode}'. {ReturnCodeMessage} ProductList: '{ProductList}'.",
                                returnCode,
                                returnCode.GetMessage(),
                                supportedProductsParam);
            return false;
        }
        catch (Exception ex)
        {
            // A parse exception from any single entry rejects the whole list rather than skipping
            // just that entry.
            supportedProducts = null;
            returnCode = ReturnCode.PipeServerProductListNotParsable;
            _logger?.LogError("Initialize failed with error '{ReturnCode}'. {ReturnCodeMessage} ProductList: '{ProductList}'. {ErrorType}: {ErrorMessage}",
                                returnCode,
                                returnCode.GetMessage(),
                                supportedProductsParam,
                                ex.GetType().Name,
                                ex.Message);
            return false;
        }
    }

    private Task<byte[]> LogRequest(string logLevel, string message)
    {
        // Both parameters are required. The argument exceptions thrown here propagate to
        // QueryHandler, which answers with a GenericResponse.
        ArgumentException.ThrowIfNullOrWhiteSpace(logLevel, nameof(logLevel));
        ArgumentNullException.ThrowIfNull(message, nameof(message));

        // Level names are matched against LogLevel ignoring case, so "warning" parses as Warning.
        if (!Enum.TryParse(logLevel,
                           ignoreCase: true,
                           out LogLevel level))
        {
            throw new ArgumentOutOfRangeException($"Log level '{logLevel}' not supported.");
        }

        // Client messages are logged at Debug whatever level the client sent; the parsed level
        // only appears in the message text. A 3000-character message is cut to its first 2048
        // characters and followed by an ellipsis.
        if (message.Length <= 2048)
        {
            _logger?.LogDebug("Client{LogLevel}: {ClientMessage}", level, message);
        }
        else
        {
            _logger?.LogDebug("Client{LogLevel}: {ClientMessage}...", level, message.Substring(0, 2048));
        }

        // The ?? operator binds tighter than the conditional, so the reply is 1 only when a logger
        // exists and has Debug enabled, and 0 otherwise. For example, with a null logger the reply
        // is 0.
        byte enabled = _logger?.IsEnabled(LogLevel.Debug) ?? false ? (byte)1 : (byte)0;

        // The reply is this single raw byte, not a JSON GenericResponse.
        return Task.FromResult<byte[]>([enabled]);
    }
}
