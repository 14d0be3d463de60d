namespace Obrotec.Device.Client.Usb.Models
{
    using MessagePack;
    using System;

    /// <summary>
    /// Upgrade status
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public partial record UpgradeStatus
    {
        /// <summary>
        /// Body Errors
        /// NO_ERROR = 0;
        /// ERR_INVALID_PARAMETER = 1;
        /// ERR_INVAID_CRC = 2;
        /// ERR_INVALID_WRITE_OFFSET = 3;
        /// ERR_UPGRADE_TIMEOUT = 4;
        /// ERR_SAVE = 5;
        /// ERR_FLASH_FULL = 6;
        /// ERR_OUT_OF_MEMORY = 7;
        /// </summary>
        [Key("error")]
        public int Error { get; set; }

        /// <summary>
        /// Integer type. Error counter in camera security subsystem.
        /// Tamper events.
        /// Overflows at 255.
        /// </summary>
        [Key("error_count")]
        public int ErrorCount { get; set; }

        /// <summary>
        /// String type. Indicates osVersion to be installed. (Preview/Release)
        /// </summary>
        [Key("operation")]
        public string Operation { get; set; } = "";

        /// <summary>
        /// Integer type. In bytes.
        /// How much data camera currently have received and handled. Increasing offset and CRC confirms correct transfer.
        /// </summary>
        [Key("offset")]
        public int Offset { get; set; }

        /// <summary>
        /// Boolean type. Indicate if reboot is needed
        /// </summary>
        [Key("reboot")]
        public bool RebootNeeded { get; set; }

        /// <summary>
        /// Float type Indicate the total number of points needed to complete the upgrade
        /// </summary>
        [Key("total_points")]
        public double? TotalPoints { get; set; }

        /// <summary>
        /// Float type. Elapsed points to show progress
        /// </summary>
        [Key("elapsed_points")]
        public double? ElapsedPoints { get; set; }
    }
}
