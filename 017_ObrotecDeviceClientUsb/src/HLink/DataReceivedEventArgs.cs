/*
 * Wraps a single HLinkBuffer as event data so that handlers can read it through Buffer.
 */
namespace Obrotec.Device.Client.Usb.HLink
{
    using System;

    public class DataReceivedEventArgs : EventArgs
    {
        public DataReceivedEventArgs(HLinkBuffer buffer)
        {
            Buffer = buffer;
        }

        public HLinkBuffer Buffer { get; }
    }
}
