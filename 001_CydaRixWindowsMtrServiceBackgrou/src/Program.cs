/*
 * Builds the web host that runs as a Windows service, with the runtime settings file layered onto
 * its configuration. It registers the handshake pieces, the JWT bearer scheme, per-address rate
 * limits for the anonymous routes, and the Sync, camera, command, telemetry and USB services, then
 * runs the pipeline. The bearer scheme takes its validation parameters from the RuntimeJwtIssuer
 * singleton, so it checks tokens against the same in-process key that issued them. Requests pass
 * the rate limiter, then authentication, then authorization, before they reach the controllers.
 */
using System.Threading.RateLimiting;
using CydaRix.WindowsMtrService.BackgroundWorker.Configuration;
using CydaRix.WindowsMtrService.BackgroundWorker.Controllers;
using CydaRix.WindowsMtrService.BackgroundWorker.Security;
using CydaRix.WindowsMtrService.BackgroundWorker.Versioning;
using CydaRix.WindowsMtrService.Domain.GarlanixSyncLocal;
using CydaRix.WindowsMtrService.Domain.Obrotec;
using CydaRix.WindowsMtrService.Domain.SystemCommands;
using CydaRix.WindowsMtrService.Domain.SystemTelemetry;
using CydaRix.WindowsMtrService.Domain.UsbDetection;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;

var builder = WebApplication.CreateBuilder(args);
builder.Host.UseWindowsService();
RuntimeSettingsFile.AddTo(builder.Configuration);

// [ApiController] would answer an invalid body with 400 before HandshakeVerify's Origin check runs;
// the handshake validates its body itself, every other controller keeps the automatic 400.
builder.Services.Configure<ApiBehaviorOptions>(o => o.SuppressModelStateInvalidFilter = true);
// The convention puts the automatic 400 back on every action whose controller is not
// HandshakeController.
builder.Services.AddControllers(o => o.Conventions.Add(new ModelStateInvalidFilterExceptHandshake()));

// Handshake and token.
builder.Services.AddSingleton<IHandshakeSignatureVerifier, RsaHandshakeSignatureVerifier>();
builder.Services.AddSingleton<RuntimeJwtIssuer>();
builder.Services.AddSingleton<NonceReplayGuard>();
builder.Services.AddSingleton<IRuntimeAuthKeyManager, RuntimeAuthKeyManager>();
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer();
builder.Services.AddOptions<JwtBearerOptions>(JwtBearerDefaults.AuthenticationScheme)
    .Configure<RuntimeJwtIssuer>((o, issuer) => o.TokenValidationParameters = issuer.ValidationParameters);
builder.Services.AddAuthorization();

// The anonymous routes are limited per remote address.
builder.Services.AddRateLimiter(o =>
{
    o.RejectionStatusCode = StatusCodes.Status429TooManyRequests;
    // Handshake routes allow 30 requests per minute per remote address; the 31st request inside
    // one window is answered with 429.
    o.AddPolicy("HandshakeRateLimitPolicy", context => FixedWindowPerClient(context, 30));
    o.AddPolicy(VersionController.VersionRateLimitPolicy, context => FixedWindowPerClient(context, 60));
});

builder.Services.AddSingleton<IRuntimeVersionProvider, AssemblyRuntimeVersionProvider>();

// Sync app: one service instance behind its interface and as a hosted service.
builder.Services.AddSingleton(sp => sp.GetRequiredService<IConfiguration>().GetSection(GarlanixSyncOptions.SectionName).Get<GarlanixSyncOptions>() ?? new GarlanixSyncOptions());
builder.Services.AddSingleton<IGarlanixSyncWebSocketFactory, GarlanixSyncWebSocketFactory>();
// Both factories below resolve this concrete singleton, so the interface and the hosted service
// share one instance, which the host starts and stops.
builder.Services.AddSingleton<GarlanixSyncLocalService>();
builder.Services.AddSingleton<IGarlanixSyncLocalService>(sp => sp.GetRequiredService<GarlanixSyncLocalService>());
builder.Services.AddHostedService(sp => sp.GetRequiredService<GarlanixSyncLocalService>());

// Cameras over USB: one service instance behind its interface and as a hosted service.
builder.Services.AddObrotecSdk(sdk => sdk.UseUsbDeviceMonitor());
builder.Services.AddSingleton<ObrotecService>();
builder.Services.AddSingleton<IObrotecService>(sp => sp.GetRequiredService<ObrotecService>());
builder.Services.AddHostedService(sp => sp.GetRequiredService<ObrotecService>());

builder.Services.AddSingleton<SystemCommandsService>();
builder.Services.AddSingleton<SystemTelemetryService>();
builder.Services.AddSingleton<IUsbDetectionService, UsbDetectionService>();

var app = builder.Build();
app.UseRateLimiter();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.Run();

// Partitions by the remote IP text; requests without a known address all share the empty-string
// bucket and its one limit.
static RateLimitPartition<string> FixedWindowPerClient(HttpContext context, int permitsPerMinute) =>
    RateLimitPartition.GetFixedWindowLimiter(
        context.Connection.RemoteIpAddress?.ToString() ?? string.Empty,
        _ => new FixedWindowRateLimiterOptions { PermitLimit = permitsPerMinute, Window = TimeSpan.FromMinutes(1) });

/// <summary>
/// Adds the automatic invalid-model 400 to every API action except the handshake's.
/// </summary>
sealed class ModelStateInvalidFilterExceptHandshake : IActionModelConvention
{
    /// <summary>
    /// The framework convention that adds the invalid-model filter; it is applied only through this
    /// wrapper.
    /// </summary>
    private readonly InvalidModelStateFilterConvention _inner = new();

    public void Apply(ActionModel action)
    {
        // The comparison is on the exact type, so a subclass of HandshakeController would still
        // get the filter.
        if (action.Controller.ControllerType != typeof(HandshakeController))
        {
            _inner.Apply(action);
        }
    }
}

public partial class Program;
