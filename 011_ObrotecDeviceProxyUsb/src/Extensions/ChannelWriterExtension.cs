/*
 * Writes to a channel without waiting and turns a refused write, for example on a completed
 * channel, into InvalidOperationException.
 */
using System.Threading.Channels;

namespace Obrotec.Device.Proxy.Usb.Extensions;

internal static class ChannelWriterExtension
{
    public static void SyncWrite<T>(this ChannelWriter<T> writer, T item)
    {
        if (!writer.TryWrite(item))
        {
            throw new InvalidOperationException("Failed to write to channel.");            
        }
    }
}
