/*
 * Absolute UTC deadlines for outgoing gRPC calls, computed anew on each call: commands get 10
 * seconds from now and queries get 120 seconds.
 */
namespace Obrotec.Device.Proxy.Usb.Models;

internal static class SocketGrpcClientConstant
{
    #region [ Commands ]

    internal static DateTime CalculateAbsoluteCommandDeadline() => DateTime.UtcNow.AddMilliseconds(10000);

    #endregion

    #region [ Queries ]

    internal static DateTime CalculateAbsoluteQueryDeadline() => DateTime.UtcNow.AddMilliseconds(120000);

    #endregion
}
