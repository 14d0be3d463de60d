/*
 * Builds a list of attached monitors by querying Windows WMI in the root\wmi namespace.
 * GetConnectedDisplayPorts reads each WmiMonitorConnectionParams instance, runs a second
 * WmiMonitorID query for that same instance name to get a readable name, and maps the numeric
 * output technology to a port label through GetPortTypeFromTechnology. Each monitor becomes one
 * DisplayPort record. Errors are logged instead of thrown, so callers always receive a list, which
 * may be partial or empty.
 */
using System.Management;
using Microsoft.Extensions.Logging;

namespace CydaRix.WindowsMtrService.Domain.DisplayDetection;

/// <summary>
/// Service that detects and monitors display ports (HDMI, DisplayPort, VGA, etc.).
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public class DisplayDetectionService
{
    private readonly ILogger<DisplayDetectionService> _logger;

    public DisplayDetectionService(ILogger<DisplayDetectionService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Gets a list of all connected display ports.
    /// </summary>
    /// <returns>List of DisplayPort objects representing connected displays.</returns>
    public List<DisplayPort> GetConnectedDisplayPorts()
    {
        // Filled as instances are processed. It is returned as it stands even when the outer catch
        // runs, so a failure partway through yields the entries gathered so far.
        var displayPorts = new List<DisplayPort>();
        
        try
        {
            _logger.LogDebug("Retrieving list of connected display ports using WMI");
            
            var scope = new ManagementScope(@"root\wmi");
            // Connects explicitly before querying, so a namespace failure reaches the outer catch
            // and produces an empty list.
            scope.Connect();
            
            // Query WMI for monitor connection parameters
            var query = new ObjectQuery("SELECT * FROM WmiMonitorConnectionParams");
            using var searcher = new ManagementObjectSearcher(scope, query);
            var results = searcher.Get();
            
            int totalFound = 0;
            
            // Each instance is handled in its own try/catch, so one bad instance is logged at
            // debug level and skipped while the rest are still reported.
            foreach (ManagementObject? obj in results)
            {
                try
                {
                    // The WMI instance name is used twice: as the key for the WmiMonitorID lookup
                    // and as DeviceId. A missing name becomes an empty string.
                    var instanceName = obj["InstanceName"]?.ToString() ?? string.Empty;
                    // A missing Active property counts as inactive, which gives Status
                    // "Disconnected" below.
                    var isActive = obj["Active"] != null && Convert.ToBoolean(obj["Active"]);
                    
                    // Get video output technology
                    var videoOutputTechnology = obj["VideoOutputTechnology"];
                    // Gets null when the property is absent. A value that cannot be converted to
                    // an integer throws, so that monitor is dropped by the per-instance catch.
                    var portType = GetPortTypeFromTechnology(videoOutputTechnology);
                    
                    // Try to get more details from WmiMonitorID
                    var monitorScope = new ManagementScope(@"root\wmi");
                    monitorScope.Connect();
                    
                    // Backslashes are doubled and single quotes are escaped so the instance name
                    // fits inside the quoted WQL literal.
                    var monitorIdQuery = new ObjectQuery($"SELECT * FROM WmiMonitorID WHERE InstanceName = '{instanceName.Replace("\\", "\\\\").Replace("'", "\\'")}'");
                    using var monitorIdSearcher = new ManagementObjectSearcher(monitorScope, monitorIdQuery);
                    var monitorIds = monitorIdSearcher.Get();
                    
                    // These defaults stand when no WmiMonitorID row matches or its arrays are
                    // empty.
                    string name = "Display Monitor";
                    string manufacturer = string.Empty;
                    
                    // Composes the name from the friendly name and manufacturer; each row is
                    // disposed in finally whether or not reading it succeeded.
                    foreach (ManagementObject? monitorId in monitorIds)
                    {
                        try
                        {
                            // Get friendly name
                            var friendlyNameValue = monitorId["UserFriendlyName"] as ushort[];
                            // WMI gives these strings as arrays of UTF-16 code units padded with
                            // zeros. The zero entries are removed, the rest are cast to char, and
                            // the result is trimmed.
                            if (friendlyNameValue != null && friendlyNameValue.Length > 0)
                            {
                                name = new string(friendlyNameValue
                                    .Where(b => b != 0)
                                    .Select(b => (char)b)
                                    .ToArray())
                                    .Trim();
                            }
                            
                            // Get manufacturer
                            var mfgValue = monitorId["ManufacturerName"] as ushort[];
                            if (mfgValue != null && mfgValue.Length > 0)
                            {
                                manufacturer = new string(mfgValue
                                    .Where(b => b != 0)
                                    .Select(b => (char)b)
                                    .ToArray())
                                    .Trim();
                            }
                            
                            // Build a proper name
                            if (!string.IsNullOrEmpty(manufacturer) && !string.IsNullOrEmpty(name) && !name.Equals("Display Monitor", StringComparison.OrdinalIgnoreCase))
                            {
                                // Manufacturer "ABC" with friendly name "X1" gives "ABC X1".
                                name = $"{manufacturer} {name}";
                            }
                            else if (!string.IsNullOrEmpty(manufacturer))
                            {
                                // Reached when the name is empty or is still the default, so
                                // manufacturer "ABC" with no friendly name gives "ABC Monitor".
                                name = $"{manufacturer} Monitor";
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogDebug(ex, "Error reading monitor ID details: {Error}", ex.Message);
                        }
                        finally
                        {
                            monitorId.Dispose();
                        }
                    }
                    
                    // PnpClass is always "Monitor" here. IsActive and Status are both derived from
                    // the single Active flag.
                    var displayPort = new DisplayPort
                    {
                        Name = name,
                        DeviceId = instanceName,
                        Status = isActive ? "OK" : "Disconnected",
                        IsActive = isActive,
                        PnpClass = "Monitor",
                        PortType = portType
                    };
                    
                    displayPorts.Add(displayPort);
                    totalFound++;
                }
                catch (Exception ex)
                {
                    _logger.LogDebug(ex, "Error processing connection params: {Error}", ex.Message);
                }
                finally
                {
                    // Disposed in finally so the WMI object is released even when processing
                    // throws.
                    obj.Dispose();
                }
            }
            
            // The count logged is that of the list returned, so instances skipped by the inner
            // catch are not included.
            _logger.LogInformation("Retrieved {Count} display port(s)", displayPorts.Count);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception occurred while retrieving display ports");
        }
        
        return displayPorts;
    }
    
    /// <summary>
    /// Gets a human-readable port type from the video output technology value.
    /// </summary>
    private string? GetPortTypeFromTechnology(object? technology)
    {
        if (technology == null) return null;
        
        // A uint is cast with unchecked, so 0xFFFFFFFF becomes -1 and maps to "Other" rather than
        // overflowing. Other types go through Convert.ToInt32.
        var techValue = technology is uint rawValue ? unchecked((int)rawValue) : Convert.ToInt32(technology);
        // A value outside the table, such as 7, yields "Unknown (7)", so every non-null input gets
        // some label.
        return techValue switch
        {
            -2 => "Uninitialized",
            -1 => "Other",
            0 => "VGA",
            1 => "S-Video",
            2 => "Composite Video",
            3 => "Component Video",
            4 => "DVI",
            5 => "HDMI",
            6 => "LVDS",
            8 => "D-JPN",
            9 => "SDI",
            10 => "DisplayPort (External)",
            11 => "DisplayPort (Embedded)",
            12 => "UDI (External)",
            13 => "UDI (Embedded)",
            14 => "SDTV Dongle",
            15 => "Miracast",
            16 => "Internal",
            17 => "DisplayPort",
            _ => $"Unknown ({techValue})"
        };
    }
    
}

/// <summary>
/// Represents a display port (HDMI, DisplayPort, VGA, etc.).
/// </summary>
public class DisplayPort
{
    /// <summary>Gets or sets the display name or friendly name.</summary>
    public string Name { get; set; } = string.Empty;
    
    /// <summary>Gets or sets the PNP device ID.</summary>
    public string DeviceId { get; set; } = string.Empty;
    
    /// <summary>Gets or sets the device status.</summary>
    public string Status { get; set; } = string.Empty;
    
    /// <summary>Gets or sets the port type (e.g., HDMI, DisplayPort, VGA).</summary>
    public string? PortType { get; set; }
    
    /// <summary>Gets or sets whether the display port is active (device is connected).</summary>
    public bool IsActive { get; set; }
    
    /// <summary>Gets or sets the PNP class.</summary>
    public string? PnpClass { get; set; }
}
