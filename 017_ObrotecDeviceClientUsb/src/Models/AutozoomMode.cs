/*
 * Lists the modes as uint values 0 to 3 in declaration order.
 */
using MessagePack;

namespace Obrotec.Device.Client.Usb.Models
{

    public enum AutozoomMode : uint
    {
        normal,
        plaza,
        plaza_duplicate,
        focus,
    }
}
