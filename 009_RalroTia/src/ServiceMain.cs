/*
 * Builds and runs the generic host for a service that exposes a gRPC web server and runs either as
 * a Windows service or as a console process. Main first hooks process-wide exception handlers and
 * loads the JSON-backed Config singleton. Config has to be loaded before the host is built and its
 * services resolved, because option callbacks and the RTSP factory read it. After Build, the
 * bootstrap logger is replaced by one from the host's logger factory, startup details and
 * configuration sources are logged, and Run blocks until shutdown. Unobserved task exceptions are
 * marked observed and logged, with known RtspClientSharp connection-teardown exceptions downgraded
 * to warnings.
 */
using Obrotec.AppHostId;
using RalroTia.Cameras;
using RalroTia.Extensions;
using RalroTia.Logging;
using RalroTia.Models;
using RalroTia.Services;
using RalroTia.SwdCamera;
using RalroTia.Telemetry;
using RalroTia.VideoStreaming;
using Obrotec.Logging;
using Obrotec.Evritra.Tsms.HwPluginServer;
using Obrotec.NamedPipeServer;
using Obrotec.Resources;
using Obrotec.Sdk;
using Obrotec.Sdk.Models;

using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Versioning;
using System.Text;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Hosting;
using Microsoft.ApplicationInsights;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using RtspClientSharp;
using RtspClientSharp.Rtsp;

using System.IO;
using System.Net.Sockets;

namespace RalroTia
{
    [SupportedOSPlatform("windows")]
    public class ServiceMain
    {
        /// <summary>
        /// Bootstrap logger, created in the static initializer so it exists before Main runs. It is
        /// handed to ConfigureLog4Net while host logging is still being built, and is replaced once
        /// the host exists.
        /// </summary>
        private static ILogger<ServiceMain> _logger = LoggerFactory.Create(b =>
            {
                b.SetMinimumLevel(LogLevel.Debug);
                // The event log exists only on Windows; elsewhere it throws on first use.
                if (OperatingSystem.IsWindows())
                {
                    b.AddEventLog();
                }
                b.AddConsole();
            })
            .CreateLogger<ServiceMain>();

        public static void Main(string[] args)
        {
            // Hooked before config loading and host building, so failures in those steps still
            // reach the logging handlers below.
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
            TaskScheduler.UnobservedTaskException += UnobservedTaskExceptionHandler;

            AsyncId.Set("Main");
            // Must precede Build: the service registrations below read Config values.
            InitConfigSingleton();

            var host = Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    // Resolves content files from the executable's folder rather than the working
                    // directory, which differs when the process is started as a Windows service.
                    webBuilder.UseContentRoot(AppContext.BaseDirectory);
                    webBuilder.ConfigureForGrpcServer();
                    webBuilder.UseStartup<Services.GrpcServerStartup>();
                })
                .UseWindowsService()
                .ConfigureAppConfiguration()
                .ConfigureLogging((hostingContext, loggingBuilder) =>
                {
                    // Drops the providers added by CreateDefaultBuilder, so only the providers
                    // listed here receive log output.
                    loggingBuilder.ClearProviders();
                    loggingBuilder.AddHcsConsoleLogger();
                    loggingBuilder.AddDebug();
                    loggingBuilder.ConfigureLog4Net(_logger, hostingContext);

                    loggingBuilder.AddTelemetryFilters(hostingContext.HostingEnvironment);
                })
                .ConfigureServices((hostContext, services) =>
                {
                    // Under the service control manager this registration comes after the one made
                    // by UseWindowsService, so it is the IHostLifetime that DI resolves. The last
                    // registration of a service type wins.
                    if (Microsoft.Extensions.Hosting.WindowsServices.WindowsServiceHelpers.IsWindowsService())
                    {
                        services.AddSingleton<IHostLifetime, ScmEventServiceLifetime>();
                    }
                    else
                    {
                        services.AddHostedService<ConsoleEventLogger>();
                    }

                    services.Configure<HostOptions>(options =>
                    {
                        // Every hosted service, including ServiceManager.StopAsync, gets at most 3
                        // seconds to finish stopping before the host gives up waiting.
                        options.ShutdownTimeout = TimeSpan.FromSeconds(3);
                    });

                    services.AddTelemetry(hostContext);

                    services.AddHttpClient();

                    services.AddSingleton(_ => TimeZoneInfo.Local);

                    services.AddObrotecSdk(c =>
                    {
                        c.UseIpDeviceMonitor(option =>
                        {
                            // These Config values are copied when the SDK options are configured,
                            // so later Config changes do not reach the IP monitor.
                            option.DiscoveryOptions = Config.DiscoveryOptions;
                            option.ProbeIntervalSeconds = Config.DiscoveryProbeIntervalInSeconds;
                            option.HeartbeatInterval = Config.CameraHeartbeatInterval;
                            option.GrpcRequestTimeout = Config.CameraGrpcRequestTimeout;
                        });
                        // USB monitoring is restricted to Native client mode (this process opens
                        // the USB devices); IP devices are found by the IP monitor configured above.
                        c.UseUsbDeviceMonitor(b => b.ClientMode = UsbClientMode.Native);
                    });

                    services.AddSingleton<IDeviceConnectivityMonitor, DeviceConnectivityMonitor>();
                    services.AddSingleton<IJpegVideoFrameLoader, JpegVideoFrameLoader>();
                    services.AddSingleton<ICameraManager, CameraManager>();
                    services.AddSingleton<IAppTelemetryManager, AppTelemetryManager>();
                    services.AddSingleton<ISoftwareUpdater, SoftwareUpdater>();
                    services.AddSingleton<ISwdCameraDriver, SwdCameraDriver>();
                    // Transient, so each resolution builds a new factory that reads the current
                    // Config timeouts. Transport is fixed to UDP and the codec to MJPEG.
                    services.AddTransient<IRtspClientFactory>((IServiceProvider s) =>
                    {
                        return new RtspClientFactory(
                            Config.RtspConnectTimeout,
                            Config.RtspFrameTimeout,
                            Config.RtspCancelTimeout,
                            RtpTransportProtocol.UDP,
                            VideoCodec.MJPEG);
                    });
                    services.AddSingleton<IPipeServerV1, PipeServerV1>();
                    services.AddSingleton<ITsmsHwPluginServerV1, TsmsHwPluginServerV1>();
                    services.AddHostedService<ServiceManager>();
                })
                .Build();

            // From here on, logging goes through the host's configured providers instead of the
            // bootstrap logger.
            var loggerFactory = host.Services.GetRequiredService<ILoggerFactory>();
            // Must run before host.Run. Hosted services such as ServiceManager call
            // LogFactory.CreateLogger in their constructors, and those run when the host starts.
            LogFactory.Initialize(loggerFactory);
            _logger = LogFactory.CreateLogger<ServiceMain>();
            _logger.LogDebug("Logging initialized (TelemetryLogLevel={TelemetryLogLevel}).", Config.TelemetryLogLevel);
            LogApplicationStart(_logger);
            LogConfigurationSources(host);

            host.ConfigureForUnixSockets();

            try
            {
                // Run blocks until shutdown. The forced collection afterwards lets pending
                // finalizers run before Main returns.
                host.Run();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation escaping Run is treated as a normal shutdown. Any other exception
                // propagates to UnhandledExceptionHandler.
                _logger.LogDebug("{ErrorType} in '{ErrorSource}'.", ex.GetType().Name, ex.Source);
            }
        }

        private static void LogApplicationStart(ILogger logger)
        {
            // The parameter is used only here. The log lines below write through the static
            // _logger, which is the same instance at the one call site.
            HostIdResolver.Initialize(logger);
            var assembly = Assembly.GetEntryAssembly();
            _logger.LogInformation("Starting {AppName} v{AppVersion} on {HostId}.",
                    assembly.GetName().Name,
                    assembly.GetName().Version,
                    HostIdResolver.GetHostId());
            _logger.LogInformation("TimeZone is '{TimeZone}'.", TimeZoneInfo.Local);
        }

        /// <summary>
        /// Providers are listed in registration order. In Microsoft.Extensions.Configuration, a
        /// later provider overrides keys from an earlier one.
        /// </summary>
        private static void LogConfigurationSources(IHost host)
        {
            _logger.LogInformation("Config provider: {ConfigProvider}.", Config.GetProviderDescription());
            var configurationSource = host.Services.GetRequiredService<IConfiguration>();
            // Only an IConfigurationRoot exposes its providers; with any other IConfiguration,
            // only the Config provider line is logged.
            if (configurationSource is IConfigurationRoot configurationRoot)
            {
                foreach (var provider in configurationRoot.Providers.ToList())
                {
                    _logger.LogInformation("Configuration Source: {ConfigurationSource}", provider.ToString());
                }
            }
        }

        private static void InitConfigSingleton()
        {
            var configFilePath = ProgramDataPaths.GetServiceConfigFile();
            // On first run the folder is created and the file is seeded with an empty JSON object,
            // so the provider reads valid JSON. An existing file is left untouched.
            if (!File.Exists(configFilePath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(configFilePath));
                File.WriteAllText(configFilePath, "{ }", Encoding.UTF8);
            }
            var provider = JsonFileSettingProvider.GetInstanceForFile(configFilePath);
            Config.SetProvider(provider);
        }

        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            // Logging is wrapped so that a failure while logging cannot replace the original
            // exception.
            try
            {
                var source = sender == null ? "Unknown" : sender.GetType().FullName;
                _logger.LogCritical((Exception)args.ExceptionObject, "Unhandled exception in {SourceType}.", source);
            }
            catch { /* ignore */ }
            // Rethrows with the original stack trace preserved, so the process still terminates as
            // it would without this handler.
            ExceptionDispatchInfo.Capture((Exception)args.ExceptionObject).Throw();
        }

        private static void UnobservedTaskExceptionHandler(object sender, UnobservedTaskExceptionEventArgs args)
        {
            // Marked observed before anything else, so the exception cannot escalate even when it
            // is null or logging fails.
            args.SetObserved();
            if (args.Exception == null) { return; }

            try
            {
                var source = sender == null ? "Unknown" : sender.GetType().FullName;
                // Flatten unwraps nested AggregateExceptions, so each underlying exception is
                // classified on its own.
                foreach (Exception ex in args.Exception.Flatten().InnerExceptions)
                {
                    UnobservedTaskInnerExceptionHandler(source, ex);
                }
            }
            catch (Exception) { /* ignore */ }
        }

        /// <summary>
        /// Four RtspClientSharp patterns are logged as warnings without a stack trace; everything
        /// else is logged as an error with the exception attached. For example, a SocketException
        /// whose Source is "RtspClientSharp" becomes a warning showing its ErrorCode, while the
        /// same exception from any other assembly falls through to LogError.
        /// </summary>
        private static void UnobservedTaskInnerExceptionHandler(string source, Exception ex)
        {
            // Known exception in RtspClientSharp: Receive task workerThread
            // RtspClient thinks Receive thread breaks because frequent disconnection
            // while Receive thread ends properly beacause of that. KeepaliveTask thread
            // does the same. But if after receive thread new connection is not yet opened,
            // then this exception when KeepaliveTask tries to keepAlive on already
            // closed connection.
            if (ex is RtspBadResponseCodeException code && (int)code.Code == 404)
            {
                _logger.LogWarning("Unobserved {ErrorType}({StatusCode}) in '{SourceMethod}': {ErrorMessage}",
                        ex.GetType().Name, code.Code, ex.Source, ex.Message);
            }
            else if (ex is RtspSocketException sockx && sockx.SocketErrorCode == SocketError.OperationAborted)
            {
                _logger.LogWarning("Unobserved {ErrorType}({ErrorCode}) in '{SourceMethod}': {ErrorMessage}",
                        ex.GetType().Name, sockx.SocketErrorCode, ex.Source, ex.Message);
            }
            else if (ex is SocketException sock && ex.Source == "RtspClientSharp")
            {
                _logger.LogWarning("Unobserved {ErrorType}({ErrorCode}) in '{SourceMethod}': {ErrorMessage}",
                        ex.GetType().Name, sock.ErrorCode, ex.Source, ex.Message);
            }
            else if ((ex is ObjectDisposedException || ex is OperationCanceledException) &&
                    ex.Source == "RtspClientSharp")
            {
                _logger.LogWarning("Unobserved {ErrorType} in '{SourceMethod}': {ErrorMessage}",
                        ex.GetType().Name, ex.Source, ex.Message);
            }
            else
            {
                // The only branch that passes the exception object, so a stack trace is recorded,
                // along with the sender's type name.
                _logger.LogError(ex, "Unobserved {ErrorType} in '{SourceMethod}': {SourceType}.",
                        ex.GetType().Name, ex.Source, source);
            }
        }
    }
}
