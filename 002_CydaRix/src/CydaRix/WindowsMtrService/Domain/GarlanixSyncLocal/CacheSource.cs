/*
 * Two-valued enum marking a cache source as Read or Event, with Read as the zero default.
 */
namespace CydaRix.WindowsMtrService.Domain.GarlanixSyncLocal;

public enum CacheSource
{
    Read = 0,
    Event = 1,
}
