/*
 * Immutable value type pairing an update timestamp with a CacheSource, compared by value.
 */
using System;

namespace CydaRix.WindowsMtrService.Domain.GarlanixSyncLocal;

public readonly record struct CacheEntryInfo(
    DateTimeOffset UpdatedUtc,
    CacheSource Source);
