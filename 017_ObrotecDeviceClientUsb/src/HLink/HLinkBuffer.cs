/*
 * Parses one message from a stream whose header is already known. It reads a UTF-8 name, then a
 * payload, each as long as the header says, and throws UsbReadException on a bad size or a short
 * read.
 */
namespace Obrotec.Device.Client.Usb.HLink
{
    using System.IO;
    using System.Text;
    using Obrotec.Device.Client.Usb.Exceptions;

    public class HLinkBuffer
    {
        internal HLinkHeader Header { get; init; }

        internal string MessageName { get; init; }

        internal byte[] Payload { get; init; }

        internal HLinkBuffer(HLinkHeader header, Stream data)
        {
            Header = header;

            // The name is read before the payload because both come from the same stream position.
            var msgNameSize = ToLength((long)header.MsgNameSize, data, "MessageName");
            var bufMsgName = new byte[msgNameSize];
            var nBytesRead = data.Read(bufMsgName, 0, msgNameSize);
            // One Read can return fewer bytes than asked for; here a short read fails at once and
            // is not retried.
            if (nBytesRead != header.MsgNameSize)
            {
                throw new UsbReadException("Failed to read MessageName from stream: unexpected number of bytes read.", UsbErrorCode.None);
            }

            MessageName = Encoding.UTF8.GetString(bufMsgName, 0, msgNameSize);

            var payloadSize = ToLength((long)header.PayloadSize, data, "Payload");
            Payload = new byte[payloadSize];
            nBytesRead = data.Read(Payload, 0, payloadSize);
            if (nBytesRead != header.PayloadSize)
            {
                throw new UsbReadException("Failed to read Payload from stream: unexpected number of bytes read.", UsbErrorCode.None);
            }
        }

        public override string ToString() => $"HLinkBuffer(name='{MessageName}', size={Header.PacketSize}).";

        private static int ToLength(long size, Stream data, string field)
        {
            // Sizes must fit an int. On seekable streams they must also fit the bytes left: with
            // Length 10 and Position 4, size 7 fails.
            if (size < 0 || size > int.MaxValue || (data.CanSeek && size > data.Length - data.Position))
            {
                throw new UsbReadException($"Failed to read {field} from stream: invalid size {size} in header.", UsbErrorCode.None);
            }

            return (int)size;
        }
    }
}
