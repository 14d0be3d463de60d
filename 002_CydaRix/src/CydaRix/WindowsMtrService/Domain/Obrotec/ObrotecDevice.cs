/*
 * Plain data holders for a camera's identity, its preview stream status and a fetched log, with no
 * behaviour of their own. Required strings start empty instead of null, and optional values are
 * nullable.
 */
namespace CydaRix.WindowsMtrService.Domain.Obrotec;

/// <summary>Hardware identity for a Obrotec camera.</summary>
public class ObrotecDeviceInfo {
    public string    Id               { get; set; } = string.Empty;
    public string    Serial           { get; set; } = string.Empty;
    public string    Manufacturer     { get; set; } = string.Empty;
    public string    Model            { get; set; } = string.Empty;
    public string?   Name             { get; set; }
    public string?   FirmwareVersion  { get; set; }
    public string    ConnectionType   { get; set; } = string.Empty;
    public string    ConnectionState  { get; set; } = string.Empty;
    public double?   UptimeSeconds    { get; set; }
    public DateTime  LastActivityUtc  { get; set; }
}

/// <summary>Preview stream status for a single Obrotec camera.</summary>
public class ObrotecStreamStatus {
    public bool                    Active { get; set; }
    public string                  Serial  { get; set; } = string.Empty;
    /// <summary>
    /// Starts as an empty list, so a camera with no reported streams has zero entries rather than
    /// null.
    /// </summary>
    public List<ObrotecStreamInfo>  Streams { get; set; } = new();
}

public class ObrotecStreamInfo {
    public string StreamName { get; set; } = string.Empty;
    public bool   Active     { get; set; }
    public int    ResX       { get; set; }
    public int    ResY       { get; set; }
}

/// <summary>Log fetch result for a single Obrotec device.</summary>
public class ObrotecLogResult {
    public string Serial    { get; set; } = string.Empty;
    public int    SizeBytes { get; set; }
    /// <summary>
    /// Carries the log content as Base64 text next to a separately set byte count.
    /// </summary>
    public string Base64    { get; set; } = string.Empty;
}
