using System.Collections.Generic;
using System.IO.Compression;
using Semver;
using Obrotec.Sdk.Models;
using System;
using Obrotec.Device.Model;

namespace Obrotec.Sdk.Upgraders.Usb
{
    /// <summary>
    /// Obrotec USB firmware parser
    /// </summary>
    [Obsolete("Use FirmwareChecker instead. Method will be removed in SDK version 3.")]
    public class UsbFirmwareParser : IFirmwareParser
    {
        /// <summary>
        /// Gets the 'MainDevice' firmware version of a Obrotec .bin firmware file on the provided path. Calling this method on any other filetype
        /// will result in errors.
        /// </summary>
        /// <returns>The firmware version of 'MainDevice' (USB3).</returns>
        [Obsolete("Use FirmwareChecker.GetVersion instead. Method will be removed in SDK version 3.")]
        public SemVersion GetFirmwareVersion(string firmwarePath) => GetVersion(firmwarePath)?.MainDevice;

        /// <summary>
        /// Gets a Obrotec .bin Firmware file and returns the firmware version of all devices contained in this firmware file.
        /// </summary>
        /// <param name="filePath">The firmware file to parse.</param>
        /// <returns>The Firmware version object. Null if the file can not e parsed.</returns>
        [Obsolete("Use FirmwareChecker.GetVersion instead. Method will be removed in SDK version 3.")]
        public FirmwareVersion GetVersion(string filePath) => FirmwareChecker.GetVersionForUsbDevice(filePath).GetAwaiter().GetResult().Value;

        /// <summary>
        /// Gets the 'MainDevice' firmware version of the most recent firmware contained in a list of firmware files. Null if files can not be found 
        /// or can not be parsed.
        /// </summary>
        /// <param name="firmwarePaths">A list of paths to Obrotec .bin firmware files.</param>
        /// <returns>The 'MainDevice' firmware version of the most recent firmware. Null if files can not be found or can not be parsed.</returns>
        [Obsolete("Use FirmwareChecker.GetLatestLocalVersion instead. Method will be removed in SDK version 3.")]
        public (string, SemVersion)? GetMostRecentFirmware(IEnumerable<string> firmwarePaths)
        {
            // Blocks the calling thread until the async check finishes, so this legacy method can
            // keep its synchronous signature. GetAwaiter().GetResult() rethrows any exception as
            // it is, not wrapped in an AggregateException. The device model is left UNKNOWN
            // because callers only pass paths.
            var result = FirmwareChecker.GetLatestLocalVersion(ConnectionType.Usb, DeviceModel.Unknown, firmwarePaths, FirmwareChecker.GetVersionForUsbDevice).GetAwaiter().GetResult();

            // A failed result covers empty lists, missing files and unparsable files alike. All of
            // them become null, so callers cannot tell these cases apart.
            if (!result.IsSuccess)
            {
                return null;
            }

            // Only the MainDevice part of the newest package's version is returned, paired with
            // the path it was read from.
            return (result.Value.FilePath, result.Value.FirmwareVersion.MainDevice);
        }

        /// <summary>
        /// Gets the most recent firmware version contained in a list of firmware files. Null if files can not be found or can not be parsed.
        /// </summary>
        /// <param name="filePaths">A list of paths to Obrotec .bin firmware files.</param>
        /// <returns>The overall firmware version including MainDevice and DevToolsDevice. Null if files can not be found or can not be parsed.</returns>
        [Obsolete("Use FirmwareChecker.GetLatestLocalVersion instead. Method will be removed in SDK version 3.")]
        public (string, FirmwareVersion)? GetMostRecentVersion(IEnumerable<string> filePaths)
        {
            // Same blocking lookup as GetMostRecentFirmware, but the whole version object is kept
            // rather than only MainDevice.
            var result = FirmwareChecker.GetLatestLocalVersion(ConnectionType.Usb, DeviceModel.Unknown, filePaths, FirmwareChecker.GetVersionForUsbDevice).GetAwaiter().GetResult();

            // Any failure becomes null, which matches the null contract in the summary above.
            if (!result.IsSuccess)
            {
                return null;
            }

            // Returns the path together with the full version, so callers can also read
            // DevToolsDevice.
            return (result.Value.FilePath, result.Value.FirmwareVersion);
        }
    }
}
