/*
 * Defines a combinable set of error-behavior flags and a not-found policy enum with alias names.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Extensions;

/// <summary>
/// Values can be combined, so 3 means both IgnoreNotSupported and IgnoreUnavailable.
/// </summary>
[Flags]
internal enum ErrorBehavior
{
    Default = 0,
    IgnoreNotSupported = 1,
    IgnoreUnavailable = 2
}

public enum NotFoundBehavior
{
    ThrowOnNoDevice = 0,
    ThrowForSpecific = 1,
    Ignore = 2,
    ReturnEmpty = 3,
    /// <summary>
    /// These aliases share values 0 and 2, so they compare equal to ThrowOnNoDevice and Ignore.
    /// </summary>
    ThrowAlways = ThrowOnNoDevice,
    IgnoreAvailable = Ignore
}
