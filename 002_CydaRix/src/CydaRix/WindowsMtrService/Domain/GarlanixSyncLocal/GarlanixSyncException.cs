namespace CydaRix.WindowsMtrService.Domain.GarlanixSyncLocal;

/// <summary>
/// Errors surfaced to the API layer. The HTTP mapping lives in the application layer.
/// </summary>
public abstract class GarlanixSyncException : Exception
{
    /// <summary>
    /// Protected so that only the specific subclasses are thrown, letting the API layer map each
    /// kind by its type.
    /// </summary>
    protected GarlanixSyncException(string message, Exception? inner = null) : base(message, inner) { }
}

/// <summary>Sync is disabled or unreachable.</summary>
public sealed class GarlanixSyncUnavailableException : GarlanixSyncException
{
    public GarlanixSyncUnavailableException(string message, Exception? inner = null) : base(message, inner) { }
}

/// <summary>
/// Kept separate from GarlanixSyncUnavailableException so a slow Sync can be told apart from one that
/// is off or unreachable.
/// </summary>
public sealed class GarlanixSyncTimeoutException : GarlanixSyncException
{
    public GarlanixSyncTimeoutException(string message, Exception? inner = null) : base(message, inner) { }
}

/// <summary>
/// This service's own bounded queue was full · Sync was never asked.
/// </summary>
public sealed class GarlanixSyncOverloadedException : GarlanixSyncException
{
    public GarlanixSyncOverloadedException(string message) : base(message) { }
}

/// <summary>
/// This service's own per-request-kind budget was spent · distinct from
/// <see cref="GarlanixSyncOverloadedException"/>.
/// <para>
/// Carries how long the caller should back off (<see cref="RetryAfter"/>).
/// </para>
/// </summary>
public sealed class GarlanixSyncRateLimitedException : GarlanixSyncException
{
    /// <summary>
    /// RetryAfter is stored exactly as passed; a zero or negative value is not rejected here.
    /// </summary>
    public GarlanixSyncRateLimitedException(string requestKind, TimeSpan retryAfter, string message)
        : base(message) 
    {
        RequestKind = requestKind;
        RetryAfter = retryAfter;
    }

    /// <summary>
    /// The request kind whose budget was spent.
    /// </summary>
    public string RequestKind { get; }

    public TimeSpan RetryAfter { get; }
}

/// <summary>
/// Means the product or item is unknown; a known product lacking a capability throws
/// GarlanixSyncUnsupportedException instead.
/// </summary>
public sealed class GarlanixSyncNotFoundException : GarlanixSyncException
{
    public GarlanixSyncNotFoundException(string message) : base(message) { }
}

/// <summary>
/// The product is known but does not expose the requested capability. Distinct from
/// <see cref="GarlanixSyncNotFoundException"/>.
/// </summary>
public sealed class GarlanixSyncUnsupportedException : GarlanixSyncException
{
    /// <summary>
    /// With detail "v2 only", the message reads "Product 'p1' does not support 'ble'. v2 only";
    /// with detail null, the trailing sentence is left out.
    /// </summary>
    public GarlanixSyncUnsupportedException(string productUuid, string capability, string? detail = null)
        : base(detail is null
            ? $"Product '{productUuid}' does not support '{capability}'"
            : $"Product '{productUuid}' does not support '{capability}'. {detail}")
    {
        ProductUuid = productUuid;
        Capability = capability;
    }

    public string ProductUuid { get; }

    public string Capability { get; }
}

/// <summary>
/// The product cannot be acted on right now.
/// </summary>
public sealed class GarlanixSyncConflictException : GarlanixSyncException
{
    /// <summary>
    /// Unlike the rate-limit exception, this carries no retry hint.
    /// </summary>
    public GarlanixSyncConflictException(string message) : base(message) { }
}

/// <summary>
/// Sync reported errors for a request. Codes are translated into text by
/// <see cref="GarlanixSyncErrorCodes"/>.
/// </summary>
public sealed class GarlanixSyncRemoteException : GarlanixSyncException
{
    /// <summary>
    /// The list is stored as given; an empty list is still a valid value, and Describe renders it
    /// as "no error detail".
    /// </summary>
    public GarlanixSyncRemoteException(string message, IReadOnlyList<GarlanixSyncError> errors) : base(message)
    {
        Errors = errors;
    }

    public IReadOnlyList<GarlanixSyncError> Errors { get; }
}
