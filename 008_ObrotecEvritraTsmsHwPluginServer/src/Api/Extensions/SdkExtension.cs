/*
 * Selects the monitored SDK devices a TSMS call should act on. The list is narrowed to one
 * hardware id when one is given, then to the models the client context supports. When nothing
 * remains, NotFoundBehavior decides between throwing DeviceNotFoundException and logging and
 * returning an empty list. A missing named device is also recorded on the client context.
 * methodName appears only in the log messages.
 */
using System.Runtime.CompilerServices;
using Obrotec.Evritra.Tsms.HwPluginServer.Exceptions;
using Obrotec.Sdk;
using Microsoft.Extensions.Logging;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Extensions;

internal static class SdkExtension
{
    public static List<IDevice> GetTsmsDevices(this ISdk sdk,
                                               ILogger? logger,
                                               ClientContext clientContext,
                                               NotFoundBehavior notFoundBehavior,
                                               [CallerMemberName] string methodName = "",
                                               string? hardwareIdJson = null)
    {
        var allDevices = sdk.GetMonitoredDevices().Values;
        // A null id means no device was named, so every monitored device is considered.
        var specifiedId = HardwareId.FromJsonToString(hardwareIdJson);

        // If we specified a device, we get only this device (if found)
        var devices = specifiedId == null
            ? allDevices.ToList()
            : allDevices.Where(d => d.Id == specifiedId).ToList();

        // Filter away unsupported devices
        var supportedDevices = devices.Where(d => clientContext.SupportedModels.Contains(d.Model)).ToList();


        // The id filter runs before the model filter. A named device that exists but has an
        // unsupported model is therefore treated as not found.
        switch (supportedDevices.Count)
        {
            case > 0:
                return supportedDevices;
            case 0 when specifiedId != null:
            {
                var message = $"Device '{specifiedId}' not found.";
                // The error is recorded on the context before any throw, so it is kept even when
                // the exception propagates.
                clientContext.RecordError(specifiedId, ReturnCode.DeviceNotFound, message);

                switch (notFoundBehavior)
                {
                    case NotFoundBehavior.ThrowAlways:
                    case NotFoundBehavior.ThrowForSpecific:
                        throw new DeviceNotFoundException(message);
                    // ReturnEmpty and Ignore behave the same here: an information log, then the
                    // empty list at the end.
                    case NotFoundBehavior.ReturnEmpty:
                    case NotFoundBehavior.Ignore:
                    default:
                        logger?.LogInformation(
                            "HwPlugin '{MethodName}' method call failed. Device '{DeviceId}' not found.",
                            methodName, specifiedId);
                        break;
                }

                break;
            }
            case 0:
            {
                switch (devices.Count)
                {
                    // Example: 3 devices are connected and none has a supported model. Only
                    // ThrowAlways throws; any other behavior logs at debug level and returns an
                    // empty list.
                    case > 0 when notFoundBehavior == NotFoundBehavior.ThrowAlways:
                        throw new DeviceNotFoundException($"No supported devices found among the {devices.Count} " +
                                                          $"connected Obrotec devices.");
                    case > 0:
                        logger?.LogDebug("HwPlugin '{MethodName}' method called, but no supported devices were found " +
                                         "among the {DeviceCount} connected Obrotec devices.", methodName,
                            devices.Count);
                        break;
                    default:
                    {
                        switch (notFoundBehavior)
                        {
                            // With no devices at all, only ThrowAlways throws; ThrowForSpecific
                            // does not, because no device was named.
                            case NotFoundBehavior.ThrowAlways:
                                throw new DeviceNotFoundException("No devices found.");
                            case NotFoundBehavior.ReturnEmpty:
                            case NotFoundBehavior.ThrowForSpecific:
                            case NotFoundBehavior.Ignore:
                            default:
                                logger?.LogDebug(
                                    "HwPlugin '{MethodName}' method called, but no devices were found.",
                                    methodName);
                                break;
                        }

                        break;
                    }
                }

                break;
            }
        }

        // Every non-throwing path with no supported devices arrives here.
        return [];
    }
}
