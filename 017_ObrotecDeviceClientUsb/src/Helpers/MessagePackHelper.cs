/*
 * Builds the MessagePack stream for an HcpWrite request without copying the file into memory. It
 * serializes a template that carries only the name, replaces the template's last byte with a
 * binary header sized to the data, and chains that prefix with the data stream. A null data stream
 * yields the template ending in Nil instead.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Threading;
using Obrotec.Device.Client.Usb.HLink;
using Obrotec.Device.Client.Usb.Models;
using MessagePack;

namespace Obrotec.Device.Client.Usb.Helpers
{
    // stream helpers for the Obrotec HLink MessagePack protocol (acts upon the request payload only)
    internal static class MessagePackHelper
    {
        // MessagePack header for binary payloads (Bin8, Bin16, Bin32)
        public static Stream SerializeToMultiStream(HcpWriteRequest header, Stream dataStream,
            bool closeSourceStream = false)
        {
            var hLinkMessage = HLinkMessage.HcpWrite;

            // data with no header
            var msgPackTemplate = new HcpWriteRequest
            {
                Name = header.Name
            };
            var template = hLinkMessage.SerializeRequest(msgPackTemplate, CancellationToken.None);

            // combine serialized template with data
            var templateStream = new MemoryStream();
            // Drops the template's final byte so that the header written next takes the place of
            // the last serialized value.
            templateStream.Write(template, 0, template.Length - 1);

            if (dataStream == null)
            {
                templateStream.WriteByte(MessagePackCode.Nil);
            }
            else if (dataStream.Length <= byte.MaxValue)
            {
                templateStream.WriteByte(MessagePackCode.Bin8);
                templateStream.WriteByte((byte)dataStream.Length);
            }
            else if (dataStream.Length <= ushort.MaxValue)
            {
                templateStream.WriteByte(MessagePackCode.Bin16);
                templateStream.Write(ToBigEndian((ushort)dataStream.Length));
            }
            else
            {
                templateStream.WriteByte(MessagePackCode.Bin32);
                templateStream.Write(ToBigEndian((uint)dataStream.Length));
            }

            // Rewound so that readers start at the first template byte.
            templateStream.Position = 0;

            return dataStream == null
                ? templateStream 
                : new MultiStream(closeSourceStream, templateStream, dataStream);
        }
        
        /// <summary>
        /// MessagePack stores Bin16 and Bin32 lengths big-endian.
        /// </summary>
        private static ReadOnlySpan<byte> ToBigEndian(ushort value)
        {
            var buffer = new Span<byte>(new byte[2]);
            BinaryPrimitives.WriteUInt16BigEndian(buffer, value);
            return buffer;
        }

        private static ReadOnlySpan<byte> ToBigEndian(uint value)
        {
            var buffer = new Span<byte>(new byte[4]);
            BinaryPrimitives.WriteUInt32BigEndian(buffer, value);
            return buffer;
        }
    }
}
