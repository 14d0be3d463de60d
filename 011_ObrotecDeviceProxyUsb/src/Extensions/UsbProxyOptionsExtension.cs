/*
 * Turns a millisecond timeout into an absolute UTC deadline. The default of 10000 gives now plus
 * 10 seconds. A value of -1 gives null, meaning no deadline.
 */
namespace Obrotec.Device.Proxy.Usb.Extensions;
using System;
using Obrotec.Device.Proxy.Usb.Models;
internal static class UsbProxyOptionsExtension
{

    public static DateTime? GetDeadline(this SocketGrpcClientOptions options, int timeout = 10000)
    {
        if (timeout != -1)
        {
            return DateTime.UtcNow.AddMilliseconds(timeout);
        }
        return null;
    }
}
