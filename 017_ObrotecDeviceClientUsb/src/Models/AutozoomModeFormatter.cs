/*
 * Stores an AutozoomMode as an unsigned integer and reads it back with a plain cast.
 */
#pragma warning disable 219
#pragma warning disable 162
#pragma warning disable CS0105
namespace Obrotec.Device.Client.Usb.Models
{
    using System.Buffers;
    using MessagePack;

    #pragma warning disable 219

    internal sealed class AutozoomModeFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.AutozoomMode>
    {
        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.AutozoomMode value, MessagePackSerializerOptions options)
        {
            writer.Write((uint)value);
        }

        public global::Obrotec.Device.Client.Usb.Models.AutozoomMode Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            // There is no range check: any uint that is read becomes an AutozoomMode, even a value
            // that no member of the enum has.
            return (global::Obrotec.Device.Client.Usb.Models.AutozoomMode)reader.ReadUInt32();
        }
    }
}
