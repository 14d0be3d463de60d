/*
 * Holds the settings bound from the "GarlanixSync" configuration section. It also derives the
 * loopback WebSocket endpoint and clamped time spans from them.
 */
namespace CydaRix.WindowsMtrService.Domain.GarlanixSyncLocal;

public sealed class GarlanixSyncOptions
{
	public const string SectionName = "GarlanixSync";

	public bool Enabled { get; set; } = true;
	public int Port { get; set; } = 9506;
	public int RequestTimeoutSeconds { get; set; } = 15;
	public int ReconnectDelaySeconds { get; set; } = 5;
	public int ConnectionEventGraceMilliseconds { get; set; } = 1500;

	public Uri Endpoint => new($"wss://127.0.0.1:{Port}");
	/// <summary>
	/// The two delays are clamped to at least one second, so zero or negative settings become 1 s.
	/// </summary>
	public TimeSpan RequestTimeout => TimeSpan.FromSeconds(Math.Max(1, RequestTimeoutSeconds));
	public TimeSpan ReconnectDelay => TimeSpan.FromSeconds(Math.Max(1, ReconnectDelaySeconds));
	/// <summary>
	/// The grace period is clamped to zero, so negative values disable it.
	/// </summary>
	public TimeSpan ConnectionEventGrace => TimeSpan.FromMilliseconds(Math.Max(0, ConnectionEventGraceMilliseconds));
}
