/*
 * Declares an obsolete firmware parser that reads a version from a firmware file path and picks
 * the most recent firmware among several paths, each operation offered with both SemVersion and
 * FirmwareVersion results.
 */
using Obrotec.Sdk.Models;
using Microsoft.Extensions.Logging;
using Semver;
using System;
using System.Collections.Generic;

namespace Obrotec.Sdk.Upgraders
{
    [Obsolete("Use FirmwareChecker instead. Method will be removed in SDK version 3.")]
    public interface IFirmwareParser
    {
        [Obsolete("Use GetVersion instead. Method will be removed in SDK version 3.")]
        SemVersion GetFirmwareVersion(string firmwarePath);
        
        [Obsolete("Use FirmwareChecker.GetVersion instead. Method will be removed in SDK version 3.")]
        FirmwareVersion GetVersion(string filePath);

        [Obsolete("Use FirmwareChecker.GetLatestLocalVersion instead. Method will be removed in SDK version 3.")]
        (string firmwarePath, SemVersion firmwareVersion)? GetMostRecentFirmware(IEnumerable<string> firmwarePaths);

        [Obsolete("Use FirmwareChecker.GetLatestLocalVersion instead. Method will be removed in SDK version 3.")]
        (string firmwarePath, FirmwareVersion firmwareVersion)? GetMostRecentVersion(IEnumerable<string> filePaths);
    }
}
