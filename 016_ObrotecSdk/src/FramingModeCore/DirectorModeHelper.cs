using System;
using System.Threading;
using Obrotec.CameraProto;
using Obrotec.Device.Client.Grpc;
using Obrotec.Sdk.Extensions;
using Obrotec.Sdk.Models;
using System.Threading.Tasks;
using GrpcStatusCode = Grpc.Core.StatusCode;
using StatusCode = Obrotec.CameraProto.StatusCode;

namespace Obrotec.Sdk.FramingModeCore
{
    internal static class DirectorModeHelper
    {
        /// <summary>
        /// Set whatever director framing mode is supported by the camera. If it isn't supported
        /// RPC call just returns OK to not break backwards compatibility.
        /// </summary>
        public static async Task<DeviceStatus> SetDirectorModeIgnoreNotSupportedErrors(
            ICameraGrpcClient client,
            FramingMode value,
            CancellationToken ct
        )
        {
            // Only Aborted and Unimplemented are swallowed; every other RPC failure still
            // propagates to the caller.
            try
            {
                return await SetDirectorMode(client, value, ct).ConfigureAwait(false);
            }
            catch (Exception x) when (x.IsGrpcException(GrpcStatusCode.Aborted, GrpcStatusCode.Unimplemented))
            {
                // A synthesized Ok, so callers cannot tell "set" from "not supported".
                return new DeviceStatus { Code = StatusCode.Ok };
            }
        }
        /// <summary>
        /// Set whatever director framing mode is supported by the camera.
        /// </summary>
        public static async Task<DeviceStatus> SetDirectorMode(
            ICameraGrpcClient client,
            FramingMode value,
            CancellationToken ct
        )
        {
            // Only the two director modes map to a camera string; any other mode throws before any
            // RPC is sent.
            var directorModeString = value switch
            {
                FramingMode.Director => "default",
                FramingMode.SpeakerCentricDirector => "speaker-centric",
                _ => throw new ArgumentOutOfRangeException(
                            nameof(value),
                            "Not a valid framing mode for multicamera"
                        ),
            };

            return await client.SetDirectorMode(
                new DirectorMode
                {
                    Mode = directorModeString,
                },
                ct: ct
            ).ConfigureAwait(false);
        }

        public static async Task<FramingMode> GetDirectorMode(
            ICameraGrpcClient client,
            CancellationToken ct
        )
        {
            // Unimplemented or Aborted makes this report Director, so a camera without the
            // endpoint never reads as SpeakerCentricDirector.
            try
            {
                var directorMode = await client.GetDirectorMode(ct: ct).ConfigureAwait(false);
                return directorMode.ToFramingMode();
            }
            // these two exceptions can indicate that the endpoint is in fact not supported by the camera
            catch (Exception x) when (x.IsGrpcException(GrpcStatusCode.Unimplemented) || x.IsGrpcException(GrpcStatusCode.Aborted))
            {
                return FramingMode.Director;
            }
        }
    }
}
