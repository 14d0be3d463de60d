/*
 * Sets up the ASP.NET Core host for gRPC. ConfigureServices registers gRPC with a header
 * interceptor, and Configure builds the request pipeline and maps the services. The schedule and
 * telemetry service is always mapped, while three USB device services are mapped only when the
 * proxy flag in Config is on. A plain GET on the root path answers with a text note for clients
 * that do not speak gRPC.
 */
using Obrotec.Device.Proxy.Usb;
using Obrotec.Device.Proxy.Usb.Discovery;
using Obrotec.Device.Proxy.Usb.Transport;
using Grpc.AspNetCore.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace RalroTia.Services
{
    /// <summary>
    /// The gRPC server's startup.
    /// </summary>
    public class GrpcServerStartup
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public GrpcServerStartup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// See https://docs.microsoft.com/en-us/aspnet/core/fundamentals/configuration/
        /// </summary>
        public IConfiguration Configuration { get; }

        /// <summary>
        /// Configures the services.
        /// </summary>
        public static void ConfigureServices(IServiceCollection services)
        {
            // The interceptor goes into the global gRPC options, so it runs for calls to every
            // mapped service.
            services.AddGrpc((o) =>
            {
                o.Interceptors.Add<GrpcServerHeaderInterceptor>();
            });
        }

        /// <summary>
        /// Configure.
        /// </summary>
        public static void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // The detailed exception page is shown only in the Development environment.
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            // UseRouting must come before UseEndpoints so that requests can be matched to the
            // endpoints mapped below.
            app.UseRouting();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapGrpcService<GrpcServer>();

                // The flag is read once while the pipeline is built, so a later change takes
                // effect only when the host starts again.
                if (Config.UsbDeviceProxyEnabled)
                {
                    endpoints.MapGrpcService<UsbDiscoveryGrpcServerV1>();
                    endpoints.MapGrpcService<UsbDeviceGrpcServerV1>();
                    endpoints.MapGrpcService<HLinkProxyGrpcServerV1>();
                }

                endpoints.MapGet("/", async context =>
                {
                    await context.Response.WriteAsync(
                        "Communication with gRPC endpoints must be made through a gRPC client. " +
                        "To learn how to create a client, visit: https://go.microsoft.com/fwlink/?linkid=2086909");
                });
            });
        }
    }
}
