/*
 * MessagePack map of two boot-related strings, each defaulting to empty rather than null when
 * absent.
 */
using MessagePack;

namespace Obrotec.Device.Client.Usb.Models
{
    [MessagePackObject]
    public record BacFsbl

    {
        [Key("ram_boot_selector")]
        public string RamBootSelector { get; set; } = "";

        [Key("boot_decision")]
        public string BootDecision { get; set; } = "";
    }
}
