namespace Obrotec.Device.Model
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;

    /// <summary>Represents an SDK Client Session.</summary>
    public class SdkSession : IEquatable<SdkSession?>
    {
        /// <summary>
        /// Lazy instances are created on first use, once, and then shared.
        /// </summary>
        static readonly Lazy<SdkSession> InternalSession = new(() => Create("SDK Internal"));
        /// <summary>
        /// A fixed ID lets the test session be recognised across runs. The client version is null,
        /// so it falls back to the entry assembly version.
        /// </summary>
        static readonly Lazy<SdkSession> TestSession = new(() => Create("Test Client", null, Guid.Parse("00000000-1337-1337-1337-000000000000")));

        /// <summary>Internal SDK Session instance for non-client internal use cases.</summary>
        internal static SdkSession Internal => InternalSession.Value;

        /// <summary>Unique session ID.</summary>
        public Guid SessionId { get; init; }

        /// <summary>String representation of the session ID (shortened N format).</summary>
        public string SessionIdString => SessionId.ToString("N");

        /// <summary>SDK Version number.</summary>
        public string SdkVersion { get; init; }

        /// <summary>Operating system version (human readable string).</summary>
        public string OsVersion { get; init; }

        /// <summary>Client name as provided or auto-fetched from the client entry assembly name.</summary>
        public string ClientName { get; init; }

        /// <summary>Client version as provided or auto-fetched from the client entry assembly name.</summary>
        public string ClientVersion { get; init; }

        /// <summary>
        /// Create a session object for an API client.
        /// </summary>
        /// <param name="clientName">Client name can be provided by the client, otherwise based on entry assembly.</param>
        /// <param name="clientVersion">Client version can be provided by the client, otherwise based on entry assembly.</param>
        /// <returns>The new session instance.</returns>
        public static SdkSession Create(string? clientName = null, string? clientVersion = null) => Create(clientName, clientVersion, null);

        /// <summary>
        /// Create a session object for an API client.
        /// </summary>
        /// <param name="clientName">Client name can be provided by the client, otherwise based on entry assembly.</param>
        /// <param name="clientVersion">Client version can be provided by the client, otherwise based on entry assembly.</param>
        /// <param name="id"><see cref="Guid"/></param>
        /// <returns>The new session instance.</returns>
        internal static SdkSession Create(string? clientName, string? clientVersion, Guid? id) => new(id ?? Guid.NewGuid(),
            typeof(SdkSession).Assembly.GetName().Version?.ToString() ?? "0.0.0.0",
            Environment.OSVersion.VersionString,
            string.IsNullOrWhiteSpace(clientName) ? GetClientName() : clientName,
            string.IsNullOrWhiteSpace(clientVersion) ? GetClientVersion() : clientVersion);

        /// <summary>
        /// GetEntryAssembly can be null in some hosts, so this falls back to "Unknown".
        /// </summary>
        static string GetClientName() => Assembly.GetEntryAssembly()?.GetName()?.Name ?? "Unknown";

        static string GetClientVersion() => Assembly.GetEntryAssembly()?.GetName()?.Version?.ToString() ?? "0.0.0.0";

        internal SdkSession(Guid sessionId, string sdkVersion, string osVersion, string clientName, string clientVersion)
        {
            SessionId = sessionId;
            SdkVersion = sdkVersion;
            OsVersion = osVersion;
            ClientName = clientName;
            ClientVersion = clientVersion;
        }

        /// <inheritdoc />
        public override bool Equals(object? obj)
        {
            return Equals(obj as SdkSession);
        }

        /// <inheritdoc />
        public bool Equals(SdkSession? other)
        {
            // Precedence makes this (non-null and same reference) or equal IDs. With a null other,
            // the ID is compared with null, which gives false.
            return other is not null && ReferenceEquals(this, other) || SessionId.Equals(other?.SessionId);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Uses only the ID, which matches Equals, so sessions with the same ID share a hash
            // regardless of their other fields.
            return SessionId.GetHashCode();
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return "SdkSession('" + SessionIdString + "')";
        }
    }
}
