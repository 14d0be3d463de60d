using System.Collections.Generic;
using System.IO.Compression;
using Semver;
using Obrotec.Sdk.Models;
using System;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;
using Obrotec.Device.Model;

namespace Obrotec.Sdk.Upgraders.Ip
{
    /// <summary>
    /// Obrotec Ip firmware parser
    /// </summary>
    [Obsolete("Use FirmwareChecker instead. Method will be removed in SDK version 3.")]
    public class IpFirmwareParser : IFirmwareParser {

        /// <summary>
        /// The logger factory is optional so that existing parameterless construction keeps
        /// compiling.
        /// </summary>
        public IpFirmwareParser(ILoggerFactory loggerFactory = null) {
            // Without a factory, logging setup is left untouched. Any earlier LogFactory
            // configuration therefore stays in effect.
            if (loggerFactory != null) {
                // This initializes shared logging rather than per-instance state, so a later
                // parser built with another factory changes logging for every user of LogFactory.
                LogFactory.Initialize(loggerFactory);
            }
        }

        /// <summary>
        /// Gets the 'MainDevice' firmware version of a Obrotec .bin firmware file on the provided path.
        /// </summary>
        /// <returns>The firmware version of 'MainDevice' (USB3).</returns>
        [Obsolete("Use FirmwareChecker.GetVersion instead. Method will be removed in SDK version 3.")]
        public SemVersion GetFirmwareVersion(string firmwarePath) => GetVersion(firmwarePath)?.MainDevice;

        /// <summary>
        /// Gets a Obrotec .gz Firmware file and returns the firmware version of all devices contained in this firmware file.
        /// </summary>
        /// <param name="filePath">The firmware file to parse.</param>
        /// <returns>The Firmware version object. Null if the file can not e parsed.</returns>
        [Obsolete("Use FirmwareChecker.GetVersion instead. Method will be removed in SDK version 3.")]
        public FirmwareVersion GetVersion(string filePath) => FirmwareChecker.GetVersionForIpDevice(filePath).GetAwaiter().GetResult().Value;

        /// <summary>
        /// Gets the 'MainDevice' firmware version of the most recent firmware contained in a list of firmware files. Null if files can not be found 
        /// or can not be parsed.
        /// </summary>
        /// <param name="firmwarePaths">A list of paths to Obrotec .bin firmware files.</param>
        /// <returns>The 'MainDevice' firmware version of the most recent firmware. Null if files can not be found or can not be parsed.</returns>
        [Obsolete("Use FirmwareChecker.GetLatestLocalVersion instead. Method will be removed in SDK version 3.")]
        public (string, SemVersion)? GetMostRecentFirmware(IEnumerable<string> firmwarePaths) {
            // Blocks the calling thread until the async lookup over the IP packages completes.
            // GetAwaiter().GetResult() rethrows failures without wrapping them in an
            // AggregateException. Only paths are given, so the device model stays UNKNOWN.
            var result = FirmwareChecker.GetLatestLocalVersion(ConnectionType.IP, DeviceModel.Unknown, firmwarePaths, FirmwareChecker.GetVersionForIpDevice).GetAwaiter().GetResult();

            // An empty list, missing files and unparsable files all land here as a failed result.
            // The distinction is lost when this returns null.
            if (!result.IsSuccess) {
                return null;
            }

            // Only MainDevice of the newest package is reported, together with the path the
            // version came from.
            return (result.Value.FilePath, result.Value.FirmwareVersion.MainDevice);
        }

        /// <summary>
        /// Gets the most recent firmware version contained in a list of firmware files. Null if files can not be found or can not be parsed.
        /// </summary>
        /// <param name="filePaths">A list of paths to Obrotec .gz firmware files.</param>
        /// <returns>The overall firmware version including MainDevice and DevToolsDevice. Null if files can not be found or can not be parsed.</returns>
        [Obsolete("Use FirmwareChecker.GetLatestLocalVersion instead. Method will be removed in SDK version 3.")]
        public (string, FirmwareVersion)? GetMostRecentVersion(IEnumerable<string> filePaths) {
            // This is the same lookup as GetMostRecentFirmware, kept so the full version object
            // can be returned instead of a single component.
            var result = FirmwareChecker.GetLatestLocalVersion(ConnectionType.IP, DeviceModel.Unknown, filePaths, FirmwareChecker.GetVersionForIpDevice).GetAwaiter().GetResult();

            // Null is the only failure signal this legacy API offers its callers.
            if (!result.IsSuccess) {
                return null;
            }

            // The path is paired with the complete version, so both MainDevice and DevToolsDevice
            // remain available.
            return (result.Value.FilePath, result.Value.FirmwareVersion);
        }
    }
}
