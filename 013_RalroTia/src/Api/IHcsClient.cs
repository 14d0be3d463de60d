/*
 * Declares the contract for reading and changing telemetry and software update settings, plus a
 * factory contract for checking the socket and creating clients. Each operation takes a timeout in
 * milliseconds and a cancellation token and returns a Result. Clients are disposable because each
 * one holds its own channel.
 */
using Obrotec.Sdk.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RalroTia.Api;
public interface IHcsClient : IDisposable
{
    /// <summary>
    /// In milliseconds. Though internal, callers outside the assembly still receive 2000 through
    /// the optional parameters.
    /// </summary>
    internal const int DefaultRequestTimeout = 2000;
    Task<Result> DisableOptionalTelemetry(
        int requestTimeout      = DefaultRequestTimeout, 
        CancellationToken ct    = default);
    Task<Result> EnableOptionalTelemetry(
        int requestTimeout      = DefaultRequestTimeout, 
        CancellationToken ct    = default);
    Task<Result<Microsoft.Extensions.Logging.LogLevel>> GetTelemetryLogLevel(
        int requestTimeout = DefaultRequestTimeout, 
        CancellationToken ct = default);
    Task<Result> SetTelemetryLogLevel(
        Microsoft.Extensions.Logging.LogLevel logLevel, 
        int requestTimeout      = DefaultRequestTimeout, 
        CancellationToken ct    = default);

    Task<Result> DisableSoftwareUpdate (
        int requestTimeout      = DefaultRequestTimeout, 
        CancellationToken ct    = default);

    Task<Result> EnableSoftwareUpdate (
        int requestTimeout      = DefaultRequestTimeout, 
        CancellationToken ct    = default);

    Task<Result<Models.UpdateShedule>> GetSoftwareUpdateSchedule(
        int requestTimeout      = DefaultRequestTimeout, 
        CancellationToken ct    = default);

    /// <summary>
    /// HcsClient throws for an empty array instead of returning a failed Result.
    /// </summary>
    Task<Result> SetSoftwareUpdateDaysOfWeek(
        DayOfWeek[] daysOfWeek,
        int requestTimeout      = DefaultRequestTimeout, 
        CancellationToken ct    = default);

    Task<Result> SetSoftwareUpdateHourOfDay(
        int hourOfDay, 
        int requestTimeout      = DefaultRequestTimeout, 
        CancellationToken ct    = default);

}

public interface IHcsClientFactory
{
    bool IsChannelAvailable();
    /// <summary>
    /// Each call yields a client with a fresh channel, so the caller disposes it.
    /// </summary>
    IHcsClient CreateHcsClient();
}
