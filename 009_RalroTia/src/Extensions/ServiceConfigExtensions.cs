/*
 * Extension methods used while building the host. They pick the configuration file, filter log
 * records sent to Application Insights, and register telemetry services. They also set Kestrel to
 * serve HTTP/2 on two Unix sockets, whose permissions are widened once the application has
 * started. The last part sets up a size-rolling log4net file that Microsoft.Extensions.Logging
 * writes through.
 */
using System.Runtime.InteropServices;
using Obrotec.Logging;
using Obrotec.Resources;
using System.Runtime.Versioning;
using Obrotec.Sdk.GrpcUnixSocket;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Filter;
using log4net.Layout;
using log4net.Util;
using Log4NetExtensions = Microsoft.Extensions.Logging.Log4NetExtensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using RalroTia.Telemetry;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Primitives;
using RalroTia.Logging;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.ApplicationInsights;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.ApplicationInsights.WorkerService;
using Log4Net = log4net.LogManager;

namespace RalroTia.Extensions;

public static class ServiceConfigExtensions {
    public static IHostBuilder ConfigureAppConfiguration(this IHostBuilder hostBuilder) {
        return hostBuilder.ConfigureAppConfiguration(
            (hostContext, config) => {
                var baseAppConfigPath = "appsettings.Development.json";


                // The development file is used only when the environment is Development and the
                // file exists in the working directory. In every other case, the program-data
                // config file is required, and a missing file makes configuration loading fail.
                if (hostContext.HostingEnvironment.IsDevelopment() && File.Exists(baseAppConfigPath)) {
                    config.AddJsonFile(baseAppConfigPath, optional: false);
                } else {
                    config
                        // Add the base config
                        .AddJsonFile(path: ProgramDataPaths.GetAppConfigFile(), optional: false);
                }
            }
        );
    }

    public static ILoggingBuilder AddTelemetryFilters(
        this ILoggingBuilder logging,
        IHostEnvironment hostEnvironment
    ) {
        // The configured level is read once, when filters are added. The development check runs
        // for each log record.
        var telemetryMinLogLevel = Config.TelemetryLogLevel;
        return logging.AddFilter<ApplicationInsightsLoggerProvider>(
            (category, level) => {
                var logLevel = hostEnvironment.IsDevelopment()
                    ? LogLevel.Debug
                    : telemetryMinLogLevel;
                // Framework categories are raised to at least Warning. For example, with a
                // production level of Information, an Information record from
                // Microsoft.Hosting.Lifetime gets a threshold of Warning and is dropped, while a
                // Warning record passes.
                if (logLevel < LogLevel.Warning &&
                    (category ?? "").StartsWith("Microsoft", StringComparison.InvariantCulture)) {
                    logLevel = LogLevel.Warning;
                }

                if (logLevel < LogLevel.Warning &&
                    (category ?? "").StartsWith("Grpc.AspNetCore.Server",
                        StringComparison.InvariantCulture)) {
                    logLevel = LogLevel.Warning;
                }

                // A record passes when its level is at or above the threshold it ended up with;
                // categories keep any threshold already above Warning.
                return level >= logLevel;
            }
        );
    }

    public static IServiceCollection AddTelemetry(
        this IServiceCollection services,
        HostBuilderContext hostContext
    ) {
        return services
            .AddApplicationInsightsTelemetryWorkerService(options => {
                options.DeveloperMode = hostContext.HostingEnvironment.IsDevelopment();
                // Developer mode follows the hosting environment, which sends telemetry without
                // batching delays in Development.
                options.EnableQuickPulseMetricStream = false; // Disable Live Metrics
            })
            .AddSingleton<ITelemetryInitializer, TelemetryInitializer>()
            .AddTransient<IEventTelemetryHandler, EventTelemetryHandler>();
    }

    public static void ConfigureForGrpcServer(this IWebHostBuilder webBuilder) {
        webBuilder.ConfigureKestrel(options => {
            // Stale socket files from an earlier run are deleted first, because binding a Unix
            // socket to a path that already exists fails. File.Delete does nothing when the file
            // is absent.
            if (Directory.Exists(ProgramDataPaths.GetGrpcUnixSocketFolder())) {
                File.Delete(ProgramDataPaths.GetCameraServicSocketPath());
                File.Delete(ProgramDataPaths.GetDeviceProxySocketPath());
            } else {
                Directory.CreateDirectory(ProgramDataPaths.GetGrpcUnixSocketFolder());
            }

            // Both endpoints speak HTTP/2 only, which gRPC requires.
            options.ListenUnixSocket(
                ProgramDataPaths.GetCameraServicSocketPath(),
                kestrel => { kestrel.Protocols = HttpProtocols.Http2; }
            );
            options.ListenUnixSocket(
                ProgramDataPaths.GetDeviceProxySocketPath(),
                kestrel => { kestrel.Protocols = HttpProtocols.Http2; }
            );
        });
    }

    public static IHost ConfigureForUnixSockets(this IHost host) {
        var lifetime = host.Services.GetRequiredService<IHostApplicationLifetime>();
        // Permissions are set on ApplicationStarted, because the socket files exist only after
        // Kestrel has bound them. The registration handle is discarded.
        var _ = lifetime.ApplicationStarted.Register(SetSocketPermissionsOnStart);

        return host;
    }

    private static void SetSocketPermissionsOnStart() {
        UnixSocketHelper.SetSystemWidePermissionsToSocket(
            ProgramDataPaths.GetCameraServicSocketPath()
        );
        UnixSocketHelper.SetSystemWidePermissionsToSocket(
            ProgramDataPaths.GetDeviceProxySocketPath()
        );
    }

    [UnconditionalSuppressMessage(
        "Trimming",
        "IL2026:RequiresUnreferencedCode",
        Justification = "GetValue<string> and GetValue<bool> use primitive types that are always preserved."
    )]
    public static void ConfigureLog4Net(
        this ILoggingBuilder builder,
        ILogger logger,
        HostBuilderContext context
    ) {
        // LogFilePath is required, and a missing key throws. Log4NetDebug defaults to false when
        // absent.
        var logFilePath = context.Configuration.GetValue<string>("LogFilePath");
        if (logFilePath is null) {
            throw new KeyNotFoundException($"LogFilePath not found in configuration");
        }

        // Environment variables in the configured path, written as %NAME%, are expanded before
        // use.
        logFilePath = Environment.ExpandEnvironmentVariables(logFilePath);

        log4net.Util.LogLog.InternalDebugging = context.Configuration.GetValue<bool>("Log4NetDebug");

        logger.LogInformation("Configuring log4net using path {Path}", logFilePath);

        if (log4net.LogManager.GetRepository() is not log4net.Repository.Hierarchy.Hierarchy hierarchy) {
            logger.LogError("Failed to get log4net hierarchy");
            return;
        }

        // Create a log4net appender
        var appender = new RollingFileAppender {
            File = logFilePath,
            AppendToFile = true,
            RollingStyle = RollingFileAppender.RollingMode.Size,
            MaxSizeRollBackups = 10,
            MaximumFileSize = "5MB",
            StaticLogFileName = true // file is always the same name
        };
        // Only records from Trace through Fatal reach the file.
        appender.AddFilter(new LevelRangeFilter {
            LevelMin = log4net.Core.Level.Trace,
            LevelMax = log4net.Core.Level.Fatal
        });

        // The processId, threadId and asyncId properties are not set (Log4NetLogLevelTranslator has
        // no hook in provider 3.x); a property that is not set prints as empty.
        var patternLayout = new PatternLayout {
            ConversionPattern = "%date [%5.5property{processId}][%4.4property{threadId}] %-5level %-80.80type %30.30property{asyncId}   %message%newline"
        };
        // log4net applies property settings only after ActivateOptions, so the layout is activated
        // before the appender that uses it, and the appender is activated before being attached.
        patternLayout.ActivateOptions();

        appender.Layout = patternLayout;
        appender.ActivateOptions();

        hierarchy.Root.AddAppender(appender);
        // The root level passes everything, so level filtering is left to
        // Microsoft.Extensions.Logging and to the appender's range filter.
        hierarchy.Root.Level = log4net.Core.Level.All;
        // Marking the hierarchy as configured means it is treated as set up in code.
        hierarchy.Configured = true;

        // Configure Microsoft.Extensions.Logging to use log4net
        var log4NetOptions = new Microsoft.Extensions.Logging.Log4NetProviderOptions {
            ExternalConfigurationSetup = true,
            // Provider 3.x has no level translator: Critical is the one level it maps otherwise (to Fatal).
            OverrideCriticalLevelWith = "Critical"
        };

        // ExternalConfigurationSetup tells the provider that log4net is already configured here,
        // so it does not load a configuration file of its own.
        builder.AddLog4Net(log4NetOptions);

        logger.LogDebug("log4net configured successfully");
    }

    /// <summary>
    /// Besides mapping levels, stamps the calling thread's context properties for the pattern
    /// layout. Provider 3.x has no translator hook, so nothing calls it and the properties print
    /// empty.
    /// </summary>
    public class Log4NetLogLevelTranslator {
        public log4net.Core.Level TranslateLogLevel(
            LogLevel logLevel,
            Microsoft.Extensions.Logging.Log4NetProviderOptions options
        ) {
            var threadId = Environment.CurrentManagedThreadId;
            var asyncId = AsyncId.Get();
            // A missing async id is stored as an empty string, so the asyncId column prints empty
            // rather than a null marker.
            asyncId ??= "";
            ThreadContext.Properties["asyncId"] = asyncId;
            ThreadContext.Properties["threadId"] = threadId;
            ThreadContext.Properties["processId"] = Environment.ProcessId;
            // Each level maps to the log4net level of the same meaning, for example Information to
            // Info and Warning to Warn. None becomes Off, and any unlisted value becomes Error.
            return logLevel switch {
                LogLevel.Trace => log4net.Core.Level.Trace,
                LogLevel.Debug => log4net.Core.Level.Debug,
                LogLevel.Information => log4net.Core.Level.Info,
                LogLevel.Warning => log4net.Core.Level.Warn,
                LogLevel.Error => log4net.Core.Level.Error,
                LogLevel.Critical => log4net.Core.Level.Critical,
                LogLevel.None => log4net.Core.Level.Off,
                _ => log4net.Core.Level.Error // Default to Error if the value is not recognized
            };
        }
    }
}
