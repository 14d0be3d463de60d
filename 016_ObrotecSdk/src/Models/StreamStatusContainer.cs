namespace Obrotec.Sdk.Models;

/// <summary>
/// The status of each video stream a device reports.
/// </summary>
public record StreamStatusContainer(List<StreamStatus> Statuses);

/// <summary>
/// One video stream: its name, whether it is active, and its resolution.
/// </summary>
public record StreamStatus(string StreamName, bool Active, int ResX, int ResY);
