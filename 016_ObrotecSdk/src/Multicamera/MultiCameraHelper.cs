/*
 * Builds a sorted list of the cameras connected to a device from the gRPC connected-camera status
 * call. Each status record becomes a CameraStatus: director status, availability and timestamp
 * pass through extension converters, and product name and software version pass through the two
 * private helpers. The list is then ordered by camera type and then by serial. The gRPC call, the
 * mapping and the sorting all run inside one ResultHelper.TryExecuteAndWrapAsResult delegate,
 * together with the optional onSuccess callback.
 */
using Obrotec.Device.Client.Grpc;
using Obrotec.Device.Model;
using Obrotec.Sdk.Common;
using Obrotec.Sdk.Extensions;
using Obrotec.Sdk.Models;
using Obrotec.Sdk.Upgraders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace Obrotec.Sdk.Multicamera
{
    /// <summary>
    /// Holds no state; the client and the callback are supplied on each call.
    /// </summary>
    internal static class MultiCameraHelper
    {
        /// <summary>
        /// Gets the connected cameras
        /// </summary>
        /// <param name="client">The client communicating with the device</param>
        /// <param name="ct">The cancellation token</param>
        /// <param name="onSuccess">Optional action to run on success. Use to update timeout monitoring</param>
        /// <returns>A collection of connected cameras on the device</returns>
        public static async Task<Result<IList<CameraStatus>>> GetConnectedCameras(
            ICameraGrpcClient client
            , CancellationToken ct
            , Action? onSuccess = null
        )
        {
            // The converters run inside the same delegate that ResultHelper executes for the gRPC
            // call, not after it returns.
            return await
                ResultHelper.TryExecuteAndWrapAsResult<IList<CameraStatus>>(async () =>
                                           {
                                               // Type is the primary sort key and Serial breaks
                                               // ties, so two cameras of the same type with serials
                                               // B and A come out A then B. ToList materializes the
                                               // result inside the delegate, so the caller receives
                                               // a concrete list instead of a deferred query.
                                               return (await client.GetConnectedCamerasStatus(ct: ct)
                                                                   .ConfigureAwait(false)).Select((connectedCameraStatus) =>
                                                          {
                                                              // A camera whose software version fails to parse
                                                              // still appears in the list, with a null
                                                              // FirmwareVersion from FromSwString.
                                                              return new
                                                                  CameraStatus(connectedCameraStatus.Serial,
                                                                               connectedCameraStatus.DirectorStatus
                                                                                                    .ToCameraType(),
                                                                               connectedCameraStatus.Availability
                                                                                                    .ToCameraAvailability(),
                                                                               connectedCameraStatus.LastSeenTimestamp
                                                                                                    .ToDateTime(),
                                                                               ToDeviceName(connectedCameraStatus
                                                                                  .ProductName),
                                                                               FromSwString(connectedCameraStatus
                                                                                   .SwVersion));
                                                          })
                                                                   .OrderBy((connectedCamera) => connectedCamera.Type)
                                                                   .ThenBy((connectedCamera) => connectedCamera.Serial)
                                                                   .ToList();
                                           }, onSuccess).ConfigureAwait(false);
        }

        /// <summary>
        /// A null or empty product name falls back to the generic name for DeviceModel.Unknown. Any
        /// other name gets the "Obrotec " prefix, so "X" becomes "Obrotec X".
        /// </summary>
        private static string ToDeviceName(string deviceName)
            => !string.IsNullOrEmpty(deviceName) ? "Obrotec " + deviceName : DeviceModel.Unknown.GetDeviceName();

        /// <summary>
        /// A non-null version from FalconToSemVersion is wrapped with a null second argument and
        /// state NotApplicable, and a null parse result yields null.
        /// </summary>
        private static FirmwareVersion? FromSwString(string swString)
            => SemVersionParser.FalconToSemVersion(swString) switch
                {
                    var v and not null => new FirmwareVersion(v, null, DeviceFirmwareState.NotApplicable),
                    _ => null
                };
    }
}
