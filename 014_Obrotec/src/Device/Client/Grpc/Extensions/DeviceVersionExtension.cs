/*
 * Null-tolerant readers for a DeviceVersion: given null, GetString yields empty text, since
 * interpolating null adds nothing, and GetState returns UnknownVersionState.
 */
using Obrotec.CameraProto;
using System;

namespace Obrotec.Device.Client.Grpc.Extensions
{
    public static class DeviceVersionExtension
    {
        public static string GetString(this DeviceVersion deviceVersion)
        {
            return $"{deviceVersion?.Version}";
        }

        public static VersionState GetState(this DeviceVersion deviceVersion)
        {
            return deviceVersion?.VersionState ?? VersionState.UnknownVersionState;
        }
    }
}
