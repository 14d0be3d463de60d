using System.Net;
using Grpc.Net.Client;
using Obrotec.CameraProto;
using Obrotec.Device.Client.Grpc.Extensions;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Obrotec.Device.Client.Grpc
{
    /// <summary>
    /// Builds network clients for cameras on a fixed gRPC port and confirms each one by reading its
    /// firmware version before handing it out.
    /// </summary>
    public class GrpcClientFactory : IGrpcClientFactory
    {
        private readonly ILogger<GrpcClientFactory> _logger;
        private readonly int _grpcPort;
        private readonly int _grpcTimeout;

        public GrpcClientFactory(int grpcPort = 50051, int grpcTimeout = 0) : this(null, grpcPort, grpcTimeout) { }
        /// <summary>
        /// A non-null logger factory replaces the shared logging setup for every later logger, not
        /// just this one.
        /// </summary>
        public GrpcClientFactory(ILoggerFactory loggerFactory, int grpcPort = 50051, int grpcTimeout = 0)
        {
            if(loggerFactory != null) {
                LogFactory.Initialize(loggerFactory);
            }
            _logger = LogFactory.CreateLogger<GrpcClientFactory>();
            _grpcPort = grpcPort;
            // The timeout is passed unchanged to the firmware version call, so zero here means
            // whatever that call treats zero as.
            _grpcTimeout = grpcTimeout;
        }

        /// <summary>
        /// Creates a gRPC Client for a Camera device
        /// </summary>
        /// <param name="address"></param>
        /// <param name="ct"></param>
        /// <exception cref="Exception">
        /// If camera gRPC connection could not be established within the timeout.
        /// </exception>
        /// <returns>
        /// A CameraGrpcClient that allows interaction with a gRPC API on a device.
        /// </returns>
        public async Task<ICameraGrpcClient> CreateCameraGrpcClient(IPAddress address, CancellationToken ct = default)
        {
            // An IPv6 address needs brackets in the URI, otherwise its colons would be read as the
            // port separator.
            var uri = new Uri($"http://{address.ToStringSupportIPv6()}:{_grpcPort}");

            // see https://github.com/grpc/grpc-dotnet/issues/693
            // Somehow the System.Net.Socket in net5 doesn't support CIDR as a valid network address
            // hence bypass the Proxy settings for device IP addresses here.
            HttpMessageHandler httpHandler = HttpClient.DefaultProxy.GetProxy(uri) == null
                ? null
                : CreateBypassProxyHttpHandler();

            // Insecure credentials keep the channel on plain HTTP/2 without TLS, matching the http
            // scheme above.
            var cameraChannelOptions = new GrpcChannelOptions
            {
                Credentials = global::Grpc.Core.ChannelCredentials.Insecure,
                HttpHandler = httpHandler,
                DisposeHttpClient = true
            };

            // The channel is not disposed if the version call below throws, so a failed probe
            // leaves it to the garbage collector.
            var serviceChannel = GrpcChannel.ForAddress(uri, cameraChannelOptions);
            var client = new ObrotecService.ObrotecServiceClient(serviceChannel);
            var cameraclient = new CameraGrpcClient(serviceChannel, client);

            // The client is only returned after the camera answers this call; a timeout or
            // cancellation propagates to the caller.
            var version = await cameraclient.GetDeviceVersion(_grpcTimeout, ct).ConfigureAwait(false);

            _logger.LogDebug("IP camera gRPC channel open (Firmware={FirmwareVersion}, State={FirmwareState}, IP={IpAddress}).",
                version.GetString(), version.GetState(), serviceChannel.Target);

            return cameraclient;
        }

        /// <summary>
        /// Only used when a system proxy would otherwise apply to the camera address.
        /// </summary>
        private static HttpMessageHandler CreateBypassProxyHttpHandler()
        {
            return new SocketsHttpHandler
            {
                // Due to CameraProcessSM which only process a single GetDeviceVersion request at a time
                // we are using multiple connections here to demo it. Without multiple connections the
                // request will timeout on no activity from the remote end.
                //
                // ie. Caffe using CamreaGrpcClient.GetDeviceVersion and at the same time someone
                // calling GetDeviceVersion.
                EnableMultipleHttp2Connections = true,
                // Somehow the System.Net.Socket in net5 doesn't support CIDR as a valid network address
                // hence the bypass of the proxy
                UseProxy = false
            };
        }
    }
}
